/*
 * Tagged value holding an int, zero until setValue is called.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class IntegerTaggedValue : TaggedValue
{
    public int value = 0; 

    public void setValue(int data)
    {
        value = data;
    }
}
