/*
 * Groups the read-only resource services, one per resource kind: YAML serialization, images,
 * schemas, perspectives, customizations, validation, meta diagrams, node order and auxiliary
 * projects.
 */
using MelveRel.AppFrame.Interface.IDAL;

namespace MelveRel.AppFrame.Interface
{
    public interface IResourceManagerService : IService
    {
        /// <summary>
        /// _IResourceManagerService redeclares each of these properties with a setter, using the
        /// same name and type, so any change here must be matched there.
        /// </summary>
        IYamlStringFileResourceService YamlStringService { get; }
        IImageFileResourceService ImageService { get; }
        ISchemaFileResourceService SchemaService { get; }
        IPerspectiveResourceService PerspectiveService { get; }
        ICustomizaitonResourceService CustomizaitonService { get; }
        IValidationResourceService  ValidationResourceService { get; }
        IMetaDiagramResourceService MetaDiagramService { get; }
        INodeOrderFileResourceService NodeOrderFileResourceService { get; }
        IAuxiliaryResourcesService AuxiliaryResourcesService { get; }


    }
}
