/*
 * An input pin that records the action supplying its value; fromAction starts null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ActionInputPin : InputPin {

        public Action_ fromAction = null;

        public void setFromAction(Action_ action) {
            fromAction = action;
        }
    }
}
