/*
 * Unlimited-natural literal that starts at 0. The int overload wraps the number in a new
 * UnlimitedNatural, and the other overload stores the given object as is.
 */
using Fuml.UMLPrimitiveTypes;

namespace Fuml.Syntax.Values
{
    public class LiteralUnlimitedNatural : LiteralSpecification
    {
        public UnlimitedNatural value = new UnlimitedNatural(0);

        public void setValue(UnlimitedNatural value)
        {
            this.value = value;
        }

        public void setValue(int value)
        {
            setValue(new UnlimitedNatural(value));
        }
    }
}
