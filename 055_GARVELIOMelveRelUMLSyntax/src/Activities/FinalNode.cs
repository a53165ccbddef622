/*
 * Abstract control node that FlowFinalNode derives from; it adds no state.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public abstract class FinalNode : ControlNode {

        protected FinalNode() {
        }
    }
}
