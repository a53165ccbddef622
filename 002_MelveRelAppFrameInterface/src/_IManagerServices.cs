/*
 * Writable counterparts of the manager interfaces. _IApplicationService and
 * _IResourceManagerService redeclare the service properties with setters, so the services can be
 * assigned after construction. _IManagerService adds a settable keyed indexer and CreateNew.
 */
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Extends IService, not IApplicationService, so the two are separate contracts that a class
    /// implements side by side.
    /// </summary>
    public interface _IApplicationService : IService
    {
        IOperationManagerService OperationManager { get; set; }
        IResourceManagerService ResourceManager { get; set; }
        ICurrentService CurrentWork { get; set; }
        ILisenceService CurrentLisence { get; set; }
    }

    public interface _IManagerService<T>
        where T : IService
    {
        T this[string key] { get; set; }

        T CreateNew();
    }

    /// <summary>
    /// These members hide the same-named getters of IResourceManagerService. One public read-write
    /// property per name in the implementing class satisfies both declarations.
    /// </summary>
    public interface _IResourceManagerService : IResourceManagerService
    {
        IYamlStringFileResourceService YamlStringService { get; set; }
        IImageFileResourceService ImageService { get; set; }
        ISchemaFileResourceService SchemaService { get; set; }
        IPerspectiveResourceService PerspectiveService { get; set; }
        ICustomizaitonResourceService CustomizaitonService { get; set; }
        IValidationResourceService ValidationResourceService { get; set; }
        IMetaDiagramResourceService MetaDiagramService { get; set; }
        INodeOrderFileResourceService NodeOrderFileResourceService { get; set; }
        IAuxiliaryResourcesService AuxiliaryResourcesService { get; set; }
    }
}
