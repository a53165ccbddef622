/*
 * An action holding one input pin for the exception, null until setException.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class RaiseExceptionAction : Action_ {

        public InputPin exception = null;

        public void setException(InputPin inputPin) {
            exception = inputPin;
        }
    }
}
