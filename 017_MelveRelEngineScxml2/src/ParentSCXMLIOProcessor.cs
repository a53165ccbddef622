/*
 * Wraps the IO processor of an invoked session, tagged with its InvokeId, until Close detaches it.
 * After Close, IsClosed is true, AddEvent drops events and FireEvents does nothing.
 */
using System;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2
{
    public class ParentSCXMLIOProcessor : ISCXMLIOProcessor
    {
        private ISCXMLIOProcessor processor;
        public ParentSCXMLIOProcessor(ISCXMLIOProcessor processor, String invokeId)
        {
            this.processor = processor;
            this.InvokeId = invokeId;
        }

        public void AddEvent(TriggerEvent @event)
        {
            processor?.AddEvent(@event);
        }

        public String InvokeId { get; private set; }

        /// <summary>
        /// Clearing the reference is exactly what IsClosed tests.
        /// </summary>
        public void Close()
        {
            processor = null;
        }

        public void FireEvents(bool isWait = false)
        {
            (processor as SCXMLExecutor)?.FireEvents(isWait);
        }

        public Dictionary<String, Object> Vars()
        {
            return processor.Vars();
        }

        public bool IsClosed
        {
            get { return this.processor == null; }
        }

    }
}
