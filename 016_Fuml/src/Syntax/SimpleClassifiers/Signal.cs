/*
 * Signal classifier whose addOwnedAttribute registers a property as an attribute, an owned member
 * and a list entry. Unlike DataType, it sets no back-reference on the property.
 */
using Fuml.Syntax.Classification;

namespace Fuml.Syntax.SimpleClassifiers
{
    public class Signal : Classifier
    {
        public PropertyList ownedAttribute = new PropertyList();

        public void addOwnedAttribute(Property ownedAttribute)
        {
            addAttribute(ownedAttribute);
            addOwnedMember(ownedAttribute);
            this.ownedAttribute.addValue(ownedAttribute);
        }
    }
}
