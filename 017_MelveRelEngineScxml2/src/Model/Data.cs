using System.Xml;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>A &lt;param&gt;: a name with the value of an expression or of a location.</summary>
    [Serializable]
    public class Param
    {
        public string Name { get; set; }

        public string Expr { get; set; }

        public string Location { get; set; }
    }

    /// <summary>A &lt;data&gt; element of a data model.</summary>
    [Serializable]
    public class Data : IParsedValueContainer
    {
        public string Id { get; set; }

        public string Expr { get; set; }

        public string Src { get; set; }

        public IParsedValue ParsedValue { get; set; }
    }

    /// <summary>A &lt;datamodel&gt;: the data elements of a state or of the document.</summary>
    [Serializable]
    public class DataModel
    {
        private readonly List<Data> datas = new List<Data>();

        public Data[] Datas => datas.ToArray();

        public void Add(Data data)
        {
            if (data != null)
                datas.Add(data);
        }
    }

    /// <summary>A &lt;content&gt;: an expression or inline content.</summary>
    [Serializable]
    public class Content : IParsedValueContainer
    {
        public string Expr { get; set; }

        public IParsedValue ParsedValue { get; set; }
    }

    /// <summary>The &lt;donedata&gt; of a final state: content or params.</summary>
    [Serializable]
    public class DoneData : IContentContainer, IParamsContainer
    {
        private readonly List<Param> paramList = new List<Param>();

        public Content Content { get; set; }

        public Param[] Params => paramList.ToArray();

        public void Add(Param param)
        {
            if (param != null)
                paramList.Add(param);
        }
    }

    /// <summary>Content that is a single XML node.</summary>
    [Serializable]
    public class NodeValue : IParsedValue
    {
        private readonly XmlNode node;

        public NodeValue(XmlNode node)
        {
            this.node = node;
        }

        ValueType IParsedValue.GetType()
        {
            return ValueType.NODE;
        }

        public object GetValue()
        {
            return node;
        }
    }

    /// <summary>Content that is a list of XML nodes.</summary>
    [Serializable]
    public class NodeListValue : IParsedValue
    {
        private readonly List<XmlNode> nodes;

        public NodeListValue(List<XmlNode> nodes)
        {
            this.nodes = nodes;
        }

        ValueType IParsedValue.GetType()
        {
            return ValueType.NODE_LIST;
        }

        public object GetValue()
        {
            return nodes;
        }
    }

    /// <summary>Content that is XML kept as its text.</summary>
    [Serializable]
    public class NodeTextValue : IParsedValue
    {
        private readonly string xml;

        public NodeTextValue(string xml)
        {
            this.xml = xml;
        }

        ValueType IParsedValue.GetType()
        {
            return ValueType.NODE_TEXT;
        }

        public object GetValue()
        {
            return xml;
        }
    }
}
