/*
 * Tagged value that holds a bool, false until setValue is called.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
public class BooleanTaggedValue : TaggedValue
{
    public bool value;

    public void setValue(bool bvalue)
    {
        value = bvalue;
    }
}
