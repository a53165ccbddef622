/*
 * Each test makes a new SysML project, adds elements through the non-relational creators, then
 * makes one shipped view kind and opens it. NewView first checks that 新建视图 offers the kind before
 * calling its creator. Opened checks that MainViewModel.FormTypeOf maps the item to the expected
 * view model, then shows it. Only the tests that need them call MainWindow and MainView:
 * MainWindow puts a desktop lifetime into the headless application so dialogs have an owner
 * window, and MainView registers the model tree and property panel. Until polls for work a view
 * finishes after it opens.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.GanttChart.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The requirement table, dependency matrix, relation map and Gantt chart kinds shipped in Data/Defaults/Diagrams,
/// made under a new project's root through 新建视图's creators and opened as the main view opens them.
/// </summary>
public class TableMatrixTests
{
    /// <summary>
    /// These are creator keys, used both for the 新建视图 check and by DataCreationService.
    /// DependencyMatrix is internal so other test classes in the assembly can use it.
    /// </summary>
    private const string RequirementTable = "fbdd02bf-f672-4592-a8a5-d96039b04a29";
    internal const string DependencyMatrix = "4770ebcd-12a9-47b0-9ad2-edd9ae693d2d";
    private const string RelationMap = "7d4f08ae-7d6f-4698-bb22-5e25139e241b";
    private const string Gantt = "1f0c8e52-3b7a-4c55-9d0e-6a2f4b8c7d31";

    /// <summary>The loading steps after the licence check (AppLoadingViewModel), then a new SysML project.</summary>
    private static async Task<DataItem> NewProject()
    {
        // A fresh GUID-named HOME keeps each test's project apart, and HOME is set before the
        // services and loading steps run.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        await loading.InitResources();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        // No main view is shown here. Tests that need the model tree call MainView afterwards, and
        // it clears and reloads the tree again.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    /// <summary>
    /// kind is a creator key such as c.Requirement or c.Package, and the new element is created
    /// under owner.
    /// </summary>
    private static DataItem NewElement(DataItem owner, string kind) =>
        DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);

    /// <summary>The kind picked in 新建视图 (CreateDiagramViewModel), made by its creator as the dialog does.</summary>
    private static DataItem NewView(DataItem owner, string kindId)
    {
        // A group whose ToolBarButtons is null counts as empty, so the assertion fails only when
        // no group offers kindId.
        var offered = new CreateDiagramViewModel { MainData = owner }.FilterGroups.SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>());
        Assert.Contains(offered, b => b.Id == kindId);
        return DataCreationService.GetService<IDiagramingDataCreation>(kindId).CreateNew(owner.Id, "");
    }

    /// <summary>The view model the main view opens for the item (MainViewModel.FormTypeOf), shown in its view.</summary>
    private static T Opened<T>(DataItem data, Func<T, Control> view) where T : BaseChildViewModel, new()
    {
        // The test fails early if the main view would open this item with a view model other than
        // T.
        Assert.Equal(typeof(T), MainViewModel.FormTypeOf(data.GetDataType()));
        var vm = new T();
        vm.InitData(data, false);
        // The view factory is handed the view model after InitData, so every view binds to
        // initialised data.
        new Window { Content = view(vm), Width = 900, Height = 600 }.Show();
        Dispatcher.UIThread.RunJobs();
        return vm;
    }

    /// <summary>The studio shows its dialogs and loading windows over the desktop lifetime's main window; the headless application has none.</summary>
    private static Window MainWindow()
    {
        var main = new Window();
        main.Show();
        // Application keeps its lifetime in a non-public instance field. Reflection finds the
        // single field of type IApplicationLifetime and sets it to a desktop lifetime whose
        // MainWindow is the window just shown. Single throws if there is not exactly one such
        // field.
        typeof(Avalonia.Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Single(f => f.FieldType == typeof(IApplicationLifetime)).SetValue(Avalonia.Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        return main;
    }

    /// <summary>The main view's parts (model tree, property panel), registered as at start.</summary>
    private static void MainView()
    {
        // The old subscribers are removed so the new MainView can register its tree parts under
        // these names. The tree is then reloaded after the view's jobs are drained.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
    }

    private static async Task Until(Func<bool> done)
    {
        // This polls at most 100 times at 50 ms each, about five seconds, draining UI jobs each
        // time. It returns quietly on timeout, so the caller's next assertion reports the failure.
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task A_requirement_table_lists_the_requirements_of_its_scope()
    {
        var root = await NewProject();
        // One requirement sits under root and one inside a package, and a block is added too. The
        // expected rows are exactly the two requirements, so nested requirements count and other
        // kinds do not.
        var first = NewElement(root, "c.Requirement");
        var second = NewElement(NewElement(root, "c.Package"), "c.Requirement");
        NewElement(root, "c.Block");
        var table = NewView(root, RequirementTable);
        MainWindow();

        TableView? view = null;
        var vm = Opened<TableViewModel>(table, v => { view = new TableView { DataContext = v }; return view; });
        // InitUI is called on the view the factory captured, after Opened has already shown it.
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();

        // The table loads its rows a moment after it opens (RefreshDatasAsync).
        await Until(() => vm.BaseTable.GetAllRows().Count > 0);
        // Both sides are sorted so the check ignores the order of the rows.
        Assert.Equal(new[] { first.Id, second.Id }.OrderBy(o => o), vm.BaseTable.GetAllRows().OrderBy(o => o));
        Assert.Contains("文本", vm.BaseTable.Columns.Select(c => c.Caption));
    }

    [AvaloniaFact]
    public async Task A_dependency_matrix_shows_the_satisfy_between_a_block_and_a_requirement()
    {
        var root = await NewProject();
        var block = NewElement(root, "c.Block");
        var requirement = NewElement(root, "c.Requirement");
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, block.Id, requirement.Id);
        var matrix = NewView(root, DependencyMatrix);

        MatrixView? view = null;
        var vm = Opened<MatrixViewModel>(matrix, v => { view = new MatrixView { DataContext = v }; return view; });
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();

        // The block must appear on the vertical axis and the requirement on the horizontal one,
        // matching the relation's source and target.
        Assert.Contains(vm.MelveRelMatrix.GetVerNodes(), n => n.ID == block.Id);
        Assert.Contains(vm.MelveRelMatrix.GetHorNodes(), n => n.ID == requirement.Id);
        var cell = Assert.Single(vm.MelveRelMatrix.GetAllDataRelation(), r => r.ID == satisfy.Id);
        Assert.Equal(block.Id, cell.SrcID);
        Assert.Equal(requirement.Id, cell.TrgID);
    }

    [AvaloniaFact]
    public async Task A_relation_map_opens_over_the_model()
    {
        var root = await NewProject();
        MainView();
        var block = NewElement(root, "c.Block");
        var map = NewView(root, RelationMap);

        RelationMapView? view = null;
        // The assignment expression yields the new view, so the lambda both captures it and
        // returns it.
        var vm = Opened<RelationMapViewModel>(map, v => view = new RelationMapView { DataContext = v });
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();
        // The map is laid out from its context element, the diagram's owner.
        Assert.NotEmpty(vm.relationDiagram.GetAllElement());
    }

    [AvaloniaFact]
    public async Task A_gantt_chart_is_made_through_its_wizard_and_opens_over_the_model()
    {
        var root = await NewProject();
        MainView();
        NewElement(root, "c.Requirement");
        // The desktop lifetime must exist before NewView, because the timer looks for the wizard
        // among this window's owned windows.
        var main = MainWindow();
        // The wizard (GanttChartCreateWizardView) finished with OK once it shows.
        string? step2 = null;
        // The timer starts before NewView. Each 50 ms tick looks for the wizard. The first hit
        // stops the timer, records step 2's caption, saves and closes the wizard with OK. The
        // assertions right after NewView expect step2 to be set already.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        timer.Tick += (_, _) =>
        {
            if (main.OwnedWindows.OfType<GARVELIO.MelveRel.PubControl.GanttChartCreateWizardView>().FirstOrDefault() is { } wizard)
            {
                timer.Stop();
                step2 = wizard.ViewModel!.Step2CheckBoxContent;
                Assert.True(wizard.ViewModel!.BtnFinishSaveData());
                wizard.Close(Ursa.Controls.DialogResult.OK);
            }
        };
        timer.Start();
        var gantt = NewView(root, Gantt);
        Assert.Equal("选择需求", step2);
        Assert.Equal(root.Id, gantt.OwnerId);
        // The chart made through the wizard carries entryElementType, and a requirement was the
        // only element added under root.
        Assert.True(gantt.TryGetDataProperty("entryElementType", out var entryType));
        Assert.Equal("sysml.Requirement", entryType.Value);

        var vm = Opened<GanttChartViewModel>(gantt, v => new GanttChartView { DataContext = v });
        // The view model takes its ID from the chart item it was initialised with.
        Assert.Equal(gantt.Id, vm.ID);
    }
}
