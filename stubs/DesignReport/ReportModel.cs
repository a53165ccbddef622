// The model that the design report stand-in reads from a Word document, and its XMI text in the form the
// studio's XMI export writes (054's Template.xmi: uml:Model, packagedElement packages and classes, a
// sysml:Requirement application with id and text after the model), which 037's MagicDraw XMI import reads.
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MelveRel.DesignReport;

/// <summary>A heading of the document: its level (1 the highest), its text, its body paragraphs and the headings under it.</summary>
public class Section
{
    public int Level { get; set; }
    public string Title { get; set; }
    public List<string> Paragraphs { get; } = new();
    public List<Section> Sections { get; } = new();
}

public static class ReportModel
{
    /// <summary>
    /// The document's headings nested by level, each holding the body paragraphs that follow it; the root (level 0)
    /// holds the paragraphs before the first heading and the top headings. Empty paragraphs (and those in tables) are left out.
    /// </summary>
    public static Section Read(Stream docx)
    {
        using var document = WordprocessingDocument.Open(docx, false);
        var body = document.MainDocumentPart?.Document?.Body ?? throw new InvalidDataException("文档没有正文");
        var styles = document.MainDocumentPart.StyleDefinitionsPart?.Styles?.Elements<Style>()
            .Where(o => o.StyleId?.Value != null).GroupBy(o => o.StyleId.Value).ToDictionary(g => g.Key, g => g.Last())
            ?? new Dictionary<string, Style>();
        var root = new Section();
        var open = new Stack<Section>();
        open.Push(root);
        foreach (var paragraph in body.Elements<Paragraph>())
        {
            string text = string.Concat(paragraph.Descendants<Text>().Select(o => o.Text)).Trim();
            if (text.Length == 0) continue;
            int level = HeadingLevel(paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value, paragraph.ParagraphProperties?.OutlineLevel?.Val?.Value, styles);
            if (level == 0)
            {
                open.Peek().Paragraphs.Add(text);
                continue;
            }
            while (open.Peek().Level >= level) open.Pop();
            var section = new Section { Level = level, Title = text };
            open.Peek().Sections.Add(section);
            open.Push(section);
        }
        return root;
    }

    /// <summary>
    /// A paragraph's heading level: its own outline level, else its style's (or the style it is based on), else
    /// the N of a style named "heading N" (Word's built-in heading styles, whatever the language); 0 for body text.
    /// Outline level 9 is body text.
    /// </summary>
    private static int HeadingLevel(string styleId, int? outlineLevel, Dictionary<string, Style> styles)
    {
        for (int depth = 0; outlineLevel == null && styleId != null && depth < 10 && styles.TryGetValue(styleId, out var style); depth++)
        {
            outlineLevel = style.StyleParagraphProperties?.OutlineLevel?.Val?.Value;
            string name = style.StyleName?.Val?.Value ?? "";
            if (outlineLevel == null && name.StartsWith("heading ", StringComparison.OrdinalIgnoreCase) && int.TryParse(name[8..], out int n))
            {
                outlineLevel = n - 1;
            }
            styleId = style.BasedOn?.Val?.Value;
        }
        return outlineLevel is >= 0 and < 9 ? outlineLevel.Value + 1 : 0;
    }

    /// <summary>
    /// The XMI text of the model named name: a package per heading (nested as the headings are), a requirement per
    /// body paragraph in its heading's package (the root's paragraphs in the model), named after the paragraph's
    /// first sentence and with the paragraph as its text, numbered 1, 2, ... in document order.
    /// </summary>
    public static string ToXmi(string name, Section root)
    {
        const string xmiNs = "http://www.omg.org/spec/XMI/20131001";
        var xml = new XmlDocument();
        xml.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<xmi:XMI xmi:version=\"2.5\" xmlns:xmi=\"http://www.omg.org/spec/XMI/20131001\" xmlns:uml=\"http://www.omg.org/spec/UML/20131001\"" +
            " xmlns:sysml=\"http://www.omg.org/spec/SysML/20181001/SysML\" xmlns:MD_Customization_for_SysML__additional_stereotypes=\"http://www.magicdraw.com/spec/Customization/180/SysML\"" +
            " xmlns:MagicDraw_Profile=\"http://www.omg.org/spec/UML/20131001/MagicDrawProfile\"/>");
        var top = xml.DocumentElement;
        var requirements = new List<XmlElement>();

        XmlElement Element(XmlElement parent, string tag, string type, string elementName)
        {
            var element = tag == "uml:Model"
                ? xml.CreateElement("uml", "Model", "http://www.omg.org/spec/UML/20131001")
                : xml.CreateElement(tag);
            element.Attributes.Append(xml.CreateAttribute("xmi", "type", xmiNs)).Value = type;
            element.Attributes.Append(xml.CreateAttribute("xmi", "id", xmiNs)).Value = Guid.NewGuid().ToString();
            element.SetAttribute("name", elementName);
            element.SetAttribute("visibility", "public");
            parent.AppendChild(element);
            return element;
        }

        void Fill(XmlElement owner, Section section)
        {
            foreach (string paragraph in section.Paragraphs)
            {
                var requirement = Element(owner, "packagedElement", "uml:Class", RequirementName(paragraph));
                var application = xml.CreateElement("sysml", "Requirement", "http://www.omg.org/spec/SysML/20181001/SysML");
                application.Attributes.Append(xml.CreateAttribute("xmi", "id", xmiNs)).Value = Guid.NewGuid().ToString();
                application.SetAttribute("base_Class", requirement.GetAttribute("id", xmiNs));
                application.SetAttribute("id", (requirements.Count + 1).ToString());
                application.SetAttribute("text", paragraph);
                requirements.Add(application);
            }
            foreach (var child in section.Sections)
            {
                Fill(Element(owner, "packagedElement", "uml:Package", child.Title), child);
            }
        }

        Fill(Element(top, "uml:Model", "uml:Model", name), root);
        var documentation = xml.CreateElement("xmi", "Documentation", xmiNs);
        documentation.AppendChild(xml.CreateElement("xmi", "exporter", xmiNs)).InnerText = "MelveRel UML";
        documentation.AppendChild(xml.CreateElement("xmi", "exporterVersion", xmiNs)).InnerText = "4.0";
        top.AppendChild(documentation);
        requirements.ForEach(o => top.AppendChild(o));

        using var text = new MemoryStream();
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
        {
            xml.Save(writer);
        }
        return Encoding.UTF8.GetString(text.ToArray());
    }

    /// <summary>
    /// A requirement's name: the paragraph up to the end of its first sentence or clause (a Chinese mark, or an
    /// ASCII one followed by a space, so that 0.05 stays whole), at most 30 characters.
    /// </summary>
    private static string RequirementName(string paragraph)
    {
        int end = Enumerable.Range(1, paragraph.Length - 1).FirstOrDefault(i => "。；，！？：".Contains(paragraph[i])
            || (".;,!?:".Contains(paragraph[i]) && (i + 1 == paragraph.Length || char.IsWhiteSpace(paragraph[i + 1]))));
        string name = (end > 0 ? paragraph[..end] : paragraph).Trim();
        return name.Length > 30 ? name[..30] : name;
    }
}
