using System.Xml;
using Fuml.Elbenix.Repository;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace Fuml.Elbenix.Xmi
{
    /// <summary>A node of an XMI document.</summary>
    public interface IXmiNode
    {
        string getLocalName();

        string getNamespaceURI();

        /// <summary>The xmi:id of the node, null when it has none.</summary>
        string getXmiId();

        /// <summary>The text content of the node.</summary>
        string getData();
    }

    /// <summary>An XMI node that stands for a model element.</summary>
    public interface IXmiElement : IXmiNode
    {
    }

    /// <summary>Something identified by an XMI id.</summary>
    public interface IXmiIdentity
    {
        string getXmiId();
    }

    /// <summary>A reference from an XMI node to other elements, by their ids.</summary>
    public interface IXmiReference
    {
        /// <summary>The name of the property that refers.</summary>
        string getLocalName();

        string[] getXmiIds();

        int getReferenceCount();

        /// <summary>The classifier of the referring element.</summary>
        IClassifier getClassifier();
    }

    /// <summary>A reference given by an attribute: its value is one or more ids separated by spaces.</summary>
    public class XmiReferenceAttribute : IXmiReference
    {
        private readonly IXmiNode node;
        private readonly XmlAttribute attribute;
        private readonly IClassifier classifier;

        public XmiReferenceAttribute(IXmiNode node, XmlAttribute attribute, IClassifier classifier)
        {
            this.node = node;
            this.attribute = attribute;
            this.classifier = classifier;
        }

        public string getLocalName() => attribute.LocalName;

        public string[] getXmiIds() => attribute.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        public int getReferenceCount() => getXmiIds().Length;

        public IClassifier getClassifier() => classifier;

        public IXmiNode getNode() => node;
    }

    /// <summary>A reference that the configuration maps to given ids (e.g. the id of the XML parent).</summary>
    public class XmiMappedReference : IXmiReference
    {
        private readonly IXmiNode node;
        private readonly string localName;
        private readonly string[] ids;
        private readonly IClassifier classifier;

        public XmiMappedReference(IXmiNode node, string localName, string[] ids, IClassifier classifier)
        {
            this.node = node;
            this.localName = localName;
            this.ids = ids;
            this.classifier = classifier;
        }

        public string getLocalName() => localName;

        public string[] getXmiIds() => ids;

        public int getReferenceCount() => ids.Length;

        public IClassifier getClassifier() => classifier;
    }

    /// <summary>A reference to an element of another document, given by a child element's href ("file#id").</summary>
    public class XmiExternalReferenceElement : IXmiReference
    {
        private readonly IXmiNode node;
        private readonly string href;
        private readonly IClassifier classifier;

        public XmiExternalReferenceElement(IXmiNode node, string href, IClassifier classifier)
        {
            this.node = node;
            this.href = href;
            this.classifier = classifier;
        }

        public string getLocalName() => node.getLocalName();

        public string[] getXmiIds() => new[] { href };

        public int getReferenceCount() => 1;

        public IClassifier getClassifier() => classifier;
    }
}

namespace Fuml.Elbenix.Xmi.Stream
{
    /// <summary>What the nodes of one XMI read share: the job the model is loaded for.</summary>
    public class StreamContext
    {
        public JobContext jobContext;
    }

    /// <summary>An element of an XMI document being read.</summary>
    public class StreamNode : IXmiElement
    {
        public const string XmiLocalNameId = "id";
        private readonly XmlElement element;

        public StreamContext context { get; }

        public StreamNode(XmlElement element, StreamContext context)
        {
            this.element = element;
            this.context = context;
        }

        public XmlElement getElement() => element;

        public string getLocalName() => element.LocalName;

        public string getNamespaceURI() => element.NamespaceURI;

        public string getXmiId() => getAttribute(XmiLocalNameId)?.Value;

        public string getData() => element.InnerText;

        /// <summary>The attribute of this local name, whatever its prefix (so "id" finds xmi:id).</summary>
        public XmlAttribute getAttribute(string localName)
        {
            foreach (XmlAttribute attribute in element.Attributes)
                if (attribute.LocalName == localName)
                    return attribute;
            return null;
        }

        public string getAttributeValue(string localName) => getAttribute(localName)?.Value;

        public bool hasAttributes() => element.HasAttributes;

        public IEnumerable<XmlAttribute> getAttributes() => element.Attributes.Cast<XmlAttribute>().ToList();

        /// <summary>The first child element of this local name.</summary>
        public IXmiNode findChildByName(string localName)
        {
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement e && e.LocalName == localName)
                    return new StreamNode(e, context);
            return null;
        }
    }
}

namespace Fuml.Elbenix.Xmi.Validation
{
    /// <summary>An XMI document breaks a rule of the model: unknown property, dangling reference.</summary>
    public class ValidationException : FumlException
    {
        public ValidationException(ValidationError error) : base(error.ToString())
        {
            Error = error;
        }

        public ValidationError Error { get; }
    }
}
