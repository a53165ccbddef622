/*
 * Abstract packageable element with an optional Package reference, stored by setPackage without
 * other effect.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class Type : PackageableElement
    {
        public Package package = null;

        protected Type()
        {
        }

        public void setPackage(Package package_)
        {
            package = package_;
        }
    }
}
