/*
 * Extends the accept-event action with one output pin, returnInformation, which stays null until
 * setReturnInformation stores a pin.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class AcceptCallAction : AcceptEventAction {

        public OutputPin returnInformation = null;

        public void setReturnInformation(OutputPin returnInformation) {
            this.returnInformation = returnInformation;
        }
    }
}
