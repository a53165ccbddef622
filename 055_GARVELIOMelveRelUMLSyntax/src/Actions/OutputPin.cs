/*
 * Concrete pin for values produced by an action; adds nothing to Pin.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class OutputPin : Pin {

        public OutputPin() {
        }
    }
}
