using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.Scxml2.IO;
using MelveRel.Engine.Scxml2.Model;
using MelveRel.Engine.Scxml2.Semantics;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// The SCXMLExecutor.
    /// <para>
    /// Example:</para>
    /// SCXML document = SCXMLReader.parse(file);
    /// SCXMLExecutor executor = new SCXMLExecutor();
    /// executor.getRuntimeContext().setRootContext(executor.getEvaluator().newContext(null));
    /// executor.getRuntimeContext().setStateMachine(document);
    /// // Set initial data model variables:
    /// executor.setLocal("myLocalVariable", new MyClass());
    /// // Start executor:
    /// executor.go();
    /// </summary>
    public class SCXMLExecutor : ISCXMLIOProcessor
    {
        /// <summary>
        /// Shared with child executors created for invoked machines, so a child runs under the same
        /// semantics object as its parent.
        /// </summary>
        private ISCXMLSemantics semantics;
        private SCXMLExecutionContext exctx;
        public CurrentStateContainDelayTriggerHanlder CurrentStateContainDelayTrigger;

        public ParentSCXMLIOProcessor ParentSCXMLIOProcessor { get; private set; }

        /// <summary>
        /// Poll interval in milliseconds used by every wait loop here (WaitAll, pause spin, pending
        /// wait, pause between Steps). Volatile so a change from another thread is seen by a
        /// running loop.
        /// </summary>
        public volatile int StepMilliseconds = 5;
        /// <summary>
        /// Not readonly: Stop swaps in a fresh queue instead of draining, so a thread still holding
        /// the old reference enqueues into a queue nobody reads.
        /// </summary>
        private ConcurrentQueue<TriggerEvent> externalEventQueue = new();
        internal ConcurrentQueue<TriggerEvent> delayExternalEventQueue = new();
        private readonly object syncObj = new object();
        private readonly object balanceLock = new object();
        // 暂停状态控制
        internal volatile bool IsPause = false;
        /// <summary>
        /// Set once the pause notification has been fired, so FireOnPause runs only once per pause.
        /// Pause and Stop clear it.
        /// </summary>
        internal volatile bool _isPauseEvent = false;

        //  per instance

        // 事件管理
        private volatile bool isTriggerEventsRunning = false;
        // per state,Actions
        internal ConcurrentQueue<StepRecond> Steps = new();
        /// <summary>
        /// Holds action steps. TriggerStep drains it after Steps, or first when isRunScActionFirst
        /// is set.
        /// </summary>
        internal ConcurrentQueue<StepRecond> PendingSteps = new();
        // per scxml Instance
        private volatile bool isTriggerStepRunning = false;
        /// <summary>
        /// Constructor. For internal use only.
        /// </summary>
        /// <param name="expEvaluator">
        ///            The expression evaluator.
        /// </param>
        /// <param name="evtDisp">
        ///            The event dispatcher.
        /// </param>
        /// <param name="errRep">
        ///            The error reporter.
        /// </param>
        public SCXMLExecutor(IEvaluator expEvaluator, IEventDispatcher evtDisp, IErrorReporter errRep)
        {
            this.semantics = new SCXMLSemanticsImpl();
            this.exctx = new SCXMLExecutionContext(this, expEvaluator, evtDisp, errRep);
        }

        /// <summary>
        /// Create a child SCXMLExecutor for an invoked MR from a parent
        /// SCXMLExecutor.
        /// </summary>
        /// <param name="parentSCXMLExecutor">
        /// The parent SCXMLExecutor.
        /// </param>
        /// <param name="invokeId">
        /// The invokeId.
        /// </param>
        /// <param name="scxml">
        /// The SCXML of the invoked executor.
        /// </param>
        public SCXMLExecutor(SCXMLExecutor parentSCXMLExecutor, string invokeId, SCXML scxml)
        {
            // Only this constructor sets ParentSCXMLIOProcessor; for executors built by the other
            // constructors it stays null.
            this.ParentSCXMLIOProcessor = new ParentSCXMLIOProcessor(parentSCXMLExecutor, invokeId);
            this.semantics = parentSCXMLExecutor.semantics;
            // The child gets the parent's evaluator and error reporter but a fresh dispatcher
            // instance, so timers and sends of parent and child stay apart.
            this.exctx = new SCXMLExecutionContext(this,
                    parentSCXMLExecutor.GetEvaluator(),
                    parentSCXMLExecutor.GetEventdispatcher().NewInstance(),
                    parentSCXMLExecutor.GetErrorReporter());
            
            // Copied once at construction; a later SetSingleContext on the parent does not reach
            // this child.
            this.GetSCInstance().IsSingleContext = parentSCXMLExecutor.IsSingleContext();

            this.GetSCInstance().StateMachine = scxml;
        }
        /// <summary>
        /// Another constructor that allows directly to specify the state machine
        /// of this executor.
        /// </summary>
        /// <param name="stateMachineId">
        /// The state machine id</param>
        /// <param name="stateMachineName">
        /// The state machine name
        /// </param>
        /// <param name="fileName">
        /// The state machine specified by scxml file name.
        /// </param>
        /// <param name="context">
        /// The job or job step context
        /// </param>
        public SCXMLExecutor(string stateMachineId, string stateMachineName, string fileName, JobContext context)
        {
            var doc = SCXMLReader.Read(fileName);
            this.InitExecutor(stateMachineId, stateMachineName, context, doc);
        }

        /// <summary>
        /// Another constructor that allows directly to specify the state machine
        /// of this executor.
        /// </summary>
        /// <param name="stateMachineId">
        /// The state machine id</param>
        /// <param name="stateMachineName">
        /// The state machine name
        /// </param>
        /// <param name="stream">
        /// The content of the state machine specified by stream
        /// </param>
        /// <param name="context">
        /// The job or job step context
        /// </param>
        public SCXMLExecutor(string stateMachineId, string stateMachineName, Stream stream, JobContext context)
        {
            var doc = SCXMLReader.Read(stream);
            this.InitExecutor(stateMachineId, stateMachineName, context, doc);
        }

        /// <summary>
        /// Order matters: the execution context must exist before SetRootContext and
        /// SetStateMachine, because both write through exctx.
        /// </summary>
        private void InitExecutor(string stateMachineId, string stateMachineName, JobContext context,SCXML doc)
        {
            // Id, name and job context are written onto the parsed document before normalization,
            // so SetStateMachine registers the notification behavior under this id.
            doc.Id = stateMachineId;
            doc.Name = stateMachineName;
            doc.SCXMLContext = context;
            var evaluator = new SimpleEvaluator();
            var evtDisp = new SimpleDispatcher();
            var errRep = new SimpleErrorReporter();

            this.semantics = new SCXMLSemanticsImpl();
            this.exctx = new SCXMLExecutionContext(this, evaluator, evtDisp, errRep);
            IContext rootContext = evaluator.NewContext(null);
            this.SetRootContext(rootContext);
            this.SetStateMachine(doc);
            // Both invoke types map to the same invoker, so nested machines and activities share
            // one invocation path.
            this.RegisterInvokerClass("submachinestate", typeof(Invoke.SimpleSCXMLInvoker));
            this.RegisterInvokerClass("doactivity", typeof(Invoke.SimpleSCXMLInvoker));
        }
        /// <summary>
        /// And an external event to the external event queue
        /// </summary>
        /// <param name="event"></param>
        public void AddEvent(TriggerEvent @event)
        {
            // A null event is silently dropped.
            if (@event != null)
            {
                lock (this.syncObj)
                {
                    this.externalEventQueue.Enqueue(@event);
                }
            }
        }

        /// <summary>
        /// Set the expression evaluator.
        /// </summary>
        /// <param name="evaluator">
        /// The expression evaluator.
        /// </param>
        public void SetEvaluator(IEvaluator evaluator)
        {
            this.exctx.SetEvaluator(evaluator);
        }

        /// <summary>
        /// Returns the error reporter.
        /// </summary>
        /// <returns> the error reporter</returns>
        public IErrorReporter GetErrorReporter()
        {
            return this.exctx.GetErrorReporter();
        }

        /// <summary>
        /// Get the expression evaluator.
        /// </summary>
        /// <returns> the expression evaluator</returns>
        public IEvaluator GetEvaluator()
        {
            return this.exctx.GetEvaluator();
        }

        protected SCInstance GetSCInstance()
        {
            return this.exctx.ScInstance;
        }

        /// <summary>
        /// Returns the event dispatcher instance.
        /// </summary>
        /// <returns> the event dispatcher instance</returns>
        public IEventDispatcher GetEventdispatcher()
        {
            return this.exctx.GetEventDispatcher();
        }


        /// <summary>
        /// Set the root context. Should contain the evaluator-specific variables
        /// to fully qualify the data model.
        /// </summary>
        /// <param name="rootContext">
        ///            The root context.
        /// </param>
        public void SetRootContext(IContext rootContext)
        {
            this.exctx.ScInstance.SetRootContext(rootContext);
        }

        public Dictionary<string, object> Vars()
        {
            return this.exctx.ScInstance.GetRootContext()?.Vars;
        }

        /// <summary>
        /// Switch to use single context instance for all actions executions.
        /// </summary>
        /// <param name="singleContext">
        ///            The single context flag.
        /// </param>
        public void SetSingleContext(bool singleContext)
        {
            this.GetSCInstance().IsSingleContext = singleContext;
        }

        /// <summary>
        /// Returns whether to use a single context instance.
        /// </summary>
        /// <returns> the single context flag.</returns>
        public bool IsSingleContext()
        {
            return this.GetSCInstance().IsSingleContext;
        }

        /// <summary>
        /// Returns the state machine instance.
        /// </summary>
        /// <returns> the state machine instance</returns>
        public SCXML GetStateMachine()
        {
            return this.exctx.StateMachine;
        }

        /// <summary>
        /// Set the state machine instance. It will be normalized and validated
        /// according to the semantics.
        /// </summary>
        /// <param name="stateMachine">
        ///            The state machine instance.
        /// </param>
        public void SetStateMachine(SCXML stateMachine)
        {
            // The stored machine is the normalized result, not the instance passed in. The
            // notification id on the next line is still read from the argument.
            this.exctx.StateMachine = this.semantics.NormalizeStateMachine(stateMachine, this.exctx.GetErrorReporter());
            this.exctx.GetNotificationRegistry().SetBehaviorId(stateMachine.Id, stateMachine.SCXMLContext);

            // 清除无效事件
            while (this.externalEventQueue.TryDequeue(out TriggerEvent evt))
            { }
        }

        /// <summary>
        ///  set the initial state id
        /// </summary>
        /// <param name="initial">
        /// root or the sub initial state of parent state
        /// </param>
        public void SetInitialState(string initial) { 
            this.exctx.StateMachine.Initial = initial;
            // Setting Initial alone is not enough; the model is rebuilt so the new initial target
            // is resolved.
            ModelUpdater.UpdateSCXML(this.exctx.StateMachine);
        }

        /// <summary>
        /// Set the error reporter.
        /// </summary>
        /// <param name="errorReporter">
        ///            the error reporter instance.
        /// </param>
        public void SetErrorReporter(IErrorReporter errorReporter)
        {
            this.exctx.ErrorReporter = errorReporter;
        }

        /// <summary>
        /// Set the event dispatcher.
        /// </summary>
        /// <param name="eventdispatcher">
        ///            the event dispatcher instance.
        /// </param>
        public void SetEventdispatcher(IEventDispatcher eventdispatcher)
        {
            this.exctx.EventDispatcher = eventdispatcher;
        }

        /// <summary>
        /// Set the flag whether the leagacy configuration - as defined by SCXML 1.0 - should be checked.
        /// </summary>
        /// <param name="checkLegalConfiguration">
        /// The check legal configuration flag.
        /// </param>
        public void SetCheckLegalConfiguration(bool checkLegalConfiguration)
        {
            this.exctx.IsCheckLegalConfiguration = checkLegalConfiguration;
        }

        /// <summary>
        /// Returns whether the leagacy configuration - as defined by SCXML 1.0 - should be checked.
        /// </summary>
        /// <returns>The check legal configuration flag.</returns>
        public bool IsCheckLegalConfiguration()
        {
            return this.exctx.IsCheckLegalConfiguration;
        }

        /// <summary>
        /// Returns the notification registry that is used for notification of
        /// OnEntry or OnExit observers.
        /// </summary>
        /// <returns>The notification registry instance.</returns>
        public NotificationRegistry GetNotificationRegistry()
        {
            return this.exctx.GetNotificationRegistry();
        }

        /// <summary>
        /// Registser an observer for a model object.
        /// </summary>
        /// <param name="observable">
        ///            The object to be observed.
        /// </param>
        /// <param name="listener">
        ///            The observer which shall be called on notifications.
        /// </param>
        public void AddListener(IObservable observable, ISCXMLListener listener)
        {
            this.exctx.GetNotificationRegistry().AddListener(observable, listener);
        }

        /// <summary>
        /// Unregister an observer for a model object.
        /// </summary>
        /// <param name="observable">
        ///            The object to be unobserved.
        /// </param>
        /// <param name="listener">
        ///            The observer which has been registered to that object.
        /// </param>
        public void RemoveListener(IObservable observable, ISCXMLListener listener)
        {
            this.exctx.GetNotificationRegistry().RemoveListener(observable, listener);
        }

        /// <summary>
        /// Register invocation adapter class for specific invocation types.
        /// <p>
        /// This method should not be used at normal. Only experts should need
        /// it to register their own invoker implementations.
        /// </p>
        /// </summary>
        /// <param name="type">
        ///            The invoke type.
        /// </param>
        /// <param name="invokerClass">
        ///            The invoker class.</param>
        public void RegisterInvokerClass(string type, Type invokerClass)
        {
            this.exctx.RegisterInvokerClass(type, invokerClass);
        }

        /// <summary>
        /// Unregister invocation adapter class for specific invocation type.
        /// </summary>
        /// <param name="type">
        ///            The invoke type.</param>
        public void UnregisterInvokerClass(String type)
        {
            this.exctx.UnregisterInvokerClass(type);
        }

        /// <summary>
        /// Restores a known configuration from atomic state ids instead of running default entry.
        /// Each id adds its state and all ancestors. An unknown or non-atomic id throws before
        /// anything is entered.
        /// </summary>
        public void SetConfiguration(List<string> atomicStateIds)
        {
            lock (this.balanceLock)
            {
                // Initialize runs with an empty data set before the states are entered, so any
                // active configuration is replaced rather than merged.
                this.semantics.Initialize(this.exctx, new Dictionary<string, object>());
                List<EnterableState> configuration = new();
                foreach (var stateId in atomicStateIds)
                {
                    this.exctx.StateMachine.GetTargets().TryGetValue(stateId, out TransitionTarget target);
                    EnterableState state;
                    if (target != null && (state = target as EnterableState) != null && state.IsAtomicState())
                    {
                        // The Contains check stops the walk up at an ancestor already added. Two
                        // siblings {a1, a2} under p give [a1, p, ..., a2] with p listed once.
                        while (state != null && !configuration.Contains(state))
                        {
                            configuration.Add(state);
                            state = state.Parent;
                        }
                    }
                    else {
                        throw new ModelException("Illegal atomic stateId " + stateId + ": state unknown or not an atomic state");
                    }
                }
                if (this.semantics.IsLegalConfiguration(configuration, this.GetErrorReporter()))
                {
                    foreach (EnterableState state in configuration)
                    {
                        exctx.ScInstance.StateConfiguration.EnterActiveState(state);
                    }
                    this.LogState();
                }
                else
                {
                    throw new ModelException("Illegal state machine configuration!");
                }
                // The executor is started only after a legal configuration is entered; an illegal
                // one throws first and leaves it stopped.
                exctx.Start();
            }
        }

        protected void LogState()
        {
            if (LogUtils.AppLog.IsDebugEnabled)
            {
                StringBuilder sb = new("Current States: [ ");
                EnterableState[] states = exctx.ScInstance.CurrentStatus.GetStates().ToArray();
                foreach (EnterableState enterableState in states)
                {
                    sb.Append(enterableState.Id).Append(", ");
                }
                var tempLength = sb.Length;
                // Strips the trailing ", " of the last id. With no current states the builder
                // holds only the prefix, and this removes its last two characters instead.
                _ = sb.Remove(tempLength - 2, 2).Append(" ]");
                LogUtils.AppLog.Debug($"{sb}");
            }
        }

        public void Go(Action onCompleted = null)
        {
            this.Go(new Dictionary<string, object>(), onCompleted);
        }
        /// <summary>
        /// Initialize and start executor. If initialState is defined per
        /// stateMachine, it will be used. Otherwise the initial state is
        /// calculated by the defaultEntry rules.
        /// </summary>
        public void Go(Dictionary<string, object> data, Action onCompleted = null)
        {
            // Stop comes before the queue is drained and the flags are cleared, so no running loop
            // consumes events meant for the new run.
            this.exctx.Stop();

            // 清理所有可能存在的残留事件
            while (this.externalEventQueue.TryDequeue(out TriggerEvent evt))
            { }

            isTriggerEventsRunning = false;
            isTriggerStepRunning = false;
            this.semantics.Initialize(this.exctx, data);
            this.semantics.FirstStep(this.exctx);
            this.LogState();
            // Blocks the caller until the machine stops or reaches a top-level final state.
            // onCompleted runs in finally, so it also runs if the wait loop throws.
            this.WaitAll(onCompleted);
        }
        /// <summary>
        /// Reset the state machine. All is starting from scratch.
        /// </summary>
        public void Reset()
        {
            // Reset clears the execution context, then Go starts again with empty data and no
            // completion callback.
            this.exctx.Reset(); 

            this.Go(onCompleted: null);
        }
        private void WaitAll(Action action)
        {
            try
            {
                while (exctx.IsRunning())
                {
                    // The loop also ends when exactly one atomic state is active and it is a
                    // top-level Final (see Status.GetFinalState).
                    if (exctx.ScInstance.CurrentStatus.IsFinal)
                    {
                        break;
                    }
                    Thread.Sleep(this.StepMilliseconds);
                }
            }
            catch (Exception e)
            {
                // An exception only ends the wait and is written to the console; it is not
                // rethrown to the caller.
                Console.WriteLine(e.Message);
            }
            finally
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// Add an external event, trigger the events already in the queue, and
        /// execute complete state machine cycles around the RTC (run to
        /// completion) principle. Events that are added inside of
        /// execution of 'onentry' or 'onexit' are queued and executed after the
        /// next state transition has been finished.
        /// <p>
        /// If currently another step or fireEvent is executed, the thread calling
        /// fireEvents is waiting till the other thread has finished its job.
        /// </p>
        /// </summary>
        public void TriggerEvents(TriggerEvent evt)
        {
            // While paused the event is dropped, not queued, so it will not be seen after Resume.
            if (this.IsPause) { return; }
            {
                this.AddEvent(evt);
                this.TriggerEvents();
            }
        }

        /// <summary>
        /// Bypasses syncObj and the null check in AddEvent, so a null can be queued. Dequeue loops
        /// treat a null as an empty queue.
        /// </summary>
        public void AddExternalEventQueue(TriggerEvent evt)
        {
            this.externalEventQueue.Enqueue(evt);
        }

        /// <summary>
        /// Queues into delayExternalEventQueue only when no current atomic state is pending.
        /// Otherwise the event is discarded, as it is while paused.
        /// </summary>
        public void DelayTriggerEvents(TriggerEvent evt) {
            if (this.IsPause) { return; }
            var currentActivedState = this.exctx.ScInstance.CurrentStatus.GetStates()
                .Find(x => x.IsPending);
            if (currentActivedState == null)
            {
                // 没有过渡动作进行，事件立即处理
                this.delayExternalEventQueue.Enqueue(evt);
            }
            else
            {
                // 正在处理的状态机过渡,不能调用过渡前state的Actions,等过渡完成后再处理
            }
        }
        /// <summary>
        /// Add an events, trigger the events already in the queue, and execute
        /// complete state machine cycles around the RTC (run to completion)
        /// principle. Events that are added inside of execution of 'onentry'
        /// or 'onexit' are queued and executed after the next state
        /// transition has been finished.
        /// <p>
        /// If currently another step or fireEvent is executed, the thread calling
        /// fireEvents is waiting till the other thread has finished its job.
        /// </p>
        /// </summary>
        internal void TriggerEvents(TriggerEvent[] evts)
        {
            // A null array queues nothing but the queue is still processed.
            if (evts != null)
            {
                foreach (TriggerEvent evt in evts)
                {
                    this.AddEvent(evt);
                }
            }
            this.TriggerEvents();
        }

        /// <summary>
        /// trigger the events already in the queue, and execute complete state
        /// machine cycles around the RTC (run to completion) principle. Events
        /// that are added inside of execution of 'onentry' or 'onexit' are
        /// queued and executed after the next state transition has been
        /// finished.
        /// </summary>
        public void TriggerEvents(bool isWait = false)
        {
            
            isTriggerEventsRunning = true;           
            // Handles one event per call and returns, except that events whose name contains
            // ".Waiting" let the loop go on to the next queued event. An empty queue ends the
            // loop.
            while (exctx.IsRunning())
            {
               
                // While paused the loop spins every StepMilliseconds and holds the calling thread
                // until Resume or Stop.
                if (IsPause)
                {
                    if (!this._isPauseEvent)
                    {
                        this.exctx.GetNotificationRegistry().FireOnPause(new List<EnterableState>());
                        this._isPauseEvent = true;
                    }
                    // 暂停状态
                    Thread.Sleep(this.StepMilliseconds);
                }
                else
                {
                    if (
                        externalEventQueue.TryDequeue(out TriggerEvent evt)
                        && evt != null)
                    {
                        EventStep(evt);
                        if(evt.Name.IndexOf(".Waiting") < 0)
                        {
                            isTriggerEventsRunning = false;
                            return;
                        }
                        
                    }
                    else
                    {
                        break;
                    }
                }
            }
            isTriggerEventsRunning = false;           
            // With isWait the call also blocks until no current atomic state is pending. This wait
            // does not check IsRunning, so it lasts as long as a state stays pending.
            if (isWait)
            {
                while (exctx.ScInstance.CurrentStatus.GetStates().Find(x => x.IsPending) != null)
                {
                    Thread.Sleep(this.StepMilliseconds);
                }
            }
        }

        protected void EventStep(TriggerEvent @event)
        {
            // Any event is taken as one macro step. The configuration is logged after each event.
            semantics.NextStep(exctx, @event);

            LogState();
        }

        /// <summary>
        /// Get active states
        /// </summary>
        public Status GetStatus()
        {
            // The lock only guards taking the reference. The returned Status reads the live
            // configuration, so later changes are visible through it.
            lock (this.balanceLock)
            {
                return exctx.ScInstance.CurrentStatus;
            }
        }

        /// <summary>
        /// 暂停 
        /// </summary>
        public void Pause()
        {
            // Writes through exctx back to the executor, so a pause set from inside the semantics
            // reaches the same flags.
            this.exctx.GetSCXMLExecutor().IsPause = true;
            this.exctx.GetSCXMLExecutor()._isPauseEvent = false;
        }

        public void Stop()
        {
            // Order: flags are cleared, timers are cancelled, the context is stopped and reset,
            // and then all queues and breakpoints are replaced. Timers firing after this enqueue
            // into discarded queues.
            this.exctx.GetSCXMLExecutor().IsPause = false;

            this.exctx.ScInstance.IsPending = false;
            
            this.exctx.GetSCXMLExecutor()._isPauseEvent = false;
            (this.exctx.GetEventDispatcher() as SimpleDispatcher)?.ClearTimer();
            this.exctx.Stop();
            this.exctx.Reset();
            Steps = new ConcurrentQueue<StepRecond>();
            PendingSteps = new ConcurrentQueue<StepRecond>();
            externalEventQueue = new ConcurrentQueue<TriggerEvent>();
            delayExternalEventQueue = new ConcurrentQueue<TriggerEvent>();
            // Breakpoints live in a shared static controller, so stopping one executor clears them
            // for every executor.
            BreakPointController.EntryBreakPoints.Clear();
            BreakPointController.ExitBreakPoints.Clear();
            isTriggerEventsRunning = false;
            isTriggerStepRunning = false;

            IsPause = false;
            _isPauseEvent = false;
        }

        public void Resume()
        {
            
            this.exctx.GetSCXMLExecutor().IsPause = false;

            // Resume only clears the pause while a transition is pending. Stepping is left to
            // whatever completes that transition.
            if (this.exctx.ScInstance.IsPending || this.exctx.ScInstance.CurrentStatus.GetStates().Find(x => x.IsPending) != null)
            {
                return;
            }
            // With actions still queued in PendingSteps, unpausing does not step by itself; the
            // next TriggerStep drains them.
            if (this.exctx.GetSCXMLExecutor().PendingSteps.IsEmpty)
                this.TriggerStep();
        }

        /// <summary>
        /// Create a new local variable at the root context instance and set its
        /// value.
        /// </summary>
        /// <param name="name">
        ///            the variable name
        /// </param>
        /// <param name="value">
        ///            the variable value
        /// </param>
        public void SetLocal(String name, object value)
        {
            this.exctx.ScInstance.GetRootContext().SetLocal(name, value);
        }

        /// <summary>
        /// Clears all variables at the root context instance..
        /// </summary>
        public void ClearLocal()
        {
            this.exctx.ScInstance.GetRootContext().Reset();
        }

        public void FireEvents(bool isWait = false)
        {
            this.TriggerEvents(isWait);
        }

        /// <summary>
        /// according to stepping granularity 
        /// if Mechanical execution，pealeable
        /// request one step at one time and step by step execution
        /// </summary>
        /// <returns></returns>        
        public void TriggerStep(bool isRunScActionFirst = false)
        {
            // Does nothing while stopped, paused, or while any current atomic state is pending.
            if (!(exctx.IsRunning() && !exctx.GetSCXMLExecutor().IsPause) || 
                exctx.ScInstance.CurrentStatus.GetStates().Find(x => x.IsPending) != null) {
                return; 
            }


            //执行实体动作
            isTriggerStepRunning = true;

            // Action-first mode runs at most one pending action. Entries whose Step has no exits,
            // entries or transitions are skipped. After the action one queued event is handled and
            // the call returns, leaving Steps alone.
            if (isRunScActionFirst)
                while (true)
                {
                    //优先执行 PendingSteps 
                    if (this.PendingSteps.TryDequeue(out StepRecond sr))
                    {
                        if (sr.Step != null && sr.Step.ExitStates.Count == 0 && sr.Step.EntryStates.Count == 0 && sr.Step.TransitSimpleTransitions.Count == 0)
                        {
                            continue;
                        }
                        sr.Run();
                        isTriggerStepRunning = false;
                        if (
                            externalEventQueue.TryDequeue(out TriggerEvent evt)
                            && evt != null)
                        {
                            EventStep(evt);
                            if (evt.Name.IndexOf(".Waiting") < 0)
                            {
                                isTriggerStepRunning = false;
                            }
                        }
                        return;
                    }
                    else { break; }
                }
            else
            {
                //优先执行 externalEventQueue,一般用于页面初始化
                if (
                 externalEventQueue.TryDequeue(out TriggerEvent evt)
                 && evt != null)
                {
                    EventStep(evt);
                    if (evt.Name.IndexOf(".Waiting") < 0)
                    {
                        isTriggerStepRunning = false;
                    }
                }
            }

            while (true)
            {//执行 Exit/OnEntry/AnalyzeTransition 
                if (this.Steps.TryDequeue(out StepRecond sr))
                {
                    {
                        // Each exit, entry or transition step is followed by a StepMilliseconds
                        // sleep, giving a pause requested between steps a chance to be seen.
                        sr.Run();

                        Thread.Sleep(StepMilliseconds);
                    }
                    // A pause stops the drain between steps. Remaining Steps stay queued for the
                    // next TriggerStep.
                    if (exctx.GetSCXMLExecutor().IsPause)
                    {
                        //非Waitting状态
                        isTriggerStepRunning = false;
                        return;
                    }
                }
                else { break; }
            }

            while (true)
            {//执行Actions
                // Actions are run only after every queued step is done. Empty steps are skipped as
                // in action-first mode.
                if (this.PendingSteps.TryDequeue(out StepRecond sr))
                {
                    if (sr.Step != null &&  sr.Step.ExitStates.Count == 0 && sr.Step.EntryStates.Count == 0 && sr.Step.TransitSimpleTransitions.Count == 0)
                    {
                        continue;
                    }
                    sr.Run();

                }
                else { break; }
            }
            isTriggerStepRunning = false;
        }

        
        internal enum NextKinds
        {
            OnEntry = 0,
            OnExit = 1,
            OnScAction = 2
        }

        /// <summary>
        /// 推理步骤记录信息
        /// </summary>
        [Serializable]
        internal sealed class StepRecond
        {
            private SCXMLSemanticsImpl SCXMLSemanticsImpl;
            public SCXMLExecutionContext Exctx { get;private set; }
            public List<TransitionalState> StatesToInvoke { get;private set; }
            public Step Step { get; private set; }
            public EnterableState Es { get; internal set; }
            public NextKinds NextKind { get; private set; }
            public StepRecond(SCXMLSemanticsImpl semanticsImpl, SCXMLExecutionContext _exctx, List<TransitionalState> _statesToInvoke, Step _step, EnterableState es, NextKinds next)
            {
                SCXMLSemanticsImpl = semanticsImpl;
                Exctx = _exctx;
                StatesToInvoke = _statesToInvoke;
                Step = _step;
                Es = es;
                NextKind = next;
            }

            public Executable Exec { get; private set; }
            public ScAction ScAction { get; private set; }
            public StepRecond(SCXMLSemanticsImpl semanticsImpl, SCXMLExecutionContext _exctx, Executable exec, ScAction action, NextKinds next)
            {
                SCXMLSemanticsImpl = semanticsImpl;
                Exctx = _exctx;
                StatesToInvoke = null;
                Step = null;
                Exec = exec;
                ScAction = action;
                NextKind = next;
            }

            /// <summary>
            /// Dispatches on NextKind only. The fields it needs depend on the kind, and an unknown
            /// kind does nothing.
            /// </summary>
            public void Run()
            {
                if (this.NextKind == NextKinds.OnEntry)
                {
                    this.SCXMLSemanticsImpl.RunStep_OnEntry(this);
                }
                else if (this.NextKind == NextKinds.OnExit)
                {
                    this.SCXMLSemanticsImpl.RunStep_OnExit(this);
                }
                else if (this.NextKind == NextKinds.OnScAction)
                {
                    this.SCXMLSemanticsImpl.RunStep_OnScAction(this);
                }
            }
        }
    }
}
