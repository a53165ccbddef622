/*
 * A template parameter whose parametered element is a ConnectableElement, stored without setting
 * that element's templateParameter back.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class ConnectableElementTemplateParameter : CommonStructure.TemplateParameter
    {
        public ConnectableElement parameteredElement = null;

        public void setParameteredElement(ConnectableElement element)
        {
            parameteredElement = element;
        }
    }
}
