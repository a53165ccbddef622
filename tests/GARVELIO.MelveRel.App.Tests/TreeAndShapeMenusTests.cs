/*
 * Drives the model tree's menus and the diagram menus of a freshly made SysML project through the
 * real main window, then checks the project data the commands leave behind. Start builds the
 * project and the window and sets Tree, which Node, MenuOf and Create read, so every test calls
 * Start first. Create and Execute run a menu item's command directly and then pump the UI
 * dispatcher. Shown polls the opened list, which a window-opened class handler fills, for dialogs
 * that appear later. Undo and redo go through the shared WholeCommandService, and dialogs are
 * answered by setting their view models and raising clicks on their buttons.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.MenuGenerator;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The model tree's and a shape's menus (构造型 undone and redone, 转到, 新建关系, 新建应用文件, no empty items), the
/// project options' default text of a new 需求, and 编辑 of a custom toolbox button whose kind has no icon.
/// </summary>
public class TreeAndShapeMenusTests
{
    /// <summary>
    /// Diagram kind id handed to the diagramming data creation service in the Goto test.
    /// </summary>
    private const string Bdd = "8ae70f22-58f5-41b8-baa8-f21e09c39781";
    /// <summary>
    /// Windows recorded by the class handler that Start registers; it is static, so entries from
    /// earlier tests in the same process stay, and Shown takes the last visible match.
    /// </summary>
    private static readonly List<Window> opened = new();
    /// <summary>
    /// View model of the main window's model tree, replaced by each Start call.
    /// </summary>
    private static CentralTreeViewModel Tree = null!;

    /// <summary>A new SysML project after the loading steps, in the main window over the desktop lifetime.</summary>
    private static async Task<DataItem> Start()
    {
        var root = await DiagramKindsTests.NewProject();
        await new AppLoadingViewModel().InitResources();
        // The class handler fires for any Window shown later, dialogs included, and adds it to
        // opened for Shown to find.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = new MainWindow { Width = 1400, Height = 900 };
        // Application keeps its lifetime in a non-public instance field. Reflection finds the one
        // field typed IApplicationLifetime, and Single throws if there are none or several. It
        // then installs a desktop lifetime whose MainWindow is this window.
        typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Single(f => f.FieldType == typeof(IApplicationLifetime)).SetValue(Application.Current!, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        // Runs queued dispatcher jobs so the window's visual tree, including the CentralTreeView,
        // exists before the search below.
        Dispatcher.UIThread.RunJobs();
        Tree = (CentralTreeViewModel)main.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        // The tree is cleared and LoadTreeData is called with an empty entity list only after the
        // window exists; Node then searches Tree.DataSource.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return root;
    }

    /// <summary>
    /// Breadth-first search one level at a time. The level starts as the roots and then becomes all
    /// sub-nodes of the current level, so the shallowest match wins; a package under the root is
    /// found in the second pass. The loop ends on an empty level, and a missing id fails the test
    /// with an XunitException.
    /// </summary>
    private static MTreeNodeEntity Node(string dataId)
    {
        for (var level = Tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
        {
            if (level.FirstOrDefault(n => n.DataId == dataId) is { } found) return found;
        }
        throw new Xunit.Sdk.XunitException("no tree node for " + dataId);
    }

    /// <summary>
    /// Builds the single-node context menu for the data's tree node and returns its top-level item
    /// with exactly this header; Single fails when the header is absent or repeated.
    /// </summary>
    private static MenuItem MenuOf(DataItem data, string header) =>
        Tree.CreateMenuForSingleNode(Node(data.Id))!.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);

    /// <summary>The tree menu's header > group > caption; the element it made under the owner.</summary>
    private static DataItem Create(DataItem owner, string caption, string header = "新建元素")
    {
        var work = SingleApp.Instance().CurrentWork;
        // Ids of the owner's children before the command; when TryGetChildDataItemsByOwner finds
        // none, the set starts empty.
        var before = work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? old) ? old!.Select(d => d.Id).ToHashSet() : new HashSet<string>();
        // Items under the header are groups. The caption is looked up across all groups, the first
        // match wins, and its command runs with a null parameter.
        MenuOf(owner, header).Items.OfType<MenuItem>().SelectMany(g => g.Items.OfType<MenuItem>()).First(m => (string)m.Header! == caption).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? now));
        // Exactly one child whose id was not in the snapshot must exist, and that child is the
        // element made.
        return Assert.Single(now!, d => !before.Contains(d.Id));
    }

    private static async Task<T> Shown<T>() where T : Window
    {
        // Polls up to 200 times, pumping the dispatcher and waiting 20 ms each time (about 4
        // seconds), until a visible window of type T has opened.
        for (int i = 0; i < 200 && !opened.OfType<T>().Any(w => w.IsVisible); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        // Takes the last visible match, so a newer dialog is chosen over one left in opened by an
        // earlier test; Last throws when the poll ran out.
        return opened.OfType<T>().Last(w => w.IsVisible);
    }

    private static void Execute(MenuItem menu, params string[] path)
    {
        // Walks one menu level per header, each by exact header match; an empty path runs the
        // given item's own command.
        foreach (var header in path) menu = menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);
        menu.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task A_stereotype_applied_from_the_tree_is_removed_by_one_undo_and_applied_again_by_redo()
    {
        var root = await Start();
        var package = Create(root, "包");
        var work = SingleApp.Instance().CurrentWork;

        // 构造型 > Specification applies the reqif.Specification stereotype to the package.
        Execute(MenuOf(package, "构造型"), "Specification");
        Assert.True(work.IsApplyStereotypes(package, "reqif.Specification"));
        WholeCommandService.Instance().Undo();
        Assert.False(work.IsApplyStereotypes(package, "reqif.Specification"));
        // Undo removes only the stereotype; the package made by Create still exists.
        Assert.True(work.TryGetDataItem(package.Id, out _));
        WholeCommandService.Instance().Redo();
        Assert.True(work.IsApplyStereotypes(package, "reqif.Specification"));
    }

    [AvaloniaFact]
    public async Task Undoing_a_stereotype_that_changes_the_kind_keeps_the_stereotype_applied_before()
    {
        var root = await Start();
        var package = Create(root, "包");
        var work = SingleApp.Instance().CurrentWork;

        Execute(MenuOf(package, "构造型"), "Specification");
        // The second stereotype changes the package's SchemaId away from c.Package, so one undo
        // has to revert the kind while leaving the first stereotype in place.
        Execute(MenuOf(package, "构造型"), "ORMRequirementDocument");
        Assert.NotEqual("c.Package", package.SchemaId);
        WholeCommandService.Instance().Undo();
        Assert.Equal("c.Package", package.SchemaId);
        Assert.True(work.IsApplyStereotypes(package, "reqif.Specification"));
    }

    [AvaloniaFact]
    public async Task A_requirement_made_by_new_element_gets_the_default_text_of_the_project_options()
    {
        var root = await Start();
        var options = new ProjectOptionViewModel();
        options.InitUIData();
        // The options tree has a single root; its 需求 sub-node selects the kind whose default
        // property rows are edited.
        options.SelectedModelData = Assert.Single(options.TreeModelDataSource).SubNodes.Single(n => n.Name == "需求");
        options.DefaultPropertyViewModel.DataGridPropertyDataSource!.Cast<PropertyDataEntity>().Single(r => r.PropertyName == "文本").PropertyValue = "待定";
        // Writes the edited defaults before the requirement is made, so that Create picks them up.
        ProjectOptionView.ApplyDefaultValues(options.DefaultPropertyViewModel);

        var requirement = Create(root, "需求");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(requirement, "text", out var text));
        Assert.Equal("待定", text.Value);
    }

    [AvaloniaFact]
    public async Task A_custom_toolbox_button_of_a_kind_without_an_icon_opens_in_edit_and_saves_a_new_name()
    {
        await Start();
        // 设置 > 自定义图's toolbox page: a toolbar holding a button of a kind that has no icon.
        var button = new ToolBarButton { Id = Guid.NewGuid().ToString(), Name = "接口", MetaClass = "uml.Interface", MapType = "Interface" };
        var manager = new UcToolBarButtonsManagerViewModel();
        manager.InitComboBoxData(new List<ToolBarGroup> { new() { Id = Guid.NewGuid().ToString(), Name = "工具", ToolBarButtons = new List<ToolBarButton> { button } } });
        manager.SelectedToolBar = "工具";
        manager.SelectButtonData = manager.TreeButtonDataSource.SelectMany(n => n.SubNodes).Single(n => n.Id == button.Id);

        // The ReactiveCommand's work runs only when the returned observable is subscribed.
        manager.EditButtonCommand.Execute().Subscribe();
        var edit = await Shown<AddOrEditButtonView>();
        edit.ViewModel!.BtnName = "外部接口";
        // The 确定 button is clicked by raising its Click routed event.
        edit.GetVisualDescendants().OfType<Button>().First(b => (b.Content as string) == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The save may finish in later dispatcher jobs, so the name is polled up to 100 times at
        // 20 ms.
        for (int i = 0; i < 100 && button.Name != "外部接口"; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.Equal("外部接口", button.Name);
    }

    [AvaloniaFact]
    public async Task Goto_on_a_block_shown_on_two_diagrams_lists_both_and_opens_the_one_picked()
    {
        var root = await Start();
        // The block is created directly through the data creation service, not from a menu.
        var block = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(root.Id);
        var diagrams = new[] { "一", "二" }.Select(name =>
        {
            var diagram = DataCreationService.GetService<IDiagramingDataCreation>(Bdd).CreateNew(root.Id, name);
            // The diagram opened, the block dragged onto it from the model tree.
            var vm = new ModelingDesignViewModel();
            vm.InitData(diagram, false);
            var view = new ModelingDesignView { DataContext = vm };
            new Window { Content = view, Width = 1000, Height = 700 }.Show();
            view.InitUI();
            Dispatcher.UIThread.RunJobs();
            var drag = new DataObject();
            // The drag payload is text holding a JSON list with one tree node entity carrying the
            // block's id, kind and name.
            drag.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { new() { DataId = block.Id, KindID = block.SchemaId, Name = block.Value } }));
            // DragOver is raised before Drop at the same point (200, 200).
            vm.CurrentCanvas.OnDragOver(vm.CurrentCanvas, new DragEventArgs(DragDrop.DragOverEvent, drag, vm.CurrentCanvas, new Point(200, 200), KeyModifiers.None));
            vm.CurrentCanvas.OnDrop(vm.CurrentCanvas, new DragEventArgs(DragDrop.DropEvent, drag, vm.CurrentCanvas, new Point(200, 200), KeyModifiers.None));
            Dispatcher.UIThread.RunJobs();
            return diagram;
        }).ToList();

        // The Goto menu's 所在的图 item has one sub-item per diagram showing the block, named after
        // the diagram, in the order the diagrams were made here.
        var shownOn = MenuGenerator.Instance().GenerateMenu(MenuType.Goto, block).Items.OfType<MenuItem>().Single(m => (string?)m.Header == "所在的图");
        Assert.Equal(diagrams.Select(d => d.Value), shownOn.Items.OfType<MenuItem>().Select(m => (string)m.Header!));
        Execute(shownOn, diagrams[1].Value);
        // Picking the second diagram must make it the active tab.
        Assert.Equal(diagrams[1].Id, ((MainViewModel)GlobalInterfaceController.Instance().MainViewOperate).TabContainer.GetActivatedForm()?.ID);
    }

    [AvaloniaFact]
    public async Task New_outgoing_relation_of_a_block_makes_the_relation_kind_picked_to_the_element_picked()
    {
        var root = await Start();
        var block = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(root.Id);
        var requirement = DataCreationService.GetService<INonRelationalDataCreation>("c.Requirement").CreateNew(root.Id);

        // The relation menu is built for the block at screen point (300, 300); 新建出向关系 opens the
        // kind chooser.
        Execute(MenuGenerator.Instance().GenerateMenu(MenuType.Relation, block, new PixelPoint(300, 300)), "新建出向关系");
        var kinds = await Shown<CreateMenuView>();
        kinds.GetVisualDescendants().OfType<RadioButton>().Single(r => r.Name == "c.Satisfy").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var pick = await Shown<ProjectTreeSingleSelectionView>();
        // The selection dialog fills its tree after it opens, so the tree is polled up to 100
        // times.
        for (int i = 0; i < 100 && !pick.ViewModel!.TreeDataSource.Any(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        // The requirement is a second-level node, a child of one of the dialog's root nodes.
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Single(n => n.DataId == requirement.Id);
        pick.GetVisualDescendants().OfType<Button>().First(b => (b.Content as string) == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();

        // All data models of every business part of the project, which must contain exactly one
        // c.Satisfy.
        var relations = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values);
        var satisfy = Assert.Single(relations, o => o.SchemaId == "c.Satisfy");
        Assert.Equal((block.Id, requirement.Id), (satisfy.SourceId, satisfy.TargetId));
    }

    [AvaloniaFact]
    public async Task New_application_file_attaches_the_picked_file_and_the_tree_menu_shows_no_empty_item()
    {
        var root = await Start();
        // Unique temporary .txt file with known content; its name is checked at the end.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "轨道参数");
        var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        // A service collection holding only ReqifExcelTests.PickedFile for this path, registered
        // as IFileOperateService.
        Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions.AddSingleton<IFileOperateService>(services, new ReqifExcelTests.PickedFile(file));
        // The static ServiceProvider property is set through reflection to a provider built from
        // that collection, so resolving IFileOperateService through CommonServiceProvider gives
        // that instance.
        typeof(CommonServiceProvider).GetProperty(nameof(CommonServiceProvider.ServiceProvider))!.SetValue(null, Microsoft.Extensions.DependencyInjection.ServiceCollectionContainerBuilderExtensions.BuildServiceProvider(services));
        var package = Create(root, "包");

        // Every visible top-level item of the package's menu must have sub-items or a command; its
        // header is the failure message.
        Assert.All(Tree.CreateMenuForSingleNode(Node(package.Id))!.Items.OfType<MenuItem>().Where(m => m.IsVisible),
            m => Assert.True(m.Items.Count > 0 || m.Command != null, (string?)m.Header));
        var attached = Create(package, "附属文件", "新建应用文件");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(attached, "file", out var name));
        // The attachment's file property holds the bare file name, not the full path.
        Assert.Equal(Path.GetFileName(file), name.Value);
    }
}
