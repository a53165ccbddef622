using Fuml.Elbenix.Repository;

namespace Fuml.Elbenix.Assembly
{
    /// <summary>An XMI element could not be turned into a model element.</summary>
    public class AssemblyException : FumlException
    {
        public AssemblyException(string message) : base(message)
        {
        }

        public AssemblyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A singular reference that could not be resolved while its document was read: it is
    /// resolved once all elements are loaded.
    /// </summary>
    public class FinalElementAssembler
    {
        public static List<FinalElementAssembler> AllFinalElementAssemblers { get; } = new List<FinalElementAssembler>();

        private readonly ElementAssembler assembler;
        private readonly string id;
        private readonly IProperty property;

        public FinalElementAssembler(ElementAssembler assembler, string id, IProperty property)
        {
            this.assembler = assembler;
            this.id = id;
            this.property = property;
        }

        public void assemble()
        {
            assembler.DoAssembleReferenceFeature(id, property);
        }
    }
}
