using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{

    /// <summary>
    /// A structural feature expresses the structural characteristics of instances of
	/// classifiers.
	/// 
	/// A structural feature specifies structural characteristics that instances of the
	/// featuring classifier will have in common. The values of the structural features may
	/// change over time, reflecting changes in the state of the corresponding featuring
	/// classifier instance.
	/// 
	/// (UML Superstructure V2.4.1 p.126)
	/// </summary>
    public abstract class StructuralFeature : Feature
    {

        public bool isReadOnly = false;
        public bool isOrdered = false;
        /// <summary>
        /// isUnique starts true while isOrdered starts false, so a new feature holds distinct
        /// values with no order.
        /// </summary>
        public bool isUnique = true;

        /// <summary>
		/// lower bound of the multiplicity of the typed element
		/// </summary>
		[OutputRemark(false)]
        public int lower = 1;
        /// <summary>
        /// lower and upper both default to 1. The ints and lowerValue/upperValue are stored
        /// independently; no setter checks lower against upper or updates the other form.
        /// </summary>
        public ValueSpecification lowerValue = null;

        /// <summary>
		/// upper bound of the multiplicity of the typed element
		/// </summary>
		[OutputRemark(false)]
        public int upper = 1;
        public ValueSpecification upperValue = null;
        /// <summary>
        /// Null until setType is called.
        /// </summary>
        public Type type=null;
        public void setIsReadOnly(bool isReadOnly)
        {
            this.isReadOnly = isReadOnly;
        }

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

        public void setUpper(int upper)
        {
            this.upper = upper;
        }

        public void setLower(int lower)
        {
            this.lower = lower;
        }

        public void setType(Type kind)
        {
            this.type = kind;
        }
    }
}
