/*
 * Packageable element base for constraints; its visibility is public_ through the base
 * constructor.
 */
using Fuml.Syntax.CommonStructure;
namespace Fuml.Syntax.Values
{
    public class Constraint : PackageableElement
    {
        public Constraint()
        {
        }
    }
}
