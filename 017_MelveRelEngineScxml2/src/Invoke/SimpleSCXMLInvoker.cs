/*
 * Runs a child SCXML document for an invoke. The document is read from a URL or from inline text,
 * bound to the parent executor under InvokerId, and started with the given parameters on a
 * background thread. SetParentSCXMLExecutor must be called before Invoke or InvokeContent. Until
 * one of these succeeds, GetChildIOProcessor returns null, and ParentEvent and Cancel have no
 * executor to send events to.
 */
using System.Text;
using MelveRel.Engine.Scxml2.IO;
using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2.Invoke
{
    /// <summary>
    /// Invokes another SCXML document as a child state machine of the invoking one. The child
    /// runs on its own thread; it reports its end to the parent as "done.invoke.&lt;id&gt;".
    /// </summary>
    public class SimpleSCXMLInvoker : IInvoker
    {
        private SCXMLExecutor parentSCXMLExecutor;

        /// <summary>
        /// Set by Execute, and read by GetChildIOProcessor, ParentEvent and Cancel, which the
        /// parent may call while the child runs.
        /// </summary>
        private SCXMLExecutor executor;

        /// <summary>
        /// Volatile, so a Cancel on one thread is seen by later ParentEvent calls on another.
        /// </summary>
        private volatile bool cancelled;

        public string InvokerId { get; set; }

        public void SetParentSCXMLExecutor(SCXMLExecutor scxmlExecutor)
        {
            parentSCXMLExecutor = scxmlExecutor;
        }

        public ISCXMLIOProcessor GetChildIOProcessor()
        {
            return executor;
        }

        public void Invoke(string url, Dictionary<string, object> @params)
        {
            SCXML scxml;
            try
            {
                scxml = SCXMLReader.Read(url);
            }
            catch (Exception e)
            {
                // Read failures of any kind are raised as InvokerException, with the original as
                // cause.
                throw new InvokerException(e.Message, e);
            }
            if (scxml == null)
                throw new InvokerException("Cannot parse SCXML document " + url);
            Execute(scxml, @params);
        }

        public void InvokeContent(string content, Dictionary<string, object> @params)
        {
            SCXML scxml;
            try
            {
                // The content is encoded as UTF-8 for the reader, and null content is read as an
                // empty stream.
                using var stream = new MemoryStream(Encoding.UTF8.GetBytes(content ?? string.Empty));
                scxml = SCXMLReader.Read(stream);
            }
            catch (Exception e)
            {
                throw new InvokerException(e.Message, e);
            }
            if (scxml == null)
                throw new InvokerException("Cannot parse SCXML content");
            Execute(scxml, @params);
        }

        public void ParentEvent(TriggerEvent @event)
        {
            // After Cancel, parent events are no longer forwarded. Cancel itself still delivers
            // its own cancel event.
            if (!cancelled)
                executor?.AddEvent(@event);
        }

        public void Cancel()
        {
            cancelled = true;
            executor?.AddEvent(new EventBuilder("cancel.invoke." + InvokerId, TriggerEvent.CANCEL_EVENT).Build());
        }

        private void Execute(SCXML scxml, Dictionary<string, object> @params)
        {
            if (parentSCXMLExecutor == null)
                throw new InvokerException("No parent state machine to invoke from");
            try
            {
                var parentMachine = parentSCXMLExecutor.GetStateMachine();
                // The child takes the parent machine's context only when it has none of its own,
                // and takes the invoker id only when it has no id.
                scxml.SCXMLContext ??= parentMachine?.SCXMLContext;
                scxml.Id ??= InvokerId;
                executor = new SCXMLExecutor(parentSCXMLExecutor, InvokerId, scxml);
                executor.SetStateMachine(scxml);
            }
            catch (ModelException e)
            {
                throw new InvokerException(e.Message, e);
            }
            // The executor and parameters are copied to locals, so the thread runs with this
            // call's values even if the field changes later. Null parameters become an empty
            // dictionary.
            var child = executor;
            var data = @params ?? new Dictionary<string, object>();
            new Thread(() =>
            {
                try
                {
                    child.Go(data);
                }
                catch (Exception e)
                {
                    // Failures on the child's thread are logged and not passed to the caller of
                    // Invoke, which has already returned.
                    Env.LogUtils.AppLog.Error("Invoked state machine " + InvokerId + " failed: " + e.Message, e);
                }
            }) { IsBackground = true, Name = "SCXMLInvoke" }.Start();
        }
    }
}
