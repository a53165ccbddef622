/*
 * Literal specification holding an UnlimitedNatural, initialized to a new instance rather than
 * null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Additional;

public class LiteralUnlimitedNatural : LiteralSpecification
{
    public UnlimitedNatural value = new UnlimitedNatural();

    public void setValue(UnlimitedNatural value)
    {
        this.value = value;
    }
}
