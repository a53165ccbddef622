/*
 * Passes events and variable requests straight to a wrapped IO processor and reports its location
 * as "scxml". FireEvents does something only when the wrapped processor is an SCXMLExecutor; for
 * any other processor it does nothing.
 */
using System;
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2
{
    public class ExternalSCXMLIOProcessor : ISCXMLIOProcessor
    {
        ISCXMLIOProcessor processor;
        public ExternalSCXMLIOProcessor(ISCXMLIOProcessor processor)
        {
            this.processor = processor;
        }
        public void AddEvent(TriggerEvent @event)
        {
            processor.AddEvent(@event);
        }
        public void FireEvents(bool isWait = false)
        {
            (processor as SCXMLExecutor)?.FireEvents(isWait);
        }
        public string GetLocation()
        {
            return "scxml";
        }

        public Dictionary<String,Object> Vars()
        {
            return processor.Vars();
        }
    }

}
