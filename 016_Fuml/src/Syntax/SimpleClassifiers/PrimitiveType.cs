/*
 * Data type subtype that adds no members beyond an empty constructor.
 */
namespace Fuml.Syntax.SimpleClassifiers
{
    public class PrimitiveType : DataType
    {
        public PrimitiveType()
        {
        }
    }
}
