namespace Fuml.Elbenix
{
    /// <summary>
    /// Base of every model object read from XMI: keeps the XMI id, the href of a reference to
    /// another document, and the XMI namespace the object came from.
    /// </summary>
    public class FumlObject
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

        public void setXmiNamespace(string xmiNamespace)
        {
            this.xmiNamespace = xmiNamespace;
        }
    }

    /// <summary>Base of the errors of the fUML environment (loading, library, IO).</summary>
    public class FumlException : Exception
    {
        public FumlException(string message) : base(message)
        {
        }

        public FumlException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
