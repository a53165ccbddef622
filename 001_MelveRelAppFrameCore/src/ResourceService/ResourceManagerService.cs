/*
 * Holds the resource services as settable properties and drives their lifecycle as one unit.
 * InitalizeService starts them in a fixed order between its own Initalizing and Initalized events,
 * and ReleaseService releases them between Releasing and Released. The null-conditional calls skip
 * services left null.
 */
using System;
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public class ResourceManagerService : ManagerService<IResourceManagerService>, _IResourceManagerService
    {
        public ResourceManagerService():base()
        {
        }
        public IYamlStringFileResourceService YamlStringService { get; set; }
        public IImageFileResourceService ImageService { get; set; }

        public ISchemaFileResourceService SchemaService { get; set; }
        public IPerspectiveResourceService PerspectiveService { get; set; }
        public ICustomizaitonResourceService CustomizaitonService { get; set; }
        public IValidationResourceService ValidationResourceService { get; set; }
        public IMetaDiagramResourceService MetaDiagramService { get; set; }
        public INodeOrderFileResourceService NodeOrderFileResourceService { get; set; }
        public IAuxiliaryResourcesService AuxiliaryResourcesService { get; set; }

        public void InitalizeService()
        {
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }
            // The YAML service starts first and the node-order service last; each service finishes
            // initializing before the next one begins.
            YamlStringService?.InitalizeService();
            ImageService?.InitalizeService();
            AuxiliaryResourcesService?.InitalizeService();
            SchemaService?.InitalizeService();
            PerspectiveService?.InitalizeService();
            CustomizaitonService?.InitalizeService();
            ValidationResourceService?.InitalizeService();
            MetaDiagramService?.InitalizeService();
            // Called without a null check, so this property must be set before InitalizeService
            // runs.
            NodeOrderFileResourceService.InitalizeService();
            if (Initalized != null)
            {
                Initalized(this, EventArgs.Empty);
            }
        }

        public void ReleaseService()
        {
            if (Releasing != null)
            {
                Releasing(this, EventArgs.Empty);
            }
            // Releases run in a different order from initialization, and each null service is
            // skipped.
            YamlStringService?.ReleaseService();
            ImageService?.ReleaseService();
            SchemaService?.ReleaseService();
            PerspectiveService?.ReleaseService();
            CustomizaitonService?.ReleaseService();
            MetaDiagramService?.ReleaseService();
            AuxiliaryResourcesService?.ReleaseService();
            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }
    }
}
