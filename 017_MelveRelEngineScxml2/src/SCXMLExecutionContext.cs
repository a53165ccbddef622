using System.Collections.Concurrent;
using MelveRel.Engine.Scxml2.Invoke;
using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Everything one state machine run needs: the instance (configuration and contexts), the
    /// queue of internal events, the IO processors events can be sent to, the invokers started
    /// by the active states, and the evaluator, dispatcher, error reporter and listeners. The
    /// context is itself the internal IO processor.
    /// </summary>
    public class SCXMLExecutionContext : ISCXMLIOProcessor
    {
        private readonly ConcurrentQueue<TriggerEvent> internalEventQueue = new ConcurrentQueue<TriggerEvent>();

        private readonly Dictionary<string, ISCXMLIOProcessor> ioProcessors = new Dictionary<string, ISCXMLIOProcessor>();

        private readonly Dictionary<string, Type> invokerClasses = new Dictionary<string, Type>();

        private readonly Dictionary<Model.Invoke, string> invokeIds = new Dictionary<Model.Invoke, string>();

        private readonly Dictionary<string, IInvoker> invokers = new Dictionary<string, IInvoker>();

        private readonly NotificationRegistry notificationRegistry = new NotificationRegistry();

        private IErrorReporter errorReporter;

        public SCXMLExecutionContext(SCXMLExecutor scxmlExecutor, IEvaluator evaluator, IEventDispatcher eventDispatcher, IErrorReporter errorReporter)
        {
            SCXMLExecutor = scxmlExecutor;
            EventDispatcher = eventDispatcher;
            this.errorReporter = errorReporter;
            ScInstance = new SCInstance(this, evaluator, errorReporter);
            ScActionExecutionContext = new ScActionExecutionContext(this);
        }

        public SCXMLExecutor SCXMLExecutor { get; }

        public SCInstance ScInstance { get; }

        public ScActionExecutionContext ScActionExecutionContext { get; }

        public IEventDispatcher EventDispatcher { get; set; }

        public IErrorReporter ErrorReporter
        {
            get { return errorReporter; }
            set
            {
                errorReporter = value;
                ScInstance.ErrorReporter = value;
            }
        }

        /// <summary>
        /// Whether the resulting configuration of each step is checked for legality; off unless
        /// SCXMLExecutor.SetCheckLegalConfiguration turns it on.
        /// </summary>
        public bool IsCheckLegalConfiguration { get; set; }

        public SCXML StateMachine
        {
            get { return ScInstance.StateMachine; }
            set { ScInstance.StateMachine = value; }
        }

        /// <summary>The invokers started, with their invoke ids.</summary>
        public Dictionary<Model.Invoke, string> InvokeIds => invokeIds;

        public SCXMLExecutor GetSCXMLExecutor() => SCXMLExecutor;

        public NotificationRegistry GetNotificationRegistry() => notificationRegistry;

        public IErrorReporter GetErrorReporter() => errorReporter;

        public IEventDispatcher GetEventDispatcher() => EventDispatcher;

        public IEvaluator GetEvaluator() => ScInstance.Evaluator;

        public ISCXMLIOProcessor GetInternalIOProcessor() => this;

        public void SetEvaluator(IEvaluator evaluator)
        {
            ScInstance.SetEvaluator(evaluator, false);
        }

        public bool IsRunning() => ScInstance.IsRunning;

        public void Start()
        {
            ScInstance.Start();
        }

        public void Stop()
        {
            ScInstance.Stop();
        }

        /// <summary>
        /// Prepares a run: cancels invokers still running, empties the internal queue, initializes
        /// the instance, publishes the IO processors and loads the data model with data.
        /// </summary>
        public void Initialize(Dictionary<string, object> data)
        {
            CancelAllInvokers();
            internalEventQueue.Clear();
            ScInstance.Initialize();
            InitializeIOProcessors();
            ScInstance.InitializeDataModel(data);
        }

        /// <summary>Forgets the run: invokers, internal events and the instance's configuration.</summary>
        public void Reset()
        {
            CancelAllInvokers();
            internalEventQueue.Clear();
            ScInstance.Reset();
        }

        public void RegisterInvokerClass(string type, Type invokerClass)
        {
            invokerClasses[StripTrailingSlash(type)] = invokerClass;
        }

        public void UnregisterInvokerClass(string type)
        {
            invokerClasses.Remove(StripTrailingSlash(type));
        }

        /// <summary>A new invoker of the class registered for type.</summary>
        public IInvoker NewInvoker(string type)
        {
            if (!invokerClasses.TryGetValue(StripTrailingSlash(type), out var invokerClass))
                throw new InvokerException("No Invoker registered for type \"" + StripTrailingSlash(type) + "\"");
            try
            {
                return (IInvoker)Activator.CreateInstance(invokerClass);
            }
            catch (Exception e)
            {
                throw new InvokerException(e.Message, e);
            }
        }

        public IInvoker GetInvoker(Model.Invoke invoke)
        {
            return invokeIds.TryGetValue(invoke, out var id) && invokers.TryGetValue(id, out var invoker) ? invoker : null;
        }

        /// <summary>Records a started invoker; events can then be sent to it as "#_&lt;invoke id&gt;".</summary>
        public void RegisterInvoker(Model.Invoke invoke, IInvoker invoker)
        {
            var invokeId = invoker.InvokerId;
            invokeIds[invoke] = invokeId;
            invokers[invokeId] = invoker;
            var child = invoker.GetChildIOProcessor();
            if (child != null)
                ioProcessors[SCXMLIOProcessorConst.EVENT_PROCESSOR_ALIAS_PREFIX + invokeId] = child;
        }

        /// <summary>Cancels the invoker of invoke; a failing cancel raises "failed.invoke.&lt;id&gt;".</summary>
        public void CancelInvoker(Model.Invoke invoke)
        {
            if (!invokeIds.TryGetValue(invoke, out var invokeId))
                return;
            try
            {
                if (invokers.TryGetValue(invokeId, out var invoker))
                    invoker.Cancel();
            }
            catch (InvokerException)
            {
                AddEvent(new EventBuilder("failed.invoke." + invokeId, TriggerEvent.ERROR_EVENT).Build());
            }
            invokers.Remove(invokeId);
            invokeIds.Remove(invoke);
            ioProcessors.Remove(SCXMLIOProcessorConst.EVENT_PROCESSOR_ALIAS_PREFIX + invokeId);
        }

        public void AddEvent(TriggerEvent @event)
        {
            if (@event != null)
                internalEventQueue.Enqueue(@event);
        }

        /// <summary>Internal events are taken by the running step; nothing to start here.</summary>
        public void FireEvents(bool isWait = false)
        {
        }

        public Dictionary<string, object> Vars()
        {
            return ScInstance.GetRootContext()?.Vars;
        }

        public bool HasPendingInternalEvent()
        {
            return !internalEventQueue.IsEmpty;
        }

        public TriggerEvent NextInternalEvent()
        {
            return internalEventQueue.TryDequeue(out var @event) ? @event : null;
        }

        private void CancelAllInvokers()
        {
            foreach (var invoke in invokeIds.Keys.ToList())
                CancelInvoker(invoke);
        }

        /// <summary>
        /// Publishes the IO processors to the system context ("_ioprocessors"): the document's
        /// own queue, the internal queue, the parent machine and the product's send types.
        /// </summary>
        private void InitializeIOProcessors()
        {
            var external = new ExternalSCXMLIOProcessor(SCXMLExecutor);
            ioProcessors[SCXMLIOProcessorConst.DEFAULT_EVENT_PROCESSOR] = external;
            ioProcessors[SCXMLIOProcessorConst.SCXML_EVENT_PROCESSOR] = external;
            ioProcessors[SCXMLIOProcessorConst.INTERNAL_EVENT_PROCESSOR] = this;
            ioProcessors[SCXMLIOProcessorConst.INVOKE_EVENT_PROCESSOR] = new ExternalInvokeIOProcessor(SCXMLExecutor);
            ioProcessors[SCXMLIOProcessorConst.CHANGE_EVENT_PROCESSOR] = new ExternalFireIOProcessor(SCXMLExecutor);
            if (SCXMLExecutor?.ParentSCXMLIOProcessor != null)
                ioProcessors[SCXMLIOProcessorConst.PARENT_EVENT_PROCESSOR] = SCXMLExecutor.ParentSCXMLIOProcessor;
            var systemContext = ScInstance.GetSystemContext();
            if (systemContext != null)
            {
                var sessionId = systemContext[SCXMLSystemContext.SESSIONID_KEY] as string;
                if (!string.IsNullOrEmpty(sessionId))
                    ioProcessors[SCXMLIOProcessorConst.SCXML_SESSION_EVENT_PROCESSOR_PREFIX + sessionId] = external;
                systemContext.SetLocal(SCXMLSystemContext.IOPROCESSORS_KEY, ioProcessors);
            }
        }

        private static string StripTrailingSlash(string uri)
        {
            return uri != null && uri.EndsWith("/") ? uri.Substring(0, uri.Length - 1) : uri;
        }
    }
}
