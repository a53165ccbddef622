/*
 * Named element linking one event to a list of ports; the event goes into eventModel through
 * setEvent, and ports are appended one at a time or replaced by the caller's list object.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class Trigger : NamedElement
    {
        public Event eventModel = null;
        public List<Port> port = new List<Port>();

        public void setEvent(Event e)
        {
            this.eventModel = e;
        }

        public void addPort(Port portData)
        {
            this.port.Add(portData);
        }

        public void setPort(List<Port> ports)
        {
            this.port = ports;
        }
    }
}
