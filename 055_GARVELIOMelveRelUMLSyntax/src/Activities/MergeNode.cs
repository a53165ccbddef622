/*
 * Control node without extra fields; its constructor is empty.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class MergeNode : ControlNode {

        public MergeNode() {
        }
    }
}
