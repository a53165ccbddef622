namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Context for action execution
    /// </summary>
    public class ScActionExecutionContext
    {
        /// <summary>
        /// A limited view of the execution context for actions to use; every member reads the
        /// wrapped context when it is called.
        /// </summary>
        private SCXMLExecutionContext exctx;
        public ScActionExecutionContext(SCXMLExecutionContext exctx)
        {
            this.exctx = exctx;
        }

        /// <summary>
        /// Reference to state machine definition
        /// </summary>
        public Model.SCXML StateMachine
        {
            get
            {
                return exctx.StateMachine;
            }
        }

        /// <summary>
        /// Reference to global context
        /// </summary>
        public IContext GlobalContext
        {
            get
            {
                // Goes through the instance, so the global context is created on first access if
                // it does not exist yet.
                return exctx.ScInstance.GetGlobalContext();
            }
        }

        /// <summary>
        /// Reference to event
        /// </summary>
        public TriggerEvent Event { get; set; }

        /// <summary>
        /// GetContext for given state
        /// </summary>
        /// <param name="state">given state</param>
        /// <returns></returns>
        public IContext GetContext(Model.EnterableState state)
        {
            // Contexts are created lazily; see SCInstance.GetContext.
            return exctx.ScInstance.GetContext(state);
        }

        /// <summary>
        /// GetEvaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator GetEvaluator()
        {
            return exctx.GetEvaluator();
        }
        /// <summary>
        /// GetErrorReporter
        /// </summary>
        /// <returns></returns>
        public IErrorReporter GetErrorReporter()
        {
            return exctx.GetErrorReporter();
        }

        /// <summary>
        /// GetEventDispatcher
        /// </summary>
        /// <returns></returns>
        public IEventDispatcher GetEventDispatcher()
        {
            return exctx.GetEventDispatcher();
        }

        /// <summary>
        /// GetInternalIOProcessor
        /// </summary>
        /// <returns></returns>
        public ISCXMLIOProcessor GetInternalIOProcessor()
        {
            // The execution context itself acts as the internal IO processor.
            return exctx;
        }
    }

}
