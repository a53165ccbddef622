/*
 * Enumerates six message sorts; an unset Message.messageSort holds synchCall.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public enum MessageSort
    {
        synchCall,
        asynchCall,
        asynchSignal,
        createMessage,
        deleteMessage,
        reply
    }
}
