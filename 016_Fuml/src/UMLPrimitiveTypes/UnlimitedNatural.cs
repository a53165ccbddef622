/*
 * Wraps an int as the public, mutable naturalValue; the parameterless constructor gives 0.
 */
namespace Fuml.UMLPrimitiveTypes
{
    public class UnlimitedNatural
    {
        public int naturalValue = 0;

        public UnlimitedNatural(int naturalValue)
        {
            this.naturalValue = naturalValue;
        }

        public UnlimitedNatural()
        {
            naturalValue = 0;
        }
    }
}
