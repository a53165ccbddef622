/*
 * Enumerates the three concurrency kinds an Operation records; sequential is default.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public enum CallConcurrencyKind
    {
        sequential,
        guarded,
        concurrent
    }
}
