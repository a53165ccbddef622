/*
 * A state machine variant that also keeps a list of conformance relationships. addConformance
 * appends with no duplicate check, and setConformance adopts the caller's list.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class ProtocolStateMachine : StateMachine
    {
        public List<ProtocolConformance> conformance = new List<ProtocolConformance>();

        public void addConformance(ProtocolConformance protocol)
        {
            conformance.Add(protocol);
        }
        public void setConformance(List<ProtocolConformance> protocolConformances)
        {
            conformance = protocolConformances;
        }
    }
}
