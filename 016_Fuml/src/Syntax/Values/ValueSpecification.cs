/*
 * Abstract typed-element base for value specifications, with a protected empty constructor.
 */
using Fuml.Syntax.CommonStructure;

namespace Fuml.Syntax.Values
{
    public abstract class ValueSpecification : TypedElement
    {
        protected ValueSpecification()
        {
        }
    }
}
