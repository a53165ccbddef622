/*
 * Literal specification holding a float value, 0.0 by default.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class LiteralReal : LiteralSpecification
{
    public float value = 0.0f;

    public void setValue(float value)
    {
        this.value = value;
    }

}
