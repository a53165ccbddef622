/*
 * Enumerates twelve interaction operator kinds, seq through consider; the default value, zero, is
 * seq.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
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
