/*
 * Exposes the application's shared services (operation manager, resource manager, current work
 * state and licensing) as read-only properties of one service.
 */
using MelveRel.AppFrame.Interface.IDAL;

namespace MelveRel.AppFrame.Interface
{
    public interface IApplicationService: IService
    {
        IOperationManagerService OperationManager { get; }
        IResourceManagerService ResourceManager { get;  }
        ICurrentService CurrentWork { get;   }
        ILisenceService CurrentLisence { get; }

    }
}
