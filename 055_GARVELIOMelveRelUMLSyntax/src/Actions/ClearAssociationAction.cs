/*
 * Records an Association and an object_ input pin for clearing association links; both fields
 * start null and are set through setAssociation and setObject.
 */
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ClearAssociationAction : Action_ {

        public Association association = null;
        public InputPin object_ = null;

        public void setAssociation(Association association) {
            this.association = association;
        }

        public void setObject(InputPin o) {
            object_ = o;
        }
    }
}
