/*
 * A vertex tagged with a kind that can reference an owning state and a state machine, each set
 * through its own setter.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class Pseudostate : Vertex
    {
        public State state = null;
        public StateMachine stateMachine = null;
        /// <summary>
        /// kind has no initializer, so it holds the enum's zero value until setKind runs.
        /// </summary>
        public PseudoStateKindType kind;

        public void setState(State data)
        {
            state = data;
        }
        public void setStateMachine(StateMachine machine)
        {
            stateMachine = machine;
        }
        public void setKind(PseudoStateKindType kindType)
        {
            kind = kindType;
        }
    }
}
