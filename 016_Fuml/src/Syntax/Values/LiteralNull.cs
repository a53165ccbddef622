/*
 * Literal specification with no value field, only an empty constructor.
 */
using Fuml.Syntax.CommonStructure;

namespace Fuml.Syntax.Values
{
    public class LiteralNull : LiteralSpecification
    {
        public LiteralNull()
        {
        }
    }
}
