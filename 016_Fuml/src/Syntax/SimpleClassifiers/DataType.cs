/*
 * Data type whose addOwnedAttribute registers a property as an attribute and an owned member and
 * lists it in ownedAttribute. It then points the property back at this type.
 */
using Fuml.Syntax.Classification;

namespace Fuml.Syntax.SimpleClassifiers
{
    public class DataType : Classifier
    {
        public PropertyList ownedAttribute = new PropertyList();

        public void addOwnedAttribute(Property ownedAttribute)
        {
            addAttribute(ownedAttribute);
            addOwnedMember(ownedAttribute);
            this.ownedAttribute.addValue(ownedAttribute);
            ownedAttribute._setDatatype(this);
        }
    }
}
