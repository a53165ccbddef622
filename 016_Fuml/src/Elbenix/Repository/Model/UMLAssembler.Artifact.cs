namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// The UML metamodel as a repository artifact: building it registers its elements with the
    /// mapping.
    /// </summary>
    public partial class UMLAssembler
    {
        public const string URN = "UML.xmi";
        public const string NamespaceURI = "http://www.omg.org/spec/UML/20131001";

        public UMLAssembler(RepositoryMapping mapping) : base(mapping)
        {
            constructEnumerations();
        }

        public string getURN()
        {
            return URN;
        }

        public string getNamespaceURI()
        {
            return NamespaceURI;
        }
    }
}
