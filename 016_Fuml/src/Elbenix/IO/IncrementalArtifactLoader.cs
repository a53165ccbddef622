using System.Xml;
using Fuml.Elbenix.Assembly;
using Fuml.Elbenix.Repository;
using Fuml.Elbenix.Repository.Model;
using Fuml.Elbenix.Xmi.Stream;
using Fuml.Syntax.CommonStructure;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Fuml.Elbenix.IO;

namespace Fuml.Elbenix.IO
{
    /// <summary>An XMI file to read.</summary>
    public class FileArtifact : IRepositoryArtifact
    {
        private readonly FileInfo file;
        private readonly string urn;

        public FileArtifact(FileInfo file, string urn)
        {
            this.file = file;
            this.urn = urn;
        }

        public Stream GetStream() => file.OpenRead();

        public string getURN() => urn;

        public string getNamespaceURI() => null;
    }

    /// <summary>
    /// Reads an XMI document into the environment and repository of a job: every element with an
    /// xmi:type (or whose containing property names its metaclass) is assembled, attached to its
    /// owner and named; then references are resolved, generalizations linked, and the elements
    /// made known (behaviors can be found, elements looked up by id).
    /// </summary>
    public class IncrementalArtifactLoader
    {
        public JobContext jobContext;

        private readonly Dictionary<string, ElementAssembler> assemblerMap = new Dictionary<string, ElementAssembler>();
        private readonly List<ElementAssembler> assemblers = new List<ElementAssembler>();
        private StreamContext context;

        public void read(IRepositoryArtifact artifact)
        {
            var document = new XmlDocument();
            Stream stream = artifact switch
            {
                StreamArtifact s => s.GetStream(),
                FileArtifact f => f.GetStream(),
                _ => throw new IOException("cannot read artifact " + artifact?.getURN())
            };
            try
            {
                document.Load(stream);
            }
            finally
            {
                if (artifact is FileArtifact)
                    stream.Dispose();
            }

            context = new StreamContext { jobContext = jobContext };
            FinalElementAssembler.AllFinalElementAssemblers.Clear();
            var root = document.DocumentElement;
            if (root == null)
                return;
            // An xmi:XMI wrapper holds the model elements; otherwise the root is the model.
            if (root.LocalName == "XMI")
            {
                foreach (XmlNode child in root.ChildNodes)
                    if (child is XmlElement e)
                        assemble(e, null, null);
            }
            else
            {
                assemble(root, null, null);
            }

            foreach (var assembler in assemblers)
                assembler.assembleReferenceFeatures();
            foreach (var assembler in assemblers)
                if (assembler.getParentAssembler() == null)
                    assembler.associateDeferredGeneralizations();
            foreach (var final in FinalElementAssembler.AllFinalElementAssemblers.ToList())
                final.assemble();
            FinalElementAssembler.AllFinalElementAssemblers.Clear();

            var environment = Fuml.Elbenix.Environment.EnvironmentManager.GetEnvironment(jobContext);
            var repository = InMemoryRepositoryManage.GetInMemoryRepository(jobContext);
            foreach (var assembler in assemblers)
            {
                if (assembler.getTarget() is Fuml.Syntax.CommonStructure.Element element)
                {
                    environment.addElement(element);
                    repository.AddElement(element);
                }
            }
        }

        private void assemble(XmlElement element, StreamNode parent, ElementAssembler parentAssembler)
        {
            var node = new StreamNode(element, context);
            var prototype = prototypeOf(node, parentAssembler);
            if (prototype == null)
                return;
            var assembler = new ElementAssembler(node, parent, prototype, assemblerMap);
            assembler.setParentAssembler(parentAssembler);
            assembler.assembleElementClass();
            if (assembler.getTargetObject() == null)
                return;
            string id = node.getXmiId();
            if (id != null)
                assemblerMap[id] = assembler;
            assemblers.Add(assembler);
            assembler.assembleFeatures();
            if (parentAssembler != null)
                assembler.associateElement(parentAssembler);
            assembler.registerElement();
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement e)
                    assemble(e, node, assembler);
        }

        /// <summary>
        /// The metaclass of a node: its xmi:type ("uml:Activity"; "uml:Model" being a package), else the type of the owner's
        /// property it stands in, else (for the document root) its own name ("Model" being a
        /// package). Null when the node is no model element (e.g. a body text).
        /// </summary>
        private IClass_ prototypeOf(StreamNode node, ElementAssembler parentAssembler)
        {
            var repository = InMemoryRepositoryManage.GetInMemoryRepository(jobContext);
            string type = node.getAttributes().FirstOrDefault(a => a.LocalName == "type" && a.Prefix == "xmi")?.Value;
            if (type != null)
            {
                var typeName = type.Substring(type.IndexOf(':') + 1);
                return repository.GetClassifierByQualifiedName(typeName == "Model" ? "Package" : typeName);
            }
            if (parentAssembler != null)
            {
                var property = parentAssembler.getPrototype().findProperty(node.getLocalName());
                var propertyType = property?.getType();
                return propertyType?.getDelegate() is Fuml.Syntax.StructuredClassifiers.Class_ metaclass && !metaclass.isAbstract
                    ? repository.GetClassifierByQualifiedName(propertyType.getName())
                    : null;
            }
            return repository.GetClassifierByQualifiedName(node.getLocalName() == "Model" ? "Package" : node.getLocalName());
        }
    }
}
