/*
 * Literal specification holding a bool value, false by default.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLSyntax.Values;

public class LiteralBoolean : LiteralSpecification
{
    public bool value = false;

    public void setValue(bool value)
    {
        this.value = value;
    }
}
