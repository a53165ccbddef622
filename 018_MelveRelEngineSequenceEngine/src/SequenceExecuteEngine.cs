/*
 * Runs one interaction as a scheduler job. ContextData supplies the Interaction, Build turns its
 * messages into an ordered list of activations, and Start executes them one after another on the
 * calling thread. Each activation posts its events through SchedulingMQ under the job context's
 * instance and context ids, tagged with the interaction's id as Key. Pause stops the loop only
 * after the activation in progress returns, and Continue resumes from nextIndex. After the last
 * activation Start marks the job Stopped and posts an End event.
 */
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SequenceEngine.Semantics;
using System;
using System.Collections.Generic;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SequenceEngine.Syntax;

namespace MelveRel.Engine.SequenceEngine
{
    public class SequenceExecuteEngine : IExecutionJob
    {
        /// <summary>
        /// Filled by Build in message order; when a message starts a duration rule, the rule's
        /// activation comes right after the message's own.
        /// </summary>
        private List<IActivation> activations = new List<IActivation>();
        private Interaction interaction = null;


        /// <summary>
        /// Read after each activation, so a pause takes effect only between activations; Stop
        /// leaves it unchanged.
        /// </summary>
        private bool continueRunning = true;

        /// <summary>
        /// Index of the next activation Start will run; reset to zero after a full run and by Stop.
        /// </summary>
        private int nextIndex = 0;

        /// <summary>
        /// Requires ContextData to hold an Interaction and ExecuteContext to be set first, since
        /// both are dereferenced here. Messages of other sorts get no message activation but are
        /// still checked for a rule. Activations are appended without clearing the list; Stop is
        /// what empties it.
        /// </summary>
        public bool Build()
        {
            List<Message> messages = interaction.message;
            // Sorts the interaction's own list in place, so the model's message order changes too;
            // List.Sort is unstable, so messages that share a SortIndex may run in either order.
            messages.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));


            foreach (var msg in messages)
            {
                switch (msg.messageSort)
                {
                    case MessageSort.asynchCall:
                        activations.Add(new AsynchCallMessageActivation(msg)
                        {
                            InstanceKey = ExecuteContext.InstanceId,
                            ContextKey = ExecuteContext.ContextId,
                            Key = Key
                        });
                        break;
                    case MessageSort.synchCall:
                        activations.Add(new SynchCallMessageActivation(msg)
                        {
                            InstanceKey = ExecuteContext.InstanceId,
                            ContextKey = ExecuteContext.ContextId,
                            Key = Key
                        });
                        break;
                    case MessageSort.asynchSignal:
                        activations.Add(new AsynchSignalMessageActivation(msg)
                        {
                            InstanceKey = ExecuteContext.InstanceId,
                            ContextKey = ExecuteContext.ContextId,
                            Key = Key
                        });
                        break;
                }
                // A DurationConstraint matches only when its earliest message is this one, so the
                // constraint's activation runs right after the message that starts it.
                Constraint? rule = GetMatchingRule(msg.getXmiId());

                if (rule != null)
                {
                    if (rule is DurationConstraint dur)
                    {
                        activations.Add(new DurationConstraintActivation(dur)
                        {
                            InstanceKey = ExecuteContext.InstanceId,
                            ContextKey = ExecuteContext.ContextId,
                            Key = Key
                        });
                    }
                }
            }
            RunningState = RunningStates.Prepared;
            return true;
        }

        public JobKinds JobKind => JobKinds.Script;

        public JobContext ExecuteContext { get; set; }

        public bool IsSynchronized => true;

        /// <summary>
        /// Starts at nextIndex so a paused run resumes where it left off; nextIndex is saved before
        /// the pause check so the activation that just ran is not repeated.
        /// </summary>
        public void Start()
        {
            RunningState = RunningStates.Started;
            for (int i = nextIndex; i < activations.Count; i++)
            {
                activations[i].Execute();
                nextIndex = i + 1;
                if (continueRunning==false)
                {
                    return;
                }
            }
            // Stopped and the End notice are sent only once every activation has run.
            nextIndex = 0;
            this.RunningState = RunningStates.Stopped;

            ExecuteMessageEventArg eventArg = new ExecuteMessageEventArg()
            {
                Context = ExecuteContext.ContextId,
                State = ExecuteState.End,
                Sender = Key,
            };
            // Sent with Key as sender, the same sender the message activations use on their Begin
            // events, so listeners can tie them together.
            SchedulingMQ.SendMessage(ExecuteContext.InstanceId, eventArg);

        }

        public void RunStep()
        {
        }

        /// <summary>
        /// Takes effect when Start next checks the flag, after the current activation returns; a
        /// synchronous call waiting on its handlers delays it.
        /// </summary>
        public void Pause()
        {
            continueRunning = false;
        }

        /// <summary>
        /// Continue resumes from the first activation that had not yet run before the pause.
        /// </summary>
        public void Continue()
        {
            continueRunning = true;
            // After a finished run nextIndex is already zero, so calling Continue then runs the
            // whole sequence again.
            this.Start();
        }

        /// <summary>
        /// Empties the built activations, so Start does nothing further until Build runs again;
        /// RunningState and the pause flag keep their values.
        /// </summary>
        public void Stop()
        {
            activations.Clear();
            nextIndex = 0;
        }

        public void Unsubscribe()
        {
        }

        /// <summary>
        /// Returns the first DurationConstraint in ownedRule whose start message has this id. Other
        /// constraint kinds are skipped, and a rule with no messages never matches because the
        /// null-conditional yields null. Example: with rule R1 over messages sorted 4 and 2 and
        /// rule R2 over message 9, the message with index 2 gets R1.
        /// </summary>
        private Constraint? GetMatchingRule(string msgId)
        {
            foreach (var ownedRule in interaction.ownedRule)
            {
                if (ownedRule is DurationConstraint dur)
                {
                    //获取约束的开始消息
                    Message startMessage = dur.GetStartMessage();
                    if (startMessage?.getXmiId() == msgId)
                    {
                        return dur; //返回该约束
                    }
                }
            }

            return null;
        }

        public string PreCondition { get; set; }
        public string PostCondition { get; set; }
        public object PreData { get; set; }

        public RunningStates RunningState { get; private set; }

        /// <summary>
        /// Read on every Build, so ContextData must be set before Build runs.
        /// </summary>
        public string Key => interaction.getXmiId();

        public object ContextData
        {
            get => interaction;
            // The as cast turns any value that is not an Interaction into null rather than
            // throwing.
            set => interaction = value as Interaction;
        }
    }
}
