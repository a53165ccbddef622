/*
 * Named element base whose constructor sets visibility to public_ by default.
 */
namespace Fuml.Syntax.CommonStructure
{
    public abstract class PackageableElement : NamedElement
    {
        public PackageableElement()
        {
            setVisibility(VisibilityKind.public_);
        }
    }
}
