/*
 * Builds a value property whose default value is a real literal of 2.75 and checks that 2.75
 * itself comes out in three places: a table row of a generated Word document, the fill rule that
 * reads one data property, and the API's property list for the element. The default value property
 * holds the literal's id, not its number, so each check passes only where that id is resolved to
 * the literal's value property.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Handlers;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Word.DocGenerate;
using GARVELIO.MelveRel.Word.DocTemplate;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>文档生成's property tables, its fill rules and the API's property list show a 默认值 by its value.</summary>
public class GeneratedDocumentDefaultValueTests
{
    [AvaloniaFact]
    public async Task A_value_propertys_default_value_is_written_by_its_value()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("DocumentDefaultValue");
        // The block is created under the project root only to own the value property and is not
        // kept.
        var power = ValidationRunTests.Create("ValueProperty", ValidationRunTests.Create("Block", root.Id).Id);
        var literal = ValidationRunTests.Create("LiteralReal", power.Id);
        ValidationRunTests.SetProperty(literal, "value", "2.75");
        // The default value is set to the literal's id; the literal's own value property carries
        // the 2.75 that the outputs must show.
        ValidationRunTests.SetProperty(power, "defaultValue", literal.Id);
        // A template whose one marked paragraph takes the checked elements with their property tables.
        string source = Path.Combine(Directory.CreateTempSubdirectory("doc-").FullName, "source.docx");
        using (var template = WordprocessingDocument.Create(source, WordprocessingDocumentType.Document))
        {
            var marked = new Paragraph(new Run(new Text("元素")));
            // Tags the paragraph with the custom paragraph id p1, the id the mark rule below names
            // in ParagrapCustomId, which is how rule and paragraph are matched.
            marked.SetAttribute(new OpenXmlAttribute("custom", "CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", "p1"));
            template.AddMainDocumentPart().Document = new Document(new Body(marked));
        }
        var vm = new GenerateDocumentViewModel();
        vm.InitData();
        // Single asserts that the model tree has exactly one root node, and checking it puts the
        // project's elements into the generated content.
        vm.ModeTreeNodeCheckedChanged(true, vm.TreeModelDataSource.Single());
        // SaveTemplate stores the template and returns its id, which becomes the selected
        // template; its one rule fills paragraph p1 with project content.
        vm.SelectTemplateData = new() { DataId = GenerateDocumentViewModel.SaveTemplate(new TemplateDocConfig { TemplateName = "DocumentDefaultValue", DocumentFilePath = source,
            RuleItems = { new MarkRuleItem { ParagrapCustomId = "p1", TargetTypeOfRule = RuleTargetType.Paragraph, ContentDataType = WordDataType.Project } } }) };
        // The output goes next to the template source, so the document is read back from the same
        // temporary folder as Vent19.docx.
        vm.GeneralDocInfoData.DocPath = Path.GetDirectoryName(source);
        vm.GeneralDocInfoData.DocName = "Vent19";

        Assert.True(await vm.GenerateDocumentAsync());
        using var doc = WordprocessingDocument.Open(Path.Combine(vm.GeneralDocInfoData.DocPath, "Vent19.docx"), false);
        // Each table row is flattened to its cell texts joined by |, so the two-cell property row
        // for the default value reads 默认值|2.75.
        var rows = doc.MainDocumentPart!.Document.Body!.Descendants<TableRow>().Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText)));
        Assert.Contains("默认值|2.75", rows);

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(power, "defaultValue", out var defaultValue));
        // The rule reads one property of one element: the value property's id as its range and the
        // schema id of its defaultValue property, fetched just above.
        var rule = new MarkRuleItem { RuleType = FillContentRule.FindDataPropertyValue, RangeDataIds = { power.Id }, PropertySchemaId = defaultValue.SchemaId };
        Assert.Equal("2.75", (await FillDataRuleService.Instance().GetDataContentByMarkRuleItemAsync(rule, false)).contentData);
        // The handler is called directly with the open project's key and the value property's id;
        // its Data maps the property caption to the shown text.
        var list = await new PropertyListHandlers().Handle(new GetModelPropertyListCommand(DataStorageService.Instance().ProjectInstance.Key, power.Id), default);
        Assert.Equal("2.75", list.Data["默认值"]);
    }
}
