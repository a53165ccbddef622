/*
 * Directed relationship importing one packageable element into a namespace under an optional
 * alias, which starts as an empty string; the importing namespace back-reference is marked
 * OutputRemark(false).
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;


namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public class ElementImport : DirectedRelationship
    {
        public string alias = "";
        public PackageableElement importedElement = null;
        [OutputRemark(false)]
        public Namespace importingNamespace = null;

        public void setAlias(string alias)
        {
            this.alias = alias;
        }

        public void setImportedElement(PackageableElement importedElement)
        {
            this.importedElement = importedElement;
        }

        public void setImportingNamespace(Namespace importingNamespace)
        {
            this.importingNamespace = importingNamespace;
        }
    }
}
