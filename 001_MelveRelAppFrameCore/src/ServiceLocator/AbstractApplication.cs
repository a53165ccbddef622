using MelveRel.AppFrame.Interface;

using System;

namespace MelveRel.AppFrame.Core.ServiceLocator
{
    /// <summary>
    /// Base of the application service: it holds the managers and the current work that the rest
    /// of the program reaches through SingleApp.Instance(). A concrete application creates them
    /// and decides how it starts and stops.
    /// </summary>
    public abstract class AbstractApplication : IApplicationService, _IApplicationService, IPluginService, _IService
    {
        public IOperationManagerService OperationManager { get; set; }

        public IResourceManagerService ResourceManager { get; set; }

        public ICurrentService CurrentWork { get; set; }

        public ILisenceService CurrentLisence { get; set; }

        public IPluginManager PluginManager { get; set; }

        public string Key { get; set; }

        public string Kind { get; set; }

        public IService OwnerService { get; set; }

        public object Target { get; set; }

        public EventHandler Initalizing { get; set; }

        public EventHandler Initalized { get; set; }

        public EventHandler Releasing { get; set; }

        public EventHandler Released { get; set; }

        public abstract void InitalizeService();

        public abstract void ReleaseService();
    }
}
