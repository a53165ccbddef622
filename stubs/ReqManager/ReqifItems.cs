// The ReqManager stand-in's reading of a document (see Program.cs): the items and relations of a
// ReqIF file in the form of the client's getLineItemJson reply. Each requirement (SPEC-OBJECT) is an
// item of node type "1" under its parent in the SPEC-HIERARCHY ("0" at the top), numbered by its
// place there; its text (ReqIF.Text) is an item of node type "2" beneath it. Each SPEC-RELATION is a
// relation named by its type (Refine 细化, DeriveReqt 派生, Satisfy 满足, Verify 验证, Trace 追踪,
// Copy 复制, Allocate 分配). Export gives a document's ReqIF with the document as its specification.
using System.Xml.Linq;

namespace MelveRel.ReqManager;

public static class ReqifItems
{
    private static readonly Dictionary<string, string> LinkTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Refine"] = "细化", ["DeriveReqt"] = "派生", ["Derive"] = "派生", ["Satisfy"] = "满足",
        ["Verify"] = "验证", ["Trace"] = "追踪", ["Copy"] = "复制", ["Allocate"] = "分配",
    };

    public static object Read(byte[] reqif)
    {
        XDocument doc;
        using (var stream = new MemoryStream(reqif))
        {
            doc = XDocument.Load(stream);
        }
        if (doc.Root?.Name.LocalName != "REQ-IF")
        {
            throw new InvalidDataException("根元素不是REQ-IF");
        }
        IEnumerable<XElement> All(XContainer e, string name) => e.Descendants().Where(o => o.Name.LocalName == name);
        XElement Child(XElement e, string name) => e?.Elements().FirstOrDefault(o => o.Name.LocalName == name);
        string Ref(XElement e, string holder) => Child(e, holder)?.Elements().FirstOrDefault()?.Value.Trim();

        var definitions = All(doc, "SPEC-TYPES").SelectMany(o => o.Descendants())
            .Where(o => o.Name.LocalName.StartsWith("ATTRIBUTE-DEFINITION-") && o.Attribute("IDENTIFIER") != null)
            .GroupBy(o => o.Attribute("IDENTIFIER").Value).ToDictionary(o => o.Key, o => (string)o.First().Attribute("LONG-NAME"));
        var relationTypes = All(doc, "SPEC-RELATION-TYPE").Where(o => o.Attribute("IDENTIFIER") != null)
            .GroupBy(o => o.Attribute("IDENTIFIER").Value).ToDictionary(o => o.Key, o => (string)o.First().Attribute("LONG-NAME"));

        var objects = new Dictionary<string, (string Name, string Text)>();
        foreach (var specObject in All(doc, "SPEC-OBJECT"))
        {
            string id = (string)specObject.Attribute("IDENTIFIER");
            if (string.IsNullOrEmpty(id)) continue;
            var values = new Dictionary<string, string>();
            foreach (var value in Child(specObject, "VALUES")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                string definition = Child(value, "DEFINITION")?.Elements().FirstOrDefault()?.Value.Trim();
                string name = definition != null && definitions.TryGetValue(definition, out var longName) ? longName : definition;
                if (name == null) continue;
                var theValue = Child(value, "THE-VALUE");
                values[name] = theValue != null ? theValue.Value.Trim() : (string)value.Attribute("THE-VALUE") ?? string.Empty;
            }
            objects[id] = (values.TryGetValue("ReqIF.Name", out var n) && n.Length > 0 ? n : (string)specObject.Attribute("LONG-NAME") ?? string.Empty,
                values.TryGetValue("ReqIF.Text", out var t) ? t : string.Empty);
        }

        var items = new List<object>();
        var placed = new HashSet<string>();
        void Add(string id, string parentId, string level)
        {
            if (!objects.TryGetValue(id, out var o) || !placed.Add(id)) return;
            items.Add(new { id, parentId, nodeType = "1", content = o.Name, isNeed = "是", level });
            if (!string.IsNullOrEmpty(o.Text))
            {
                items.Add(new { id = id + "-text", parentId = id, nodeType = "2", content = o.Text, isNeed = "是", level = level + "-1" });
            }
        }
        void Walk(XElement children, string parentId, string prefix)
        {
            int number = 0;
            foreach (var hierarchy in children?.Elements().Where(o => o.Name.LocalName == "SPEC-HIERARCHY") ?? Enumerable.Empty<XElement>())
            {
                string id = Ref(hierarchy, "OBJECT");
                string level = prefix + (++number);
                Add(id, parentId, level);
                Walk(Child(hierarchy, "CHILDREN"), id ?? parentId, level + ".");
            }
        }
        int top = 0;
        foreach (var specification in All(doc, "SPECIFICATION"))
        {
            foreach (var hierarchy in Child(specification, "CHILDREN")?.Elements().Where(o => o.Name.LocalName == "SPEC-HIERARCHY") ?? Enumerable.Empty<XElement>())
            {
                string id = Ref(hierarchy, "OBJECT");
                string level = (++top).ToString();
                Add(id, "0", level);
                Walk(Child(hierarchy, "CHILDREN"), id, level + ".");
            }
        }
        foreach (var id in objects.Keys.Where(o => !placed.Contains(o)).ToList())
        {
            Add(id, "0", (++top).ToString());
        }

        var relations = new List<object>();
        foreach (var relation in All(doc, "SPEC-RELATION"))
        {
            string type = Child(relation, "TYPE")?.Elements().FirstOrDefault()?.Value.Trim();
            string typeName = type != null && relationTypes.TryGetValue(type, out var name) ? name : type;
            relations.Add(new
            {
                id = (string)relation.Attribute("IDENTIFIER"),
                itemFrom = Ref(relation, "SOURCE"),
                itemTo = Ref(relation, "TARGET"),
                linkType = typeName != null && LinkTypes.TryGetValue(typeName.Replace(" ", ""), out var link) ? link : typeName,
            });
        }
        return new { itemdata = items, relationGroup = relations };
    }

    /// <summary>
    /// A document's ReqIF as exportLineReqif serves it: the document is a SPECIFICATION (its id and name)
    /// holding the objects at the top; a file that has specifications of its own is served as it was uploaded.
    /// </summary>
    public static byte[] Export(string id, string name, byte[] reqif)
    {
        XDocument doc;
        using (var stream = new MemoryStream(reqif))
        {
            doc = XDocument.Load(stream);
        }
        var content = doc.Descendants().FirstOrDefault(o => o.Name.LocalName == "REQ-IF-CONTENT");
        if (content == null || doc.Descendants().Any(o => o.Name.LocalName == "SPECIFICATION")) return reqif;
        XNamespace ns = content.Name.Namespace;
        var objects = content.Descendants(ns + "SPEC-OBJECT").Select(o => (string)o.Attribute("IDENTIFIER")).Where(o => !string.IsNullOrEmpty(o));
        content.Add(new XElement(ns + "SPECIFICATIONS", new XElement(ns + "SPECIFICATION",
            new XAttribute("IDENTIFIER", id), new XAttribute("LONG-NAME", name),
            new XElement(ns + "CHILDREN", objects.Select(o => new XElement(ns + "SPEC-HIERARCHY", new XAttribute("IDENTIFIER", o + "-" + id),
                new XElement(ns + "OBJECT", new XElement(ns + "SPEC-OBJECT-REF", o))))))));
        using var result = new MemoryStream();
        doc.Save(result);
        return result.ToArray();
    }
}
