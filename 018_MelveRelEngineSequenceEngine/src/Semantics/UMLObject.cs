/*
 * Holds an XMI id, href and XMI namespace in private fields behind get and set methods; all three
 * start null, and the setters store values unchecked. It derives from no other class.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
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
        
        public string getHref() {
            return href;
        }

        public void setHref(string href) {
            this.href = href;
        }

        public string getXmiNamespace() {
            return xmiNamespace;
        }

        public void setXmiNamespace(string namespace_) {
            this.xmiNamespace = namespace_;
        }
    }
}
