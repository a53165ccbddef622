/*
 * Turns a synchronous call message into scheduler requests and blocks until each one is answered.
 * As in the asynchronous variant, the constructor captures the Operation and a map of literal
 * arguments keyed by name, and Execute first posts a Begin event. Each method is then sent with
 * its own AutoResetEvent, and Execute waits on that event before sending the next, so methods run
 * strictly in turn. Because the engine runs activations on one thread, the whole sequence waits as
 * well.
 */
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine.Semantics;
using System.Collections.Generic;
using System.Threading;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class SynchCallMessageActivation : MessageActivation
    {
        public SynchCallMessageActivation(Message msg) : base(msg)
        {
            if (message.signature != null)
            {
                if (message.signature is Operation op)
                {
                    this.operation = op;
                }
                // The map is built whenever a signature exists, even one that is not an Operation;
                // later arguments with the same name overwrite earlier ones, and unnamed or
                // non-literal arguments are skipped.
                if (message.argument.Count > 0)
                {
                    inputPars = new Dictionary<string, object>();
                    foreach (var item in message.argument)
                    {
                        if (item.SyncElement == null)
                        {
                            continue;
                        }
                        if (item is LiteralBoolean lb)
                        {
                            inputPars[lb.SyncElement.name] = lb.value;
                        }
                        else if (item is LiteralInteger li)
                        {
                            inputPars[li.SyncElement.name] = li.value;
                        }
                        else if (item is LiteralReal lr)
                        {
                            inputPars[lr.SyncElement.name] = lr.value;
                        }
                        else if (item is LiteralString ls)
                        {
                            inputPars[ls.SyncElement.name] = ls.value;
                        }

                    }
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

            // Without an Operation, or with one that has no methods, Execute returns right after
            // the Begin event without blocking.
            if (operation != null && operation.method.Count > 0)
            {
                foreach (var item in operation.method)
                {
                    if (item is OpaqueBehavior ob)
                    {

                        // A fresh event for each method keeps a signal meant for one request from
                        // releasing the wait for another.
                        var waitEvent = new AutoResetEvent(false);
                        SchedulingMQ.SendMessage(this.InstanceKey, new CalculationMessageEventArg()
                        {
                            Sender = Key,
                            Context = ContextKey,
                            Message = new CalculationMessage()
                            {
                                Key = ob.getXmiId() + "_" + ob.Body,
                                CalculationMessageType = CalculationMessageType.Simulation,
                                InputParameters = inputPars,
                                WaitEvent = waitEvent
                            }
                        });

                        // WaitOne has no timeout, so if the receiver never calls Set on WaitEvent,
                        // neither Execute nor the engine's Start loop returns.
                        waitEvent.WaitOne();
                    }
                    else
                    {

                        // Methods that are not OpaqueBehavior go to the scheduler by id alone,
                        // without parameters, and are awaited the same way.
                        var waitEvent = new AutoResetEvent(false);
                        SchedulingMQ.SendMessage(this.InstanceKey, new SchedulerMessageEventArg()
                        {
                            Sender = Key,
                            Context = ContextKey,
                            Message = new SchedulerMessage()
                            {
                                Key = item.getXmiId(),
                                WaitEvent = waitEvent
                            }
                        });

                        waitEvent.WaitOne();
                    }
                }
            }
        }

        private Operation operation;
        private Dictionary<string, object>? inputPars;
    }
}
