/*
 * Builds a fresh SysML project in a real main window and drives it the way a user would, then
 * checks the model tree's delete and 构造型 menu, the requirement table, the ICD table scope, the
 * relation map and the Gantt chart. Start must run first in every test: it fills the static window
 * and Tree fields that Node, MenuOf, Create and Click read, and it returns the project root item
 * that tests build under. Create and NewView go through the same menus and creators the UI uses,
 * Opened shows the matching view model in its own window, and Until polls the dispatcher for work
 * that finishes later. The helpers are internal, and other test classes reuse them through the
 * alias T.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.GanttChart.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The model tree's delete and 构造型 menu, the requirement table, the relation map and the Gantt chart, in a new
/// SysML project of the main window loaded with the shipped data.
/// </summary>
public class TreeTablesAndChartsTests
{
    /// <summary>
    /// Diagram kind ids, passed to NewView as the kind to create; the strings are used as they
    /// stand.
    /// </summary>
    internal const string RequirementTable = "fbdd02bf-f672-4592-a8a5-d96039b04a29";
    internal const string RelationMap = "7d4f08ae-7d6f-4698-bb22-5e25139e241b";
    internal const string Gantt = "1f0c8e52-3b7a-4c55-9d0e-6a2f4b8c7d31";

    /// <summary>
    /// Set by each Start and read by Click and by other test classes that send keys to it, so it
    /// always refers to the most recent test's window.
    /// </summary>
    internal static MainWindow window = null!;
    private static CentralTreeViewModel Tree = null!;

    /// <summary>The loading steps after the licence check, the main window over the desktop lifetime, a new SysML project.</summary>
    internal static async Task<DataItem> Start()
    {
        // Each call gets its own HOME, named by a fresh GUID and with a Documents folder made
        // beforehand, so state kept under HOME does not carry over between tests.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // The services are singletons that outlive a test, so projects opened by an earlier test
        // are dropped before this one starts.
        SwitchProjectsService.Instance().DictionaryProjects.Clear();
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        await loading.InitResources();
        // Subscribers named Central and Diagram that an earlier Start may have left are removed
        // before the new main window and its views are built.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        window = new MainWindow { Width = 1400, Height = 900 };
        window.Show();
        // No public setter is used here: the lifetime is written into the Application's non-public
        // field, found by its type, so exactly one such field must exist or Single throws.
        typeof(Avalonia.Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Single(f => f.FieldType == typeof(IApplicationLifetime)).SetValue(Avalonia.Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        Dispatcher.UIThread.RunJobs();
        // Node and MenuOf read the tree through this field, which is why they only work after
        // Start.
        Tree = (CentralTreeViewModel)window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        SwitchProjectsService.Instance().AddProject();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
        // The project root is looked up by the project service's key; the assert fails the test if
        // the new project has no root item.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    /// <summary>
    /// Breadth-first search: each pass checks one level of the tree, then moves to all children of
    /// that level, and stops when a level is empty. A missing node throws an xUnit failure naming
    /// the id, instead of returning null.
    /// </summary>
    private static MTreeNodeEntity Node(string dataId)
    {
        for (var level = Tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
        {
            var found = level.FirstOrDefault(n => n.DataId == dataId);
            if (found != null) return found;
        }
        throw new Xunit.Sdk.XunitException("no tree node for " + dataId);
    }

    /// <summary>The node's context menu item with this header.</summary>
    internal static MenuItem MenuOf(DataItem data, string header) =>
        Tree.CreateMenuForSingleNode(Node(data.Id))!.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);

    /// <summary>Right-click the owner's node, 新建元素 > group > caption; the new element.</summary>
    internal static DataItem Create(DataItem owner, string caption)
    {
        // Ids of the owner's children before the menu runs; when the owner has no children yet,
        // the set is empty, so every child found afterwards counts as new.
        var before = SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? old) ? old!.Select(d => d.Id).ToHashSet() : new HashSet<string>();
        // The 新建元素 submenu holds groups whose own items are the creation entries, so both levels
        // are flattened; First takes the earliest match if a caption appears in more than one
        // group.
        MenuOf(owner, "新建元素").Items.OfType<MenuItem>().SelectMany(g => g.Items.OfType<MenuItem>()).First(m => (string)m.Header! == caption).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? now));
        // Exactly one child not seen before must exist; Assert.Single fails on none or on two, and
        // returns that one item.
        return Assert.Single(now!, d => !before.Contains(d.Id));
    }

    /// <summary>
    /// The kind string selects the relation creator, which makes the relation under owner from
    /// source to target.
    /// </summary>
    private static DataItem Relate(string kind, DataItem owner, DataItem source, DataItem target) =>
        DataCreationService.GetService<IRelationalDataCreation>(kind).CreateNew(owner.Id, source.Id, target.Id);

    /// <summary>The kind picked in 新建视图 (CreateDiagramViewModel), made by its creator as the dialog does.</summary>
    internal static DataItem NewView(DataItem owner, string kindId)
    {
        // Groups without buttons count as empty; the assert fails if the 新建视图 dialog would not
        // offer this kind for the owner, so the test only creates views a user could pick.
        var offered = new CreateDiagramViewModel { MainData = owner }.FilterGroups.SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>());
        Assert.Contains(offered, b => b.Id == kindId);
        return DataCreationService.GetService<IDiagramingDataCreation>(kindId).CreateNew(owner.Id, "");
    }

    /// <summary>The view model the main view opens for the item (MainViewModel.FormTypeOf), shown in its view.</summary>
    private static T Opened<T>(DataItem data, Func<T, Control> view) where T : BaseChildViewModel, new()
    {
        // Fails unless the main view would open this same view model type for the item's data
        // type, so the test exercises what the app would open.
        Assert.Equal(typeof(T), MainViewModel.FormTypeOf(data.GetDataType()));
        var vm = new T();
        vm.InitData(data, false);
        // The view is shown in a window of its own so it is attached and laid out before the test
        // reads it.
        new Window { Content = view(vm), Width = 900, Height = 600 }.Show();
        Dispatcher.UIThread.RunJobs();
        return vm;
    }

    /// <summary>A left click on the node, as the user selects it (or another button, in another tree view).</summary>
    internal static void Click(string dataId, MouseButton button = MouseButton.Left, Control? view = null)
    {
        // Pending jobs and layout run first so the node's TreeViewItem exists and has a position
        // before it is searched for.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        // Single throws if the node's item is not realised in the tree view, or if two items carry
        // the same DataId.
        var item = (view ?? window.GetVisualDescendants().OfType<CentralTreeView>().Single()).GetVisualDescendants().OfType<TreeViewItem>()
            .Single(i => (i.DataContext as MTreeNodeEntity)?.DataId == dataId);
        var text = item.GetVisualDescendants().OfType<TextBlock>().First();
        // A point 5,5 inside the item's first TextBlock, converted to window coordinates because
        // the headless mouse events are sent to the window.
        var point = text.TranslatePoint(new Avalonia.Point(5, 5), window)!.Value;
        window.MouseDown(point, button);
        window.MouseUp(point, button);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Polls up to 100 times with 50 ms between checks, about 5 seconds at most. It returns quietly
    /// on timeout, so the caller's following assertion is what reports the failure; if the
    /// condition holds on the third check, it returns after two delays.
    /// </summary>
    internal static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task A_package_deleted_in_the_tree_stays_deleted_after_save_and_reopen()
    {
        var root = await Start();
        var package = Create(root, "包");
        Click(package.Id);
        // The preceding Click selected the node, so Delete acts on the package.
        window.KeyPressQwerty(PhysicalKey.Delete, RawInputModifiers.None);
        // The delete runs behind the loading indicator (RunWithLoadingAsync).
        await Until(() => !ProductTreeServiceProxyer.Instance().IsExistTreeNode(package.Id, "Central"));
        Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));

        // 保存 as the menu runs it, then the project closed and opened again by its file (MainFuncOperateImpl.OpenProject).
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        menu.SaveCommand.Execute().Subscribe();
        // The file path is read while the project is still open, since it is used to open the
        // project again after closing.
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        // After opening by path the project is set to local mode, and the tree is loaded again so
        // the tree check below sees the reopened data.
        DataStorageService.Instance().ResetProjectMode(GARVELIO.MelveRel.CommonClass.ProjectMode.Local);
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");

        Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));
        Assert.False(ProductTreeServiceProxyer.Instance().IsExistTreeNode(package.Id, "Central"));
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    [AvaloniaFact]
    public async Task The_stereotype_menu_of_a_package_lists_the_stereotypes_of_its_kind_and_applies_the_picked_one()
    {
        var root = await Start();
        var package = Create(root, "包");

        var stereotypes = MenuOf(package, "构造型");
        Assert.True(stereotypes.IsEnabled);
        // Headers are collected as text so the checks below can test which stereotypes are
        // offered.
        var names = stereotypes.Items.OfType<MenuItem>().Select(m => (string)m.Header!).ToList();
        // The stereotypes that extend Package; none of Class, and none that would make the package an element of
        // a more general kind.
        Assert.Contains("ORMRequirementDocument", names);
        Assert.DoesNotContain("Block", names);
        Assert.DoesNotContain("HierarchyElement", names);

        stereotypes.Items.OfType<MenuItem>().Single(m => (string)m.Header! == "ORMRequirementDocument").Command!.Execute(null);
        // Applying the stereotype must not change the element's kind: its schema must still
        // generalise Package.
        Assert.True(SingleApp.Instance().CurrentWork.IsApplyStereotypes(package, "ORMRequirementDocument".ToStereotypeId()));
        Assert.True(package.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()));
        // The menu is built again from the node, and the applied stereotype's entry must now be
        // checked.
        Assert.True(MenuOf(package, "构造型").Items.OfType<MenuItem>().Single(m => (string)m.Header! == "ORMRequirementDocument").IsChecked);
    }

    [AvaloniaFact]
    public async Task The_requirement_table_shows_each_requirement_s_own_id_and_text()
    {
        var root = await Start();
        var first = Create(root, "需求");
        var second = Create(root, "需求");
        // Distinct texts for the two requirements, so a row showing the other row's text would
        // fail the check.
        first.TrySetDataPropertyValue("text", "轨道高度500千米");
        second.TrySetDataPropertyValue("text", "寿命5年");
        var table = NewView(root, RequirementTable);

        TableView? view = null;
        var vm = Opened<TableViewModel>(table, v => { view = new TableView { DataContext = v }; return view; });
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();
        // Rows can fill in after InitUI, so the test waits until both requirements have a row.
        await Until(() => vm.BaseTable.GetAllRows().Count == 2);

        foreach (var row in vm.BaseTable.GetAllTableRows())
        {
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(row.DataId, out var requirement));
            foreach (var name in new[] { "id", "text" })
            {
                // Each row must have exactly one GridEditor cell bound to the id or the text
                // schema property.
                var cell = row.SysCells.Single(c => c.Editor is GridEditor e && e.SchemaProperty?.Name == name);
                Assert.True(requirement!.TryGetDataProperty(name, out var property));
                // The cell's single display text must equal the value stored on that row's own
                // requirement.
                Assert.Equal(property.Value, ((GridEditor)cell.Editor!).DisplayValue.Single().Text);
            }
        }
    }

    [AvaloniaFact]
    public async Task A_block_dropped_on_the_scope_of_a_blackbox_ICD_table_takes_the_place_of_its_block()
    {
        var root = await Start();
        var first = Create(root, "模块");
        var second = Create(root, "模块");
        // The table item is built directly with an empty scope property and added under the root's
        // package owner.
        var table = new DataItem { Id = Guid.NewGuid().ToString(), Value = "ICD", OwnerId = root.Id, SchemaId = UAFDiagramingConst.BlackboxICDTable };
        table.DataProperties.Add(new DataProperty { Id = Guid.NewGuid().ToString(), OwnerId = table.Id, SchemaId = "scope", Value = "" });
        Assert.True(SingleApp.Instance().CurrentWork.TryGetPackageOwner(root.Id, out BusinessModel package));
        SingleApp.Instance().CurrentWork.AddNew(package.Id, table);
        var vm = new TableViewModel();
        vm.InitData(table, false);

        // Two drops in a row: the second must replace the first block in the scope instead of
        // being added to it.
        vm.SetRangeByDragNodeData(new List<MTreeNodeEntity> { Node(first.Id) });
        vm.SetRangeByDragNodeData(new List<MTreeNodeEntity> { Node(second.Id) });

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(table, "scope", out var scope));
        Assert.Equal(second.Id, scope.Value);
    }

    [AvaloniaFact]
    public async Task The_relation_map_of_a_package_draws_its_blocks_and_requirements_with_satisfy_and_derive_between_them()
    {
        var root = await Start();
        var package = Create(root, "包");
        var block = Create(package, "模块");
        var requirement = Create(package, "需求");
        var derived = Create(package, "需求");
        // The kind strings select the satisfy and derive relation creators; each relation is owned
        // by the package.
        Relate("c.Satisfy", package, block, requirement);
        Relate("c.DeriveReqt", package, derived, requirement);
        var map = NewView(package, RelationMap);

        RelationMapView? view = null;
        var vm = Opened<RelationMapViewModel>(map, v => view = new RelationMapView { DataContext = v });
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();

        var elements = vm.relationDiagram.GetAllElement();
        var shown = elements.OfType<RelationNode>().Select(n => n.BusinessID).ToHashSet();
        // xUnit's Superset checks that the expected set contains everything shown, so the map
        // draws no node outside the package and these three items.
        Assert.Superset(new HashSet<string> { package.Id, block.Id, requirement.Id, derived.Id }, shown);
        var joined = elements.OfType<RelationLine>()
            .Select(l => ((l.Start.AttachElem as RelationNode)?.BusinessID, (l.End.AttachElem as RelationNode)?.BusinessID)).ToList();
        Assert.Contains((block.Id, requirement.Id), joined);
        // The derive line is checked as running from requirement to derived, the reverse of the
        // source and target order passed to Relate.
        Assert.Contains((requirement.Id, derived.Id), joined);
        // Each line keeps its own kind: the legend names the kinds drawn and no others.
        var legend = elements.OfType<RelationLegend>().Single().LinePatterns.Select(p => p.RelationName).ToHashSet();
        // The legend also has 所有者 for the ownership lines from the package to the items it owns.
        Assert.Equal(new HashSet<string> { "所有者", "满足", "派生需求" }, legend);
    }

    [AvaloniaFact]
    public async Task The_gantt_chart_shows_one_row_per_requirement_picked_in_its_wizard()
    {
        var root = await Start();
        var requirements = new[] { Create(root, "需求"), Create(root, "需求") };
        // The wizard (GanttChartCreateWizardView): both requirements added on its second page, then 完成.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        timer.Tick += (_, _) =>
        {
            // Once the wizard's picker lists both requirements (later on a busy machine); the wizard is closed
            // whatever happens, so a failure fails the test instead of leaving the dialog open.
            if (window.OwnedWindows.OfType<GARVELIO.MelveRel.PubControl.GanttChartCreateWizardView>().FirstOrDefault() is { } wizard
                && wizard.ViewModel?.UcSelectPhasesView?.DataContext is GARVELIO.MelveRel.PubControl.ViewModels.MultiSelectionViewModel picker
                && requirements.All(r => Flatten(picker.SingleSelectionVM.TreeDataSource ?? []).Any(n => n.DataId == r.Id)))
            {
                // Stopped first, so a later tick cannot run the add steps a second time while this
                // one is working.
                timer.Stop();
                try
                {
                    foreach (var requirement in requirements)
                    {
                        // Each requirement is selected in the flattened picker tree and then
                        // added, one at a time.
                        picker.SingleSelectionVM.SelectedEntity = Flatten(picker.SingleSelectionVM.TreeDataSource).First(n => n.DataId == requirement.Id);
                        picker.AddCommand.Execute().Subscribe();
                    }
                    Assert.True(wizard.ViewModel!.BtnFinishSaveData());
                }
                finally
                {
                    wizard.Close(Ursa.Controls.DialogResult.OK);
                }
            }
        };
        timer.Start();
        // The wizard runs inside this call; by the time it returns, the timer has filled and
        // closed it.
        var gantt = NewView(root, Gantt);

        GanttChartView? view = null;
        var vm = Opened<GanttChartViewModel>(gantt, v => view = new GanttChartView { DataContext = v });
        view!.InitUI();
        Dispatcher.UIThread.RunJobs();
        var rows = vm.MelveRelGanttPliot.TableGrid.GetAllRows();
        // Both sides are sorted, so the rows may appear in any order but must match the picked
        // requirement ids exactly.
        Assert.Equal(requirements.Select(r => r.Id).OrderBy(i => i), rows.Select(r => r.ID).OrderBy(i => i));
    }

    /// <summary>
    /// Depth-first, each node listed before its subnodes.
    /// </summary>
    private static IEnumerable<MTreeNodeEntity> Flatten(IEnumerable<MTreeNodeEntity> nodes) =>
        nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.SubNodes)));
}
