/*
 * Asynchronously loads each resource the application needs: the schema, customization,
 * perspective, order, validation and diagram modes, images as byte arrays keyed by string, and
 * templates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveRel.AppFrame.Interface.IDAL
{
    public interface IResourceDAL
    {
        Task<SchemaModelItem> GetSchemaModelItem();
        Task<CustomizationMode> GetCustomizationMode();

        Task<PerspectiveMode> GetPerspectiveMode();
        Task<OrderMode> GetOrderMode();

        Task<ValidationMode> GetValidationMode();

        Task<DiagramMode> GetDiagramMode();

        Task<Dictionary<string, byte[]>> GetImages();

        Task<List<TemplateDescriptor>> GetTemplates();
    }
}
