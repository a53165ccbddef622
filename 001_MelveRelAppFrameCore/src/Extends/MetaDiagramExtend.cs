/*
 * Finds diagrams by id in a diagram list, returning the match via an out parameter or checking
 * whether its BaseType equals a given UML diagram type.
 */
using MelveRel.AppFrame.Interface;
namespace MelveRel.AppFrame.Core.Extends
{
    public static class MetaDiagramExtend
    {
        public static bool TryGetCustomDiagram(this ICurrentService service, string id,
            out MetaDiagram customDiagram)
        {
            customDiagram = service.DiagramMode.DiagramItems.Find(o => o.Id == id);
            if (customDiagram != null)
                return true;
            else
                return false;
        }

        public static bool IsGeneralizationFrom(this string diagramSchemaId, UMLDiagramType diagramType)
        {
            // Uses the singleton's current work, not a passed service; an unknown id gives false.
            var diagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.Id == diagramSchemaId);
            if (diagram != null)
            {
                return (diagram.BaseType == diagramType);
            }
            return false;
        }
    }
}
