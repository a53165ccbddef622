/*
 * Read-only plugin manager contract that lists plugin descriptions and plugins, and runs one
 * plugin by its Key.
 */
using System.Collections.Generic;
using System.Runtime.Loader;

namespace MelveRel.AppFrame.Core
{
    public interface IPluginManager
    {
        List<PluginDescription> PluginDescriptions { get; }
        IEnumerable<IPlugin> Plugins { get; }
        /// <summary>
        ///  根据插件的Key扩展插件
        /// </summary>
        /// <param name="key"></param>
        void Run(string key);
    }
}
