using System;
using System.Collections.Generic;
using MelveRel.Engine.Scxml2.Model;
using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.Scxml2.IO;


namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// The state machine instance. This is where runtime configuration is managed and where the state machine will be executed.
    /// The Initialize function will perform data model initialization.
    /// ErrorReporter and IOProcessor can be ignored with default value supplied if that functionality is not needed.
    /// </summary>
    [Serializable]
    public class SCInstance
    {
        private const long serialVersionUID = 2L;

        // Error Messages
        private const String ERR_NO_STATE_MACHINE = "SCInstance: State machine not set";
        private const String ERR_NO_ERROR_REPORTER = "SCInstance: ErrorReporter not set";

        // A volatiling indicator so to interrupt state machine executor as needed
        internal volatile bool IsPending = false;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="internalIOProcessor"></param>
        /// <param name="evaluator"></param>
        /// <param name="errorReporter"></param>
        protected internal SCInstance(ISCXMLIOProcessor internalIOProcessor, IEvaluator evaluator, IErrorReporter errorReporter)
        {
            this.InternalIOProcessor = internalIOProcessor;
            this.Evaluator = evaluator;
            this.ErrorReporter = errorReporter;
            // Status wraps this same configuration object, so status queries always reflect the
            // live configuration.
            this.StateConfiguration = new StateConfiguration();
            this.CurrentStatus = new Status(this.StateConfiguration);
            this.Contexts = new Dictionary<EnterableState, IContext>();
            this.Histories = new Dictionary<History, List<EnterableState>>();
        }

        /// <summary>
        /// InternalIOProcessor
        /// </summary>
        protected internal ISCXMLIOProcessor InternalIOProcessor { get; set; }

        /// <summary>
        /// Evaluator
        /// </summary>
        protected internal IEvaluator Evaluator { get; set; }

        /// <summary>
        /// ErrorReporter
        /// </summary>
        protected internal IErrorReporter ErrorReporter { get; set; }

        /// <summary>
        /// State machine definition
        /// </summary>
        protected internal SCXML StateMachine { get; set; }

        /// <summary>
        /// Current state configuration
        /// </summary>
        protected internal StateConfiguration StateConfiguration { get; private set; }

        /// <summary>
        /// Current state machine status
        /// </summary>
        protected internal Status CurrentStatus { get; private set; }

        /// <summary>
        /// running indicator
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// whether or not it is using a single context for global data model due to language limitation
        /// </summary>
        public bool IsSingleContext { get; set; }

        /// <summary>
        /// initialization indicator
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// System context
        /// </summary>
        private SCXMLSystemContext SystemContext { get; set; }

        /// <summary>
        /// Global context
        /// </summary>
        private IContext GlobalContext { get; set; }

        /// <summary>
        /// Contexts
        /// </summary>
        private Dictionary<EnterableState, IContext> Contexts { get; set; }

        /// <summary>
        /// History
        /// </summary>
        private Dictionary<History, List<EnterableState>> Histories { get; set; }

        /// <summary>
        /// Initialize a new SCInstance
        /// </summary>
        public void Initialize()
        {
            IsRunning = false;
            // Checks run in this order: a state machine must be set, a missing evaluator falls
            // back to SimpleEvaluator, and the document's datamodel must match the evaluator, all
            // before the error reporter is checked.
            if (this.StateMachine == null)
            {
                throw new ModelException(SCInstance.ERR_NO_STATE_MACHINE);
            }
            if (this.Evaluator == null)
            {
                this.Evaluator = new SimpleEvaluator();
            }
            // IsSingleContext is only ever turned on here, never back off; once set, every state
            // shares the global context.
            if (Evaluator.RequiresGlobalContext)
            {
                IsSingleContext = true;
            }
            if (!String.IsNullOrEmpty(this.StateMachine.DataModeName) && !this.StateMachine.DataModeName.Equals(Evaluator.SupportedDataModel))
            {
                throw new ModelException("Incompatible SCXML document datamodel \"" + this.StateMachine.DataModeName + "\" for evaluator " + Evaluator.GetType().Name + " supported datamodel \"" + Evaluator.SupportedDataModel + "\"");
            }
            if (this.ErrorReporter == null)
            {
                throw new ModelException(SCInstance.ERR_NO_ERROR_REPORTER);
            }
            // Contexts, histories and the system and global contexts are dropped; they are rebuilt
            // lazily on next access.
            this.SystemContext = null;
            this.GlobalContext = null;
            this.StateConfiguration = new StateConfiguration();
            this.CurrentStatus = new Status(this.StateConfiguration);
            this.Contexts.Clear();
            this.Histories.Clear();
            this.IsInitialized = true;
        }

        /// <summary>
        /// Initialize Data Model
        /// </summary>
        /// <param name="data">Data</param>
        public void InitializeDataModel(Dictionary<String, Object>  data)
        {
            // Data is cloned into the global context only if it already exists;
            // InitializeDataModel does not create it.
            if (this.GlobalContext != null) // in the case of ECMAScript, all the datamodel are in global context
            {
                DataModel dataModel = StateMachine.DataModel;
                CloneDataModel(dataModel, GlobalContext, Evaluator, ErrorReporter);

                if (data != null)
                {
                    foreach (String name in data.Keys)
                    {
                        // Only names the data model already declares are overwritten; any other
                        // keys in data are ignored here.
                        if (this.GlobalContext != null  && this.GlobalContext.ContainKey(name))
                        {
                            this.GlobalContext[name] = data[name];
                        }
                    }
                }

                // Early binding: contexts, and with them their data models, are created for the
                // top-level children now rather than on first entry.
                if (!this.StateMachine.IsLateBinding)
                {
                    foreach (EnterableState state in this.StateMachine.GetChildren())
                    {
                        this.GetContext(state);
                    }
                }
            }

            // The same data model is also cloned into the root context when it exists. Unlike the
            // global context, unknown names fall back to the root context's Vars.
            if (this.rootContext != null) // in the case of ECMAScript, all the datamodel are in global context
            {
                DataModel dataModel = StateMachine.DataModel;
                CloneDataModel(dataModel, this.rootContext, Evaluator, ErrorReporter);

                if (data != null)
                {
                    foreach (String name in data.Keys)
                    {
                        if (this.rootContext.ContainKey(name))
                        {
                            this.rootContext[name] = data[name];
                        }
                        else if(this.rootContext.Vars != null)
                        {
                            this.rootContext.Vars[name] = data[name];
                        }
                    }
                }

                if (!this.StateMachine.IsLateBinding)
                {
                    foreach (EnterableState state in this.StateMachine.GetChildren())
                    {
                        this.GetContext(state);
                    }
                }
            }
        }

        /// <summary>
        /// detach all external context dependennt functions
        /// </summary>
        public void Detach()
        {
            // The instance keeps its configuration and contexts but cannot run until new
            // collaborators are attached; a later Initialize throws until an error reporter is set
            // again.
            this.InternalIOProcessor = null;
            this.Evaluator = null;
            this.ErrorReporter = null;
        }

        /// <summary>
        /// Clone data model
        /// </summary>
        /// <param name="dataModel">the data model to be cloned</param>
        /// <param name="ctx">the context where to clone</param>
        /// <param name="evaluator">the evaluator to evaluate the data model</param>
        /// <param name="errorReporter">the erroReporter to be used in the case of error on data model</param>
        protected void CloneDataModel(DataModel dataModel, IContext ctx, IEvaluator evaluator, IErrorReporter errorReporter)
        {
            // A null data model, or an evaluator reporting the "null" datamodel, clones nothing.
            if (dataModel == null || evaluator.SupportedDataModel.Equals(EvaluatorConstants.NULL_DATA_MODEL))
            {
                return;
            }
            Data[] datas = dataModel.Datas;

            if (datas == null || datas.Length == 0)
            {
                return;
            }

            foreach (Data data in datas)
            {
                // In the global context, values already present, for example ones seeded from
                // outside, are kept and not re-evaluated.
                if (this.GlobalContext == ctx && ctx.ContainKey(data.Id)) // don't override the ones from external environment
                {
                    continue;
                }

                Object value = null;
                bool setData = false;

                // Priority is src, then expr, then an already parsed value; with none of them the
                // id is bound to null.
                if (!String.IsNullOrEmpty(data.Src))
                {
                    String src = data.Src;
                    IPathResolver pathResolver = StateMachine.PathResolver;
                    if (pathResolver != null)
                    {
                        src = pathResolver.ResolverPath(src);
                    }
                    try {
                        data.ParsedValue = IO.ContentParser.DEFAULT_PARSER.ParseResource(src);
                        value = evaluator.CloneData(data.ParsedValue.GetValue());
                        setData = true;
                    }
                    catch(Exception e) {
                        // On a load or evaluation failure an "error.execution" event of type 5 is
                        // queued when a processor is attached, the error is reported, and the id
                        // is left unset.
                        if (InternalIOProcessor != null)
                        {
                            InternalIOProcessor.AddEvent(new EventBuilder("error.execution", 5).Build());
                        }
                        errorReporter.OnError("EXECUTION_ERROR", e.Message, data);
                    }
                }
                else if (!String.IsNullOrEmpty(data.Expr))
                {
                    try
                    {
                        // Expressions are evaluated in the target context, so they can refer to
                        // data cloned earlier in the same loop.
                        value = evaluator.Eval(ctx, data.Expr);
                        setData = true;
                    }
                    catch (SCXMLExpressionException ex)
                    {

                        if (InternalIOProcessor != null)
                        {
                            InternalIOProcessor.AddEvent(new EventBuilder("error.execution", 5).Build());
                        }
                        errorReporter.OnError("EXPRESSION_ERROR", ex.Message, data);
                    }
                }
                else if (data.ParsedValue != null)
                {
                    value = evaluator.CloneData(data.ParsedValue.GetValue());
                    setData = true;
                }
                else
                {
                    setData = true;
                }

                if (setData)
                {
                    ctx.SetLocal(data.Id, value);
                }
            }
        }

        /// <summary>
        /// Get a context for a given state
        /// </summary>
        /// <param name="state">the state from which the context is obtained</param>
        /// <returns></returns>
        public IContext GetContext(EnterableState state)
        {
            if (state == null)
            {
                return null;
            }
            IContext ctx;
            this.Contexts.TryGetValue(state,out ctx);
            // A cached context is reused, so a state's data model is cloned only on the first
            // lookup after a reset.
            if (ctx == null)
            {
                if (IsSingleContext)
                {
                    ctx = GetGlobalContext();
                }
                else
                {
                    EnterableState parent = state.Parent;
                    
                    if (parent == null)
                    {
                        // create a child context for each first-level state containing the global context for name lookup inheritance purposes
                        ctx = Evaluator.NewContext(GetGlobalContext());
                    }
                    else
                    {
                        // the context for a child state inherits from its own parent's context
                        ctx = Evaluator.NewContext(GetContext(parent));
                    }
                }
                // clone datamodel
                if (state is TransitionalState)
                {
                    DataModel dataModel = ((TransitionalState)state).DataModel;
                    CloneDataModel(dataModel, ctx, Evaluator, ErrorReporter);
                }
                this.Contexts[state] = ctx;
            }
            // The instance is written onto the context on every lookup, cached ones included.
            if (ctx != null)
            {
                // make sure making current instance access available from a nested state
                ctx.SCInstance = this;
            }
            return ctx;
        }

        /// <summary>
        /// Get Last known configuration for a history
        /// </summary>
        /// <param name="history">the history</param>
        /// <returns></returns>
        public List<EnterableState> GetLastConfiguration(History history)
        {
            List<EnterableState> states;
            this.Histories.TryGetValue(history, out states);
            // An unknown history gets a new empty list that is not stored, so adding to it has no
            // effect on the instance.
            if (states == null)
            {
                states = new List<EnterableState>();
            }
            return states;
        }

        /// <summary>
        /// Set latest known configuration for a history
        /// </summary>
        /// <param name="history">the history to be set with new states</param>
        /// <param name="lc">new states</param>
        public void SetLastConfiguration(History history, List<EnterableState> lc)
        {
            // The list is stored by reference, so later changes to it by the caller change the
            // stored history.
            this.Histories[history] = lc;
        }

        /// <summary>
        /// Reset Last known configuration for a history
        /// </summary>
        /// <param name="history">the history to be reset</param>
        public void ResetConfiguration(History history)
        {
            this.Histories.Remove(history);
        }

        /// <summary>
        /// Start SCInstance
        /// </summary>
        public void Start()
        {
            // Only a stopped machine that has reached a final state refuses to start; calling
            // Start while already running is allowed.
            if (!IsRunning
                  && CurrentStatus.IsFinal)
            {
                throw new Exception("The state machine is in a Final state and cannot be set running again");
            }
            IsRunning = true;
        }

        /// <summary>
        /// Stop scInstance
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Pending 
        /// </summary>
        public void Pending()
        {
            IsPending = true;
        }

        /// <summary>
        /// Resume
        /// </summary>
        public void Resume()
        {
            IsPending = false;
        }
    
        /// <summary>
        /// Reset SCInstance
        /// </summary>
        public void Reset()
        {
            // Reset replaces the configuration and Status objects. A system context built earlier
            // still holds the old Status until Initialize clears it.
            this.StateConfiguration = new StateConfiguration();
            this.CurrentStatus = new Status(this.StateConfiguration);
            this.Contexts = new Dictionary<EnterableState, IContext>();
            this.Histories = new Dictionary<History, List<EnterableState>>();
            IsRunning = false;
        }

        /// <summary>
        /// SetEvaluator for SCinstance
        /// </summary>
        /// <param name="evaluator"></param>
        /// <param name="reAttach"></param>
        public void SetEvaluator(IEvaluator evaluator, bool reAttach)
        {
            Evaluator = evaluator;
            if (this.IsInitialized)
            {
                // Setting an evaluator without re-attaching re-initializes the instance and so
                // discards all runtime data; re-attaching keeps the data but requires a non-null
                // evaluator.
                if (!reAttach)
                {
                    Initialize();
                }
                else if (evaluator == null)
                {
                    throw new ModelException("SCInstance: re-attached without Evaluator");
                }
            }
        }
        private IContext rootContext = null;
        /// <summary>
        /// 获取根上下文
        /// </summary>
        /// <returns></returns>
        public IContext GetRootContext()
        {
            if(rootContext == null)
            {
                rootContext = new SimpleContext();
            }
            return rootContext;
        }
        public void SetRootContext(IContext context)
        {
            rootContext = context;
            // A null argument gets replaced with a new empty SimpleContext, so the root context is
            // never null after this call.
            GetRootContext();
            if(SystemContext !=null)
            {
                // Updates an existing system context so it now sits on the new root context.
                SystemContext.SetSystemContext(new SimpleContext(rootContext));
            }

        }
        /// <summary>
        /// GetSystemContext
        /// </summary>
        /// <returns></returns>
        public IContext GetSystemContext()
        {
            if (this.SystemContext == null)
            {
                GetRootContext();
                if (rootContext != null)
                {
                    IContext systemContext = new SimpleContext(rootContext);
                    this.SystemContext = new SCXMLSystemContext(systemContext);
                    // A new session id is generated each time the system context is rebuilt, for
                    // example after Initialize.
                    this.SystemContext.GetSystemContext()["_sessionid"] = Guid.NewGuid().ToString();
                    var Name = (StateMachine != null && StateMachine.Name != null)? StateMachine.Name : "";
                    this.SystemContext.GetContext()["_name"] = Name;



                    // Stores the status here so that Builtin.IsMember can find it.
                    this.SystemContext.GetPlatformVariables()["status"] = this.CurrentStatus;
                }
            }
            return this.SystemContext?.GetContext();
        }
        /// <summary>
        /// GetGlobalContext
        /// </summary>
        /// <returns></returns>
        public IContext GetGlobalContext()
        {
            if (this.GlobalContext == null)
            {
                GetSystemContext();
                if (this.SystemContext != null)
                {
                    // The global context is layered on the system context, so system variables can
                    // be reached by name lookup from every state context.
                    this.GlobalContext = Evaluator.NewContext(SystemContext);
                }
            }
            return this.GlobalContext;
        }
    }
}
