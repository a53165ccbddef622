/*
 * Abstract element describing multiplicity through plain int bounds and separate
 * ValueSpecification bounds, plus ordered and unique flags. The two kinds of bound are never
 * synchronized: setUpper does not touch upperValue and setUpperValue does not touch upper.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class MultiplicityElement : Element
    {
        public bool isOrdered = false;
        public bool isUnique = true;
        [OutputRemark(false)]
        public int lower = 1;
        public ValueSpecification lowerValue = null;
        [OutputRemark(false)]
        public int upper = 1;
        public ValueSpecification upperValue = null;

        /// <summary>
        /// Sets both bounds to 1 again, matching the field initializers, so a new instance starts
        /// as exactly one.
        /// </summary>
        public MultiplicityElement()
        {
            setUpper(1);
            setLower(1);
        }

        // Setter methods
        public void setIsOrdered(bool isOrdered)
        {
            this.isOrdered = isOrdered;
        }

        public void setIsUnique(bool isUnique)
        {
            this.isUnique = isUnique;
        }

        public void setUpperValue(ValueSpecification upperValue)
        {
            this.upperValue = upperValue;
        }

        public void setLowerValue(ValueSpecification lowerValue)
        {
            this.lowerValue = lowerValue;
        }

        /// <summary>
        /// No range check: setUpper(0) after setLower(1) leaves lower above upper as given.
        /// </summary>
        public void setUpper(int upper)
        {
            this.upper = upper;
        }

        public void setLower(int lower)
        {
            this.lower = lower;
        }
    }
}
