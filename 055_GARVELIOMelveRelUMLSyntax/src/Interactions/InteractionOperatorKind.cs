/*
 * Twelve interaction operators valued 0 to 11 in declared order; break_ avoids the C# keyword.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public enum InteractionOperatorKind
    {
        seq,
        alt,
        opt,
        break_,
        par,
        strict,
        loop,
        critical,
        neg,
        assert,
        ignore,
        consider
    }
}
