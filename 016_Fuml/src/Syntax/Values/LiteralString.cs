/*
 * String literal whose value starts empty and is replaced by setValue.
 */
namespace Fuml.Syntax.Values
{
    public class LiteralString : LiteralSpecification
    {
        public string value = "";

        public void setValue(string value)
        {
            this.value = value;
        }
    }
}
