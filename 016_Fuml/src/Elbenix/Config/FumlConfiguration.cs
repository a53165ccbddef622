using Fuml.Elbenix.Xmi.Stream;

namespace Fuml.Elbenix.Config
{
    public enum ImportAdapterType
    {
        assembly,
        element
    }

    /// <summary>A class that builds the elements of one metaclass itself instead of by reflection.</summary>
    public class ImportAdapter
    {
        public string name;
        public ImportAdapterType type;
        public string adapterClassName;
    }

    /// <summary>Builds a model element from its XMI node.</summary>
    public interface IAssemblyAdapter
    {
        FumlObject assembleElement(StreamNode node);
    }

    /// <summary>The kind of document a namespace URI belongs to.</summary>
    public enum NamespaceDomain
    {
        uml,
        xmi,
        fuml,
        other
    }

    public enum ValidationExemptionType
    {
        undefinedProperty,
        requiredProperty,
        externalReference
    }

    /// <summary>A validation failure that is allowed: for a classifier (or any, when null), a property or reference, in a domain.</summary>
    public class ValidationExemption
    {
        public ValidationExemptionType type;
        public string classifierName;
        public string name;
        public NamespaceDomain? domain;
    }

    /// <summary>A pathmap: references into "pathmap://..." documents are read in the target namespace.</summary>
    public class NamespaceMapping
    {
        public string source;
        public string target;
    }

    public enum ReferenceMappingType
    {
        parent
    }

    /// <summary>
    /// How XMI is read: import adapters, classes implementing library behaviors (by qualified
    /// name), namespace domains, allowed validation failures and pathmaps.
    /// </summary>
    public class FumlConfiguration
    {
        private static readonly FumlConfiguration instance = new FumlConfiguration();

        public List<ImportAdapter> ImportAdapters { get; } = new List<ImportAdapter>();

        public Dictionary<string, string> ExecutionClasses { get; } = new Dictionary<string, string>();

        public List<ValidationExemption> ValidationExemptions { get; } = new List<ValidationExemption>();

        /// <summary>Properties ("Classifier.property") whose missing value is taken from the XML structure.</summary>
        public Dictionary<string, ReferenceMappingType> ReferenceMappings { get; } = new Dictionary<string, ReferenceMappingType>();

        public List<NamespaceMapping> Pathmaps { get; } = new List<NamespaceMapping>();

        public static FumlConfiguration getInstance() => instance;

        public ImportAdapter findImportAdapter(string className) => ImportAdapters.Find(a => a.name == className);

        public string findExecutionClassName(string qualifiedName)
        {
            return qualifiedName != null && ExecutionClasses.TryGetValue(qualifiedName, out var name) ? name : null;
        }

        public NamespaceDomain findNamespaceDomain(string namespaceUri)
        {
            if (string.IsNullOrEmpty(namespaceUri))
                return NamespaceDomain.other;
            if (namespaceUri.Contains("/XMI") || namespaceUri == "XMI")
                return NamespaceDomain.xmi;
            if (namespaceUri.Contains("/UML"))
                return NamespaceDomain.uml;
            return namespaceUri.IndexOf("fuml", StringComparison.OrdinalIgnoreCase) >= 0 ? NamespaceDomain.fuml : NamespaceDomain.other;
        }

        public ValidationExemption findValidationExemptionByProperty(ValidationExemptionType type, Fuml.Elbenix.Repository.Model.Classifier classifier, string propertyName, string namespaceUri, NamespaceDomain? domain)
        {
            return find(type, classifier, propertyName, domain);
        }

        public ValidationExemption findValidationExemptionByReference(ValidationExemptionType type, Fuml.Elbenix.Repository.Model.Classifier classifier, string reference, string namespaceUri, NamespaceDomain? domain)
        {
            return find(type, classifier, reference, domain);
        }

        private ValidationExemption find(ValidationExemptionType type, Fuml.Elbenix.Repository.Model.Classifier classifier, string name, NamespaceDomain? domain)
        {
            return ValidationExemptions.Find(e => e.type == type && e.name == name
                && (e.classifierName == null || e.classifierName == classifier?.getName())
                && (e.domain == null || e.domain == domain));
        }

        public bool hasReferenceMapping(Fuml.Elbenix.Repository.Model.Classifier classifier, Fuml.Elbenix.Repository.IProperty property)
            => ReferenceMappings.ContainsKey(classifier?.getName() + "." + property.getName());

        public ReferenceMappingType getReferenceMappingType(Fuml.Elbenix.Repository.Model.Classifier classifier, Fuml.Elbenix.Repository.IProperty property)
            => ReferenceMappings[classifier?.getName() + "." + property.getName()];

        public NamespaceMapping findPathmap(string source) => Pathmaps.Find(p => string.Equals(p.source, source, StringComparison.OrdinalIgnoreCase));
    }
}
