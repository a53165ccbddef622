/*
 * Double-valued literal that starts at 0 and is replaced through setValue.
 */
namespace Fuml.Syntax.Values
{
    public class LiteralReal : LiteralSpecification
    {
        public double value = 0;

        public void setValue(double value)
        {
            this.value = value;
        }
    }
}
