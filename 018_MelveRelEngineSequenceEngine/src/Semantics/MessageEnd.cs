/*
 * Abstract named end of a message; setMessage stores the back-link, null included.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class MessageEnd : NamedElement
    {
        public Message message = null;
        public void setMessage(Message msg)
        {
            message = msg;
        }
    }
}
