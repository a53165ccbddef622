/*
 * Tests for template-driven document generation. Each test starts a project through the shared
 * tree-table helpers and, where needed, builds two value properties with literal defaults. It
 * fills a MarkRuleItem either through the rule tabs' view models and their picker dialogs or
 * directly. Generate then writes a one-paragraph template, saves it as a template bound to that
 * paragraph and runs generation. The generated body is read back with the OpenXml SDK. The
 * template-naming test instead drives the custom-template dialog twice and checks the tree node's
 * name.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Word.DocTemplate;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DependencyMatrixTests;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;
using V = GARVELIO.MelveRel.App.Tests.ValidationRunTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>文档生成 templates: 内容数据类型 takes the picked type, a text rule writes a line per value, a template saved twice keeps its name, 字体大小 in points.</summary>
public class DocumentTemplateRulesTests
{
    /// <summary>Blocks Motor (power = 7.5) and Impeller (diameter = 0.32); the two value properties.</summary>
    private static async Task<DataItem[]> Pump()
    {
        // Each tuple becomes a Block under the root, a ValueProperty under the block, and a
        // LiteralReal under the property holding the number, and the property's defaultValue
        // stores the literal's Id. The properties come back in tuple order, Motor's first, which
        // is the row order the table test expects.
        var root = await T.Start();
        return new[] { ("Motor", "power", "7.5"), ("Impeller", "diameter", "0.32") }.Select(b =>
        {
            var block = V.Create("Block", root.Id);
            block.Value = b.Item1;
            var property = V.Create("ValueProperty", block.Id);
            property.Value = b.Item2;
            var literal = V.Create("LiteralReal", property.Id);
            V.SetProperty(literal, "value", b.Item3);
            V.SetProperty(property, "defaultValue", literal.Id);
            return property;
        }).ToArray();
    }

    /// <summary>A .docx with one heading "内容" bearing the rule, saved as a template; 文档生成 writes it; its body.</summary>
    private static async Task<Body> Generate(MarkRuleItem rule)
    {
        // A fresh temp folder per call also receives Pump20.docx, so the file opened below is
        // always this run's output and not an earlier one.
        string source = Path.Combine(Directory.CreateTempSubdirectory("doc-").FullName, "报告模板.docx");
        using (var template = WordprocessingDocument.Create(source, WordprocessingDocumentType.Document))
        {
            var marked = new Paragraph(new Run(new Text("内容")));
            // The CustomParaId attribute "p1" in the WordprocessingML namespace marks this
            // paragraph; the rule gets the same id as ParagrapCustomId just below, and that is how
            // the rule finds where to write.
            marked.SetAttribute(new OpenXmlAttribute("custom", "CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", "p1"));
            template.AddMainDocumentPart().Document = new Document(new Body(marked));
        }
        (rule.ParagrapCustomId, rule.TargetTypeOfRule) = ("p1", RuleTargetType.Paragraph);
        var vm = new GenerateDocumentViewModel();
        vm.InitData();
        // SaveTemplate stores the .docx path together with the one rule and returns the id that
        // selects the template for generation.
        vm.SelectTemplateData = new() { DataId = GenerateDocumentViewModel.SaveTemplate(new TemplateDocConfig { DocumentFilePath = source, RuleItems = { rule } }) };
        (vm.GeneralDocInfoData.DocPath, vm.GeneralDocInfoData.DocName) = (Path.GetDirectoryName(source), "Pump20");
        // The output path is DocPath joined with DocName plus ".docx", which is the file opened on
        // the next line.
        Assert.True(await vm.GenerateDocumentAsync());
        using var doc = WordprocessingDocument.Open(Path.Combine(vm.GeneralDocInfoData.DocPath, "Pump20.docx"), false);
        // The body is deep-cloned because the package is disposed when the method returns, and
        // callers still query the clone.
        return (Body)doc.MainDocumentPart!.Document.Body!.CloneNode(true);
    }

    /// <summary>属性配置: 内容数据类型 ".." › 元素 › Property, 确定; 元素属性选择 ".." › 默认值; 取消 in a picker keeps both; as Table/FindTable the rule writes a 名称/默认值 table.</summary>
    [AvaloniaFact]
    public async Task The_picked_content_data_type_and_its_property_make_a_table()
    {
        // Only the data is needed here; the rule's range comes from the picked type, not from the
        // returned properties.
        await Pump();
        var rule = new MarkRuleItem { ContentDataType = WordDataType.Table, RuleType = FillContentRule.FindTable };
        var tab = new UcPropertyTabViewModel();
        tab.InitRuleData(rule);
        tab.SelectDataTypeCommand.Execute().Subscribe();
        var types = await D.Dialog<ElementTypeSingleSelectionView>();
        // The picked node is the "Property" child of "元素"; its Id is what the rule's
        // ContentDataSchemaId must equal once 确定 is handled.
        var picked = types.ViewModel!.SelectedEntity = types.ViewModel.TreeDataSource.Single(r => r.Name == "元素").SubNodes.Single(n => n.Name == "Property");
        D.Click(types, "确定");
        await SimulationMenusTests.Until(() => rule.ContentDataSchemaId == picked.Id);
        Assert.NotEmpty(tab.ContentDataType);
        tab.SelectPropertyCommand.Execute().Subscribe();
        var properties = await D.Dialog<SingleSelectSchemaPropertyView>();
        properties.ViewModel!.SelectPropertyData = properties.ViewModel.TreePropertyDataSource.Single(n => n.Name == "默认值");
        D.Click(properties, "确定");
        await SimulationMenusTests.Until(() => tab.ElementProperty == "默认值");
        // Both ids are captured so the cancelled picker below can be checked to leave them
        // unchanged.
        var (type, property) = (rule.ContentDataSchemaId, rule.PropertySchemaId);
        tab.SelectDataTypeCommand.Execute().Subscribe();
        D.Click(await D.Dialog<ElementTypeSingleSelectionView>(), "取消");
        // The wait for every owned window to close makes sure the cancel has been fully handled
        // before the comparison.
        await SimulationMenusTests.Until(() => !T.window.OwnedWindows.Any());
        Assert.Equal((type, property), (rule.ContentDataSchemaId, rule.PropertySchemaId));

        // Each table row is flattened to its cells' text joined by "|": a header row, then one row
        // per property, in the order Pump created them.
        var rows = (await Generate(rule)).Descendants<TableRow>().Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText)));
        Assert.Equal(new[] { "名称|默认值", "power|7.5", "diameter|0.32" }, rows);
    }

    /// <summary>A text rule FindDataPropertyValue of 默认值 over power and diameter writes 7.5 and 0.32 on lines of their own.</summary>
    [AvaloniaFact]
    public async Task A_text_rule_writes_each_value_on_a_line_of_its_own()
    {
        var properties = await Pump();
        // The schema id of the first property's defaultValue serves as the rule's
        // PropertySchemaId, and it applies to both properties.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(properties[0], "defaultValue", out var defaultValue));
        var body = await Generate(new MarkRuleItem { ContentDataType = WordDataType.Element, RuleType = FillContentRule.FindDataPropertyValue, RangeDataIds = properties.Select(p => p.Id).ToList(), PropertySchemaId = defaultValue.SchemaId });
        var written = body.Elements<Paragraph>().Last();
        // Break elements become "\n" and Text elements give their text, so "7.5\n0.32" means the
        // two values share the last paragraph, split by a break.
        Assert.Equal("7.5\n0.32", string.Concat(written.Descendants().Select(e => e is Break ? "\n" : (e as Text)?.Text)));
    }

    /// <summary>配置自定义模板 with 泵站模板.docx, 保存模板; the template edited and 保存模板 again: it is still 泵站模板(卫星).</summary>
    [AvaloniaFact]
    public async Task A_template_saved_twice_keeps_its_name()
    {
        await T.Start();
        string source = Path.Combine(Directory.CreateTempSubdirectory("doc-").FullName, "泵站模板.docx");
        using (var template = WordprocessingDocument.Create(source, WordprocessingDocumentType.Document))
            template.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("泵站")))));
        var vm = new GenerateDocumentViewModel();
        vm.InitData();
        vm.AddCustomTemplateCommand.Execute().Subscribe();
        var dialog = await D.Dialog<ConfigCustomTemplateView>();
        dialog.ViewModel!.TemplateDocPath = source;
        D.Click(dialog, "保存模板");
        await SimulationMenusTests.Until(() => vm.TreeTemplateDataSource.Single().SubNodes.Any(n => n.Name.StartsWith("泵站模板")));
        // The template just saved (an earlier run's may be beside it).
        vm.SelectTemplateData = vm.TreeTemplateDataSource.Single().SubNodes.OrderBy(n => File.GetLastWriteTimeUtc(Path.ChangeExtension(n.DataId, ".xml"))).Last();
        var path = vm.SelectTemplateData.DataId;
        // The double-click opens the configuration dialog again for the selected template, and its
        // 保存模板 is the second save.
        vm.MouseDoubleClickTreeNode();
        D.Click(await D.Dialog<ConfigCustomTemplateView>(), "保存模板");
        // A cleared selection is the condition waited on as the sign that the second save has
        // finished.
        await SimulationMenusTests.Until(() => vm.SelectTemplateData == null);
        // The node is found by the path captured before the second save, and its name still has
        // the "(卫星)" suffix; 卫星 is also the project name the font test expects.
        Assert.Equal("泵站模板(卫星)", vm.TreeTemplateDataSource.Single().SubNodes.Single(n => n.DataId == path).Name);
    }

    /// <summary>样式 › 字体大小 24 on a text rule (FindProjectName): the text comes out 24 pt (48 half-points), and the tab shows 24 again.</summary>
    [AvaloniaFact]
    public async Task A_font_size_of_24_comes_out_24_pt()
    {
        await T.Start();
        var rule = new MarkRuleItem { ContentDataType = WordDataType.ContentText, RuleType = FillContentRule.FindProjectName };
        var style = new UcStyleTabViewModel();
        style.InitComboxListData();
        style.InitRuleData(rule);
        // The value is set through the style tab's view model, which writes it into the rule.
        style.SelectedFontSize = 24;
        var run = (await Generate(rule)).Elements<Paragraph>().Last().Elements<Run>().Single();
        // WordprocessingML FontSize is in half-points, so 24 pt is stored as "48".
        Assert.Equal(("卫星", "48"), (run.InnerText, run.RunProperties?.FontSize?.Val?.Value));
        // Re-reading the same rule shows the stored size converts back to 24 for the tab.
        style.InitRuleData(rule);
        Assert.Equal(24, style.SelectedFontSize);
    }
}
