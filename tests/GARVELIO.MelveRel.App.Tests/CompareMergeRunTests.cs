/*
 * Runs the studio's project comparison and project merge end to end in a headless app. Each test
 * loads a new project, saves it and copies the saved file as Saved with the project suffix. It
 * then changes the open project, so the copy is the unchanged side. WindowOf starts a compare or
 * merge and pumps the UI thread until a window with the wanted view model opens, reading the list
 * filled by a class handler on Window.WindowOpenedEvent. DockLook and DiagramWithBlock set up the
 * dock theme and a diagram with one drawn block for the viewers that render diagrams.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class CompareMergeRunTests
{
    /// <summary>
    /// Polls up to 200 times with a 20 ms delay, about four seconds, running queued UI jobs on each
    /// pass. The task from open is held but not awaited, so the loop ends as soon as the window
    /// shows up. If no such window opened, First throws InvalidOperationException.
    /// </summary>
    private static async Task<T> WindowOf<T>(List<Window> opened, Func<Task> open)
    {
        var task = open();
        for (int i = 0; i < 200 && !opened.Any(w => w.DataContext is T); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        return (T)opened.First(w => w.DataContext is T).DataContext!;
    }

    [AvaloniaFact]
    public async Task A_saved_project_and_its_changed_copy_show_their_differences_in_the_compare_viewer()
    {
        var opened = new List<Window>();
        // The handler is registered on the Window class, so it appends every window opened
        // afterwards, including viewers and dialogs.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("Compare");
        var work = SingleApp.Instance().CurrentWork;
        // The 校验结果 panel and status bar of the main view, which validation and saving write to.
        _ = new GARVELIO.MelveRel.UI.ViewModels.ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        var engine = ValidationRunTests.Create("Block", root.Id);
        // The block diagram is created under the root and fetched as a MapSetModel so it can be
        // renamed after the copy is taken.
        Assert.True(work.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        // Saved, then saved as a copy that is changed: the saved file is the base of the comparison.
        Assert.True(DataStorageService.Instance().SaveProjectData());
        // The copy sits beside the project file, and Global.Suffix gives it the same extension.
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        // Changed after the copy: engine is renamed, a second block is added and the diagram is
        // renamed. Against the saved file this gives one added item and two modified ones.
        engine.Value = "Motor";
        var pump = ValidationRunTests.Create("Block", root.Id);
        diagram.Value = "结构";

        var viewer = await WindowOf<CompareDifferenceViewerViewModel>(opened, () =>
            CompareProjectService.Instance().CompareProjectsAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), false));

        // Only pump is new and nothing was removed. The rename shows as a modify item whose single
        // DifferenceId is the schema id of the changed property, which is used to look up its new
        // value.
        Assert.Equal(new[] { pump.Id }, viewer.DifferenceView.AddItems.Select(o => o.Id));
        Assert.Empty(viewer.DifferenceView.DeleteItems);
        var renamed = viewer.DifferenceView.ModifyItems.Single(o => o.Id == engine.Id);
        Assert.Equal("Motor", viewer.Properties.Single(p => p.Id == engine.Id).Properties.Single(p => p.SchemaId == renamed.DifferenceId.Single()).Value as string);
        Assert.Contains(viewer.DifferenceView.ModifyItems, o => o.Id == diagram.Id);
        Assert.Contains(viewer.DataSource, n => n.DataId == pump.Id && n.DifferentType == DifferentType.Add);
        // The renamed block picked in the difference tree: the property table lists its name, before and after.
        var list = (UcDifferenceViewModel)viewer.TabContainer.FindAllBaseChildForm(typeof(UcDifferenceViewModel)).Single();
        // Selecting engine in the tree fills the property grid with its changed rows. Exactly one
        // row is expected, the name, with base display value 模块 and new value Motor.
        list.UcDifferenceTreeViewModel.FixPositionNode(engine.Id);
        var name = Assert.Single(list.UcDifferencePropertyViewModel.DataGridDataSource.Cast<GARVELIO.MelveRel.UI.CompareProjects.Editor.CompareGridEditor>());
        Assert.Equal(("模块", "Motor"), (name.DisplayBaseValue, name.DisplayValue));
    }

    /// <summary>The dock's look, which the studio's App.axaml holds: without it the viewers' tabs show nothing.</summary>
    private static void DockLook()
    {
        // The OfType check keeps repeated calls from adding a second DockFluentTheme to the shared
        // Application styles.
        if (!Application.Current!.Styles.OfType<Dock.Avalonia.Themes.Fluent.DockFluentTheme>().Any())
        {
            Application.Current.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        }
    }

    /// <summary>A new block diagram opened in its editor, with one block drawn from its toolbox (ModelingDesignView.Button_Click, then the canvas).</summary>
    private static (MapSetModel Diagram, IShape Block) DiagramWithBlock(DataItem root)
    {
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "").Id, out MapSetModel diagram));
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        // The 模块 button is found by name, and the canvas is given its Id and MapType as a toolbox
        // click would. CreateShapeElement then draws the block at 150,150, and the first created
        // element is the block.
        var btn = vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == "模块").Btn;
        vm.CurrentCanvas.Tag = btn.Id;
        vm.CurrentCanvas.CreatingParam = new CreateingParam(btn.MapType, "");
        var block = (IShape)vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", btn.MapType, new Point(150, 150)))[0];
        return (diagram, block);
    }

    [AvaloniaFact]
    public async Task A_shape_moved_in_the_changed_copy_is_marked_changed_in_the_diagram_comparer()
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("Moved");
        _ = new GARVELIO.MelveRel.UI.ViewModels.ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        DockLook();
        var (diagram, block) = DiagramWithBlock(root);
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        // Dragged to another place: the diagram's move command, which the editor writes back to the model.
        block.MoveTo(new Point(450, 350), true);
        // Queued jobs run so the move has been handled before the diagram is renamed and compared.
        Dispatcher.UIThread.RunJobs();
        diagram.Value = "结构";

        var viewer = await WindowOf<CompareDifferenceViewerViewModel>(opened, () =>
            CompareProjectService.Instance().CompareProjectsAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), false));
        // Renamed and its shape moved: both changes are kept, so the diagram still opens in the comparer.
        Assert.Equal(ModifyType.DataModify | ModifyType.MapModify, viewer.DifferenceView.ModifyItems.Single(o => o.Id == diagram.Id).ModifyState);
        // The diagram's node in the difference tree double-clicked (UcDifferenceTreeView.Border_DoubleTapped).
        var window = opened.First(w => w.DataContext is CompareDifferenceViewerViewModel);
        // Layout is forced and jobs run so the tree's TextBlocks are in the visual tree. The first
        // one bound to the diagram's DifferentNodeEntity gets a DoubleTapped event with no
        // pointer.
        window.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
        var node = window.GetVisualDescendants().OfType<TextBlock>().First(b => b.DataContext is DifferentNodeEntity n && n.DataId == diagram.Id);
        node.RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null!));
        Dispatcher.UIThread.RunJobs();

        // The double-click opens a map tab whose canvas holds both diagrams. The moved block must
        // be drawn in UpdateColor in RightDgm but not in LeftDgm.
        var map = (UcDifferenceMapViewModel)viewer.TabContainer.FindAllBaseChildForm(typeof(UcDifferenceMapViewModel)).Single();
        Assert.True(map.CurrentCanvas.IsChanged());
        var moved = (IShape)map.CurrentCanvas.RightDgm.GetElement(block.ID);
        Assert.Equal(map.CurrentCanvas.Param.UpdateColor, moved.BorderPattern.LineColor);
        Assert.NotEqual(map.CurrentCanvas.Param.UpdateColor, ((IShape)map.CurrentCanvas.LeftDgm.GetElement(block.ID)).BorderPattern.LineColor);
    }

    [AvaloniaFact]
    public async Task Merging_the_saved_project_into_its_changed_copy_shows_the_differences_to_choose_from()
    {
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("Merge");
        _ = new GARVELIO.MelveRel.UI.ViewModels.ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        DockLook();
        // The studio shows its dialogs over the desktop lifetime's main window; the headless
        // application has no lifetime and takes none once set up, so the test gives it one.
        var main = new Window();
        // Reflection finds the Application's one non-public field of type IApplicationLifetime,
        // and Single fails unless there is exactly one. It is set to a desktop lifetime whose
        // MainWindow is the new window, and set back to null at the end of the test.
        var lifetime = typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(f => f.FieldType == typeof(Avalonia.Controls.ApplicationLifetimes.IApplicationLifetime));
        lifetime.SetValue(Application.Current!, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        var engine = ValidationRunTests.Create("Block", root.Id);
        Assert.True(DataStorageService.Instance().SaveProjectData());
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        engine.Value = "Motor";
        var pump = ValidationRunTests.Create("Block", root.Id);
        // Saved again, unlike the compare tests, so the open project's file holds the rename and
        // pump before merging.
        Assert.True(DataStorageService.Instance().SaveProjectData());

        // 工具 > 工程合并: the saved project as the source, merged two ways into the open one.
        var menu = new GARVELIO.MelveRel.App.ViewModels.MenuViewModel();
        // The command gives no task to wait on, so the lambda returns a completed task and
        // WindowOf only waits for the dialog window. Last picks the newest dialog window.
        _ = await WindowOf<GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewModel>(opened, () => { menu.ProjectMergeCommand.Execute().Subscribe(); return Task.CompletedTask; });
        var dialogWindow = opened.Last(w => w.DataContext is GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewModel);
        // The source path and two-way mode are set directly on the dialog's controls. Its 合并
        // button, found by its text, is then clicked to open the merge viewer.
        dialogWindow.FindControl<TextBox>("txt_Source")!.Text = saved;
        dialogWindow.FindControl<RadioButton>("rb_TwoWay")!.IsChecked = true;
        var viewer = await WindowOf<GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel>(opened, () =>
        {
            dialogWindow.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "合并").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
            return Task.CompletedTask;
        });
        Dispatcher.UIThread.RunJobs();

        // Its tree lists the differences, the renamed block picked shows its name on both sides to choose from,
        // and the block the source lacks can be rejected.
        var viewerWindow = opened.Last(w => w.DataContext is GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel);
        viewerWindow.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
        // Nodes are read from the TextBlocks bound to DifferentNodeEntity, so only nodes the tree
        // has rendered are seen. Pump, which the saved source lacks, appears as Delete, and the
        // renamed engine appears as Modify.
        var nodes = viewerWindow.GetVisualDescendants().OfType<TextBlock>().Where(t => t.DataContext is DifferentNodeEntity).Select(t => (DifferentNodeEntity)t.DataContext!).ToList();
        Assert.Contains(nodes, n => n.DataId == engine.Id && n.DifferentType == DifferentType.Modify);
        var removed = Assert.Single(nodes, n => n.DataId == pump.Id && n.DifferentType == DifferentType.Delete);
        var tree = viewer.UcProjectMergeViewModel.ProjectMergeTreeViewModel;
        tree.FixPositionNode(engine.Id);
        var name = Assert.Single(viewer.UcProjectMergeViewModel.ProjectMergePropertyViewModel.DataGridDataSource.Cast<GARVELIO.MelveRel.UI.ProjectMerge.Editor.MergeGridEditor>());
        // For the rename, the ancestor side holds Motor and the source side holds 模块, the name in
        // the saved file, so IsSourceChange is true.
        Assert.Equal(("Motor", "模块", true), (name.AncestorRealValue, name.SourceRealValue, name.IsSourceChange));
        // The 拒绝 item is taken from the node's context menu and must be enabled. Running its
        // command marks the deleted node as rejected.
        var reject = tree.GetMenuForMerger(removed).Items.OfType<MenuItem>().Single(m => (m.Header as string) == "拒绝");
        Assert.True(reject.IsEnabled);
        reject.Command!.Execute(null);
        Assert.True(removed.IsReject);
        // Setting the field back to null takes the desktop lifetime off the shared Application.
        lifetime.SetValue(Application.Current, null);
    }
}
