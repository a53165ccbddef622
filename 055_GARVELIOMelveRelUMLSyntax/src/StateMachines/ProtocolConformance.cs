/*
 * A directed relationship that pairs a general and a specific protocol state machine. Both start
 * null, and each setter stores only its reference without linking back.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class ProtocolConformance : CommonStructure.DirectedRelationship
    {
        public ProtocolStateMachine generalMachine = null;
        public ProtocolStateMachine specificMachine = null;

        public void setGeneralMachine(ProtocolStateMachine stateMachine)
        {
            generalMachine = stateMachine;
        }
        public void setSpecificMachine(ProtocolStateMachine stateMachine)
        {
            specificMachine = stateMachine;
        }
    }
}
