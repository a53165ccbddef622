/*
 * Holds an element's XMI id, href and XMI namespace in private fields reachable only through
 * paired getters and setters. Each getter returns null until its setter runs, and the setters
 * store values unchecked.
 */
namespace GARVELIO.MelveRel.UMLSyntax.BaseObject
{
    public class UMLObject
    {
        private string xmiId;
        private string href;
        private string xmiNamespace;
        public string getXmiId()
        {
            return xmiId;
        }

        public void setXmiId(string xmiId)
        {
            this.xmiId = xmiId;
        }

        public string getHref()
        {
            return href;
        }

        public void setHref(string href)
        {
            this.href = href;
        }

        public string getXmiNamespace()
        {
            return xmiNamespace;
        }

        public void setXmiNamespace(string namespace_)
        {
            this.xmiNamespace = namespace_;
        }

    }
}
