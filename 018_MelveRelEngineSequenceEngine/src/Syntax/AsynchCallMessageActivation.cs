/*
 * Turns an asynchronous call message into scheduler events without waiting for any result. The
 * constructor captures the called Operation and turns literal arguments into a parameter map keyed
 * by name. Execute posts a Begin event for the message, then one request for each method of the
 * operation. OpaqueBehavior methods go out as simulation calculations that carry the parameters,
 * and any other method goes out as a scheduler request keyed by its id.
 */
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine.Semantics;
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class AsynchCallMessageActivation : MessageActivation
    {
        /// <summary>
        /// Runs before the engine's object initializer assigns InstanceKey, ContextKey and Key, so
        /// none of them can be used here.
        /// </summary>
        public AsynchCallMessageActivation(Message msg) : base(msg)
        {
            if (message.signature!=null)
            {
                if (message.signature is Operation op)
                {
                    this.operation = op;
                }
                // Parameters are gathered whenever a signature exists, even one that is not an
                // Operation; with no arguments inputPars stays null and is sent as null.
                if (message.argument.Count > 0)
                {
                    inputPars = new Dictionary<string, object>();
                    foreach (var item in message.argument)
                    {
                        // Arguments without a SyncElement have no name to key by and are skipped,
                        // arguments of other value kinds are skipped as well, and a repeated name
                        // keeps the last value.
                        if (item.SyncElement==null)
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

            // Without an Operation, or with one that has no methods, only the Begin event is sent.
            if (operation!=null && operation.method.Count>0)
            {
                foreach (var item in operation.method)
                {
                    if (item is OpaqueBehavior ob)
                    {
                        // The key joins the behaviour's id and its Body with an underscore; for
                        // example, id B7 and body x+1 give B7_x+1.
                        SchedulingMQ.SendMessage(this.InstanceKey, new CalculationMessageEventArg()
                        {
                            Sender = Key,
                            Context = ContextKey,
                            Message = new CalculationMessage()
                            {
                                Key = ob.getXmiId() + "_" + ob.Body,
                                CalculationMessageType = CalculationMessageType.Simulation,
                                InputParameters = inputPars
                            }
                        });
                    }
                    else
                    {
                        SchedulingMQ.SendMessage(this.InstanceKey, new SchedulerMessageEventArg()
                        {
                            Sender = Key,
                            Context = ContextKey,
                            Message = new SchedulerMessage()
                            {
                                Key = item.getXmiId()
                            }
                        });
                    }
                }
            }
        }

        private Operation operation;
        private Dictionary<string, object>? inputPars;

    }
}
