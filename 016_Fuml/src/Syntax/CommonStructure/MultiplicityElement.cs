/*
 * Keeps a multiplicity both as plain numbers (upper, lower) and as value specifications
 * (upperValue, lowerValue). The int setters build new literals from the numbers. The
 * ValueSpecification setters copy a number back only from the matching literal type.
 */
using Fuml.Syntax.Values;
using Fuml.UMLPrimitiveTypes;

namespace Fuml.Syntax.CommonStructure
{
    public class MultiplicityElement : Element
    {
        public bool isOrdered = false;
        public bool isUnique = true;
        public UnlimitedNatural upper = new UnlimitedNatural(1);
        public int lower = 1;
        public ValueSpecification upperValue = null;
        public ValueSpecification lowerValue = null;

        public MultiplicityElement()
        {
            // Going through the setters gives 1..1 together with matching literal objects, not
            // just the field defaults.
            setUpper(1);
            setLower(1);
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
            // Any other kind of specification, such as a LiteralInteger, is stored, but upper
            // keeps its previous number.
            if (upperValue is LiteralUnlimitedNatural)
            {
                upper = ((LiteralUnlimitedNatural)upperValue).value;
            }
        }

        public void setLowerValue(ValueSpecification lowerValue)
        {
            this.lowerValue = lowerValue;
            if (lowerValue is LiteralInteger)
            {
                lower = ((LiteralInteger)lowerValue).value;
            }
        }

        public void setUpper(int upper)
        {
            this.upper = new UnlimitedNatural(upper);
            // upperValue ends up holding the same UnlimitedNatural object as upper, so a change to
            // its naturalValue shows through both.
            this.upperValue = new LiteralUnlimitedNatural();
            ((LiteralUnlimitedNatural)this.upperValue).setValue(this.upper);
        }

        public void setLower(int lower)
        {
            this.lower = lower;
            this.lowerValue = new LiteralInteger();
            ((LiteralInteger)this.lowerValue).setValue(this.lower);
        }
    }
}
