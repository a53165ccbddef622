namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Keyed registry of the user commands (operation services).
    /// </summary>
    public interface IOperationManagerService : IManagerService<IOperationService>, IService
    {
    }

    /// <summary>
    /// Writable side of the operation registry, with a settable indexer and a factory method.
    /// </summary>
    public interface _IOperationManagerService : IOperationManagerService, _IManagerService<IOperationService>
    {
    }
}
