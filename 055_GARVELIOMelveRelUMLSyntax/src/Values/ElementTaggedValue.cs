/*
 * Tagged value holding an Element reference, null until setValue.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Element = CommonStructure.Element;

public class ElementTaggedValue : TaggedValue
{
    public Element value = null;

    public void setValue(Element element)
    {
        value = element;
    }
}
