/*
 * Classifier subtype with no members of its own beyond an empty constructor.
 */
using Fuml.Syntax.Classification;

namespace Fuml.Syntax.SimpleClassifiers
{
    public class Port : Classifier
    {
        public Port()
        {
        }
    }
}
