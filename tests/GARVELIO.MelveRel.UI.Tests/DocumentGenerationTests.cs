/*
 * Tests Word document generation from a registered template. AddTemplate writes a one-paragraph
 * .docx whose paragraph carries a CustomParaId attribute and saves it through
 * GenerateDocumentViewModel.SaveTemplate with a project-name rule. Dialog() installs a schema, a
 * customization and an empty diagram set on the shared CurrentWork, loads a two-element project
 * named "飞机", and calls InitData so the template and model trees are filled. The tests pick the
 * template by the path SaveTemplate returned and set a document name and folder. They then check
 * the generated paragraphs, the false result when no folder is set, and how checking a tree node
 * checks what it owns.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Word.DocTemplate;
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class DocumentGenerationTests
{
    /// <summary>
    /// A Word template with one marked paragraph "项目", added to the template folder with a rule
    /// that writes the project name after that paragraph.
    /// </summary>
    private static string AddTemplate(string name)
    {
        string path = Path.Combine(ProjectFiles.NewDirectory(), "source.docx");
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var marked = new Paragraph(new Run(new Text("项目")));
            // The attribute goes in the WordprocessingML main namespace under the prefix "custom",
            // and its value "p1" matches the rule's ParagrapCustomId below.
            marked.SetAttribute(new OpenXmlAttribute("custom", "CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", "p1"));
            doc.AddMainDocumentPart().Document = new Document(new Body(marked));
        }
        // SaveTemplate returns a path; the tests later find the template node whose DataId equals
        // it.
        return GenerateDocumentViewModel.SaveTemplate(new TemplateDocConfig
        {
            TemplateName = name,
            DocumentFilePath = path,
            RuleItems =
            {
                new MarkRuleItem
                {
                    ParagrapCustomId = "p1",
                    TargetTypeOfRule = RuleTargetType.Paragraph,
                    ContentDataType = WordDataType.ContentText,
                    RuleType = FillContentRule.FindProjectName
                }
            }
        });
    }

    private static GenerateDocumentViewModel Dialog()
    {
        // The cast to CurrentService gives access to ChangeSchema, ChangeCustomization and
        // ChangeDiagram, which are all called before the project is loaded.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        schemas.SchemaDatas.Add(new SchemaDataItem { Id = "dg-Block", Name = "Block", NameAs = "Block", Properties = new List<SchemaPropertyItem>() });
        work.ChangeSchema(schemas);
        var customizations = new CustomizationMode();
        customizations.Customizations.Add(new CustomizationItem { Id = "c:dg-Block", CustomizationTarget = new[] { "dg-Block" } });
        work.ChangeCustomization(customizations);
        work.ChangeDiagram(new DiagramMode());
        // doc.b is owned by doc.a, so the model tree has one top element "发动机" with "机翼" under it;
        // the checking test relies on this.
        var project = ProjectFiles.Project("doc",
            new DataItem { Id = "doc.a", Value = "发动机", OwnerId = "doc", SchemaId = "c:dg-Block" },
            new DataItem { Id = "doc.b", Value = "机翼", OwnerId = "doc.a", SchemaId = "c:dg-Block" });
        project.ProjectService.ProjectName = "飞机";
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        var vm = new GenerateDocumentViewModel();
        vm.InitData();
        return vm;
    }

    [AvaloniaFact]
    public async Task A_template_added_to_the_folder_generates_the_document()
    {
        string templatePath = AddTemplate("项目报告");
        var vm = Dialog();
        // The template tree has a single root node, and the new template is matched under it by
        // DataId.
        vm.SelectTemplateData = vm.TreeTemplateDataSource.Single().SubNodes.Single(o => o.DataId == templatePath);
        Assert.Equal("项目报告", vm.SelectTemplateData.Name);
        Assert.Equal(GenerateDocumentViewModel.TemplateKind, vm.SelectTemplateData.KindID);
        vm.GeneralDocInfoData.DocName = "报告";
        vm.GeneralDocInfoData.DocPath = ProjectFiles.NewDirectory();

        Assert.True(await vm.GenerateDocumentAsync());

        using var doc = WordprocessingDocument.Open(Path.Combine(vm.GeneralDocInfoData.DocPath, "报告.docx"), false);
        // The output keeps the marked paragraph "项目" and has exactly one more paragraph after it,
        // holding the project name "飞机".
        Assert.Equal(new[] { "项目", "飞机" }, doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText));
    }

    [AvaloniaFact]
    public async Task Without_a_generation_path_nothing_is_generated()
    {
        string templatePath = AddTemplate("无路径");
        var vm = Dialog();
        vm.SelectTemplateData = vm.TreeTemplateDataSource.Single().SubNodes.Single(o => o.DataId == templatePath);
        // Unlike the previous test, DocPath is never set, and generation is expected to return
        // false.
        vm.GeneralDocInfoData.DocName = "报告";

        Assert.False(await vm.GenerateDocumentAsync());
    }

    [AvaloniaFact]
    public void Checking_an_element_checks_what_it_owns()
    {
        var vm = Dialog();
        var engine = vm.TreeModelDataSource.Single().SubNodes.Single();
        Assert.Equal("发动机", engine.Name);

        // Checking the top element adds its own id and then the id of the element it owns;
        // unchecking it removes both.
        vm.ModeTreeNodeCheckedChanged(true, engine);
        Assert.Equal(new[] { "doc.a", "doc.b" }, vm.SelectModelDataIds);

        vm.ModeTreeNodeCheckedChanged(false, engine);
        Assert.Empty(vm.SelectModelDataIds);
    }
}
