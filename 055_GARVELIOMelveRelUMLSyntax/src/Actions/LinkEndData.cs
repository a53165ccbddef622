/*
 * Describes one end of a link: the Property for the end, an input pin supplying the end object,
 * and a single optional QualifierValue. Every field starts null and has its own setter.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndData : Element {

        public Property end = null;
        [OutputRemark(false)]
        public QualifierValue qualifier = null;
        public InputPin value = null;

        public void setEnd(Property end) {
            this.end = end;
        }

        public void setValue(InputPin value) {
            this.value = value;
        }

        /// <summary>
        /// The parameter is called value, but it goes into qualifier, not into the value field that
        /// setValue writes.
        /// </summary>
        public void setQualifier(QualifierValue value) {
            qualifier = value;
        }
    }
}
