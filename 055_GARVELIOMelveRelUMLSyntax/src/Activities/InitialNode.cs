/*
 * Control node that adds no state; its public constructor does nothing.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class InitialNode : ControlNode {

        public InitialNode() {
        }
    }
}
