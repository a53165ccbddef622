using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>工具 > 自动生成视图 of a Word design report (stubs/DesignReport), and the diagrams AutoCreateDiagramView makes.</summary>
public class AutoDiagramTests
{
    /// <summary>The studio's main window after the loading steps, with a new SysML project; its menu.</summary>
    private static async Task<MenuViewModel> Studio()
    {
        await ValidationRunTests.LoadStudioWithNewProject("源");
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        SwitchProjectsService.Instance().AddProject();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
    }

    /// <summary>A Word document of paragraphs, a heading (Word's built-in 标题 1 style) where the text starts with "#".</summary>
    private static string Docx(string path, params string[] lines)
    {
        using var document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = document.AddMainDocumentPart();
        main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style(new StyleName { Val = "heading 1" },
            new StyleParagraphProperties(new OutlineLevel { Val = 0 })) { Type = StyleValues.Paragraph, StyleId = "1" });
        main.Document = new Document(new Body(lines.Select(o => o.StartsWith('#')
            ? new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "1" }), new Run(new Text(o[1..])))
            : new Paragraph(new Run(new Text(o))))));
        return path;
    }

    /// <summary>The shapes and lines of a diagram opened in the main window's document area.</summary>
    private static List<IElement> Shown(DataItem diagram) =>
        ((ModelingDesignViewModel)GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(diagram.Id)).CurrentCanvas.GetAllElement().ToList();

    private static List<DataItem> Diagrams(string ownerId) => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
        .SelectMany(b => b.MapModels.Values).Where(o => o.OwnerId == ownerId).Cast<DataItem>().ToList();

    /// <summary>
    /// 自动生成视图 of a .docx with two headings and three body paragraphs, as the menu goes on after its file picker
    /// (UploadDocumentAsync to stubs/DesignReport, then ImportXmiDataByStringAsync): a new project named after the
    /// document with a package per heading holding its requirements, and a 需求图 in each showing them.
    /// </summary>
    [AvaloniaFact]
    public async Task A_design_report_becomes_a_project_of_its_headings_requirements_with_a_requirement_diagram_each()
    {
        using var server = StandIns.StartDesignReport(out string url);
        var menu = await Studio();
        Configuration.AppSettings["DesignReportURL"] = url;
        string file = Docx(Path.Combine(Directory.CreateTempSubdirectory("design-report-").FullName, "卫星设计报告.docx"),
            "#电源分系统", "母线电压应为28V。", "蓄电池容量不低于40Ah。", "#姿控分系统", "指向精度优于0.05度。");
        try
        {
            var upload = typeof(MenuViewModel).GetMethod("UploadDocumentAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
            var reply = await (Task<ApiResponseClass>)upload.Invoke(menu, [file])!;
            Assert.Equal(0, reply.Code);
            var import = typeof(MenuViewModel).GetMethod("ImportXmiDataByStringAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
            Assert.True(await (Task<bool>)import.Invoke(menu, [file, reply.Data])!);
            Dispatcher.UIThread.RunJobs();

            var work = SingleApp.Instance().CurrentWork;
            Assert.Equal("卫星设计报告", work.ProjectMode.ProjectService.ProjectName);
            Assert.True(work.TryGetChildDataItemsByOwner(work.ProjectMode.Key, out List<DataItem> packages));
            Assert.Equal(new[] { "姿控分系统", "电源分系统" }, packages.Select(o => o.Value).Order());
            var texts = new Dictionary<string, string[]> { ["电源分系统"] = ["母线电压应为28V。", "蓄电池容量不低于40Ah。"], ["姿控分系统"] = ["指向精度优于0.05度。"] };
            foreach (var package in packages)
            {
                Assert.True(work.TryGetChildDataItemsByOwner(package.Id, out List<DataItem> owned));
                var requirements = owned.Where(o => o.SchemaId == "c.Requirement").ToList();
                Assert.Equal(texts[package.Value], requirements.Select(o => work.TryGetDataProperty(o, "text", out var text) ? text.Value : null).Order());
                var diagram = Assert.Single(Diagrams(package.Id));
                Assert.Equal(SysMLDiagramingConst.RequirementDiagram, diagram.SchemaId);
                Assert.Equal(requirements.Select(o => o.Id).Order(), Shown(diagram).Where(e => e.TypeID == "Requirement")
                    .Select(e => e.TryGetDataItem(out DataItem shown) ? shown.Id : null).Order());
            }
            // The root holds no requirement, so it gets no diagram.
            Assert.Empty(Diagrams(work.ProjectMode.Key));
        }
        finally
        {
            server.Kill();
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }

    /// <summary>
    /// AutoCreateDiagramView on a package holding an actor and a use case with an association, an activity (initial
    /// node, action, final node, two flows), a state machine (two states, a transition) and a requirement that a block
    /// of another package satisfies: a 用例图 and a 需求图 under the package, an 活动图 under the activity and a 状态机图
    /// under the state machine, opened with those shapes and lines.
    /// </summary>
    [AvaloniaFact]
    public async Task A_packages_use_cases_activity_and_state_machine_get_their_diagrams_with_their_shapes_and_lines()
    {
        await Studio();
        var work = SingleApp.Instance().CurrentWork;
        var package = ValidationRunTests.Create("Package", work.ProjectMode.Key);
        IRelationalDataCreation Relation(string kind) => DataCreationService.GetService<IRelationalDataCreation>(kind.ToSchemaId());
        var actor = ValidationRunTests.Create("Actor", package.Id);
        var useCase = ValidationRunTests.Create("UseCase", package.Id);
        Relation("Association").CreateNew(package.Id, actor.Id, useCase.Id);
        var activity = ValidationRunTests.Create("Activity", package.Id);
        var initial = ValidationRunTests.Create("InitialNode", activity.Id);
        var action = ValidationRunTests.Create("OpaqueAction", activity.Id);
        var final = ValidationRunTests.Create("ActivityFinalNode", activity.Id);
        Relation("ControlFlow").CreateNew(activity.Id, initial.Id, action.Id);
        Relation("ControlFlow").CreateNew(activity.Id, action.Id, final.Id);
        var machine = ValidationRunTests.Create("StateMachine", package.Id);
        var region = work.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned) && owned.Any(o => o.SchemaId == "Region".ToSchemaId())
            ? owned.First(o => o.SchemaId == "Region".ToSchemaId()) : ValidationRunTests.Create("Region", machine.Id);
        var idle = ValidationRunTests.Create("State", region.Id);
        var busy = ValidationRunTests.Create("State", region.Id);
        Relation("Transition").CreateNew(region.Id, idle.Id, busy.Id);
        var requirement = ValidationRunTests.Create("Requirement", package.Id);
        var block = ValidationRunTests.Create("Block", work.ProjectMode.Key);
        Relation("Satisfy").CreateNew(work.ProjectMode.Key, block.Id, requirement.Id);

        AutoCreateDiagramByModel.Instance().AutoCreateDiagramTypes = [SysMlDiagramType.需求图, SysMlDiagramType.用例图, SysMlDiagramType.活动图, SysMlDiagramType.状态机图];
        GlobalInterfaceController.Instance().MainViewOperate.AutoCreateDiagramView(package);
        Dispatcher.UIThread.RunJobs();

        (string Shape, int Count)[] Drawn(DataItem owner, string kind)
        {
            var diagram = Assert.Single(Diagrams(owner.Id), o => o.SchemaId == kind);
            // The shapes' own parts (their labels) have no kind.
            return Shown(diagram).Where(e => e.TypeID != "").GroupBy(e => e is ILine ? "line" : e.TypeID).Select(g => (g.Key, g.Count())).Order().ToArray();
        }
        Assert.Equal(new[] { ("Actor", 1), ("UseCase", 1), ("line", 1) }.Order(), Drawn(package, SysMLDiagramingConst.SysMLUseCaseDiagram));
        Assert.Equal(new[] { ("ActivityFinalNode", 1), ("InitialNode", 1), ("OpaqueAction", 1), ("line", 2) }.Order(), Drawn(activity, SysMLDiagramingConst.SysMLActivityDiagram));
        Assert.Equal(new[] { ("State", 2), ("line", 1) }.Order(), Drawn(machine, SysMLDiagramingConst.SysMLStateMachineDiagram));
        Assert.Equal(new[] { ("Block", 1), ("Requirement", 1), ("line", 1) }.Order(), Drawn(package, SysMLDiagramingConst.RequirementDiagram));
        Assert.Equal(2, Diagrams(package.Id).Count);
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
    }
}
