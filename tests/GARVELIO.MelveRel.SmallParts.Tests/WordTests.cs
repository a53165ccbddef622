/*
 * Tests Word document generation and paragraph reading with the Open XML SDK. Template writes a
 * .docx whose paragraph carries a CustomParaId attribute and saves the rule configuration as XML
 * beside it. GenerateWordByTemplate reads both files and fills in content around each marked
 * paragraph. Generate opens the result and clones its body so the body can be checked after the
 * file closes. Read builds a .docx with heading styles and returns what WordParagraphReader finds,
 * including outline levels and level numbers.
 */
using System.Xml.Serialization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.Word;
using GARVELIO.MelveRel.Word.DocGenerate;
using GARVELIO.MelveRel.Word.DocTemplate;
using MelveRel.AppFrame.Core;
using Xunit;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class WordTests
{
    /// <summary>
    /// Namespace of the custom paragraph id attribute. A rule's ParagrapCustomId must equal the
    /// attribute's value, as "p1" does here.
    /// </summary>
    private const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>
    /// A template with one marked paragraph, and its rule configuration saved beside it.
    /// </summary>
    private static string Template(params MarkRuleItem[] rules)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string path = Path.Combine(folder, "template.docx");
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var marked = new Paragraph(new Run(new Text("项目")));
            marked.SetAttribute(new OpenXmlAttribute("custom", "CustomParaId", WordNamespace, "p1"));
            doc.AddMainDocumentPart().Document = new Document(new Body(marked));
        }
        var config = new TemplateDocConfig { TemplateName = "T", DocumentFilePath = path, RuleItems = rules.ToList() };
        // The configuration file takes the template's name with .xml in place of .docx, so here it
        // is template.xml.
        using (var stream = File.Create(Path.ChangeExtension(path, ".xml")))
        {
            new XmlSerializer(typeof(TemplateDocConfig)).Serialize(stream, config);
        }
        return path;
    }

    private static Body Generate(string template)
    {
        string output = Path.Combine(Path.GetDirectoryName(template)!, "out.docx");
        new DocumentGenerateService().GenerateWordByTemplate(template, output);
        using var doc = WordprocessingDocument.Open(output, false);
        // The clone outlives the document, which the using declaration closes on return.
        return (Body)doc.MainDocumentPart!.Document.Body!.CloneNode(true);
    }

    [Fact]
    public void TextRule_InsertsTheProjectNameAfterTheMarkedParagraph()
    {
        ModelFixture.Schemas(("word-block", "Block", Array.Empty<string>()));
        ModelFixture.Load();
        SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName = "卫星";

        var body = Generate(Template(new MarkRuleItem
        {
            ParagrapCustomId = "p1",
            TargetTypeOfRule = RuleTargetType.Paragraph,
            ContentDataType = WordDataType.ContentText,
            RuleType = FillContentRule.FindProjectName
        }));

        // The marked paragraph stays, and the project name follows it as a new paragraph.
        Assert.Equal(new[] { "项目", "卫星" }, body.Elements<Paragraph>().Select(p => p.InnerText));
    }

    [Fact]
    public void TableRule_WritesOneRowPerElementOfTheRuleSchema()
    {
        ModelFixture.Schemas(("word-req", "Requirement", Array.Empty<string>()), ("word-blk", "Block", Array.Empty<string>()));
        var package = ModelFixture.Load(
            ModelFixture.Item("r1", "word-req", "速度"),
            ModelFixture.Item("r2", "word-req", "重量"),
            ModelFixture.Item("b1", "word-blk", "整星"));
        package.SchemaId = ModelFixture.Customization("word-blk");

        var body = Generate(Template(new MarkRuleItem
        {
            ParagrapCustomId = "p1",
            TargetTypeOfRule = RuleTargetType.Paragraph,
            ContentDataType = WordDataType.Table,
            RuleType = FillContentRule.FindTable,
            ContentDataSchemaId = ModelFixture.Customization("word-req")
        }));

        var rows = body.Elements<Table>().Single().Elements<TableRow>().Select(r => r.InnerText).ToList();
        // One header row, 名称, comes first, then a row for each requirement in order; the block 整星
        // gets no row.
        Assert.Equal(new[] { "名称", "速度", "重量" }, rows);
    }

    /// <summary>
    /// A default template run twice by one service: a heading, the Project marker, a paragraph
    /// without properties and a project-name marker.
    /// </summary>
    [Fact]
    public void DefaultTemplate_KeepsItsHeadingAndFillsTheMarkersAfterAPlainParagraph_OnEveryRun()
    {
        ModelFixture.Schemas(("word-block", "Block", Array.Empty<string>()));
        ModelFixture.Load();
        SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName = "卫星";
        string template = Template(
            new MarkRuleItem { ParagrapCustomId = "p1", TargetTypeOfRule = RuleTargetType.Paragraph, ContentDataType = WordDataType.Project },
            new MarkRuleItem { ParagrapCustomId = "p2", TargetTypeOfRule = RuleTargetType.Paragraph, ContentDataType = WordDataType.ContentText, RuleType = FillContentRule.FindProjectName });
        // The template is reopened to prepend a heading and to append a plain paragraph and a
        // second marked paragraph p2, so the body reads 概述, 项目 (p1), 正文, 名称 (p2).
        using (var doc = WordprocessingDocument.Open(template, true))
        {
            var main = doc.MainDocumentPart!;
            // StyleId "1" names the heading 1 style, so the prepended paragraph is a level 1
            // heading.
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style(new StyleName { Val = "heading 1" }) { Type = StyleValues.Paragraph, StyleId = "1" });
            var body = main.Document.Body!;
            body.PrependChild(new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "1" }), new Run(new Text("概述"))));
            var marked = new Paragraph(new Run(new Text("名称")));
            marked.SetAttribute(new OpenXmlAttribute("custom", "CustomParaId", WordNamespace, "p2"));
            body.Append(new Paragraph(new Run(new Text("正文"))), marked);
        }
        // A single service instance is reused for both outputs.
        var service = new DocumentGenerateService { IsDefaultTemplate = true };

        foreach (string name in new[] { "one.docx", "two.docx" })
        {
            string output = Path.Combine(Path.GetDirectoryName(template)!, name);
            service.GenerateWordByTemplate(template, output);
            using var doc = WordprocessingDocument.Open(output, false);
            // The Project marker paragraph 项目 is dropped, the heading and plain paragraph stay,
            // and 卫星 follows p2. Getting the same list on the second run shows the first run
            // leaves nothing behind that changes the output.
            Assert.Equal(new[] { "概述", "正文", "名称", "卫星" }, doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText));
        }
    }

    /// <summary>A .docx with the given paragraphs and Heading 3 and Heading 4 styles.</summary>
    private static List<SubParagraph> Read(params Paragraph[] paragraphs)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "headings.docx");
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            // The Heading 3 and Heading 4 styles carry outline levels 2 and 3, so paragraphs using
            // them get their level through the style.
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                new Style(new StyleName { Val = "heading 3" }, new StyleParagraphProperties(new OutlineLevel { Val = 2 })) { Type = StyleValues.Paragraph, StyleId = "Heading3" },
                new Style(new StyleName { Val = "heading 4" }, new StyleParagraphProperties(new OutlineLevel { Val = 3 })) { Type = StyleValues.Paragraph, StyleId = "Heading4" });
            main.Document = new Document(new Body(paragraphs));
        }
        var read = new List<SubParagraph>();
        WordParagraphReader.GetDocParagraphs(path, ref read);
        return read;
    }

    /// <summary>
    /// Wraps text in a paragraph, adding the given element as the only paragraph property when one
    /// is passed.
    /// </summary>
    private static Paragraph Para(string text, OpenXmlElement? property = null) =>
        property == null ? new Paragraph(new Run(new Text(text))) : new Paragraph(new ParagraphProperties(property), new Run(new Text(text)));

    [Fact]
    public void Headings_below_level_1_keep_their_dotted_text_and_are_numbered_from_the_first()
    {
        var read = Read(
            Para("总体", new ParagraphStyleId { Val = "Heading3" }),
            Para("A.B", new ParagraphStyleId { Val = "Heading4" }),
            Para("结构", new ParagraphStyleId { Val = "Heading3" }),
            Para("接口协议版本V2.0说明", new ParagraphStyleId { Val = "Heading4" }));

        Assert.Equal(new[] { "总体", "A.B", "结构", "接口协议版本V2.0说明" }, read.Select(p => p.Text));
        // Numbering starts from the highest level present: the two Heading3 paragraphs get 1 and
        // 2, and each Heading4 under them gets .1. Dotted text such as A.B or V2.0 inside a
        // heading is not taken as a number.
        Assert.Equal(new[] { "1", "1.1", "2", "2.1" }, read.Select(p => p.ReqLevelName));
    }

    [Fact]
    public void A_direct_outline_level_counts_as_a_styles_and_9_stays_body_text()
    {
        var read = Read(Para("概述", new OutlineLevel { Val = 0 }), Para("正文", new OutlineLevel { Val = 9 }));

        // Direct outline level 0 reads as level 1 with number "1"; level 9 is body text, kept as
        // level 9 with no number.
        Assert.Equal(new[] { (1, "概述", "1"), (9, "正文", "") }, read.Select(p => (p.OutlineLevel, p.Text, p.ReqLevelName)));
        // The body paragraph's parent id is the id of the heading above it.
        Assert.Equal(read[0].ID, read[1].PID);
    }
}
