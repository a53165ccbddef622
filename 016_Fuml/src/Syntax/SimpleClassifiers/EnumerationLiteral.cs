/*
 * Enumeration value. _setEnumeration adds the enumeration as a classifier and points both the
 * classifier and enumeration fields at it.
 */
using Fuml.Syntax.Classification;

namespace Fuml.Syntax.SimpleClassifiers
{
    public class EnumerationLiteral : InstanceSpecification
    {
        public Enumeration enumeration = null;
        public Enumeration classifier = null;

        public void _setEnumeration(Enumeration enumeration)
        {
            addClassifier(enumeration);
            classifier = enumeration;
            this.enumeration = enumeration;
        }
    }
}
