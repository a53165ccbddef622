/*
 * Abstract base for input and output pins, storing control, ordering and uniqueness flags and a
 * multiplicity given both as plain integers and as ValueSpecification objects.
 */
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public abstract class Pin : ObjectNode {

	    public bool isControl = false;

        /// <summary>
        /// With these defaults a pin is unordered and unique, with multiplicity 1..1.
        /// </summary>
        public bool isOrdered = false;
        public bool isUnique = true;
        [OutputRemark(false)]
        public int lower = 1;
        public ValueSpecification lowerValue = null;
        [OutputRemark(false)]
        public int upper = 1;
        public ValueSpecification upperValue = null;

        protected Pin() {
        }

        public void setIsControl(bool bvalue) {
            isControl = bvalue;
        }

        public void setIsOrdered(bool isOrdered) {
            this.isOrdered = isOrdered;
        }

        public void setIsUnique(bool isUnique) {
            this.isUnique = isUnique;
        }

        public void setUpperValue(ValueSpecification upperValue) {
            this.upperValue = upperValue;
        }

        public void setLowerValue(ValueSpecification lowerValue) {
            this.lowerValue = lowerValue;
        }

        /// <summary>
        /// Stores the number as given without checking it against lower, so a caller can set upper
        /// to 0 while lower stays 1.
        /// </summary>
        public void setUpper(int upper) {
            this.upper = upper;
        }

        public void setLower(int lower) {
            this.lower = lower;
        }
    }
}
