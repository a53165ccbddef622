using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The diagram, table and matrix kinds shipped in Data/Defaults/Diagrams (with Configer/diagram.schema,
/// DiagramBase.xml and ProjectOptions.xml), loaded as the studio loads them after the licence check, and
/// made through 新建视图 (CreateDiagramViewModel) under a new project's root.
/// </summary>
public class DiagramKindsTests
{
    private const string Bdd = "8ae70f22-58f5-41b8-baa8-f21e09c39781";
    private const string RequirementTable = "fbdd02bf-f672-4592-a8a5-d96039b04a29";
    private const string DependencyMatrix = "4770ebcd-12a9-47b0-9ad2-edd9ae693d2d";

    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static DataItem NewProject()
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        loading.InitConfig().GetAwaiter().GetResult();
        loading.InitCache().GetAwaiter().GetResult();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static IEnumerable<DataItem> All() => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
        .SelectMany(b => b.DataModels.Values.Concat(b.MapModels.Values));

    /// <summary>新建视图 on the node: the captions it offers, then the kind picked.</summary>
    private static DataItem NewView(DataItem owner, string kindId, out List<string> offered)
    {
        var vm = new CreateDiagramViewModel { MainData = owner };
        offered = vm.FilterGroups.SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>()).Select(b => b.Name).ToList();
        var before = All().Select(d => d.Id).ToHashSet();
        vm.SelectItemId = kindId;
        return All().Single(d => d.SchemaId == kindId && !before.Contains(d.Id));
    }

    private static DataItem NewElement(DataItem owner, string kind) =>
        DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);

    [AvaloniaFact]
    public void A_block_definition_diagram_is_offered_opens_with_its_toolbox_and_two_blocks_and_an_association_drawn_on_it_are_in_the_model()
    {
        var root = NewProject();
        var diagram = NewView(root, Bdd, out var offered);
        foreach (var caption in new[] { "模块定义图", "内部模块图", "活动图", "序列图", "状态机图", "用例图", "需求图", "包图", "需求表", "依赖矩阵", "关系图" })
        {
            Assert.Contains(caption, offered);
        }
        Assert.Equal(root.Id, diagram.OwnerId);

        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        new ModelingDesignView { DataContext = vm }.InitUI();
        Assert.Contains("模块", vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Select(b => b.Btn.Name));
        // As a click on the toolbox button, then on the canvas.
        IElement DrawBlock(Point at)
        {
            vm.CurrentCanvas.Tag = "tb.bdd.Block";
            return vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(null, null, null, "Block", at)).Single();
        }
        var a = DrawBlock(new Point(100, 100));
        var b = DrawBlock(new Point(400, 100));
        vm.CurrentCanvas.Tag = "tb.bdd.Association";
        vm.CurrentCanvas.CreateLineElement(new LineCreatingParam(null, null, null, "AssociationLine", a.ID, b.ID));
        Dispatcher.UIThread.RunJobs();

        var blocks = All().Where(d => d.SchemaId == "c.Block").ToList();
        Assert.Equal(2, blocks.Count);
        Assert.All(blocks, o => Assert.Equal(root.Id, o.OwnerId));
        var association = Assert.Single(All(), d => d.SchemaId == "c.Association");
        Assert.Equal(blocks.Select(o => o.Id).OrderBy(o => o), new[] { association.SourceId, association.TargetId }.OrderBy(o => o));
    }

    [AvaloniaFact]
    public void A_requirement_table_lists_the_requirements_of_its_scope()
    {
        var root = NewProject();
        var r1 = NewElement(root, "c.Requirement");
        var r2 = NewElement(root, "c.Requirement");
        NewElement(root, "c.Block");
        var table = NewView(root, RequirementTable, out _);

        var vm = new TableViewModel();
        vm.InitData(table, false);
        vm.RefreshTableData();

        Assert.Equal(new[] { r1.Id, r2.Id }.OrderBy(o => o), vm.BaseTable.GetAllRows().OrderBy(o => o));
    }

    [AvaloniaFact]
    public void A_dependency_matrix_shows_the_satisfy_between_a_block_and_a_requirement()
    {
        var root = NewProject();
        var block = NewElement(root, "c.Block");
        var requirement = NewElement(root, "c.Requirement");
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, block.Id, requirement.Id);
        var matrix = NewView(root, DependencyMatrix, out _);

        var vm = new MatrixViewModel();
        vm.InitData(matrix, false);
        var view = new MatrixView { DataContext = vm };
        new Window { Content = view, Width = 800, Height = 600 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();

        var control = vm.MelveRelMatrix;
        var row = control.GetVerNodes().Single(o => o.ID == block.Id);
        var col = control.GetHorNodes().Single(o => o.ID == requirement.Id);
        Assert.Equal(new[] { satisfy.Id }, control.GetSelectedCellRelations(row, col).Select(o => o.ID));
    }
}
