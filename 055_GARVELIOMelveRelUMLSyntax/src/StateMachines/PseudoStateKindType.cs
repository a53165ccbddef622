/*
 * Ten pseudostate kinds valued 0 to 9 in declared order; initial is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public enum PseudoStateKindType
    {
        initial,
        deepHistory,
        shallowHistory,
        join,
        fork,
        junction,
        choice,
        entryPoint,
        exitPoint,
        terminate
    }
}
