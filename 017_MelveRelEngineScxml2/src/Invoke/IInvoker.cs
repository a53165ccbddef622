using System;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2.Invoke
{
    /// <summary>
    /// Bridge between a parent state machine and an invoked service or child machine. The parent
    /// executor is set through SetParentSCXMLExecutor, and parent events reach the child through
    /// ParentEvent. Child output comes back through the processor from GetChildIOProcessor.
    /// </summary>
    public interface IInvoker
    {
        String InvokerId {
            set;
            get;
        }

        /// <summary>
        /// Set the parent state machine(SCXMLExecutor)
        /// </summary>
        /// <param name="scxmlExecutor"></param>
        void SetParentSCXMLExecutor(SCXMLExecutor scxmlExecutor);
        /// <summary>
        /// Get io processor of the invoker.
        /// </summary>
        /// <returns></returns>
        ISCXMLIOProcessor GetChildIOProcessor();
        /// <summary>
        /// Invoke external service with specified URL, transfer params.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="params"></param>
        void Invoke(String url, Dictionary<String, Object> @params);
        /// <summary>
        /// Invoke specified SCXML content, transfer params
        /// </summary>
        /// <param name="content"></param>
        /// <param name="params"></param>
        void InvokeContent(String content, Dictionary<String, Object> @params);
        /// <summary>
        /// Turn the event to invoked state machine.
        /// </summary>
        /// <param name="event"></param>
        void ParentEvent(TriggerEvent @event);
        /// <summary>
        /// invoke cancel.
        /// </summary>
        void Cancel();
    }
}
