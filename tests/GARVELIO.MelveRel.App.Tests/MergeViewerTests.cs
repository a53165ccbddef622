using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>确定 in the merge viewer (工具 > 工程合并) writes the chosen merge into the open project.</summary>
public class MergeViewerTests
{
    /// <summary>The studio's main window (menu, model tree) as the desktop lifetime's main window, over which the merge dialogs open.</summary>
    internal static async Task<(BusinessModel Root, CentralTreeViewModel Tree, IDisposable Main)> Studio(string name)
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject(name);
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var window = new GARVELIO.MelveRel.App.Views.MainWindow { Width = 1400, Height = 900 };
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current!, new ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var tree = (CentralTreeViewModel)window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return (root, tree, System.Reactive.Disposables.Disposable.Create(() => lifetime.SetValue(Application.Current, null)));
    }

    internal static string SaveCopy(string name)
    {
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var file = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, name + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, file);
        return file;
    }

    /// <summary>As the tree's 删除 removes an element with its node.</summary>
    internal static void Delete(DataItem item) => ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.TreeDelete);

    /// <summary>工具 > 工程合并 with the source (and ancestor) picked, 合并: the merge viewer.</summary>
    internal static async Task<(ProjectMergeViewerViewModel Viewer, Window Window)> OpenViewer(string source, string? ancestor)
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        new MenuViewModel().ProjectMergeCommand.Execute().Subscribe();
        await SimulationMenusTests.Until(() => opened.Any(w => w.DataContext is ProjectMergeViewModel));
        var dialog = opened.Last(w => w.DataContext is ProjectMergeViewModel);
        dialog.FindControl<TextBox>("txt_Source")!.Text = source;
        if (ancestor == null) dialog.FindControl<RadioButton>("rb_TwoWay")!.IsChecked = true;
        else dialog.FindControl<TextBox>("txt_Ancestor")!.Text = ancestor;
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "合并").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => opened.Any(w => w.DataContext is ProjectMergeViewerViewModel));
        var window = opened.Last(w => w.DataContext is ProjectMergeViewerViewModel);
        return ((ProjectMergeViewerViewModel)window.DataContext!, window);
    }

    /// <summary>确定 in the merge viewer.</summary>
    internal static async Task Ok(Window viewer)
    {
        viewer.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => !viewer.IsVisible);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// A two-way merge of a saved copy in which a block was added, a requirement renamed and a package deleted, with a
    /// second added block rejected: after 确定 the open project has the block (with its tree node), the new name and
    /// no package, not the rejected block, and it is marked changed.
    /// </summary>
    [AvaloniaFact]
    public async Task Ok_in_a_two_way_merge_writes_the_accepted_addition_rename_and_deletion_into_the_open_project()
    {
        var (root, tree, main) = await Studio("TwoWay");
        using var window0 = main;
        var requirement = ValidationRunTests.Create("Requirement", root.Id);
        var name = requirement.Value;
        var block = ValidationRunTests.Create("Block", root.Id);
        var rejected = ValidationRunTests.Create("Block", root.Id);
        requirement.Value = "速度";
        var source = SaveCopy("Source");
        requirement.Value = name;
        Delete(block);
        Delete(rejected);
        var package = ValidationRunTests.Create("Package", root.Id);
        var work = SingleApp.Instance().CurrentWork;
        Assert.False(work.TryGetDataItem(block.Id, out _));
        DataStorageService.Instance().ProjectInstance.ProjectService.Status = ProjectStatus.None;

        var (viewer, window) = await OpenViewer(source, null);
        var merge = viewer.UcProjectMergeViewModel.ProjectMergeTreeViewModel;
        merge.GetMenuForMerger(merge.FindNodeEntity(rejected.Id)!).Items.OfType<MenuItem>().Single(m => (m.Header as string) == "拒绝").Command!.Execute(null);
        await Ok(window);

        Assert.True(work.TryGetDataItem(block.Id, out var added));
        Assert.Equal(block.Value, added.Value);
        Assert.Contains(tree.AllDataSource, n => n.DataId == block.Id);
        Assert.False(work.TryGetDataItem(rejected.Id, out _));
        Assert.True(work.TryGetDataItem(requirement.Id, out var renamed));
        Assert.Equal("速度", renamed.Value);
        Assert.False(work.TryGetDataItem(package.Id, out _));
        Assert.DoesNotContain(tree.AllDataSource, n => n.DataId == package.Id);
        Assert.Equal(ProjectStatus.Changed, DataStorageService.Instance().ProjectInstance.ProjectService.Status);
    }

    /// <summary>
    /// A three-way merge: the source renames one block of the ancestor, the open project (the target) another; after
    /// 确定 both renames stand.
    /// </summary>
    [AvaloniaFact]
    public async Task Ok_in_a_three_way_merge_keeps_the_targets_own_change_beside_the_sources()
    {
        var (root, _, main) = await Studio("ThreeWay");
        using var _main = main;
        var engine = ValidationRunTests.Create("Block", root.Id);
        var pump = ValidationRunTests.Create("Block", root.Id);
        var ancestor = SaveCopy("Ancestor");
        var name = engine.Value;
        engine.Value = "Motor";
        var source = SaveCopy("Source");
        engine.Value = name;
        pump.Value = "Pump";

        var (_, window) = await OpenViewer(source, ancestor);
        await Ok(window);

        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem(engine.Id, out var merged));
        Assert.True(work.TryGetDataItem(pump.Id, out var own));
        Assert.Equal(("Motor", "Pump"), (merged.Value, own.Value));
    }

    /// <summary>
    /// A two-way merge of a saved copy whose block diagram has a second block drawn (with the toolbox, as
    /// ModelingDesignView draws it): after 确定 the open project's diagram holds the second block's shape and the model
    /// the block it shows.
    /// </summary>
    [AvaloniaFact]
    public async Task Ok_in_a_merge_gives_a_changed_diagram_the_sources_added_shape()
    {
        var (root, _, main) = await Studio("Diagram");
        using var _main = main;
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        var btn = vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == "模块").Btn;
        IShape Draw(double x)
        {
            vm.CurrentCanvas.Tag = btn.Id;
            vm.CurrentCanvas.CreatingParam = new CreateingParam(btn.MapType, "");
            return (IShape)vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", btn.MapType, new Point(x, 150)))[0];
        }
        Draw(150);
        var second = Draw(450);
        Dispatcher.UIThread.RunJobs();
        var source = SaveCopy("Source");
        // The block the shape shows: the source of the relation that targets the shape (as the merge viewer's maps find it).
        Assert.True(work.TryGetDataRelationByTarget(second.ID, out var shows));
        Assert.True(work.TryGetDataItem(shows[0].SourceId, out var block));
        Delete(block);
        work.TryRemoveElementItem(second.ID, out _);
        Assert.DoesNotContain(second.ID, diagram.ElementModels.Keys);

        var (_, window) = await OpenViewer(source, null);
        await Ok(window);

        Assert.True(work.TryGetMapSet(diagram.Id, out var merged));
        Assert.Contains(second.ID, merged.ElementModels.Keys);
        Assert.True(work.TryGetDataItem(block.Id, out _));
    }

    /// <summary>
    /// A team project with unsaved changes, 工具 > 工程合并 and 是 to saving first: with no team server to submit to,
    /// the changes are kept in the local cache before the merge dialog opens.
    /// </summary>
    [AvaloniaFact]
    public async Task Yes_to_saving_an_unsaved_team_project_before_a_merge_keeps_its_changes_locally()
    {
        var (_, _, main) = await Studio("TeamMerge");
        using var _main = main;
        DataStorageService.Instance().ResetProjectMode(ProjectMode.Team);
        try
        {
            SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.NOTSAVE;
            var cache = Path.Combine(SydevikEnvironment.BaseDirectory, "Cooperation", SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key + ".xml");
            var opened = new List<Window>();
            Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));

            new MenuViewModel().ProjectMergeCommand.Execute().Subscribe();
            await SimulationMenusTests.Until(() => opened.Any(w => w.GetVisualDescendants().OfType<global::MelveRel.AppFrame.UI.Views.SysMessageBoxView>().Any()));
            opened.Single(w => w.GetVisualDescendants().OfType<global::MelveRel.AppFrame.UI.Views.SysMessageBoxView>().Any())
                .GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "是").Command!.Execute(null);
            await SimulationMenusTests.Until(() => opened.Any(w => w.DataContext is ProjectMergeViewModel));

            Assert.True(File.Exists(cache));
            opened.Last(w => w.DataContext is ProjectMergeViewModel).Close();
        }
        finally
        {
            DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
        }
    }
}
