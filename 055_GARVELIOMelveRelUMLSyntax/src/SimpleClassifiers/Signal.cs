/*
 * A classifier with a list of attribute properties. addOwnedAttribute appends and allows
 * duplicates, and setOwnedAttribute swaps in the caller's list without copying it.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class Signal : Classifier
    {
        public List<Property> ownedAttribute = new List<Property>();

        public void addOwnedAttribute(Property Attribute)
        {
            this.ownedAttribute.Add(Attribute);
        }

        public void setOwnedAttribute(List<Property> properties)
        {
            this.ownedAttribute = properties;
        }
    }
}
