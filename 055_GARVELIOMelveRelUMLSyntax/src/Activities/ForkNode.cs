/*
 * Control node with no added fields, created through its empty public constructor.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class ForkNode : ControlNode {

        public ForkNode() {
        }
    }
}
