/*
 * Tagged value holding a string, empty until setValue.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class StringTaggedValue : TaggedValue
{
    public string value = "";

    public void setValue(string str)
    {
        value = str;
    }
}
