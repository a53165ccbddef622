/*
 * Literal specification holding an int value, zero by default.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class LiteralInteger : LiteralSpecification
{
    public int value = 0;

    public void setValue(int value)
    {
        this.value = value;
    }

}
