/*
 * Enumerates four message kinds; an unset Message.messageKind holds complete.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public enum MessageKind
    {
        complete,
        lost,
        found,
        unknown
    }
}
