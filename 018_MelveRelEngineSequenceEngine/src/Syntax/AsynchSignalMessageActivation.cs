/*
 * Turns an asynchronous signal message into events. Execute posts a Begin event for the message
 * and, when the message's signature is a Signal, a SignalMessage that names that signal with the
 * Async send type. Nothing is awaited, so the engine moves on to the next activation at once.
 */
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class AsynchSignalMessageActivation : MessageActivation
    {
        public AsynchSignalMessageActivation(Message msg) : base(msg)
        {
            if (message.signature != null)
            {
                if (message.signature is Signal sg)
                {
                    this.signal = sg;
                }
            }
        }

        public override void Execute()
        {
            SchedulingMQ.SendMessage(this.InstanceKey, new ExecuteMessageEventArg()
            {
                Sender = Key,
                Context = ContextKey,
                State = ExecuteState.Begin,
                Message = new ExecuteMessage { Id = message.getXmiId() }
            });

            // A signature of any other kind, or none at all, leaves signal null, so only the Begin
            // event is sent.
            if (signal != null)
            {
                SchedulingMQ.SendMessage(this.InstanceKey, new SignalMessageEventArg()
                {
                    Sender = Key,
                    Context = ContextKey,
                    Message = new SignalMessage()
                    {
                        Id = signal.getXmiId(),
                        Name = signal.name,
                        SendType = SignalSendType.Async
                        
                    }
                });
            }
        }

        private Signal signal;
    }
}
