/*
 * Writes the diagram's settings into an entity tree, renders that tree as XML under a new
 * document's root element, and returns only the diagram element's own markup.
 */
using System.Xml;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.Core.Views;

public partial class Diagram
{
    /// <summary>
    /// 导出画布配置：一个 diagram 元素的 XML 串，ImportDiagramConfig 读回的正是它。
    /// </summary>
    public string ExportDiagramConfig()
    {
        var root = new EntityDefinition("diagram", "diagram");
        WriteValueTo(root.Entities);
        XmlDocument doc = CommonFun.CreateDocumentHeader();
        XmlElement node = doc.CreateElement(root.Name);
        // If the header document has no "root" element, the new node is left unattached and is
        // still passed on to FormNode.
        doc.SelectSingleNode("root")?.AppendChild(node);
        CommonFun.FormNode(root, doc, node);
        return node.OuterXml;
    }
}
