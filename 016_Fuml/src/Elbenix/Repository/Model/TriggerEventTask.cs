/*
 * Runs one scheduled step of an activity execution: either a node activation, or a traversal of
 * one edge instance to its target node. TriggerNext consults BreakPointController before acting. A
 * node whose enabled breakpoint has the BeforeOnEntry flag stops before running, and an edge whose
 * source node's breakpoint has the AfterOnExit flag stops before traversal, unless Kind marks the
 * task as resuming past that break. Traversal evaluates a string guard by sending a calculation
 * message over SchedulingMQ and blocking until the wait event fires. It then announces the
 * transition, checks the target's entry breakpoint, and either queues the target as a VIP task
 * when the repository runs in parallel or runs it directly. Tasks compare equal by the XMI id of
 * their node or edge.
 */
using System;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;
using Fuml.Semantics.Actions;
using Fuml.Semantics.Activities;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Activities;
using Fuml.Syntax.Values;

namespace Fuml.Elbenix.Repository.Model
{
    [Serializable]
    sealed class TriggerEventTask
    {
        /// <summary>
        /// Set true on entry to TriggerNext and cleared by TriggerNode or TriggerTransition; an
        /// early return before either call leaves it true.
        /// </summary>
        public bool IsRunning { get; set; } = false;

        private readonly object obj = new object();

        public bool IsFirst { get; set; } = false;

        /// <summary>
        /// XMI id of the activity that owns the node or edge, or null when that owner is missing;
        /// used as the message sender and as a prefix for calculation and repository keys.
        /// </summary>
        public string ActivityId { get; private set; }

        public JobContext ActivityContext { get; private set; }

        public bool IsActivityNode { get; private set; }

        /// <summary>
        /// None means a normal run with breakpoint checks; BeforeOnEntry or AfterOnExit means
        /// resume past that break without checking; with any other value TriggerNext does nothing.
        /// </summary>
        public _BreakKinds Kind { get; set; } = _BreakKinds.None;

        public ActivityNodeActivation ActivityNodeActivation { get; private set; }

        public ActivityNodeActivationList ActivityNodeActivationList { get; private set; }

        public ActivityEdgeInstance ActivityEdgeInstance { get; private set; }

        //run a node
        public TriggerEventTask(ActivityNodeActivation activityNodeActivation, ActivityNodeActivationList activations, JobContext context)
        {
            ActivityContext = context;
            IsActivityNode = true;
            ActivityNodeActivation = activityNodeActivation;
            ActivityNodeActivationList = activations;
            ActivityEdgeInstance = null;
            // The null-conditional chain yields a null ActivityId instead of throwing when the
            // node has no activity.
            ActivityId = activityNodeActivation.node?.activity?.getXmiId();
            IsFirst = false;
            Kind = _BreakKinds.None;
        }

        //follow an edge to the next node
        public TriggerEventTask(ActivityEdgeInstance activityEdgeInstance, ActivityNodeActivationList activations, JobContext context)
        {
            ActivityContext = context;
            IsActivityNode = false;
            ActivityNodeActivation = null;
            ActivityNodeActivationList = activations;
            ActivityEdgeInstance = activityEdgeInstance;
            // Same null-tolerant lookup as the node constructor, through the edge's activity.
            ActivityId = activityEdgeInstance.edge?.activity?.getXmiId();
            IsFirst = false;
            Kind = _BreakKinds.None;
        }

        public void TriggerNext()
        {
            IsRunning = true;

            if (Kind == _BreakKinds.None)
            {
                if (IsActivityNode)
                {
                    string id = ActivityNodeActivation.node.getXmiId();

                    // Accept event activations never stop at an entry breakpoint and always run.
                    if (ActivityNodeActivation is AcceptEventActionActivation)
                    {
                        //Do nothing, accept event actions are not interrupted
                    }
                    else
                    {
                        BreakPoint bps = default;
                        // Stops only when an enabled breakpoint exists for this node, no entry
                        // record for the id is already held in EntryBreakPoints, and the flag test
                        // below passes; for example, a Kind of BeforeOnEntry|AfterOnExit still
                        // passes it.
                        if (BreakPointController.TryGetBreakPoint(id, out bps) && bps.Enabled && !BreakPointController.EntryBreakPoints.ContainsKey(id))
                        {
                            if ((bps.Kind & _BreakKinds.BeforeOnEntry) == _BreakKinds.BeforeOnEntry)
                            {
                                // The node is not run here; running it later takes a task with
                                // Kind set to BeforeOnEntry, which skips this check.
                                return;//interrupt
                            }
                        }
                    }

                    TriggerNode(ActivityNodeActivation, ActivityNodeActivationList);
                }
                else
                {
                    // Edges are checked against the exit breakpoint of their source node, with
                    // ExitBreakPoints in place of EntryBreakPoints.
                    string id = ActivityEdgeInstance.edge.source.getXmiId();

                    BreakPoint bps = default;
                    if (BreakPointController.TryGetBreakPoint(id, out bps) && bps.Enabled && !BreakPointController.ExitBreakPoints.ContainsKey(id))
                    {
                        if ((bps.Kind & _BreakKinds.AfterOnExit) == _BreakKinds.AfterOnExit)
                        {
                            return;//interrupt
                        }
                    }

                    TriggerTransition(ActivityEdgeInstance, ActivityNodeActivationList);
                }

            }
            else if (Kind == _BreakKinds.BeforeOnEntry)
            {
                string id = ActivityNodeActivation.node.getXmiId();
                // The entry record is dropped before the node runs; TryRemove is a no-op when the
                // id is absent.
                BreakPointController.EntryBreakPoints.TryRemove(id, out _);
                TriggerNode(ActivityNodeActivation, ActivityNodeActivationList);
            }
            else if (Kind == _BreakKinds.AfterOnExit)
            {
                string id = ActivityEdgeInstance.edge.source.getXmiId();
                // Mirror of the entry resume path: the exit record is cleared, then the edge is
                // followed.
                BreakPointController.ExitBreakPoints.TryRemove(id, out _);
                TriggerTransition(ActivityEdgeInstance, ActivityNodeActivationList);
            }
        }

        private void TriggerNode(ActivityNodeActivation activityNodeActivation, ActivityNodeActivationList activations)
        {
            // All activations receive the same shared list, which they use to locate and schedule
            // their successors.
            activityNodeActivation.AutoRun(activations);
            IsRunning = false;
        }

        private void TriggerTransition(ActivityEdgeInstance next, ActivityNodeActivationList activations)
        {
            // With no target activation nothing happens and IsRunning stays set.
            if (next.target != null)
            {
                // The Aware notification needs the edge and both of its ends; without them the
                // steps from the IsRunning reset onward still run.
                if (next.edge != null && next.edge.source != null && next.edge.target != null)
                {
                    // An edge already picked by a decision skips its guard; a false guard ends the
                    // traversal before any message is sent or the target runs.
                    if (!next.IsDecisionChosen)
                    {
                        if (!EvalCond(next.edge))
                        {
                            return;
                        }
                    }
                    string instanceId = ActivityContext.InstanceId;

                    SchedulingMQ.SendMessage(instanceId, new ExecuteMessageEventArg()
                    {
                        Context = ActivityContext.ContextId,
                        State = ExecuteState.Aware,
                        Message = new ExecuteMessage()
                        {
                            Id = next.edge.getXmiId(),
                            SourceId = next.edge.source.getXmiId(),
                            TargetId = next.edge.target.getXmiId()
                        },
                        Sender = ActivityId
                    });
                }

                // Cleared before the target's breakpoint check, so a task that stops at the
                // target's entry is no longer marked as running.
                IsRunning = false;

                string id = next.target.node.getXmiId();

                BreakPoint bps = default;
                // Returning here leaves IsRunned and running untouched and does not run the
                // target.
                if (BreakPointController.TryGetBreakPoint(id, out bps) && bps.Enabled && !BreakPointController.EntryBreakPoints.ContainsKey(id))
                {
                    if ((bps.Kind & _BreakKinds.BeforeOnEntry) == _BreakKinds.BeforeOnEntry)
                    {
                        return;//interrupt
                    }
                }

                next.IsRunned = true;
                next.running = false;

                // In parallel mode the target is queued as a new node task, not run; the
                // repository key joins ContextId and ActivityId with an underscore, so "C1" and
                // "A1" give "C1_A1". If no repository exists under that key, the target is not
                // scheduled at all.
                if (InMemoryRepositoryManage.GetInMemoryRepository(next.target.node.activity.ExecuteContext).IsParallelRunning)
                {
                    if (InMemoryRepositoryManage.GetInMemoryRepository(next.target.node.activity.ExecuteContext).TryGetActivityMemoryRepository(ActivityContext.ContextId + "_" + ActivityId, out ActivityMemoryRepository activityMemoryRepository))
                    {
                        activityMemoryRepository.PushVIPTask(new TriggerEventTask(next.target, ActivityNodeActivationList, ActivityContext));
                    }
                }
                else
                {
                    // Otherwise the target runs synchronously on the current thread.
                    next.target.AutoRun(activations);
                }
            }
        }

        /// <summary>
        /// Only a LiteralString guard with non-empty text is evaluated; a null edge, a null guard,
        /// any other ValueSpecification, or empty text yields true.
        /// </summary>
        private bool EvalCond(ActivityEdge edge)
        {
            if (edge != null && edge.guard != null)
            {
                ValueSpecification guard = edge.guard;
                LiteralString literral = guard as LiteralString;
                if (literral != null && !string.IsNullOrEmpty(literral.value))
                {
                    // Defaults to false, so a null result dictionary or a missing key makes the
                    // guard fail.
                    bool result = false;
                    System.Threading.AutoResetEvent waitEvent = new System.Threading.AutoResetEvent(false);

                    string instanceId = ActivityContext.InstanceId;

                    // The key is ActivityId, then "_", then the parsed guard text, and the
                    // callback rebuilds the same key to read its result.
                    CalculationMessageEventArg calculationMessageEventArg = new CalculationMessageEventArg()
                    {
                        Sender = ActivityId,
                        Context = ActivityContext.ContextId,
                        Message = new CalculationMessage()
                        {
                            Key = ActivityId + "_" + CollaborationScriptContent.Parsing(literral.value),

                            WaitEvent = waitEvent,
                            CallBack = (resultDictionary) =>
                            {
                                if (resultDictionary != null)
                                {
                                    if (resultDictionary.TryGetValue(ActivityId + "_" + CollaborationScriptContent.Parsing(literral.value), out object obj))
                                    {
                                        // The stored value must be a boxed bool; any other type
                                        // makes this cast throw inside the callback.
                                        result = (bool)obj;
                                    }
                                }
                            },
                            CalculationMessageType = CalculationMessageType.Aware,
                            IsStateMachineOrActivity = true
                        },
                    };

                    SchedulingMQ.SendMessage(instanceId, calculationMessageEventArg);

                    // Blocks this thread until the WaitEvent carried in the message is signalled,
                    // so result is read only after the callback has had its chance to set it.
                    waitEvent.WaitOne();

                    return result;
                }
            }
            return true;
        }

        /// <summary>
        /// A node task never equals an edge task. Node tasks match by node XMI id, except that two
        /// accept event tasks for the same node never match, so they are never treated as
        /// duplicates. Edge tasks match by edge XMI id.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is TriggerEventTask task)
            {
                if (IsActivityNode == task.IsActivityNode)
                {
                    if (IsActivityNode)
                    {
                        var isEqual = ActivityNodeActivation.node.getXmiId().Equals(task.ActivityNodeActivation.node.getXmiId());
                        if (isEqual && ActivityNodeActivation is AcceptEventActionActivation && task.ActivityNodeActivation is AcceptEventActionActivation)
                        {
                            isEqual = false;
                        }
                        return isEqual;
                    }
                    else
                    {
                        return ActivityEdgeInstance.edge.getXmiId().Equals(task.ActivityEdgeInstance.edge.getXmiId());
                    }
                }
                return false;           
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
