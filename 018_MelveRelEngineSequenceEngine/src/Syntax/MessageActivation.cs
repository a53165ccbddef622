/*
 * Shared base for message activations. It holds the message, which is read-only after
 * construction, and the three keys the engine assigns after construction, which each Execute puts
 * on its outgoing events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public abstract class MessageActivation : IActivation
    {
        public Message message { get; private set; }
        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }

        public MessageActivation(Message msg)
        {
            this.message = msg;
        }
        public abstract void Execute();
    }
}
