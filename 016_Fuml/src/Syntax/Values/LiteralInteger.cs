/*
 * Integer literal whose value starts at 0 and is replaced by setValue.
 */
namespace Fuml.Syntax.Values
{
    public class LiteralInteger : LiteralSpecification
    {
        public int value = 0;

        public void setValue(int value)
        {
            this.value = value;
        }
    }
}
