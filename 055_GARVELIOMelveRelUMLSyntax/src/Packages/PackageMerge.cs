/*
 * A directed relationship from a receiving package to the package merged into it. Both ends stay
 * null until set, in either order.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class PackageMerge : DirectedRelationship
    {
        public Package? mergedPackage;
        public Package? receivingPackage;

        public void setMergedPackage(Package package)
        {
            this.mergedPackage = package;
        }

        public void setReceivingPackage(Package package)
        {
            this.receivingPackage = package;
        }
    }
}
