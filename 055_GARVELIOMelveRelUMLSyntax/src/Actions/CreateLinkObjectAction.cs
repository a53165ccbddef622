/*
 * A link-creating action that also exposes a result output pin, set through setResult.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class CreateLinkObjectAction : CreateLinkAction {

        public OutputPin result = null;

        public void setResult(OutputPin input) {
            result = input;
        }
    }
}
