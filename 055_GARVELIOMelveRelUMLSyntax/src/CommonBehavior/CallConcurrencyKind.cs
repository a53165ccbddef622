/*
 * Three call concurrency modes; sequential, value 0, is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public enum CallConcurrencyKind
    {
        sequential,
        guarded,
        concurrent
    }
}
