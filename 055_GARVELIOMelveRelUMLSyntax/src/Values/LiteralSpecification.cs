/*
 * Abstract base for the literal value types; it adds no members.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLSyntax.Values;

public abstract class LiteralSpecification : ValueSpecification
{

}
