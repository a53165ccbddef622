/*
 * Abstract base for literal value specifications, with a protected empty constructor.
 */
namespace Fuml.Syntax.Values
{
    public abstract class LiteralSpecification : ValueSpecification
    {
        protected LiteralSpecification()
        {
        }
    }
}
