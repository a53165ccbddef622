using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{

    /// <summary>
    /// Slot defines feature values
	/// 
	/// A slot specifies that an entity modeled by an instance specification has a value or
	/// values for a specific structural feature.
	/// 
	/// (UML V2.4.1 p.638)
    /// </summary>

    public class Slot : Element
    {
        public InstanceSpecification owningInstance = null;
        public StructuralFeature definingFeature = null;
        /// <summary>
        /// Values keep insertion order and may repeat. setValue stores the caller's list, so later
        /// addValue calls change it, and a null list makes them throw.
        /// </summary>
        public List<ValueSpecification> value = new List<ValueSpecification>();

        #region Methodverwaltung
        public void setDefiningFeature(StructuralFeature definingFeature)
        {
            this.definingFeature = definingFeature;
        }

        public void addValue(ValueSpecification value)
        {
            this.value.Add(value);
        }

        public void setValue(List<ValueSpecification> values)
        {
            this.value = values;
        }

        public void setOwningInstance(InstanceSpecification owningInstance)
        {
            this.owningInstance = owningInstance;
        }
        #endregion Methodverwaltung
    }
}
