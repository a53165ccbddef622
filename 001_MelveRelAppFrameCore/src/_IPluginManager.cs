/*
 * Plugin manager contract with settable lists, plus initialisation and loading or unloading of
 * plugins by path.
 */
using System.Collections.Generic;
using System.Runtime.Loader;

namespace MelveRel.AppFrame.Core
{
    public interface _IPluginManager
    {
        List<PluginDescription> PluginDescriptions { get; set; }
        IEnumerable<IPlugin> Plugins { get; set; }
        void InitPlugins();
        void LoadPlugin(string path);
        void UnloadPlugin(string path);
    }
}
