/*
 * A connectable element describing an activity variable: it can be scoped to an Activity or to a
 * StructuredActivityNode, and carries the same ordering, uniqueness and multiplicity fields as
 * Pin.
 */
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class Variable : ConnectableElement {

        /// <summary>
        /// activityScope and scope are independent fields; setting one leaves the other as it was,
        /// so both can be non-null at once.
        /// </summary>
        public Activity activityScope = null;
        public StructuredActivityNode scope = null;
        public bool isOrdered = false;
        public bool isUnique = true;
        [OutputRemark(false)]
        public int lower = 1;
        public ValueSpecification lowerValue = null;
        [OutputRemark(false)]
        public int upper = 1;
        public ValueSpecification upperValue = null;

        public void setActivityScope(Activity activity) {
            activityScope = activity;
        }

        public void setScope(StructuredActivityNode node) {
            scope = node;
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
        /// No check against lower is made, so upper 0 with lower 1 is stored as given.
        /// </summary>
        public void setUpper(int upper) {
            this.upper = upper;
        }

        public void setLower(int lower) {
            this.lower = lower;
        }
    }
}
