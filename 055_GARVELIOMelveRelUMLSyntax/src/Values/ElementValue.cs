/*
 * Value specification wrapping one Element; the field has no initializer, so it starts null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Element = CommonStructure.Element;
public class ElementValue : ValueSpecification
{
    public Element element;

    public void setElement(Element ele)
    {
        element = ele;
    }
}
