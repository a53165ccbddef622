/*
 * Concrete final node with no fields of its own, only a public constructor.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class FlowFinalNode : FinalNode {

        public FlowFinalNode() {
        }
    }
}
