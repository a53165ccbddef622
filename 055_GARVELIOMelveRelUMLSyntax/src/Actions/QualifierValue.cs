/*
 * Pairs a qualifier Property with the input pin that supplies its value; both are null until
 * setQualifier and setValue run.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class QualifierValue : Element {

        public Property qualifier = null;
        public InputPin value = null;

        public void setQualifier(Property property) {
            qualifier = property;
        }

        public void setValue(InputPin input) {
            value = input;
        }
    }
}
