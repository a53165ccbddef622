/*
 * Loads the metamodel data shipped with the program, builds the studio's main view and tests it.
 * LoadShippedData initialises the services, fills the cache and builds a MainView in a window. It
 * also stores the tree and property panel view models in static fields, so every test calls it
 * before NewProject or the helpers that use Tree and Panel. NewProject goes through the
 * new-project dialog for one perspective and returns the project's root item. Node, CreateMenu,
 * Create and Children find tree nodes, read the 新建元素 menu, create elements through it and list
 * owned items. Dispose runs after each test, closes the project and the window, and clears the
 * shared window field.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.MenuGenerator;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.Tree.Views;
using System.Reactive.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The metamodel data shipped beside the program (Configer/*.schema, *.cust, default.nog,
/// Data/Defaults/Perspectives, Data/Templates), loaded as the studio loads them after the licence check.
/// </summary>
public class MetamodelDataTests : IDisposable
{
    /// <summary>
    /// This is static so Dispose can close the window that LoadShippedData opened for the same
    /// test.
    /// </summary>
    private static Window? window;

    /// <summary>The project and the main window close again, so the next test starts without them.</summary>
    public void Dispose()
    {
        // A test may fail before any project is open, so the project is closed only when one
        // exists.
        if (DataStorageService.Instance().ProjectInstance != null) DataStorageService.Instance().CloseProject();
        window?.Close();
        window = null;
    }

    private static PropertyContainerViewModel Panel = null!;
    private static CentralTreeViewModel Tree = null!;

    /// <summary>
    /// The order matters: services first, then the cache, then command binding, and the view is
    /// built last.
    /// </summary>
    private static CurrentService LoadShippedData()
    {
        // Each call points HOME at a new, empty folder that has a Documents subfolder, so no two
        // tests share one.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // As LoadingViewModel and AppLoadingViewModel.InitCache do.
        SingleApp.Instance().InitalizeService();
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        // InitCache is non-public and is called by reflection. If it were renamed, GetMethod would
        // return null and Invoke would throw NullReferenceException.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(work, null);
        BusinessCommandService.Instance().DataCollectorBinding();
        // The main window's parts (menu bar, model tree, property panel, status bar) register themselves.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = new MainView();
        window = new Window { Content = main, Width = 1400, Height = 900 };
        window.Show();
        // The queued UI work has to run before the tree view can be found in the visual tree.
        Dispatcher.UIThread.RunJobs();
        Tree = (CentralTreeViewModel)main.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        // The cast throws InvalidCastException if PropertyOperate holds some other implementation.
        Panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // The validation results, as the main view registers them at start.
        _ = new ModelValidationViewModel();
        return work;
    }

    /// <summary>文件 > 新建: the template of the perspective is picked in the new-project dialog, then the tree loads as after the dialog.</summary>
    private static (CentralTreeViewModel tree, DataItem root) NewProject(ProjectPerspective perspective)
    {
        // A new folder each time keeps the fixed project name 卫星 from clashing with an earlier
        // test's files.
        var folder = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        ResourceViewCacheService.Instance().InitData();
        var dialog = new CreateNewProjectViewModel();
        dialog.InitProjectModels();
        // Single throws unless there is exactly one template for the perspective.
        dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Perspective == perspective).IsSelected = true;
        dialog.PrjName = "卫星";
        dialog.PrjPath = folder;
        dialog.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        // As MainFuncOperateImpl.CreateProject goes on once the dialog closes.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        WholeCommandService.Instance().Dispose();
        // The root is the item whose id is the project's key.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(DataStorageService.Instance().ProjectInstance.ProjectService.Key, out var root));
        return (Tree, root!);
    }

    /// <summary>
    /// This is a breadth-first search, one level at a time: the top nodes first, then all their
    /// SubNodes flattened, and so on. It returns the shallowest match and throws a test failure
    /// once a level comes back empty.
    /// </summary>
    private static MTreeNodeEntity Node(CentralTreeViewModel tree, string dataId)
    {
        IEnumerable<MTreeNodeEntity> all = tree.DataSource;
        for (var level = all.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
        {
            var found = level.FirstOrDefault(n => n.DataId == dataId);
            if (found != null) return found;
        }
        throw new Xunit.Sdk.XunitException("no tree node for " + dataId);
    }

    /// <summary>The groups of 新建元素 in the node's right-click menu, each with its item captions.</summary>
    private static Dictionary<string, List<MenuItem>> CreateMenu(CentralTreeViewModel tree, string dataId)
    {
        var menu = tree.CreateMenuForSingleNode(Node(tree, dataId))!;
        // Single throws if the menu has no 新建元素 entry or has more than one.
        var create = menu.Items.OfType<MenuItem>().Single(m => (string)m.Header! == "新建元素");
        // The groups are keyed by header, so two groups with the same header would make
        // ToDictionary throw ArgumentException.
        return create.Items.OfType<MenuItem>().ToDictionary(g => (string)g.Header!, g => g.Items.OfType<MenuItem>().ToList());
    }

    /// <summary>Right-click the owner's node, 新建元素 > caption; the new element.</summary>
    private static DataItem Create(CentralTreeViewModel tree, DataItem owner, string caption)
    {
        // The child ids are recorded before the command runs, so the new element is whatever child
        // is not among them.
        var before = Children(owner).Select(d => d.Id).ToHashSet();
        // A caption found in more than one group runs the first group's item.
        CreateMenu(tree, owner.Id).Values.SelectMany(v => v).First(m => (string)m.Header! == caption).Command!.Execute(null);
        // Assert.Single fails if the command made no child, or more than one, under the owner.
        return Assert.Single(Children(owner), d => !before.Contains(d.Id));
    }

    /// <summary>
    /// Owned items are looked up both in every business's data models and among the businesses
    /// themselves. An item whose OwnerId is its own Id is left out.
    /// </summary>
    private static List<DataItem> Children(DataItem owner) =>
        SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values)
            .Concat(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values)
            .Where(d => d.OwnerId == owner.Id && d.Id != owner.Id).ToList();

    [AvaloniaFact]
    public void The_shipped_files_load_and_the_names_the_code_looks_up_resolve_to_element_kinds()
    {
        var work = LoadShippedData();

        // These are lower bounds, not exact counts.
        Assert.True(work.SchemaMode.SchemaDatas.Count > 300);
        Assert.True(work.CustomizationMode.Customizations.Count > 300);
        Assert.NotNull(work.PerspectiveMode[ProjectPerspective.SysML]);
        Assert.NotNull(work.PerspectiveMode[ProjectPerspective.UML]);
        Assert.NotNull(work.OrderMode);
        foreach (var name in new[] { "Package", "Model", "Block", "Port", "Requirement", "Activity", "StateMachine",
                     "Interaction", "UseCase", "Actor", "Lifeline", "Message", "Region", "State", "Transition", "Satisfy" })
        {
            // Each of these metaclass names resolves to its id with the prefix c.
            Assert.Equal("c." + name, name.ToSchemaId());
        }
        // Kinds whose ids the code compares with DataItem.SchemaId keep those ids.
        Assert.Equal("bc203a52-f47b-915c-8fbe-fd54b8c59a71", "Stereotype".ToSchemaId());
        Assert.Equal("e0753fae-4346-6c63-e4ee-efc986321279", "Property".ToSchemaId());
        // The check passes only if generalization holds from subkind to kind, as Port and
        // PartProperty are checked against Property.
        Assert.True("c.Port".IsGeneralizationFrom("Property".ToSchemaId()));
        Assert.True("c.PartProperty".IsGeneralizationFrom("Property".ToSchemaId()));
        Assert.True("c.Block".IsGeneralizationFrom("Class".ToSchemaId()));
        // The code also names the target kind by its metaclass name.
        Assert.True("c.ObjectFlow".IsGeneralizationFrom("ActivityEdge"));
        Assert.False("c.Block".IsGeneralizationFrom("ActivityEdge"));
        // 文件 > 新建 lists both templates.
        ResourceViewCacheService.Instance().InitData();
        // Assert.Equal compares the sequence, so the template order counts as well.
        Assert.Equal(new[] { "SysML", "UML" }, ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Select(t => t.Perspective));
    }

    [AvaloniaFact]
    public void Under_the_root_of_a_new_project_the_kinds_are_offered_by_group_created_and_undone()
    {
        LoadShippedData();
        var (tree, root) = NewProject(ProjectPerspective.SysML);

        Assert.Equal("c.Model", root.SchemaId);
        Assert.Equal("卫星", root.Value);
        var groups = CreateMenu(tree, root.Id);
        foreach (var (group, caption) in new[] { ("通用", "包"), ("结构", "模块"), ("需求", "需求"), ("活动", "活动"), ("状态机", "状态机"),
                     ("交互", "交互"), ("用例", "用例"), ("用例", "参与者") })
        {
            // The indexer throws KeyNotFoundException if the menu has no such group.
            Assert.Contains(caption, groups[group].Select(m => (string)m.Header!));
        }

        var block = Create(tree, root, "模块");
        Assert.Equal("c.Block", block.SchemaId);
        Assert.Contains(Node(tree, root.Id).SubNodes, n => n.DataId == block.Id);
        var underBlock = CreateMenu(tree, block.Id).Values.SelectMany(v => v).Select(m => (string)m.Header!).ToList();
        Assert.Contains("属性", underBlock);
        Assert.Contains("端口", underBlock);
        Assert.Contains("部件属性", underBlock);
        Assert.Contains("操作", underBlock);
        var port = Create(tree, block, "端口");
        Assert.Equal("c.Port", port.SchemaId);

        // Undo removes the port, and Redo brings back the same element, found under the same id.
        WholeCommandService.Instance().Undo();
        Assert.DoesNotContain(Children(block), d => d.Id == port.Id);
        WholeCommandService.Instance().Redo();
        Assert.Contains(Children(block), d => d.Id == port.Id);
        Assert.Equal("Property".ToSchemaId(), Create(tree, block, "属性").SchemaId);

        // Each of these kinds is made under the root by its own creator.
        foreach (var (caption, kind) in new[] { ("包", "c.Package"), ("需求", "c.Requirement"), ("活动", "c.Activity"), ("状态机", "c.StateMachine"),
                     ("交互", "c.Interaction"), ("用例", "c.UseCase"), ("参与者", "c.Actor") })
        {
            Assert.Equal(kind, Create(tree, root, caption).SchemaId);
        }
        var machine = Children(root).Single(d => d.SchemaId == "c.StateMachine");
        // A new state machine already owns exactly one child, a Region, which the state and
        // transition below are created in.
        Assert.Equal("c.Region", Assert.Single(Children(machine)).SchemaId);
        foreach (var (owner, caption) in new[] { ("c.Activity", "不透明动作"), ("c.Activity", "控制流"), ("c.Interaction", "生命线"), ("c.Interaction", "消息") })
        {
            // Only Create's own Single check applies to these four; their kinds are not asserted.
            Create(tree, Children(root).Single(d => d.SchemaId == owner), caption);
        }
        var region = Children(machine).Single();
        Create(tree, region, "状态");
        Create(tree, region, "转换");

        // The tree's search box finds the block, and deleting it as the tree's 删除 does takes it out of the model.
        tree.SearchText = block.Value;
        Assert.Contains(tree.SearchResults, n => n.DataId == block.Id);
        // The delete is wrapped in a transaction, as the tree's 删除 does it, so it goes in as one
        // command.
        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + block.Value);
        ProductTreeServiceProxyer.Instance().DeleteTreeNode(block);
        WholeCommandService.Instance().EndTransactionCommandSet("");
        Assert.DoesNotContain(Children(root), d => d.Id == block.Id);
    }

    [AvaloniaFact]
    public void A_UML_project_offers_the_UML_kinds_and_none_of_the_SysML_stereotypes()
    {
        LoadShippedData();
        var (tree, root) = NewProject(ProjectPerspective.UML);

        // The captions of every group are merged into one list.
        var captions = CreateMenu(tree, root.Id).Values.SelectMany(v => v).Select(m => (string)m.Header!).ToList();
        Assert.Contains("类", captions);
        Assert.Contains("活动", captions);
        Assert.DoesNotContain("模块", captions);
        Assert.DoesNotContain("需求", captions);
    }

    [AvaloniaFact]
    public void A_changed_property_shows_in_the_property_panel_undoes_and_is_kept_after_save_and_reopen()
    {
        LoadShippedData();
        var (tree, root) = NewProject(ProjectPerspective.SysML);
        var requirement = Create(tree, root, "需求");
        // The new element is focused in the tree, so the property panel shows its rows.
        var rows = Panel.PropertyTab.DataSource.Cast<GridEditor>().ToList();
        Assert.Equal(requirement.Value, Panel.PropertyTab.Caption);
        // The name row is captioned in Chinese and shows the element's own name.
        var name = Assert.Single(rows, r => r.Key == "name");
        Assert.Equal("名称", name.Name);
        Assert.Equal(requirement.Value, name.Value);
        var text = Assert.Single(rows, r => r.Key == "text");

        text.Value = "质量小于 50 kg";
        Assert.True(requirement.TryGetDataProperty("text", out var property));
        Assert.Equal("质量小于 50 kg", property.Value);
        WholeCommandService.Instance().Undo();
        // After Undo the text may be null or empty, and both are accepted.
        Assert.True(string.IsNullOrEmpty(property.Value));
        WholeCommandService.Instance().Redo();
        Assert.Equal("质量小于 50 kg", property.Value);

        // Setting the name row renames the element itself, not just the row.
        name.Value = "质量";
        Assert.Equal("质量", requirement.Value);
        // The project is saved and closed, then reopened from its file path, to show that the name
        // and text survive the round trip and do not just sit in memory.
        Assert.True(DataStorageService.Instance().SaveProjectData(true));
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        DataStorageService.Instance().CloseProject();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(requirement.Id, out var reopened));
        Assert.Equal("质量", reopened!.Value);
        Assert.True(reopened.TryGetDataProperty("text", out var kept));
        Assert.Equal("质量小于 50 kg", kept.Value);
    }
}
