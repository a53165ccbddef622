/*
 * Boolean literal; the field is nullable, but setValue only stores true or false.
 */
namespace Fuml.Syntax.Values
{
    public class LiteralBoolean : LiteralSpecification
    {
        public bool? value = false;

        public void setValue(bool value)
        {
            this.value = value;
        }
    }
}
