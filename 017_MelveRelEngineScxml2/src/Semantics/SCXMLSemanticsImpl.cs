/*
 * Drives a hierarchical state machine through its steps: the first step, one step per external
 * event, the chains of eventless and internal-event microsteps in between, and the exit of every
 * active state once the machine stops. Each Step object collects the selected transitions, the
 * exit and entry sets, the states entered by default and the recorded history. BuildStep fills
 * these, and ExitState and EnterState then handle one state per recursive call. Between calls, a
 * breakpoint pause or a pending state can park a StepRecond on the executor's Steps or
 * PendingSteps queue, and the RunStep_* methods later resume from it. The executor's pause flags,
 * the breakpoint controller's registries and the instance's configuration are shared by all of
 * these paths. Errors in executable content become "error.execution" internal events.
 */
using MelveRel.Engine.Scxml2.Env;
using static MelveRel.Engine.Scxml2.Env.LogUtils;
using MelveRel.Engine.Scxml2.Invoke;
using MelveRel.Engine.Scxml2.Model;
using Parallel = MelveRel.Engine.Scxml2.Model.Parallel;
using MelveRel.Engine.Scxml2.SystemVariables;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace MelveRel.Engine.Scxml2.Semantics
{

    /// <summary>
    /// Holds no per-machine state apart from the temp flag; everything else comes through the
    /// SCXMLExecutionContext passed to each call. One instance is shared by every StepRecond it
    /// creates, because each record is built with this as its semantics.
    /// </summary>
    public class SCXMLSemanticsImpl : ISCXMLSemantics
    {

        /// <summary>
        /// Set while MacroStep runs its microstep loop and cleared when MacroStep returns. While it
        /// is set, NextStep runs only the microstep for an event and skips starting a second
        /// MacroStep on top of the running one.
        /// </summary>
        private bool temp = false;

        /// <summary>
        /// Takes effect only once the context is no longer running. Each active state runs its
        /// onexit content, cancels its invokers and fires the exit notification, in descending
        /// Order. Delayed sends issued from a state's onentry are then cancelled.
        /// </summary>
        public void FinalStep(SCXMLExecutionContext exctx)
        {
            if (!exctx.IsRunning())
            {
                // Exit active states in (reverse) document order
                var states = new List<EnterableState>(exctx.ScInstance.StateConfiguration.ActiveStates);
                // Sorting by descending Order exits deeper, later-declared states before their
                // ancestors. For example, Orders 1, 2 and 3 are exited in the order 3, 2, 1.
                states.Sort(delegate (EnterableState a, EnterableState b) { return b.Order.CompareTo(a.Order); });
                foreach (EnterableState es in states)
                {
                    foreach (OnExit onexit in es.OnExits)
                    {
                        ExecuteContent(exctx, onexit);
                    }
                    if (es is TransitionalState)
                    {
                        foreach (Model.Invoke invoke in ((TransitionalState)es).GetInvokes())
                        {
                            exctx.CancelInvoker(invoke);
                        }
                    }
                    exctx.GetNotificationRegistry()?.FireOnExit(exctx.StateMachine, es);
                    // A parentless Final is not removed from the active configuration. Its done
                    // data is stored as the platform variable "finalDoneData" and, when a parent
                    // processor is attached, it is also sent up as done.invoke.<invokeId>.
                    if (es is Final && es.Parent == null)
                    {
                        // Exiting state machine
                        Object data = ((Final)es).ProcessDoneData(exctx);
                        exctx.ScInstance.GetGlobalContext().GetSystemContext().GetPlatformVariables()["finalDoneData"] = data;
                        if (exctx.GetSCXMLExecutor().ParentSCXMLIOProcessor != null)
                        {
                            ParentSCXMLIOProcessor io = exctx.GetSCXMLExecutor().ParentSCXMLIOProcessor;
                            // Closing the processor right after AddEvent means a second FinalStep
                            // on the same processor sends no second done event.
                            if (!io.IsClosed)
                            {
                                io.AddEvent(new EventBuilder("done.invoke." + io.InvokeId, 3).GetEventBuilderByInvokeId(io.InvokeId).GetEventBuilderByData(data).Build());
                                io.Close();
                            }
                        }
                    }
                    else
                    {
                        // Every state other than a top-level Final leaves the configuration here,
                        // before its timers are cancelled.
                        exctx.ScInstance.StateConfiguration.ExitActiveState(es);
                        // Cancel timers - IF state exit is document-order dependent this will fail
                        foreach (OnEntry onentry in es.OnEntries)
                        {
                            foreach (ScAction action in onentry.ScActions)
                            {
                                // A send is cancelled only if it has an Id and either a Delay, a
                                // DelayExpr or the type "Changing". Sends without an Id cannot be
                                // addressed by the dispatcher and are left alone.
                                if (action is Send send && !string.IsNullOrEmpty(send.Id) && ((!string.IsNullOrEmpty(send.Delay) || !string.IsNullOrEmpty(send.DelayExpr)) || send.Type.Equals("Changing")))
                                    exctx.GetEventDispatcher().Cancel(send.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the context must be started before the global script runs, and the
        /// script must run before the initial transition so that its variables exist when the first
        /// states are entered.
        /// </summary>
        public void FirstStep(SCXMLExecutionContext exctx)
        {
            exctx.Start();
            ExecuteGlobalScript(exctx);

            var statesToInvoke = new List<TransitionalState>();
            var step = new Step(null);

            // Without an initial transition the step carries no transitions. BuildStep then yields
            // empty exit and entry sets, and nothing is entered.
            if (exctx.StateMachine != null && exctx.StateMachine.InitialTransition != null)
                step.TransitSimpleTransitions.Add(exctx.StateMachine.InitialTransition);

            MicroStep(exctx, step, statesToInvoke);
            // A pause raised by a breakpoint during the first microstep leaves MacroStep to the
            // StepRecond queued by ExitState or EnterState.
            if (exctx.IsRunning() && !exctx.GetSCXMLExecutor().IsPause)
            {
                MacroStep(exctx, statesToInvoke);
            }
            if (!exctx.IsRunning())
            {
                FinalStep(exctx);
            }
            else if (exctx.StateMachine.GetChildren().Count == 0)
            {
                // Reached only while the machine is still running; a machine with no child states
                // notifies close with a null argument.
                exctx.GetNotificationRegistry().FireOnClose(null);
            }
        }

        public void Initialize(SCXMLExecutionContext exctx, Dictionary<String, Object> data)
        {
            exctx.Initialize(data);
        }

        /// <summary>
        /// Walks each state's Parent chain to build a map from parent to its distinct represented
        /// children, plus the set of topmost ancestors. For example, [A1, A2] under a non-parallel
        /// A gives A two children and is illegal. A Parallel P with three children of which only
        /// two are represented is also illegal.
        /// </summary>
        public bool IsLegalConfiguration(List<EnterableState> states, IErrorReporter errorReporter)
        {
            var legalConfiguration = true;
            var parentCount = new Dictionary<EnterableState, List<EnterableState>>();
            var topLevel = new List<EnterableState>();
            for (var i = 0; i < states.Count; i++)
            {
                var child = states[i];
                EnterableState parent;
                while ((parent = child.Parent) != null)
                {
                    if (!parentCount.ContainsKey(parent))
                    {
                        parentCount.Add(parent, new List<EnterableState>());
                    }
                    var children = parentCount[parent];
                    // Two listed states that share ancestors would otherwise count the same child
                    // twice, and a single OR path would then look like two active children.
                    if (!children.Contains(child))
                        children.Add(child);
                    child = parent;
                }
                if (!topLevel.Contains(child))
                    topLevel.Add(child);
            }
            // When more than one topmost ancestor is present, only that error is reported and the
            // per-parent checks are skipped.
            if (topLevel.Count > 1)
            {
                errorReporter.OnError("ILLEGAL_CONFIG", "Multiple top-level OR states active!", topLevel);
                legalConfiguration = false;
            }
            else
            {
                foreach (var parentEntry in parentCount)
                {
                    var parent = parentEntry.Key;
                    var children = parentEntry.Value;
                    if (parent is Parallel p)
                    {
                        if (children.Count < p.GetChildren().Count)
                        {
                            errorReporter.OnError("ILLEGAL_CONFIG", "Not all AND states active for parallel " + p.Id, parentEntry);
                            legalConfiguration = false;
                        }
                    }
                    else
                    {
                        if (children.Count > 1)
                        {
                            errorReporter.OnError("ILLEGAL_CONFIG", "Multiple OR states active for state " + parent.Id, parentEntry);
                            legalConfiguration = false;
                        }
                    }
                    children.Clear();
                }
            }
            topLevel.Clear();
            parentCount.Clear();
            return legalConfiguration;
        }

        /// <summary>
        /// Does nothing when not running. A cancel event stops the machine, and FinalStep then runs
        /// at the end of the same call. Any other event sets _event, goes through the invoke
        /// handling and may start a microstep and a macrostep.
        /// </summary>
        public void NextStep(SCXMLExecutionContext exctx, TriggerEvent @event)
        {
            if (!exctx.IsRunning())
            {
                return;
            }

            if (IsCancelEvent(@event))
            {
                exctx.Stop();
            }
            else
            {
                // _event must be set before ProcessInvokes and SelectTransitions, because finalize
                // content and cond expressions read it.
                SetSystemEventVariable(exctx.ScInstance, @event, false);
                ProcessInvokes(exctx, @event);

                var step = new Step(@event);

                SelectTransitions(exctx, step);

                // transition pending
                if (step.TransitSimpleTransitions.Count > 0)
                {
                    var statesToInvoke = new List<TransitionalState>();

                    MicroStep(exctx, step, statesToInvoke);
                    if (exctx.IsRunning() && !exctx.GetSCXMLExecutor().IsPause)
                    {
                        if (!temp)
                            // macro step is combined
                            MacroStep(exctx, statesToInvoke);
                    }
                }
            }
            if (!exctx.IsRunning())
            {
                FinalStep(exctx);
            }
        }

        /// <summary>
        /// Returns the same object with no normalization.
        /// </summary>
        public SCXML NormalizeStateMachine(SCXML input, IErrorReporter errorReporter)
        {
            return input;
        }

        /// <summary>
        /// Only SCXMLExpressionException is caught: it queues error.execution and is reported
        /// against the whole state machine. Other exceptions from the script reach the caller.
        /// </summary>
        public void ExecuteGlobalScript(SCXMLExecutionContext exctx)
        {
            Script script = exctx.StateMachine.GlobalScript;
            if (script != null)
            {
                try
                {
                    script.Execute(exctx.ScActionExecutionContext);
                }
                catch (SCXMLExpressionException See)
                {
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("error.execution", 5).Build());
                    exctx.GetErrorReporter().OnError("EXPRESSION_ERROR", See.Message, exctx.StateMachine);
                }
            }
        }

        /// <summary>
        /// Runs one transition set: build, exit, transition content, enter. Each phase can stop
        /// early and leave the rest to a StepRecond that is resumed later. Every exception,
        /// including the ModelException thrown by BuildStep for an illegal configuration, is
        /// written to the console and swallowed. The configuration is then left as it stood before
        /// the phase that failed.
        /// </summary>
        public void MicroStep(SCXMLExecutionContext exctx, Step step, List<TransitionalState> statesToInvoke)
        {
            try
            {
                BuildStep(exctx, step);

                // Looks for the first composite State or Parallel in the exit set, skipping
                // wrappers whose Id starts with "VirtualState@@".
                var enterableState = step.ExitStates.Find(x => ((x as State != null && ((State)x).IsComposite) || x is Parallel) && !x.Id.StartsWith("VirtualState@@"));
                if (enterableState != null)
                {
                    // For an eventless step, leaving such a compound state is allowed only when
                    // IsInFinalState judges it finished against the current status. Otherwise the
                    // microstep is dropped before anything is exited.
                    if (step.Event == null && !IsInFinalState(enterableState, exctx.ScInstance.CurrentStatus.GetStates(), step))
                    {
                        return;
                    }
                }

                // A pending entry target defers the whole step. The record carries no state and a
                // fresh invoke list, so RunStep_OnExit skips its exit block when it replays the
                // record.
                if (step.EntryStates.Find(x => x.IsPending) != null)
                {
                    exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, new List<TransitionalState>(), step, null, SCXMLExecutor.NextKinds.OnExit));
                    return;
                }

                // Exit states.
                if (!ExitState(exctx, step, statesToInvoke, null))
                {
                    return;
                }
                // Execute transition content
                ExecuteTransitionContent(exctx, step);

                // Exits have run and transition content has executed, but entry is deferred to an
                // OnEntry record while some exiting state is still pending.
                if (step.ExitStates.Find(x => x.IsPending) != null)
                {
                    exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step, null, SCXMLExecutor.NextKinds.OnEntry));
                    return;
                }

                // Enter states.
                if (EnterState(exctx, step, statesToInvoke, null))
                {
                    // The intermediate sets are cleared only after entry has run through to the
                    // last state; a parked step keeps them for its resumption.
                    step.ClearIntermediateState();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Fills the step's exit set, history records and entry set, then checks the configuration
        /// that would result. An illegal result throws before any state is touched.
        /// </summary>
        public void BuildStep(SCXMLExecutionContext exctx, Step step)
        {
            step.ClearIntermediateState();
            if (exctx.ScInstance.StateConfiguration.ActiveStates.Count > 0)
            {
                // Compute the set of states to exit
                ComputeExitSet(step, exctx.ScInstance.StateConfiguration);
            }
            // Compute the set of states to entry
            ComputeEntrySet(exctx, step);

            // Compute the next configuration.
            var nextState = step.EntryStates;
            // With nothing to exit, the next configuration is just the entry set. Otherwise it is
            // the current States minus the exits plus the entries; for example, [A, B] with exit
            // [B] and entry [C] gives [A, C].
            if (step.ExitStates.Count > 0)
            {
                nextState = new List<EnterableState>(exctx.ScInstance.StateConfiguration.States);
                foreach (EnterableState exit in step.ExitStates)
                {
                    nextState.Remove(exit);
                }
                nextState.AddRange(step.EntryStates);
            }
            // Check for validity of resulting state configuration
            if (exctx.IsCheckLegalConfiguration && !IsLegalConfiguration(nextState, exctx.GetErrorReporter()))
            {
                throw new ModelException("Illegal state machine configuration!");
            }
        }

        /// <summary>
        /// Resumes a parked entry at the recorded state, or at the first entry state when none is
        /// recorded. MacroStep follows only if entry completes while the machine is running and not
        /// paused.
        /// </summary>
        internal void RunStep_OnEntry(SCXMLExecutor.StepRecond step)
        {
            try
            {
                if (EnterState(step.Exctx, step.Step, step.StatesToInvoke, step.Es))
                {
                    if (step.Exctx.IsRunning() && !step.Exctx.GetSCXMLExecutor().IsPause)
                    {
                        MacroStep(step.Exctx, step.StatesToInvoke);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Resumes a parked exit. The recorded state counts as already handled, so exiting
        /// continues with the next state in descending Order. Transition content then runs, even
        /// when the recorded state was the last one.
        /// </summary>
        internal void RunStep_OnExit(SCXMLExecutor.StepRecond step)
        {
            try
            {
                // With no recorded state the exit block and the transition content are both
                // skipped, and control goes straight to the pending check and entry.
                if (step.Es != null && step.Step.ExitStates != null && step.Step.ExitStates.Count > 0)
                {
                    List<EnterableState> exitStates = new List<EnterableState>(step.Step.ExitStates.Distinct());
                    exitStates.Sort(delegate (EnterableState a, EnterableState b) { return b.Order.CompareTo(a.Order); });
                    int sei = exitStates.IndexOf(step.Es);
                    if (sei >= 0 && sei < exitStates.Count - 1)
                        if (!ExitState(step.Exctx, step.Step, step.StatesToInvoke, exitStates[sei + 1])) return;
                    // Execute transition content
                    ExecuteTransitionContent(step.Exctx, step.Step);
                }
                // If any exiting state is still pending, a new OnExit record with no state is
                // queued. Its replay therefore skips the exit phase and retries entry.
                if (step.Step.ExitStates.Find(x => x.IsPending) != null)
                {
                    step.Exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, step.Exctx, step.StatesToInvoke, step.Step, null, SCXMLExecutor.NextKinds.OnExit));
                    return;
                }
                // Enter states.
                if (EnterState(step.Exctx, step.Step, step.StatesToInvoke, null))
                {
                    if (step.Exctx.IsRunning() && !step.Exctx.GetSCXMLExecutor().IsPause)
                    {
                        // Unlike MicroStep, this path starts the collected invokes itself before
                        // MacroStep, then clears the list so MacroStep cannot start them a second
                        // time.
                        InitiateInvokes(step.Exctx, step.StatesToInvoke);
                        step.StatesToInvoke.Clear();
                        MacroStep(step.Exctx, step.StatesToInvoke);
                    }
                    step.Step.ClearIntermediateState();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Runs one action that ExecuteContent deferred because its grandparent was pending. It
        /// then sends the transition notifications that ExecuteContent skipped for that executable.
        /// </summary>
        internal void RunStep_OnScAction(SCXMLExecutor.StepRecond step)
        {
            try
            {
                step.ScAction.Execute(step.Exctx.ScActionExecutionContext);
                if (step.Exec is Transition t)
                {
                    // A targetless transition is reported with its own source state as the target.
                    if (t.Targets == null || t.Targets.Count == 0)
                    {
                        NotifyOnTransition(step.Exctx, t, t.Parent);
                    }
                    else
                    {
                        foreach (TransitionTarget target in t.Targets)
                        {
                            NotifyOnTransition(step.Exctx, t, target);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The inner loop takes one microstep per pass, either eventless or driven by an internal
        /// event, and sleeps between passes. The outer loop starts the collected invokes after each
        /// round and repeats only while internal events remain and nothing is paused or pending.
        /// </summary>
        public void MacroStep(SCXMLExecutionContext exctx, List<TransitionalState> statesToInvoke)
        {
            do
            {
                bool suspendNext = false;
                do
                {
                    temp = true;
                    var step = new Step(null);
                    SelectTransitions(exctx, step);

                    // Transitions whose source's parent is pending cannot run now. Each one gets
                    // its own deferred step: a fresh selection with every pending-owned transition
                    // removed, plus that one transition, queued as an OnEntry record.
                    var s = step.TransitSimpleTransitions.FindAll(x => x.Parent.Parent != null && x.Parent.Parent.IsPending);
                    if (s != null && s.Count > 0)
                    {
                        foreach (var item in s)
                        {
                            var step1 = new Step(null);
                            SelectTransitions(exctx, step1);
                            step1.TransitSimpleTransitions.RemoveAll(x => x.Parent.Parent != null && x.Parent.Parent.IsPending);
                            step1.TransitSimpleTransitions.Add(item);
                            exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step1, null, SCXMLExecutor.NextKinds.OnEntry));
                        }
                        // When every selected transition was deferred, the method returns at once.
                        // Invokes are not started on this path, and the flag is cleared because
                        // the normal exit is bypassed.
                        if (s.Count == step.TransitSimpleTransitions.Count) { temp = false; return; }
                        step.TransitSimpleTransitions.RemoveAll(x => x.Parent.Parent != null && x.Parent.Parent.IsPending);
                    }
                    // No eventless transition remains, so the next internal event is taken. Its
                    // transitions are selected into a new step with _event marked as internal.
                    if (step.TransitSimpleTransitions.Count == 0)
                    {
                        var @event = exctx.NextInternalEvent();
                        if (@event != null)
                        {
                            if (IsCancelEvent(@event))
                            {
                                exctx.Stop();
                            }
                            else
                            {
                                SetSystemEventVariable(exctx.ScInstance, @event, true);
                                step = new Step(@event);
                                SelectTransitions(exctx, step);
                            }
                        }
                        else
                        {
                            // An empty internal queue with no eventless transitions ends the
                            // microstep loop.
                            suspendNext = true;
                        }
                    }
                    else
                    {
                        // Only the first selected transition's source is checked; if any of its
                        // ancestors has left the active set, the loop is suspended and no
                        // microstep is taken.
                        if (CheckActivated(step.TransitSimpleTransitions[0].Parent, exctx.ScInstance.StateConfiguration.ActiveStates))
                        {
                            MicroStep(exctx, step, statesToInvoke);
                        }
                        else suspendNext = true;
                    }

                    // Each microstep is followed by a pause of the executor's StepMilliseconds on
                    // the calling thread, which spaces out successive transitions.
                    Thread.Sleep(exctx.GetSCXMLExecutor().StepMilliseconds);
                }
                while (exctx.IsRunning() && !exctx.GetSCXMLExecutor().IsPause && !suspendNext); // Microstep looping

                // Invokes start once per macrostep, after the microsteps have settled. The list is
                // then cleared, so a later round does not start the same invokes again.
                if (exctx.IsRunning() && statesToInvoke.Count > 0)
                {
                    InitiateInvokes(exctx, statesToInvoke);
                    statesToInvoke.Clear();
                }

            } // Macrostep looping
            // Another macrostep starts only if the machine is running and not paused, no current
            // state is pending, no step is waiting in PendingSteps, and internal events are still
            // queued.
            while (exctx.IsRunning() && !exctx.GetSCXMLExecutor().IsPause &&
                exctx.ScInstance.CurrentStatus.GetStates().Find(x => x.IsPending) == null &&
                exctx.GetSCXMLExecutor().PendingSteps.IsEmpty && exctx.HasPendingInternalEvent());

            temp = false;
        }

        /// <summary>
        /// True when every proper ancestor of the state is in the active list; the state itself is
        /// not checked. For C under B under root A, both B and A must be active.
        /// </summary>
        private bool CheckActivated(EnterableState state, List<EnterableState> activeStates)
        {
            if (state.Parent == null)
                return true;
            if (!activeStates.Contains(state.Parent))
                return false;
            return CheckActivated(state.Parent, activeStates);
        }

        /// <summary>
        /// Takes the union of the exit sets of all selected transitions, deduplicated. It then
        /// records history for the exiting states before anything leaves the configuration, so the
        /// records still see the old configuration.
        /// </summary>
        public void ComputeExitSet(Step step, StateConfiguration stateConfiguration)
        {
            if (stateConfiguration.ActiveStates.Count > 0)
            {
                var exitSet = new List<EnterableState>();
                foreach (SimpleTransition transition in step.TransitSimpleTransitions)
                {
                    ComputeExitSet(transition, exitSet, stateConfiguration.ActiveStates);
                }
                step.ExitStates.AddRange(exitSet.Distinct());
                // Check for history
                RecordHistory(step, stateConfiguration.States, stateConfiguration.ActiveStates);
            }
        }

        /// <summary>
        /// A targetless transition exits nothing. With no domain every active state is exited;
        /// otherwise the active states for which IsDescendantOf(domain) holds are exited.
        /// </summary>
        public void ComputeExitSet(SimpleTransition transition, List<EnterableState> exitSet, List<EnterableState> activeStates)
        {
            if (transition.Targets.Count > 0)
            {
                TransitionalState domain = transition.TransitionDomain;
                if (domain == null)
                {
                    lock (exitSet)
                    {
                        exitSet.AddRange(activeStates);
                    }
                }
                else
                {
                    foreach (EnterableState state in activeStates)
                    {
                        if (state.IsDescendantOf(domain))
                        {
                            exitSet.Add(state);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each exiting state that has history children, computes the configuration to restore
        /// and stores it per History in the step. ExitState later saves it on the instance, and
        /// history entry in the same step reads it first.
        /// </summary>
        public void RecordHistory(Step step, List<EnterableState> atomicStates, List<EnterableState> activeStates)
        {
            foreach (EnterableState es in step.ExitStates)
            {
                if (es is TransitionalState ts && ts.HasHistory())
                {
                    List<EnterableState> hstr = null;
                    List<EnterableState> chld = null;
                    foreach (History hs in ts.GetHistory())
                    {
                        // A deep history stores every state in the given list that descends from
                        // the exiting state. The list is built once and shared by all deep
                        // histories of that state.
                        if (hs.IsDeep)
                        {
                            if (chld == null)
                            {
                                chld = new List<EnterableState>();
                                foreach (EnterableState ch in atomicStates)
                                {
                                    if (ch.IsDescendantOf(es))
                                    {
                                        chld.Add(ch);
                                    }
                                }
                            }
                            step.NewHistoryTransitions[hs] = chld;
                        }
                        else
                        {
                            if (hstr == null)
                            {
                                // A shallow history keeps only the direct children whose Id
                                // matches an active state. Matching is by Id, not by reference.
                                hstr = new List<EnterableState>(ts.GetChildren());
                                var a1 = hstr.FindAll(x => activeStates.Exists(y => y.Id == x.Id));
                                hstr.Clear();
                                if (a1 != null)
                                    hstr.AddRange(a1);
                            }
                            step.NewHistoryTransitions[hs] = hstr;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Type 1 is the only value treated as cancel; NextStep and MacroStep stop the machine on
        /// it instead of processing it.
        /// </summary>
        public bool IsCancelEvent(TriggerEvent @event)
        {
            return @event.Type == 1;
        }

        /// <summary>
        /// Builds the _event system variable. Its origin type is "internal" or "external" from the
        /// flag, except that types 5 and 2, which this class uses for error.execution and for state
        /// entry, exit and done events, are labelled "platform". A null event sets _event to null.
        /// </summary>
        public void SetSystemEventVariable(SCInstance scInstance, TriggerEvent @event, bool isInternal)
        {
            IContext ctx = scInstance.GetSystemContext();
            EventVariable ev = null;
            if (@event != null)
            {
                var orgnType = isInternal ? "internal" : "external";
                switch (@event.Type)
                {
                    case 5:
                    case 2:
                        orgnType = "platform"; break;
                    default: break;
                }
                ev = new EventVariable(@event.Name, orgnType, @event.SendId, @event.Origin, @event.OriginType, @event.InvokeId, @event.Data);
            }
            ctx.SetLocal("_event", ev);
        }

        /// <summary>
        /// For each active invoke, runs its finalize content and may forward the event to its
        /// invoker. InvokeIds pairs each invoke (Key) with its id (Value).
        /// </summary>
        public void ProcessInvokes(SCXMLExecutionContext exctx, TriggerEvent @event)
        {
            foreach (var item in exctx.InvokeIds)
            {
                // An event with no name, or with an InvokeId, reaches only the invoke whose id
                // equals that InvokeId. A named event without one reaches every invoke; for
                // example, "tick" with no InvokeId reaches all entries.
                if ((string.IsNullOrEmpty(@event.Name) || !string.IsNullOrEmpty(@event.InvokeId)) && !item.Value.Equals(@event.InvokeId)) continue;

                var invoke = item.Key;

                // before invoke available check finalize
                if (invoke.Finalize is Finalize fz)
                {
                    // Finalize runs only when it has at least one action, and it runs before any
                    // forwarding.
                    if (fz.ScActions != null && fz.ScActions.Length > 0)
                    {
                        ExecuteContent(exctx, fz);
                    }
                }

                // Auto-forwarding passes on every event except the invoke's own done events. For
                // id "i1", "done.invoke.i1" and "done.invoke.i1.x" are held back, but
                // "done.invoke.i10" is forwarded.
                if (item.Key.IsAutoForward && !@event.Name.Equals("done.invoke." + item.Value) && !@event.Name.StartsWith("done.invoke." + item.Value + "."))
                    // Autoforwarded events.
                    try
                    {
                        exctx.GetInvoker(item.Key).ParentEvent(@event);
                    }
                    catch (InvokerException See)
                    {
                        AppLog.Error(See.Message, See);
                    }
            }
        }

        /// <summary>
        /// Runs the actions of one executable in order. An action whose grandparent is pending is
        /// queued as an OnScAction record instead of running. Every path that returns yields true;
        /// exceptions other than the two caught here reach the caller. An exception also skips the
        /// remaining actions of this executable.
        /// </summary>
        public bool ExecuteContent(SCXMLExecutionContext exctx, Executable exec)
        {
            try
            {
                bool b = true;

                foreach (var sa in exec.ScActions)
                {
                    if (sa.Parent.Parent.IsPending)
                    {
                        exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, exec, sa, SCXMLExecutor.NextKinds.OnScAction));
                        b = false;
                    }
                    else sa.Execute(exctx.ScActionExecutionContext);
                }
                // When any action was deferred, transition notifications are left to
                // RunStep_OnScAction, which sends them after the deferred action runs.
                if (!b) return true;
            }
            catch (SCXMLExpressionException See)
            {
                exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("error.execution", 5).Build());
                exctx.GetErrorReporter().OnError("EXPRESSION_ERROR", See.Message, exec);
            }
            catch (ScActionExecutionError See)
            {
                // An action error that has already raised its own event does not queue a second
                // error.execution, and an empty message is not reported.
                if (!See.IsEventRaised)
                {
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("error.execution", 5).Build());
                }
                if (!string.IsNullOrEmpty(See.Message))
                {
                    exctx.GetErrorReporter().OnError("EXECUTION_ERROR", See.Message, exec);
                }
            }
            if (exec is Transition t)
            {
                if (t.Targets == null || t.Targets.Count == 0)
                {
                    NotifyOnTransition(exctx, t, t.Parent);
                }
                else
                {
                    foreach (TransitionTarget target in t.Targets)
                    {
                        NotifyOnTransition(exctx, t, target);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Exits one state per call, in descending Order, then recurses to the next. A null es
        /// starts with the deepest state. A false result means a record was parked on Steps or
        /// PendingSteps and the remaining exits must wait for it.
        /// </summary>
        public bool ExitState(SCXMLExecutionContext exctx, Step step, List<TransitionalState> statesToInvoke, EnterableState es)
        {
            if ((step.ExitStates == null || step.ExitStates.Count == 0) && es == null)
                return true;
            else if (step.ExitStates.Find(x => x.IsPending) != null && es != null)
            {
                exctx.GetSCXMLExecutor().Steps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step, es, SCXMLExecutor.NextKinds.OnExit));
                return false;
            }

            var exitStates = new List<EnterableState>(step.ExitStates.Distinct());
            // Descending Order exits children first. For exits with Orders 1, 2 and 3, a null es
            // starts at Order 3 and the recursion then takes Order 2 and Order 1.
            exitStates.Sort(delegate (EnterableState a, EnterableState b) { return b.Order.CompareTo(a.Order); });
            int idx = -1;
            if (es == null)
            {
                es = exitStates[0];
                idx = 0;
            }
            else
            {
                idx = exitStates.IndexOf(es);
            }

            // Cancel timers - IF state exit is document-order dependent this will fail
            foreach (OnEntry onentry in es.OnEntries)
            {
                foreach (ScAction action in onentry.ScActions)
                {
                    if (action is Send send && !string.IsNullOrEmpty(send.Id) && ((!string.IsNullOrEmpty(send.Delay) || !string.IsNullOrEmpty(send.DelayExpr)) || send.Type.Equals("Changing")))
                        exctx.GetEventDispatcher().Cancel(send.Id);
                    else if (action is SendAsyn async && !string.IsNullOrEmpty(async.Id) && ((!string.IsNullOrEmpty(async.Delay) || !string.IsNullOrEmpty(async.DelayExpr)) || async.Type.Equals("Changing")))
                        exctx.GetEventDispatcher().Cancel(async.Id);
                }
            }

            // The step must hold a record for every History of es, which ComputeExitSet guarantees
            // through RecordHistory. The indexer throws for a missing one.
            if (es is TransitionalState ts && ts.HasHistory())
            {
                foreach (History hs in ts.GetHistory())
                {
                    exctx.ScInstance.SetLastConfiguration(hs, step.NewHistoryTransitions[hs]);
                }
            }
            bool eventFired = false;
            foreach (var onexit in es.OnExits)
            {
                if (!ExecuteContent(exctx, onexit))
                    return false;
                // Even when several onexit blocks ask for it, exit.state.<id> is raised at most
                // once per exit.
                if (!eventFired && onexit.IsRaiseEvent)
                {
                    eventFired = true;
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("exit.state." + es.Id, 2).Build());
                }
            }

            exctx.GetNotificationRegistry().FireOnExit(exctx.StateMachine, es);
            // A state still waiting in statesToInvoke is only removed from that list. Its invokers
            // are cancelled and it leaves the active configuration only when it was not waiting
            // there.
            if (es is TransitionalState && !statesToInvoke.Remove((TransitionalState)es))
            {
                foreach (Model.Invoke invoke in ((TransitionalState)es).GetInvokes())
                {
                    exctx.CancelInvoker(invoke);
                }
                exctx.ScInstance.StateConfiguration.ExitActiveState(es);
                // Remove VirtualState and its children if exit stateConfiguration.
                if (es.Id.StartsWith("VirtualState"))
                {
                    foreach (var ees in ((TransitionalState)es).GetChildren())
                    {
                        if (exctx.ScInstance.StateConfiguration.ActiveStates.Contains(ees))
                        {
                            exctx.ScInstance.StateConfiguration.ExitActiveState(ees);
                        }
                    }
                }
            }
            // An OnExit breakpoint fires once per state Id while its mark sits in ExitBreakPoints.
            // It pauses the executor and marks the pause as already notified.
            if (BreakPointController.TryGetBreakPoint(es.Id, out BreakPoint bp) && bp.Enabled && !BreakPointController.ExitBreakPoints.ContainsKey(es.Id))
            {
                if ((bp.Kind & BreakKinds.OnExit) == BreakKinds.OnExit)
                {
                    BreakPoint b = new BreakPoint(bp.Behavior, es.Id, BreakKinds.OnExit, true);
                    BreakPointController.ExitBreakPoints[b.Id] = b.Id;
                    BreakPointController.FireOnBreaking(b);
                    exctx.GetSCXMLExecutor().IsPause = true;
                    exctx.GetSCXMLExecutor()._isPauseEvent = true;
                }
            }

            // On a pause, the general pause notification is sent only if no breakpoint sent one.
            // The record parked on Steps names es, which is already exited, so resumption starts
            // at the next state. Marks for this step's exits are removed so those breakpoints can
            // fire on a later exit.
            if (exctx.GetSCXMLExecutor().IsPause)
            {
                if (!exctx.GetSCXMLExecutor()._isPauseEvent)
                {
                    exctx.GetNotificationRegistry().FireOnPause(step.ExitStates);
                    exctx.GetSCXMLExecutor()._isPauseEvent = true;
                }
                exctx.GetSCXMLExecutor().Steps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step, es, SCXMLExecutor.NextKinds.OnExit));
                foreach (var id in BreakPointController.ExitBreakPoints.Keys)
                {
                    if (step.ExitStates.Find(x => x.Id == id) != null)
                    {
                        BreakPointController.ExitBreakPoints.TryRemove(id, out string bId);
                    }
                }
                return false;
            }
            // A pending state has finished its own exit work, and the remaining exits wait in
            // PendingSteps.
            if (es.IsPending)
            {
                exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step, es, SCXMLExecutor.NextKinds.OnExit));
                return false;
            }

            if (idx >= 0 && idx < exitStates.Count - 1)
                return ExitState(exctx, step, statesToInvoke, exitStates[idx + 1]);
            return true;
        }

        /// <summary>
        /// Distinct() keeps a transition listed twice from running its content twice, and keeps
        /// first-seen order.
        /// </summary>
        public void ExecuteTransitionContent(SCXMLExecutionContext exctx, Step step)
        {
            foreach (SimpleTransition t in step.TransitSimpleTransitions.Distinct())
            {
                ExecuteContent(exctx, t);
            }
        }

        /// <summary>
        /// Enters one state per call in ascending Order, so ancestors come before descendants, and
        /// recurses to the next. A null es starts with the first state. A false result stops the
        /// chain; a pause parks an OnEntry record naming es, which has not yet been entered.
        /// </summary>
        public bool EnterState(SCXMLExecutionContext exctx, Step step, List<TransitionalState> statesToInvoke, EnterableState es)
        {
            var entryStates = new List<EnterableState>(step.EntryStates.Distinct());
            entryStates.Sort(delegate (EnterableState a, EnterableState b) { return a.Order.CompareTo(b.Order); });

            if (entryStates.Count == 0 && es == null)
                return true;

            int idx = -1;
            if (es == null)
            {
                es = entryStates[0];
                idx = 0;
            }
            else
            {
                idx = entryStates.IndexOf(es);
            }
            // A child whose VirtualState parent is not active is not entered. Instead the parent's
            // exit is notified and entry stops.
            if (es.Parent != null && es.Parent.Id.StartsWith("VirtualState") && !exctx.ScInstance.StateConfiguration.ActiveStates.Contains(es.Parent))
            {
                exctx.GetNotificationRegistry().FireOnExit(exctx.StateMachine, es.Parent);
                return false;
            }
            // The Id mark in EntryBreakPoints stops the same breakpoint from firing again when the
            // parked record resumes at this very state.
            if (BreakPointController.TryGetBreakPoint(es.Id, out BreakPoint bp) && bp.Enabled && !BreakPointController.EntryBreakPoints.ContainsKey(es.Id))
            {
                if ((bp.Kind & BreakKinds.OnEntry) == BreakKinds.OnEntry)
                {
                    BreakPoint b = new BreakPoint(bp.Behavior, es.Id, BreakKinds.OnEntry, true);
                    BreakPointController.EntryBreakPoints[b.Id] = b.Id;
                    BreakPointController.FireOnBreaking(b);
                    exctx.GetSCXMLExecutor().IsPause = true;
                    exctx.GetSCXMLExecutor()._isPauseEvent = true;
                }
            }

            if (exctx.GetSCXMLExecutor().IsPause)
            {
                if (!exctx.GetSCXMLExecutor()._isPauseEvent)
                {
                    exctx.GetNotificationRegistry().FireOnPause(step.EntryStates);
                    exctx.GetSCXMLExecutor()._isPauseEvent = true;
                }
                exctx.GetSCXMLExecutor().Steps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step, es, SCXMLExecutor.NextKinds.OnEntry));
                return false;
            }
            // A pending state is neither entered nor queued here; something else must resume it.
            if (es.IsPending)
            {
                return false;
            }

            // The state is entered and its context created before onentry runs, so the content can
            // read and write state-scoped data.
            exctx.ScInstance.StateConfiguration.EnterActiveState(es);
            exctx.ScInstance.GetContext(es);
            if (es is TransitionalState && ((TransitionalState)es).GetInvokes().Count > 0)
            {
                statesToInvoke.Add((TransitionalState)es);
            }
            exctx.GetNotificationRegistry().FireOnEntry(exctx.StateMachine, es);
            bool eventFired = false;
            var entries = new List<TriggerEvent>();
            foreach (var onentry in es.OnEntries)
            {
                // The step's triggering event is placed on the action context before each onentry
                // block, since content run in between may replace it.
                exctx.ScActionExecutionContext.Event = step.Event;
                if (!ExecuteContent(exctx, onentry))
                    return false;
                if (!eventFired && onentry.IsRaiseEvent)
                {
                    eventFired = true;
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("entry.state." + es.Id, 2).Build());
                }
            }

            // The executor's delayed external events are drained once the state is entered. Those
            // the executor's predicate claims for the current state are collected and handed to
            // DelayTriggerEvents after the loop; the rest are triggered at once.
            while (exctx.SCXMLExecutor.delayExternalEventQueue.TryDequeue(out TriggerEvent e))
            {
                if (exctx.SCXMLExecutor.CurrentStateContainDelayTrigger != null)
                {
                    if (exctx.SCXMLExecutor.CurrentStateContainDelayTrigger(e))
                    {
                        entries.Add(e);
                        continue;
                    }
                }
                exctx.SCXMLExecutor.TriggerEvents(e);
            }
            foreach (var item in entries)
            {
                exctx.SCXMLExecutor.DelayTriggerEvents(item);
            }
            entries.Clear();

            // Reached when es is the last entry state and there is a pause or a pending current
            // state. On a pause, eventless transitions are reselected and parked as an OnExit
            // record carrying es. A pending top-level es parks its own exit. A pause before the
            // last entry state is parked by the pause check of the next entry state.
            if (idx == entryStates.Count - 1 && (exctx.GetSCXMLExecutor().IsPause || exctx.ScInstance.CurrentStatus.GetStates().Find(x => x.IsPending) != null))
            {
                if (exctx.GetSCXMLExecutor().IsPause)
                {
                    exctx.GetNotificationRegistry().FireOnPause(step.EntryStates);
                    Step step1 = new Step(null);
                    SelectTransitions(exctx, step1);
                    exctx.GetSCXMLExecutor().Steps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step1, es, SCXMLExecutor.NextKinds.OnExit));
                }
                else
                {
                    if (es.IsPending && es.Parent == null)
                    {
                        Step step11 = new Step(null);
                        SelectTransitions(exctx, step11);
                        step11.ExitStates.Add(es);
                        exctx.GetSCXMLExecutor().PendingSteps.Enqueue(new SCXMLExecutor.StepRecond(this, exctx, statesToInvoke, step11, es, SCXMLExecutor.NextKinds.OnExit));
                    }
                }
                // This early return skips the initial and history transition content and the done
                // events for es.
                return true;
            }

            // Only a composite State entered by default runs the content of its initial
            // transition; entry through an explicit target skips it.
            if (es is State s && step.DefaultEntryStates.Contains(s) && ((State)es).GetInitial() != null)
            {
                ExecuteContent(exctx, ((State)es).GetInitial().Transition);
            }
            if (es is TransitionalState)
            {
                // Set by AddDescendantStatesToEnter when a history had nothing recorded and fell
                // back to its default transition.
                step.DefaultHistoryTransitions.TryGetValue(es as TransitionalState, out SimpleTransition transition);
                if (transition != null)
                {
                    ExecuteContent(exctx, transition);
                }
            }
            // A top-level Final stops the machine. A nested Final raises done.state.<parent> with
            // its done data, and when the parent is a region, done.state.<grandparent> also when
            // IsInFinalState judges the grandparent finished.
            if (es is Final)
            {
                State parent = (State)es.Parent;
                if (parent == null)
                {
                    exctx.Stop();
                }
                else
                {
                    object data = ((Final)es).ProcessDoneData(exctx);
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("done.state." + parent.Id, 2).GetEventBuilderByData(data).Build());
                    if (parent.IsRegion)
                    {
                        if (IsInFinalState(parent.Parent, exctx.ScInstance.StateConfiguration.ActiveStates, step))
                        {
                            exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("done.state." + parent.Parent.Id, 2).Build());
                        }
                    }
                }
            }

            if (idx >= 0 && idx < entryStates.Count - 1)
                return EnterState(exctx, step, statesToInvoke, entryStates[idx + 1]);
            return true;
        }

        /// <summary>
        /// Decides whether a State or Parallel counts as finished for this step, matching states by
        /// Id against the given configuration. The recursive delegate is declared first so it can
        /// call itself for Parallel children. A Parallel counts as finished when any one of its
        /// children does.
        /// </summary>
        private bool IsInFinalState(EnterableState es, List<EnterableState> configuration, Step step)
        {
            Func<EnterableState, bool> isInFinalState = null;
            bool isParent;
            isParent = es is State;
            isInFinalState = delegate (EnterableState es)
            {
                isParent = es is State;
                if (isParent)
                {
                    List<EnterableState> childCE = FindChildList(es);
                    List<EnterableState> childAll = FindAllStates(es);
                    // A State with no states found through its VirtualState@@ wrappers counts as
                    // finished.
                    if (!childAll.Any())
                    {
                        return true;
                    }
                    foreach (var child in childAll)
                    {
                        EnterableState configState = configuration.Find(c => c.Id == child.Id);
                        if (configState != null)
                        {
                            // A configured Final counts only if it sits directly under the state
                            // or directly in one of its VirtualState@@ wrappers.
                            if (configState is Final)
                            {
                                if (childCE.Exists(c => c.Id == configState.Id))
                                    return true;
                            }
                            else
                            {
                                // A configured non-final child counts as finished when any step
                                // transition has a cond containing "is_in", or when a transition
                                // from that child leads to a Next outside the collected
                                // descendants.
                                foreach (var transition in step.TransitSimpleTransitions)
                                {
                                    if (transition is Transition tr)
                                    {
                                        if (!string.IsNullOrWhiteSpace(tr.Cond))
                                        {
                                            if (tr.Cond.Contains("is_in")) return true;
                                        }
                                        if (transition.Parent.Id == configState.Id)
                                        {
                                            if (!childAll.Exists(c => c.Id == transition.Next)) return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Parallel p = es as Parallel;
                    if (p != null)
                    {
                        foreach (var child in p.GetChildren())
                        {
                            if (isInFinalState(child))
                                return true;
                        }
                    }
                }
                return false;
            };
            return isInFinalState(es);
        }
        /// <summary>
        /// Returns the direct children when the state itself is a VirtualState@@ wrapper. Otherwise
        /// it returns the children of its VirtualState@@ child wrappers, one level deep. Anything
        /// that is not a State yields an empty list.
        /// </summary>
        private List<EnterableState> FindChildList(EnterableState es)
        {
            var list = new List<EnterableState>();
            if (es is State s)
            {
                if (s.Id.StartsWith("VirtualState@@"))
                {
                    var children = s.GetChildren();
                    foreach (var item in children)
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    var vs = s.GetChildren().FindAll(c => c.Id.StartsWith("VirtualState@@"));
                    foreach (State item in vs)
                    {
                        var children = item.GetChildren();
                        list.AddRange(children);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Collects every state reachable through VirtualState@@ wrappers, recursing into composite
        /// States and Parallels. Under a Parallel, only children of its wrapper children are
        /// searched, and Finals there are not collected.
        /// </summary>
        private List<EnterableState> FindAllStates(EnterableState es)
        {
            var list = new List<EnterableState>();
            if (es is State s)
            {
                if (s.Id.StartsWith("VirtualState@@"))
                {
                    var lt = s.GetChildren();
                    foreach (var item in lt)
                    {
                        if (item is State state)
                        {
                            if (state.IsComposite)
                            {
                                list.Add(state);
                                list.AddRange(FindAllStates(state));
                            }
                            else
                            {
                                list.Add(state);
                            }
                        }
                        else if (item is Final fs)
                        {
                            list.Add(fs);
                        }
                        else if (item is Parallel pl)
                        {
                            list.Add(pl);
                            list.AddRange(FindAllStates(pl));
                        }
                    }
                }
                else
                {
                    var vs = s.GetChildren().FindAll(c => c.Id.StartsWith("VirtualState@@"));
                    foreach (State item in vs)
                    {
                        var lt = item.GetChildren();
                        foreach (var it in lt)
                        {
                            if (it is State state)
                            {
                                if (state.IsComposite)
                                {
                                    list.Add(state);
                                    list.AddRange(FindAllStates(state));
                                }
                                else
                                {
                                    list.Add(state);
                                }
                            }
                            else if (it is Final fs)
                            {
                                list.Add(fs);
                            }
                            else if (it is Parallel pl)
                            {
                                list.Add(pl);
                                list.AddRange(FindAllStates(pl));
                            }
                        }
                    }
                }
            }
            else if (es is Parallel p)
            {
                var vs = p.GetChildren().FindAll(c => c.Id.StartsWith("VirtualState@@"));
                foreach (State item in vs)
                {
                    var lt = item.GetChildren();
                    foreach (var it in lt)
                    {
                        if (it is State state)
                        {
                            if (state.IsComposite)
                            {
                                list.Add(state);
                                list.AddRange(FindAllStates(state));
                            }
                            else
                            {
                                list.Add(state);
                            }
                        }
                        else if (it is Parallel pl)
                        {
                            list.Add(pl);
                            list.AddRange(FindAllStates(pl));
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Computes the entry set in three passes: descendants of plain targets, then descendants
        /// of history targets, then the ancestors of every target up to each transition's domain.
        /// Plain targets go first so that history expansion sees them already present. Every target
        /// that is not an EnterableState is cast as a History.
        /// </summary>
        public void ComputeEntrySet(SCXMLExecutionContext exctx, Step step)
        {
            var historys = new List<History>();
            var entryStates = new List<EnterableState>();
            foreach (SimpleTransition onTransit in step.TransitSimpleTransitions)
            {
                foreach (TransitionTarget tt in onTransit.Targets)
                {
                    if (tt is EnterableState tss)
                    {
                        entryStates.Add(tss);
                    }
                    else
                    {
                        historys.Add((History)tt);
                    }
                }
            }
            foreach (EnterableState state in entryStates.Distinct())
            {
                AddDescendantStatesToEnter(exctx, step, state);
            }
            foreach (History history in historys.Distinct())
            {
                AddDescendantStatesToEnter(exctx, step, history);
            }
            foreach (SimpleTransition onTransit in step.TransitSimpleTransitions)
            {
                TransitionalState domain = onTransit.TransitionDomain;
                foreach (TransitionTarget tt in onTransit.Targets)
                {
                    AddAncestorStatesToEnter(exctx, step, tt, domain);
                }
            }
        }

        /// <summary>
        /// Adds a target and everything that must be entered beneath it. For a history, the record
        /// from this step's exits is preferred over the instance's saved configuration, so a
        /// history exited and re-entered in the same step restores what was just active.
        /// </summary>
        public void AddDescendantStatesToEnter(SCXMLExecutionContext exctx, Step step, TransitionTarget tt)
        {
            if (tt is History history)
            {
                step.NewHistoryTransitions.TryGetValue(history, out List<EnterableState> lastConfig);
                if (lastConfig == null)
                {
                    lastConfig = exctx.ScInstance.GetLastConfiguration(history);
                }
                // With nothing recorded, the history's default transition is used. It is stored
                // under the history's parent so EnterState runs its content, and its targets are
                // expanded up to that parent.
                if (lastConfig.Count == 0)
                {
                    step.DefaultHistoryTransitions[history.Parent as TransitionalState] = history.Transition;
                    foreach (TransitionTarget target in history.Transition.Targets)
                    {
                        AddDescendantStatesToEnter(exctx, step, target);
                    }
                    foreach (TransitionTarget target in history.Transition.Targets)
                    {
                        AddAncestorStatesToEnter(exctx, step, target, tt.Parent as TransitionalState);
                    }
                }
                else
                {
                    foreach (TransitionTarget item in lastConfig)
                    {
                        AddDescendantStatesToEnter(exctx, step, item);
                    }
                    foreach (TransitionTarget item in lastConfig)
                    {
                        AddAncestorStatesToEnter(exctx, step, item, tt.Parent as TransitionalState);
                    }
                }
            }
            else
            {
                var state = (EnterableState)tt;
                step.EntryStates.Add(state);
                if (state is Parallel)
                {
                    foreach (EnterableState child in ((Parallel)state).GetChildren())
                    {
                        // A parallel region already holding a descendant in the entry set is
                        // skipped, which avoids entering a second child in that region.
                        if (ContainsNoDescendant(step.EntryStates, child))
                        {
                            AddDescendantStatesToEnter(exctx, step, child);
                        }
                    }
                }
                else if (state is State && ((State)state).IsComposite)
                {
                    // A composite State entered this way is marked as entered by default and
                    // expanded through its initial transition's targets, with their ancestors
                    // added up to the state itself.
                    step.DefaultEntryStates.Add(state);
                    foreach (TransitionTarget t in ((State)state).GetInitial().Transition.Targets)
                    {
                        AddDescendantStatesToEnter(exctx, step, t);
                        AddAncestorStatesToEnter(exctx, step, t, tt);
                    }
                }
            }
        }

        /// <summary>
        /// Visits AncestorOf indexes from NumberOfAncestors-1 down to 0 and stops at the first one
        /// equal to the given ancestor, adding every ancestor visited before it. A null ancestor
        /// lets the whole chain be added. Each Parallel added also fills regions that have nothing
        /// in the entry set yet.
        /// </summary>
        public void AddAncestorStatesToEnter(SCXMLExecutionContext exctx, Step step, TransitionTarget tt, TransitionTarget ancestor)
        {
            if (tt == null)
                return;
            for (int i = tt.NumberOfAncestors - 1; i > -1; i--)
            {
                var state = tt.AncestorOf(i);
                if ((state == ancestor))
                {
                    return;
                }
                step.EntryStates.Add(state);
                if (state is Parallel)
                {
                    foreach (EnterableState child in ((Parallel)state).GetChildren())
                    {
                        if (ContainsNoDescendant(step.EntryStates, child))
                        {
                            AddDescendantStatesToEnter(exctx, step, child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when no listed state descends from the given state; an empty list yields true.
        /// </summary>
        public bool ContainsNoDescendant(List<EnterableState> states, EnterableState state)
        {
            foreach (EnterableState s in states)
            {
                if (s.IsDescendantOf(state))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds enabled transitions for the current event, or eventless ones when the step has no
        /// event. Active atomic states are searched in descending Order, and each searches its own
        /// transitions before its ancestors. Conflicts are then resolved into the step's transition
        /// list.
        /// </summary>
        public void SelectTransitions(SCXMLExecutionContext exctx, Step step)
        {
            step.TransitSimpleTransitions.Clear();

            var enabledTransitions = new List<Transition>();
            var atomicStates = new List<EnterableState>(exctx.ScInstance.StateConfiguration.ActiveStates);
            atomicStates.Sort(delegate (EnterableState a, EnterableState b) { return b.Order.CompareTo(a?.Order); });
            var visited = new HashSet<EnterableState>();
            for (int i = 0; i < atomicStates.Count; i++)
            {
                EnterableState state = atomicStates[i];

                if (state != null && state.IsAtomicState())
                {
                    // A top-level Final ends the selection at once, leaving the step empty without
                    // conflict resolution. A nested Final searches from its parent.
                    if (state is Final)
                    {
                        if (state.Parent == null)
                            return;
                        state = state.Parent;
                    }
                    TransitionalState s = (TransitionalState)state;
                    TransitionalState currentState = s;
                    int ancIdx = s.NumberOfAncestors - 1;
                    bool match = false;
                    do
                    {
                        foreach (Transition transition in currentState.GetTransitions().ToArray())
                        {
                            match = MatchTransition(exctx, transition, step.Event);
                            if (match)
                            {
                                transition.TriggerEvent = step.Event;
                                enabledTransitions.Add(transition);
                                // Normally the first match in a state ends its search. A derive
                                // match allows the search to go on, but match then holds the
                                // result of the last transition tested.
                                if (!transition.IsDerive)
                                    break;
                            }
                        }
                        // Without a match, the search moves to the next ancestor by falling index.
                        // visited stops an ancestor shared by several atomic states from being
                        // searched twice.
                        currentState = (match || ancIdx <= -1) ? null : (TransitionalState)s.AncestorOf(ancIdx--);
                    }
                    while (!match && currentState != null && visited.Add(currentState));
                }
            }

            RemoveConflictingTransitions(exctx, step, enabledTransitions);
        }

        /// <summary>
        /// Keeps enabled transitions in Order unless their exit sets overlap. A later transition
        /// whose source descends from a kept one's source replaces it; otherwise the later one is
        /// dropped. Exit sets are computed lazily and cached per transition.
        /// </summary>
        public void RemoveConflictingTransitions(SCXMLExecutionContext exctx, Step step, List<Transition> enabledTransitions)
        {
            var filteredTransitions = new List<Transition>();
            var filteredTransition = new List<Transition>();
            var exitSetMap = new Dictionary<Transition, List<EnterableState>>();
            var atomicStates = exctx.ScInstance.StateConfiguration.ActiveStates;
            enabledTransitions.Sort(delegate (Transition a, Transition b) { return a.Order.CompareTo(b.Order); });
            var derive = new List<Transition>();
            foreach (Transition t1 in enabledTransitions)
            {
                if (t1.IsDerive)
                    derive.Add(t1);
                bool t1Preempted = false;
                exitSetMap.TryGetValue(t1, out List<EnterableState> t1ExitSet);
                foreach (Transition t2 in filteredTransitions)
                {
                    if (t1ExitSet == null)
                    {
                        t1ExitSet = new List<EnterableState>();
                        ComputeExitSet(t1, t1ExitSet, atomicStates);
                        exitSetMap[t1] = t1ExitSet;
                    }

                    exitSetMap.TryGetValue(t2, out List<EnterableState> t2ExitSet);
                    if (t2ExitSet == null)
                    {
                        t2ExitSet = new List<EnterableState>();
                        ComputeExitSet(t2, t2ExitSet, atomicStates);
                        exitSetMap[t2] = t2ExitSet;
                    }
                    // Checking members of the smaller set against the larger stops at the first
                    // shared state. Targetless transitions have empty exit sets and so never
                    // conflict.
                    List<EnterableState> smallerSet = (t1ExitSet.Count < t2ExitSet.Count) ? t1ExitSet : t2ExitSet;
                    List<EnterableState> biggerSet = (t1ExitSet == smallerSet) ? t2ExitSet : t1ExitSet;
                    bool hasIntersection = false;
                    foreach (var s in smallerSet)
                    {
                        hasIntersection = biggerSet.Contains(s);
                        if (hasIntersection)
                            break;
                    }
                    if (hasIntersection)
                    {
                        // For example, with tA from A kept and exiting {A1}, a later tA1 from A1
                        // that also exits {A1} replaces tA, because A1 descends from A.
                        if (t1.Parent.IsDescendantOf(t2.Parent))
                        {
                            filteredTransition.Add(t2);
                        }
                        else
                        {
                            t1Preempted = true;
                            break;
                        }
                    }
                }
                if (t1Preempted)
                {
                    exitSetMap.Remove(t1);
                }
                else
                {
                    foreach (var tr in filteredTransition)
                    {
                        filteredTransitions.Remove(tr);
                        exitSetMap.Remove(tr);
                    }
                    filteredTransitions.Add(t1);
                }
            }
            // When any derive transition was enabled, only derive transitions become the step's
            // transitions, including any that the conflict pass dropped.
            if (derive.Count > 0)
            {
                step.TransitSimpleTransitions.AddRange(derive);
            }
            else
            {
                step.TransitSimpleTransitions.AddRange(filteredTransitions);
            }
        }

        /// <summary>
        /// A named event matches when one of the transition's event descriptors fits and the port
        /// agrees, or when the transition accepts all events. An unnamed or null event matches only
        /// eventless transitions. In both cases the cond must then hold, and any evaluation error
        /// counts as false.
        /// </summary>
        public bool MatchTransition(SCXMLExecutionContext exctx, Transition transition, TriggerEvent triggerEvent)
        {
            EnterableState es = transition.Parent;
            if (!string.IsNullOrEmpty(triggerEvent?.Name))
            {
                if (!transition.IsNoEventsTransition && !transition.IsAllEventsTransition)
                {
                    bool b = false;
                    foreach (String teName in transition.Events)
                    {
                        // For type 2 events the descriptor is parsed as a collaboration script.
                        // When any ';'-separated part of the event name is one of its variable
                        // parameters, the transition's Event expression is evaluated in a child
                        // context. Prefix matching is never tried for these events.
                        if (triggerEvent?.Type == 2)
                        {
                            CollaborationScriptContent collaborationScript = CollaborationScriptContent.Parsing(teName);
                            var parameters = CollaborationParameters.GetVariableParameters(collaborationScript.Body);
                            var names = triggerEvent.Name.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in names)
                            {
                                // 获取事件变量
                                if (parameters.Contains(item))
                                {
                                    IContext context4 = exctx.ScInstance.GetContext(es);
                                    SimpleEvaluatorProvider simpleEvaluatorProvider4 = new SimpleEvaluatorProvider();
                                    IContext context5 = simpleEvaluatorProvider4.Evaluator.NewContext(context4);
                                    context5.SCInstance = context4.SCInstance;
                                    b = simpleEvaluatorProvider4.Evaluator.EvalCond(context5, transition.Event);
                                    break;
                                }
                            }
                            continue;
                        }
                        if (triggerEvent.Name.StartsWith(teName) && 
                            (string.IsNullOrEmpty(transition.Port) || (transition.Port ?? "") == (triggerEvent.Port ?? "")))
                        {
                            // The prefix must end at a token boundary. The descriptor "error"
                            // matches "error" and "error.execution" but not "errors".
                            if (triggerEvent.Name.Length == teName.Length || (triggerEvent.Name.Length > teName.Length && triggerEvent.Name.Substring(teName.Length, 1) == "."))
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                    if (!b)
                    {
                        return false;
                    }
                    // Even after a match, the transition is refused when subjob interruption for
                    // the source state fails. The event is then put back on the executor's
                    // external queue.
                    if (!SchedulingMQ.InterruptSubjobs(exctx.ScInstance.StateMachine.SCXMLContext.InstanceId, exctx.ScInstance.StateMachine.SCXMLContext.ContextId, exctx.ScInstance.StateMachine.Id, es.Id))
                    {
                        exctx.SCXMLExecutor.AddExternalEventQueue(triggerEvent);
                        return false;
                    }
                }
                else if (!transition.IsAllEventsTransition)
                {
                    return false;
                }
            }
            else if (!transition.IsNoEventsTransition)
            {
                return false;
            }
            bool eval = false;
            if (!string.IsNullOrEmpty(transition.Cond))
            {
                IContext context = exctx.ScInstance.GetContext(es);
                try
                {
                    SimpleEvaluatorProvider simpleEvaluatorProvider = new SimpleEvaluatorProvider();
                    IContext context2 = simpleEvaluatorProvider.Evaluator.NewContext(context);
                    context2.SCInstance = context.SCInstance;
                    // A cond starting with "is_in" is checked against the current states by Is_In
                    // and never reaches the evaluator. Other conds are evaluated in a child
                    // context that shares the state's SCInstance.
                    if (transition.Cond.StartsWith("is_in"))
                    {
                        eval = Is_In(transition, context);
                    }
                    else
                    {
                        eval = simpleEvaluatorProvider.Evaluator.EvalCond(context2, transition.Cond);
                    }
                    if (!eval)
                    {
                        if (AppLog.IsDebugEnabled)
                        {
                            AppLog.Debug("Treating as false because the cond expression was evaluated as false/null: '" + transition.Cond + "'");
                        }
                    }
                }
                catch (SCXMLExpressionException See)
                {
                    exctx.GetInternalIOProcessor().AddEvent(new EventBuilder("error.execution", 5).Build());
                    exctx.GetErrorReporter().OnError("EXPRESSION_ERROR", "Treating as false due to error: " + See.Message, transition);
                }
                if (!eval)
                {
                    return eval;
                }
            }
            return true;
        }

        /// <summary>
        /// Every ('id') group in the cond must name the Id of a current state. For "is_in('S1')
        /// &amp;&amp; is_in('S2')", both S1 and S2 must be current. Text outside the quoted ids
        /// does not affect the result, and a cond with no quoted id yields true.
        /// </summary>
        private bool Is_In(Transition transition, IContext context)
        {
            var enableStates = context.SCInstance.CurrentStatus.GetStates();
            string pattern = @"\('(.*?)'\)";
            MatchCollection matches = Regex.Matches(transition.Cond, pattern);

            if (matches.Cast<Match>().All(match => enableStates.Any(c => c.Id == match.Groups[1].Value)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts every invoke of each listed state. For each Execute call, the execution context
        /// is published in the invoking state's context under the invoke's key, and that entry is
        /// reset to null afterwards.
        /// </summary>
        public void InitiateInvokes(SCXMLExecutionContext exctx, List<TransitionalState> statesToInvoke)
        {
            ScActionExecutionContext scactionexectx = exctx.ScActionExecutionContext;
            foreach (TransitionalState state in statesToInvoke)
            {
                foreach (Model.Invoke invoke in state.GetInvokes())
                {
                    var ctx4 = scactionexectx.GetContext(invoke.GetParentEnterableState());

                    var key = invoke.GetCurrentSCXMLExecutionContextKey();
                    ctx4.SetLocal(key, exctx);
                    invoke.Execute(scactionexectx);
                    ctx4.SetLocal(key, null);
                }
            }
        }

        /// <summary>
        /// Reports the transition's source state, the given target and the transition itself to the
        /// notification registry.
        /// </summary>
        public void NotifyOnTransition(SCXMLExecutionContext exctx, Transition t, TransitionTarget target)
        {
            exctx.GetNotificationRegistry().FireOnTransition(exctx.StateMachine, t.Parent, target, t);
        }
    }
}
