/*
 * Records one import of a packageable element into a namespace. Its alias defaults to empty and
 * its visibility to private_.
 */
namespace Fuml.Syntax.CommonStructure
{
    public class ElementImport : Element
    {
        public VisibilityKind visibility = VisibilityKind.private_;
        public string alias = "";
        public PackageableElement importedElement = null;
        public Namespace importingNamespace = null;

        public void setAlias(string alias)
        {
            this.alias = alias;
        }

        public void setVisibility(VisibilityKind visibility)
        {
            this.visibility = visibility;
        }

        public void setImportedElement(PackageableElement importedElement)
        {
            this.importedElement = importedElement;
        }

        /// <summary>
        /// Sets only this side; the namespace is not given the import here.
        /// </summary>
        public void _setImportingNamespace(Namespace importingNamespace)
        {
            this.importingNamespace = importingNamespace;
        }
    }
}
