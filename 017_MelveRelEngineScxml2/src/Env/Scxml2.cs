/*
 * Supplies the engine's default environment: logging wrappers for parse errors, engine errors and
 * XML reports, a listener that re-raises state-machine callbacks as .NET events, a facade bundling
 * those four, a URI-based path resolver, a demo stopwatch state machine, and the Simple evaluator.
 * The evaluator does not compute expressions itself. It parses each expression, builds a key from
 * the machine id, an underscore and the parsed form, and posts a calculation message to the
 * scheduling queue under the instance id. It then either returns at once or waits for the handler
 * to answer. The interfaces that follow define the contracts these classes and the engine share.
 */
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.Scxml2.Invoke;
using MelveRel.Engine.Scxml2.Model;
using BelreVan.ScriptExcute;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Formats parser exceptions with a fixed prefix and suffix and logs them at the matching
    /// level. The message is only built when that level is enabled, and any exception detail beyond
    /// Message is dropped.
    /// </summary>
    public class SimpleErrorHandler
    {
        private static string MSG_PREFIX = "SCXML SAX Parsing: ";

        private static string MSG_POSTFIX = " Correct the SCXML document.";

        public void Error(Exception exception)
        {
            if (LogUtils.AppLog.IsErrorEnabled)
            {
                LogUtils.AppLog.Error(MSG_PREFIX + exception.Message + MSG_POSTFIX);
            }
        }

        public void FatalError(Exception exception)
        {
            if (LogUtils.AppLog.IsFatalEnabled)
            {
                LogUtils.AppLog.Fatal(MSG_PREFIX + exception.Message + MSG_POSTFIX);
            }
        }

        public void Warning(Exception exception)
        {
            if (LogUtils.AppLog.IsWarnEnabled)
            {
                LogUtils.AppLog.Warn(MSG_PREFIX + exception.Message + MSG_POSTFIX);
            }
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Turns an error code, detail and context object into one line of the form CODE (detail):
    /// context, then hands it to HandleErrorMessage. The context is read according to the code. An
    /// unknown code, or a context of an unexpected type, leaves just the CODE (detail): header.
    /// </summary>
    public class SimpleErrorReporter : IErrorReporter
    {
        public void OnError(string errCode, string errDetail, Object errCtx)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append(errCode).Append(" (");
            buffer.Append(errDetail).Append("): ");

            if (errCode == "NO_INITIAL")
            {
                // For NO_INITIAL the context is either the whole document or the state lacking an
                // initial child, giving for example NO_INITIAL (missing): State followed by that
                // state's path.
                if (errCtx is SCXML) buffer.Append("<SCXML>");
                else if (errCtx is State) buffer.Append($"State {LogUtils.GetTTPath((State)errCtx)}");
            }
            else if (errCode == "UNKNOWN_ACTION")
            {
                // errCtx must be non-null here, since its runtime type name is what gets printed.
                buffer.Append("Action: ").Append(errCtx.GetType().Name);
            }
            else if (errCode == "ILLEGAL_CONFIG")
            {
                // An enumerator positioned on an entry pairs a parent state (Key) with the
                // children found in it (Value). The Value must be a List<EnterableState> or the
                // cast throws.
                if (errCtx is IDictionaryEnumerator)
                {
                    var entry = (IDictionaryEnumerator)errCtx;
                    EnterableState err1 = (EnterableState)entry.Key;
                    List<EnterableState> err1Children = (List<EnterableState>)entry.Value;

                    buffer.Append($"{LogUtils.GetTTPath(err1)} : [");
                    IEnumerator iterator = (IEnumerator)err1Children.GetEnumerator();
                    // The separator is appended only after checking that another item follows. Two
                    // children a and b yield [a, b] with no trailing comma, and an empty list
                    // yields [].
                    bool hasNext = iterator.MoveNext();
                    while (hasNext)
                    {
                        EnterableState child = (EnterableState)iterator.Current;
                        buffer.Append(LogUtils.GetTTPath(child));
                        hasNext = iterator.MoveNext();
                        if (hasNext) buffer.Append(", ");
                    }

                    buffer.Append(']');
                }
                else if (errCtx is IList)
                {
                    // A bare list means the offending states sit at document level, so the prefix
                    // is <SCXML>. The object must actually be a List<EnterableState>, not just any
                    // IList.
                    List<EnterableState> err2 = (List<EnterableState>)errCtx;
                    buffer.Append($"<SCXML> : [");
                    IEnumerator iterator = (IEnumerator)err2.GetEnumerator();
                    bool hasNext = iterator.MoveNext();
                    while (hasNext)
                    {
                        EnterableState state = (EnterableState)iterator.Current;
                        buffer.Append(LogUtils.GetTTPath(state));
                        hasNext = iterator.MoveNext();
                        if (hasNext) buffer.Append(", ");
                    }

                    buffer.Append(']');
                }
            }
            else if (errCode == "EXPRESSION_ERROR")
            {
                // Executable elements are reported by the path of their parent transition target,
                // not by themselves.
                if (errCtx is Executable)
                {
                    TransitionTarget tt = ((Executable)errCtx).Parent;
                    buffer.Append($"Expression error inside {LogUtils.GetTTPath(tt)}");
                }
                else if (errCtx is Data)
                {
                    buffer.Append("Expression error for data element with id ").Append(((Data)errCtx).Id);
                }
                else if (errCtx is SCXML)
                {
                    buffer.Append("Expression error inside the global script");
                }
            }

            HandleErrorMessage(errCode, errDetail, errCtx, buffer);
        }

        /// <summary>
        /// Only the built message is used and it is logged at warning level. The code, detail and
        /// context arguments are ignored.
        /// </summary>
        protected void HandleErrorMessage(string errorCode, string errDetail, Object errCtx, StringBuilder errorMessage)
        {
            if (LogUtils.AppLog.IsWarnEnabled)
            {
                LogUtils.AppLog.Warn(errorMessage.ToString());
            }
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Evaluator for the Simple data model that delegates work to the scheduling message queue
    /// rather than evaluating locally. Each call parses the text with CollaborationScriptContent,
    /// derives a key from the machine id and the parsed content, and sends a CalculationMessage
    /// addressed to the instance id. The methods differ only in whether and how they wait for a
    /// reply.
    /// </summary>
    public class SimpleEvaluator : IEvaluator
    {
        public static string SUPPORTED_DATA_MODEL = "Simple";

        private static string ERR_CTX_TYPE = "Error evaluating Simple expression, Context must be a SimpleContext";

        /// <summary>
        /// Generated once per process as a letter followed by the GUID, with hyphens replaced by x.
        /// This makes a single identifier-like token unlikely to clash with document variables.
        /// EvalAssign binds data to it temporarily.
        /// </summary>
        private static string ASSIGN_VARIABLE_NAME = ("a" + Guid.NewGuid().ToString().Replace('-', 'x'));

        string IEvaluator.SupportedDataModel => SUPPORTED_DATA_MODEL;

        bool IEvaluator.RequiresGlobalContext => false;

        /// <summary>
        /// Fire-and-forget: the message carries no callback or wait handle, and the method returns
        /// the expression text itself, not a computed value. A null expression returns null without
        /// sending anything, and a context that is not a SimpleContext is rejected.
        /// </summary>
        public object Eval(IContext ctx, string expr)
        {
            if (expr == null) return null;
            SimpleContext simpleContext = ctx as SimpleContext;
            if (simpleContext != null)
            {
                // A context with no system context gets this evaluator stored as a local variable
                // named SimpleEvaluator.
                if (simpleContext.GetSystemContext() == null)
                {
                    simpleContext.SetLocal("SimpleEvaluator", this);
                }
                try
                {
                    var scBase = CollaborationScriptContent.Parsing(expr);
                    string stateID = ((IContext)ctx).SCInstance.StateMachine.SCXMLContext.InstanceId;
                    CalculationMessageEventArg eventArg = new CalculationMessageEventArg()
                    {
                        Sender = ctx.SCInstance.StateMachine.Id,
                        Message = new CalculationMessage()
                        {
                            Key = ctx.SCInstance.StateMachine.Id + "_" + scBase.ToString(),
                        }
                    };

                    SchedulingEngine.MQ.SchedulingMQ.SendMessage(stateID, eventArg);
                    return expr;
                }
                catch (Exception expressionEvalException)
                {
                    // Any failure while parsing or sending is wrapped with the expression text,
                    // keeping the original as the inner exception, which EvalAssign later unwraps.
                    throw new SCXMLExpressionException("eval('" + expr + "'): " + expressionEvalException.Message, expressionEvalException);
                }
            }
            else
            {
                throw new SCXMLExpressionException(SimpleEvaluator.ERR_CTX_TYPE);
            }
        }
        /// <summary>
        /// Sends the script with a callback from NewMethod and a wait handle, then blocks on
        /// WaitOne with no timeout until the handle is set. The return value is always true. The
        /// script's outcome reaches listeners only through the Output message the callback posts.
        /// </summary>
        public object EvalScript(IContext ctx, string script)
        {
            var scBase = CollaborationScriptContent.Parsing(script);
            AutoResetEvent handlerEvent = new AutoResetEvent(false);
            string stateID = ((IContext)ctx).SCInstance.StateMachine.SCXMLContext.InstanceId;
            CalculationMessageEventArg eventArg = new CalculationMessageEventArg()
            {
                Sender = ctx.SCInstance.StateMachine.Id,
                Message = new CalculationMessage()
                {
                    Key = ctx.SCInstance.StateMachine.Id + "_" + scBase.ToString(),
                    CallBack = NewMethod(ctx),
                    WaitEvent = handlerEvent
                }
            };

            SchedulingEngine.MQ.SchedulingMQ.SendMessage(stateID, eventArg);
            handlerEvent.WaitOne();
            return true;
        }
        /// <summary>
        /// Child contexts are SimpleContext instances chained to the parent, whatever type the
        /// parent is.
        /// </summary>
        public IContext NewContext(IContext parent)
        {
            return new SimpleContext(parent);
        }
        /// <summary>
        /// Synchronous condition check; null or empty text is false without a round trip. The key
        /// computed here is both sent in the message and used to find the answer in the callback's
        /// dictionary, so the result must be stored under exactly that key.
        /// </summary>
        public bool EvalCond(IContext ctx, string expr)
        {
            if (string.IsNullOrEmpty(expr))
                return false;
            var scBase = CollaborationScriptContent.Parsing(expr);
            string key = ctx.SCInstance.StateMachine.Id + "_" + scBase.ToString();
            bool result = false;
            AutoResetEvent handlerEvent = new AutoResetEvent(false);
            string stateID = ((IContext)ctx).SCInstance.StateMachine.SCXMLContext.InstanceId;
            CalculationMessageEventArg eventArg = new CalculationMessageEventArg()
            {
                Sender = ctx.SCInstance.StateMachine.Id,
                Message = new CalculationMessage()
                {
                    Key = key,
                    WaitEvent = handlerEvent,
                    CallBack = (resultDictionary) => {
                        // The result stays false when the dictionary is null or lacks the key. A
                        // present value must be a bool, since it is cast directly.
                        if (resultDictionary != null &&
                            resultDictionary.TryGetValue(key, out object data))
                            result = (bool)data;
                    },
                    CalculationMessageType = CalculationMessageType.Condition
                }
            };

            SchedulingEngine.MQ.SchedulingMQ.SendMessage(stateID, eventArg);
            // Blocks the calling thread with no timeout. If the callback runs before the handle is
            // set, the result read afterwards is the value it stored, otherwise false.
            handlerEvent.WaitOne();
            return result;
        }
        /// <summary>
        /// Non-blocking variant of EvalCond. The callback completes a TaskCompletionSource instead
        /// of setting a wait handle, and the message is also flagged IsStateMachineOrActivity. A
        /// missing or non-bool value yields false rather than throwing.
        /// </summary>
        public async Task<bool> EvalCondAsync(IContext ctx, string expr)
        {
            if (string.IsNullOrEmpty(expr))
                return false;

            var scBase = CollaborationScriptContent.Parsing(expr);
            string key = $"{ctx.SCInstance.StateMachine.Id}_{scBase}";
            var tcs = new TaskCompletionSource<bool>();
            string stateID = ctx.SCInstance.StateMachine.SCXMLContext.InstanceId;

            var eventArg = new CalculationMessageEventArg
            {
                Sender = ctx.SCInstance.StateMachine.Id,
                Message = new CalculationMessage
                {
                    Key = key,
                    CallBack = (resultDictionary) =>
                    {
                        if (resultDictionary != null &&
                            resultDictionary.TryGetValue(key, out object data) &&
                            data is bool resultBool)
                        {
                            // TrySetResult makes a second callback, or one arriving after the
                            // timeout, a harmless no-op.
                            tcs.TrySetResult(resultBool);
                        }
                        else
                        {
                            tcs.TrySetResult(false);
                        }
                    },
                    CalculationMessageType = CalculationMessageType.Condition
                    , IsStateMachineOrActivity = true
                }
            };
            SchedulingEngine.MQ.SchedulingMQ.SendMessage(stateID, eventArg);
            
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(5)); // 5秒超时
            // Whichever task finishes first wins, and ConfigureAwait(false) lets the continuation
            // run on any thread.
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask).ConfigureAwait(false);

            // A timeout returns false; otherwise Result is read from an already completed task, so
            // it does not block. For example, a reply after 6 seconds is ignored and the condition
            // evaluates false.
            return completedTask == tcs.Task && tcs.Task.Result;

        }
        /// <summary>
        /// Builds EvalScript's callback, which forwards the result dictionary unchanged as an
        /// Output ListenMessage to the same instance id, sent as this machine. ctx is captured, so
        /// the instance id is read when the callback runs, not when it is created.
        /// </summary>
        private static Action<Dictionary<string, object>> NewMethod(IContext ctx)
        {
            return (dic) => {
                SchedulingEngine.MQ.SchedulingMQ.SendMessage(ctx.SCInstance.StateMachine.SCXMLContext.InstanceId, new ListenMessageEventArg() { Message = new ListenMessage() { Type = ListenMessage.MessageType.Output, Content = dic, Sender = ctx.SCInstance.StateMachine.Id } });
            };
        }

        /// <summary>
        /// Copies data-model values by type. Strings, Int32 and bool are immutable and returned as
        /// is, and XML nodes are deep-cloned. Lists and dictionaries are rebuilt recursively as
        /// List&lt;object&gt; and Dictionary&lt;object, object&gt;. Anything else becomes its
        /// ToString() text, so a long 5 comes back as the string 5 and loses its type.
        /// </summary>
        public object CloneData(object data)
        {
            if (data != null)
            {
                if (data is string ||
                    ((data is Int32))
                    || (data is bool))
                {
                    return data;
                }
                else if (data is XmlNode)
                {
                    return ((XmlNode)data).CloneNode(true);
                }
                else if (data is XmlNodeList)
                {
                    // An XmlNodeList becomes a List<XmlNode> of deep clones, detached from the
                    // live list.
                    XmlNodeList source = (XmlNodeList)data;
                    List<XmlNode> copy = new List<XmlNode>();
                    foreach (XmlNode orig in source)
                    {
                        copy.Add(orig.CloneNode(true));
                    }
                    return copy;
                }
                else if (data is IList)
                {
                    var sourceList = ((IList)data);
                    List<object> listCopy = new List<object>();
                    foreach (object orig in sourceList)
                    {
                        listCopy.Add(CloneData(orig));
                    }
                    return listCopy;
                }
                else
                {
                    IDictionary sourceMap = data as IDictionary;
                    if (sourceMap != null)
                    {
                        Dictionary<object, object> mapCopy = new Dictionary<object, object>();
                        foreach (DictionaryEntry origEntry in sourceMap)
                        {
                            // Keys are cloned too, so if two keys clone to equal values, Add
                            // throws.
                            mapCopy.Add(CloneData(origEntry.Key), CloneData(origEntry.Value));
                        }
                        return mapCopy;
                    }
                    else
                    {
                        return CloneUnknownDataType(data);
                    }
                }


            }
            else return null;
        }
        /// <summary>
        /// Fallback for types CloneData does not recognise. data is non-null here because CloneData
        /// handles null first.
        /// </summary>
        protected object CloneUnknownDataType(object data)
        {
            return (data.ToString());
        }
        /// <summary>
        /// Assigns by evaluating the text location=&lt;generated name&gt;, with data bound to that
        /// name in ctx.Vars for the duration of the call. Eval posts this text through the queue
        /// like any other expression.
        /// </summary>
        public void EvalAssign(IContext ctx, string location, object data)
        {
            StringBuilder assignExpr = new StringBuilder(location).Append("=").Append(ASSIGN_VARIABLE_NAME);
            try
            {
                // Dictionary.Add throws if the name is already bound, so two assigns on one
                // context cannot share the binding at the same time.
                ctx.Vars.Add(ASSIGN_VARIABLE_NAME, data);
                Eval(ctx, assignExpr.ToString());
            }
            catch (SCXMLExpressionException ex)
            {
                // Errors wrapped by Eval are rethrown with the location and the inner message, for
                // example Error evaluating assign to location="x": followed by the cause.
                if ((ex.GetBaseException() != null) &&
                    (ex.InnerException != null) && (ex.InnerException.Message != null))
                {
                    throw new SCXMLExpressionException("Error evaluating assign to location=\"" + location + "\": "
                            + ex.InnerException.Message);
                }
                throw ex;
            }
            finally
            {
                // Runs even on failure, so the temporary binding never outlives the call.
                ctx.Vars.Remove(ASSIGN_VARIABLE_NAME);
            }
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
	/// <summary>
	/// Supplies Simple-data-model evaluators. The document argument is ignored, and each
	/// GetEvaluator call returns a fresh SimpleEvaluator, separate from the one exposed by
	/// Evaluator.
	/// </summary>
	public class SimpleEvaluatorProvider : IEvaluatorProvider
    {

        public string SupportedDatamodel { get; private set; } = "Simple";

		public IEvaluator Evaluator { get; private set; } = new SimpleEvaluator();

        public IEvaluator GetEvaluator(SCXML document)
        {
            return new SimpleEvaluator();
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Adapts engine listener callbacks into .NET events so several handlers can subscribe. With no
    /// subscribers, each callback does nothing.
    /// </summary>
    public class SimpleSCXMLListener : ISCXMLListener
    {
        public event Action<EnterableState> OnStateClose;
        public event Action<EnterableState> OnStateEntry;
        public event Action<EnterableState> OnStateExit;
        public event Action<TransitionTarget, TransitionTarget, Transition, String> OnStateTransition;
        public event Action<List<EnterableState>> OnStatePause;

        public void OnClose(EnterableState state)
        {
            // Holds the calling thread for one second before raising OnStateClose, delaying
            // whichever engine call triggers the close.
            Thread.Sleep(1000);
            OnStateClose?.Invoke(state);
        }

        public void OnEntry(EnterableState state)
        {
            if (LogUtils.AppLog.IsInfoEnabled)
            {
            } 
            OnStateEntry?.Invoke(state);
        }

        public void OnExit(EnterableState state)
        {
            if (LogUtils.AppLog.IsInfoEnabled)
            {
            } 
            OnStateExit?.Invoke(state);
        }

        public void OnPause(List<EnterableState> states)
        {
            OnStatePause?.Invoke(states);
        }
        public void OnTransition(TransitionTarget from, TransitionTarget to, Transition transition, string @event)
        {
            if (LogUtils.AppLog.IsInfoEnabled)
            {
            } 
            // Transitions flagged IsNoEventsTransition report an empty event name instead of the
            // event passed in. transition must be non-null.
            OnStateTransition?.Invoke(from, to, transition, transition.IsNoEventsTransition ? "" : @event);
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Logs XML reports at warning level as [type] message (info) at location. A null
    /// relatedInformation gives empty parentheses.
    /// </summary>
    public class SimpleXMLReporter
    {
        public void Report(string message, string errorType, object relatedInformation, string location)
        {
            if (LogUtils.AppLog.IsWarnEnabled)
            {
                LogUtils.AppLog.Warn("[" + errorType + "] " + message + " (" + relatedInformation?.ToString() + ") at " + location);
            }
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Demo state machine whose chart is loaded from stopwatch.xml and which keeps a
    /// tenths-of-a-second clock. A thread-pool timer advances the running counters every 100 ms.
    /// The display counters copy them on each tick unless a split is active, so Paused freezes the
    /// readout while time keeps counting.
    /// </summary>
    public class StopWatch : AbstractStateMachine
    {
        private static string DELIM = ":";

        private static string DOT = ".";

        private static string EMPTY = "";

        private static string ZERO = "0";

        public const string EVENT_START = "watch.start";

        public const string EVENT_STOP = "watch.stop";

        public const string EVENT_SPLIT = "watch.split";

        public const string EVENT_UNSPLIT = "watch.unsplit";

        public const string EVENT_RESET = "watch.reset";

        /// <summary>
        /// Running counters: fract holds tenths from 0 to 9, sec and min run 0 to 59, and hr runs 0
        /// to 99.
        /// </summary>
        private int hr, min, sec, fract;

        /// <summary>
        /// Snapshot shown by Display; it lags the running counters while split is true.
        /// </summary>
        private int dhr, dmin, dsec, dfract;

        private bool split;

        private System.Threading.Timer timer;

        /// <summary>
        /// FileInfo resolves the relative name against the process's current directory, and the
        /// full path is turned into a file URI.
        /// </summary>
        public StopWatch() : base(new Uri(new System.IO.FileInfo("stopwatch.xml").FullName))
        {
        }
        /// <summary>
        /// Zeroes both counter sets and clears split but leaves any timer running, so counting
        /// resumes from zero.
        /// </summary>
        public void Reset()
        {
            dfract = fract = dsec = sec = dmin = min = dhr = hr = 0;
            split = false;
        }

        /// <summary>
        /// Clears split so the display follows the counters again. The 100 ms timer (first tick
        /// after 100 ms) is only created if none exists, so repeated calls do not stack timers.
        /// </summary>
        public void Running()
        {
            split = false;
            if (timer == null)
            {
                timer = new System.Threading.Timer(delegate (Object state)
                {
                    Increment();
                }, null, 100, 100);
            }
        }

        public void Paused()
        {
            split = true;
        }

        /// <summary>
        /// Must follow Running, since timer is used without a null check. Change(0, 0) ends the
        /// periodic ticks, and the reference is dropped so a later Running creates a new timer.
        /// </summary>
        public void Stopped()
        {
            timer.Change(0, 0);
            timer = null;
        }

        public string Display()
        {
            // Hours, minutes and seconds are padded to two digits while tenths stay one digit:
            // dhr=1, dmin=5, dsec=30, dfract=7 gives 01:05:30.7.
            string hrs = (dhr > 9) ? EMPTY : ZERO;
            string mins = (dmin > 9) ? EMPTY : ZERO;
            string secs = (dsec > 9) ? EMPTY : ZERO;
            return (hrs + dhr + DELIM + mins + dmin + DELIM + secs + dsec + DOT + dfract);
        }

        /// <summary>
        /// Yields the Id of each state in the engine's current status, followed by one extra null
        /// item.
        /// </summary>
        public IEnumerable<string> GetCurrentState()
        {
            foreach (EnterableState s in this.Engine.GetStatus().GetStates())
            {
                yield return s.Id;
            }
            yield return null;
        }

        /// <summary>
        /// Carries like an odometer: 00:00:59.9 plus one tick becomes 00:01:00.0, and after
        /// 99:59:59.9 all counters wrap to zero.
        /// </summary>
        private void Increment()
        {
            if (fract < 9)
            {
                fract += 1;
            }
            else
            {
                fract = 0;
                if (sec < 59)
                {
                    sec += 1;
                }
                else
                {
                    sec = 0;
                    if (min < 59)
                    {
                        min += 1;
                    }
                    else
                    {
                        min = 0;
                        if (hr < 99)
                        {
                            hr += 1;
                        }
                        else
                        {
                            hr = 0;
                        }
                    }
                }
            }
            // The snapshot is copied only outside a split, which is how Paused freezes the
            // display.
            if (!split)
            {
                dhr = hr;
                dmin = min;
                dsec = sec;
                dfract = fract;
            }
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
	/// <summary>
	/// Facade over the four simple reporters, created once per Tracer. Each method forwards
	/// straight to the matching helper, so the behaviour and log format are theirs.
	/// </summary>
	public class Tracer
    {
        private SimpleErrorHandler errHandler;

        private SimpleErrorReporter errReporter;

        private SimpleSCXMLListener scxmlListener;

        private SimpleXMLReporter xmlReporter;

        public Tracer()
        {
            errHandler = new SimpleErrorHandler();
            errReporter = new SimpleErrorReporter();
            scxmlListener = new SimpleSCXMLListener();
            xmlReporter = new SimpleXMLReporter();
        }

        public void Warning(Exception exception)
        {
            errHandler.Warning(exception);
        }

        public void Error(Exception exception)
        {
            errHandler.Error(exception);
        }

        public void FatalError(Exception exception)
        {
            errHandler.FatalError(exception);
        }

        public void OnError(String errCode, String errDetail, Object errCtx)
        {
            errReporter.OnError(errCode, errDetail, errCtx);
        }

        public void OnEntry(EnterableState state)
        {
            scxmlListener.OnEntry(state);
        }

        public void OnExit(EnterableState state)
        {
            scxmlListener.OnExit(state);
        }

        public void OnTransition(TransitionTarget from, TransitionTarget to, Transition transition, string @event)
        {
            scxmlListener.OnTransition(from, to, transition, @event);
        }

        public void Report(string message, string errorType, object relatedInformation, string location)
        {
            xmlReporter.Report(message, errorType, relatedInformation, location);
        }
    }
}

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Resolves relative paths against a base URI using standard URI rules. Both methods return
    /// null instead of throwing when the combination fails.
    /// </summary>
    [Serializable]
    public class URLResolver : IPathResolver
    {
        private Uri BaseURL { get; set; }

        public URLResolver(Uri baseURL)
        {
            this.BaseURL = baseURL;
        }

        public IPathResolver GetResolver(string ctxPath)
        {
            try
            {
                Uri tempurl = new Uri(BaseURL, ctxPath);
                return new URLResolver(tempurl);
            }
            catch (Exception)
            {

            }
            return null;
        }

        public string ResolverPath(string ctxPath)
        {
            try
            {
                // Same resolution as GetResolver, but returns the absolute URI as text.
                Uri tempurl = new Uri(BaseURL, ctxPath);
                return tempurl.ToString();
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}


namespace MelveRel.Engine.Scxml2
{
    public delegate bool CurrentStateContainDelayTriggerHanlder(TriggerEvent evt);

    /// <summary>
    /// Each context holds its own Vars and can chain to a Parent. It also carries the SCInstance
    /// from which SimpleEvaluator reads the machine id and instance id.
    /// </summary>
    public interface IContext
    {
         void Reset();

         object this[string name] { get; set; }

         void SetLocal(String name, Object value);

         bool ContainKey(String name);

         bool ContainLocalKey(String name);

         Dictionary<string, Object> Vars { get; }

         IContext Parent { get; set; }

         SCXMLSystemContext GetSystemContext();

         SCInstance SCInstance { get; set; }
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface IErrorReporter
    {
        /// <summary>
        /// Called at any fatal errors.
        /// </summary>
        /// <param name="errCode">error code</param>
        /// <param name="errDetail">error details</param>
        /// <param name="errCtx">error context, any additional information for error causing. Actually, EnterableState, SCXML, Transaction or Iterator...</param>
        void OnError(String errCode, String errDetail, Object errCtx);
    }
}

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// SimpleEvaluator implements this contract. Its EvalCondAsync is not part of the interface, so
    /// callers holding an IEvaluator see only the blocking EvalCond.
    /// </summary>
    public interface IEvaluator
    {

        String SupportedDataModel { get;}

        bool RequiresGlobalContext { get;  }

        Object CloneData(Object data);

        Object Eval(IContext ctx, String expr);

        Object EvalScript(IContext ctx, String script);

        IContext NewContext(IContext parent);

        void EvalAssign(IContext ctx, String location, Object data);

        bool EvalCond(IContext ctx, String expr);
    }
}

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// SimpleEvaluatorProvider implements this; its GetEvaluator does not consult the document
    /// passed in.
    /// </summary>
    public interface IEvaluatorProvider
    {
        String SupportedDatamodel { get; }

        IEvaluator Evaluator { get; }

        IEvaluator GetEvaluator(SCXML document);
    }
}

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// Send and SendAsyn take the same arguments, except that only Send has durationTime.
    /// </summary>
    public interface IEventDispatcher
    {
        IEventDispatcher NewInstance();

        void Cancel(String sendId);

        void Send(IContext ctx, EnterableState es,
                Dictionary<String, ISCXMLIOProcessor> ioProcessors,
                String id, String target, String type, String @event,
                Object data, Object hints, long delay,object atguments, string durationTime);
        void SendAsyn(IContext ctx, EnterableState es,
                Dictionary<String, ISCXMLIOProcessor> ioProcessors,
                String id, String target, String type, String @event,
                Object data, Object hints, long delay, object atguments);
    }
}

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// URLResolver implements this: ResolverPath turns a relative path into an absolute one, and
    /// GetResolver returns a resolver rooted at that result.
    /// </summary>
    public interface IPathResolver
    {
        String ResolverPath(String ctxPath);

        IPathResolver GetResolver(String ctxPath);
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface ISCEngine
    {
        IContext Context { get;  }

        IScript Script { get; }

        Object Execute();
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface ISCLog
    {
        void Error(String str);

        void Error(String str, Exception exception);

        bool IsErrorEnabled { get; set; }

        void Fatal(String str);

        void Fatal(String str, Exception exception);

        bool IsFatalEnabled { get;  set; }

        void Warn(String str);

        void Warn(String str, Exception exception);

        bool IsWarnEnabled { get; set; }

        void Debug(String str);

        void Debug(String str, Exception exception);

        bool IsDebugEnabled { get; set; }

        void Info(String str);

        void Info(String str, Exception exception);

        bool IsInfoEnabled { get; set; }


        void Script(String str);

        void Script(String str, Exception exception);


        bool IsScriptEnabled { get; set;  }


        void Trace(String str);

        void Trace(String str, Exception exception);


        bool IsTraceEnabled { get; set; }
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface ISCXMLIOProcessor
    {
        void AddEvent(TriggerEvent @event);

        void FireEvents(bool isWait = false);

        Dictionary<string, Object> Vars();
    }
}

namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// SimpleSCXMLListener implements all five callbacks by raising matching events.
    /// </summary>
    public interface ISCXMLListener
    {

        void OnClose(EnterableState state);

        void OnEntry(EnterableState state);

        void OnExit(EnterableState state);

        void OnTransition(TransitionTarget from, TransitionTarget to, Transition transition, String @event);

        void OnPause(List<EnterableState> states);
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface ISCXMLSemantics
    {

        /// <summary>
        /// Normalize the specified state machine.
        /// </summary>
        SCXML NormalizeStateMachine(SCXML input, IErrorReporter errorReporter);

        /// <summary>
        /// Initialize the specified execution context.
        /// </summary>
        /// <param name='exctx'>
        /// Execute context state.
        /// </param>
        void Initialize(SCXMLExecutionContext exctx, Dictionary<string, Object> data);

        /// <summary>
        /// Collect Configuration. 
        /// </summary>
        /// <param name="exctx">Execute context state.</param>
        void FirstStep(SCXMLExecutionContext exctx);

        /// <summary>
        /// Calculate the next step.
        /// </summary>
        /// <param name="exctx">Execute context state.</param>
        void NextStep(SCXMLExecutionContext exctx, TriggerEvent @event);

        /// <summary>
        /// Finish the execution.
        /// </summary>
        /// <param name="exctx">Execute context state.</param>
        void FinalStep(SCXMLExecutionContext exctx);

        bool IsLegalConfiguration(List<EnterableState> states, IErrorReporter errorReporter);
    }
}

namespace MelveRel.Engine.Scxml2
{
    public interface IScript
    {
        String GetSourceText();
       
        String GetParsedText();

        String GetParsedText(int indent);

        Object Execute(IContext context);

        Object Execute(IContext context, params Object[] args);

        String[] GetParameters();

        String[] GetLocalVariables();

        List<String> GetVariables();

        Dictionary<String, Object> GetPragmas();

        Object Callable(IContext context);

        Object Callable(IContext context, params Object[] args);

        IScript Curry(params Object[] args);
    }
}
