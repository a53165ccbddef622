/*
 * Builds a new SysML project in a temporary HOME and draws a block, a requirement and a 满足 line on
 * a requirement diagram through the DiagramKindsTests toolbox helpers. It then opens a dependency
 * matrix over the same project and checks that the line's data item is one matrix relation whose
 * source is the block. NewProject has to run first, because it sets HOME, runs the loading steps
 * and shows the main view before any creator or view model is used.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// Jobs tried in the studio by hand (a new SysML project, shapes and lines drawn from a diagram's toolbox, views made
/// through 新建视图), driven here through the same paths.
/// </summary>
public class StudioTriesTests
{
    /// <summary>
    /// Both constants are creator keys passed to DataCreationService.GetService to make the diagram
    /// and the matrix.
    /// </summary>
    private const string RequirementDiagram = "dbda92be-f397-4832-938c-a076cfa242f9";
    private const string DependencyMatrix = "4770ebcd-12a9-47b0-9ad2-edd9ae693d2d";

    private static async Task<DataItem> NewProject()
    {
        // Each call gets its own GUID-named folder under the temp path, so one test's project
        // files never share a HOME with another test's.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        // HOME is changed for the whole process, and it is set before the services start and the
        // loading steps run.
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        // The three loading steps are awaited one after another, and the project is created only
        // after all of them finish.
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        await loading.InitResources();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        // Both subscribers are removed so that the MainView shown next can register its own under
        // these names.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        // The tree is cleared and reloaded only after the main view is shown and its jobs are
        // drained.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        // The root item is looked up by the project service's key, and the `root!` below relies on
        // this assertion having passed.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    /// <summary>满足 is a Dependency (through Abstraction): drawn with the mouse it is made as a relation with its two ends,
    /// which the dependency matrix then finds from the block's row.</summary>
    [AvaloniaFact]
    public async Task A_satisfy_drawn_on_a_requirement_diagram_shows_in_a_dependency_matrix()
    {
        var root = await NewProject();
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(RequirementDiagram).CreateNew(root.Id, "");
        // These view models are constructed only for their side effects, and the instances are
        // discarded.
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        // InitUI runs after the window is shown, and the dispatcher is then drained so the canvas
        // exists before any shape is drawn.
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        // Draw returns the elements it made. The block goes at 150,150 and the requirement at
        // 500,150, so they sit apart for the line between them.
        var a = DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))));
        var b = DiagramKindsTests.Draw(vm, "需求", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))));
        // The line is drawn from a[0] to b[0], which is why the next asserts expect the block as
        // SourceId and the requirement as TargetId.
        var line = DiagramKindsTests.Connect(vm, "满足", a[0], b[0]);
        Assert.True(a[0].TryGetDataItem(out DataItem block));
        Assert.True(b[0].TryGetDataItem(out DataItem requirement));
        Assert.True(line.TryGetDataItem(out DataItem satisfy));
        Assert.Equal(block.Id, satisfy.SourceId);
        Assert.Equal(requirement.Id, satisfy.TargetId);

        var matrix = DataCreationService.GetService<IDiagramingDataCreation>(DependencyMatrix).CreateNew(root.Id, "");
        var mvm = new MatrixViewModel();
        mvm.InitData(matrix, false);
        var mview = new MatrixView { DataContext = mvm };
        new Window { Content = mview, Width = 900, Height = 600 }.Show();
        mview.InitUI();
        Dispatcher.UIThread.RunJobs();
        // Assert.Single fails if the satisfy's id is found in no relation, or in more than one.
        var cell = Assert.Single(mvm.MelveRelMatrix.GetAllDataRelation(), r => r.ID == satisfy.Id);
        Assert.Equal(block.Id, cell.SrcID);
    }
}
