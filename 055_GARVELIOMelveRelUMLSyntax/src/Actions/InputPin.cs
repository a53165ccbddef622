/*
 * Concrete pin for values flowing into an action; adds nothing to Pin.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class InputPin : Pin {

        public InputPin() {
        }
    }
}
