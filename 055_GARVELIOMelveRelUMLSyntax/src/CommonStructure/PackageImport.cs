/*
 * Directed relationship importing a whole Package into a namespace, with its own visibility.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class PackageImport : DirectedRelationship
    {
        /// <summary>
        /// Hides NamedElement.visibility; setVisibility below writes only this field, and being
        /// non-virtual it hides the virtual NamedElement.setVisibility, so a call through a
        /// NamedElement reference writes the base field instead.
        /// </summary>
        public VisibilityKind visibility = VisibilityKind.public_;
        public Package importedPackage = null;
        [OutputRemark(false)]
        public Namespace importingNamespace = null;

        public void setVisibility(VisibilityKind visibility)
        {
            this.visibility = visibility;
        }

        public void setImportedPackage(Package importedPackage)
        {
            this.importedPackage = importedPackage;
        }

        public void setImportingNamespace(Namespace importingNamespace)
        {
            this.importingNamespace = importingNamespace;
        }
    }
}
