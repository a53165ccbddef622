/*
 * A call action that names the Operation to invoke and the input pin giving the target object;
 * both fields begin null and are filled by their setters.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class CallOperationAction : CallAction {

        public Operation operation = null;
        public InputPin target = null;

        public void setTarget(InputPin target) {
            this.target = target;
        }

        public void setOperation(Operation operation) {
            this.operation = operation;
        }
    }
}
