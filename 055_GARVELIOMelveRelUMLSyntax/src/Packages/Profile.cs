/*
 * A package that also lists element imports as metaclass references and package imports as
 * metamodel references. Both lists start empty. The add methods append, and the set methods keep
 * the caller's list, so later edits to that list show here too.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Profile : Package
    {
        public List<ElementImport> metaclassReference = new List<ElementImport>();
        public List<PackageImport> metamodelReference = new List<PackageImport>();

        public void addMetaclassReference(ElementImport import) {
            this.metaclassReference.Add(import);
        }

        public void setMetaclassReference(List<ElementImport> imports) {
            this.metaclassReference = imports;
        }

        public void addMetamodelReference(PackageImport package) {
            this.metamodelReference.Add(package);
        }

        public void setMetamodelReference(List<PackageImport> packages) {
            this.metamodelReference = packages;
        }
    }
}
