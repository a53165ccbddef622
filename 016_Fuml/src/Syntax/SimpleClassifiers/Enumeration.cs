/*
 * Enumeration whose addOwnedLiteral makes a literal an owned member and lists it. It then links
 * the literal back through _setEnumeration.
 */
namespace Fuml.Syntax.SimpleClassifiers
{
    public class Enumeration : DataType
    {
        public EnumerationLiteralList ownedLiteral = new EnumerationLiteralList();

        public void addOwnedLiteral(EnumerationLiteral ownedLiteral)
        {
            addOwnedMember(ownedLiteral);
            this.ownedLiteral.addValue(ownedLiteral);
            ownedLiteral._setEnumeration(this);
        }
    }
}
