/*
 * Literal specification holding a string value, empty by default.
 */
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class LiteralString : LiteralSpecification
{
    public string value = "";
    public void setValue(string value)
    {
        this.value = value;
    }

}
