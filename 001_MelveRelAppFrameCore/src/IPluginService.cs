/*
 * Gives holders of a plugin service access to its plugin manager.
 */
namespace MelveRel.AppFrame.Core
{
    public interface IPluginService
    {
        IPluginManager PluginManager { get; }
    }
}
