/*
 * Literal specification with no stored value of its own.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class LiteralNull : LiteralSpecification
{

}
