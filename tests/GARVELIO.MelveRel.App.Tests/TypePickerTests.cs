/*
 * Checks that the "…" picker on a part property's 类型 row lists the project's types, and that its
 * search narrows the list to the value type. NewProject sets up the services and a main view, then
 * creates a SysML project through the new-project dialog's view model; Create adds elements
 * through the tree's 新建元素 menu; Node finds a tree node by data id. Dispose closes the project and
 * the window after each test, so the static window never leaks into the next one.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The 类型 row of a part property in the property panel: its "…" picker offers the kinds of the
/// project (shipped metamodel, new SysML project, elements made from the model tree).
/// </summary>
public class TypePickerTests : IDisposable
{
    /// <summary>
    /// Static so Dispose can close what NewProject opened; it is reset to null after closing.
    /// </summary>
    private static Window? window;

    public void Dispose()
    {
        if (DataStorageService.Instance().ProjectInstance != null) DataStorageService.Instance().CloseProject();
        window?.Close();
        window = null;
    }

    /// <summary>As MetamodelDataTests: the shipped data, the main view, then 文件 > 新建 (SysML).</summary>
    private static (CentralTreeViewModel tree, PropertyContainerViewModel panel, DataItem root) NewProject()
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        // The non-public InitCache is called by reflection; the null-forgiving operator makes a
        // missing method throw here instead of later.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(work, null);
        BusinessCommandService.Instance().DataCollectorBinding();
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var main = new MainView();
        window = new Window { Content = main, Width = 1400, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var tree = (CentralTreeViewModel)main.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        ResourceViewCacheService.Instance().InitData();
        var dialog = new CreateNewProjectViewModel();
        dialog.InitProjectModels();
        // Single requires exactly one SysML entry among all the dialog's groups; selecting it
        // makes OKCommand create a SysML project.
        dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Perspective == ProjectPerspective.SysML).IsSelected = true;
        dialog.PrjName = "卫星";
        dialog.PrjPath = folder;
        dialog.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        WholeCommandService.Instance().Dispose();
        // The root item is the one keyed by the new project's service key.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(DataStorageService.Instance().ProjectInstance.ProjectService.Key, out var root));
        return (tree, panel, root!);
    }

    private static MTreeNodeEntity Node(CentralTreeViewModel tree, string dataId)
    {
        // Level-by-level search as in the tree tests: stop at the first match, fail with the id
        // when the tree runs out.
        for (var level = tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
        {
            var found = level.FirstOrDefault(n => n.DataId == dataId);
            if (found != null) return found;
        }
        throw new Xunit.Sdk.XunitException("no tree node for " + dataId);
    }

    /// <summary>Right-click the owner's node, 新建元素 > caption; the new element.</summary>
    private static DataItem Create(CentralTreeViewModel tree, DataItem owner, string caption)
    {
        // A function, not a list, so each call scans all business data again and sees items made
        // after the snapshot.
        var all = () => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values).Where(d => d.OwnerId == owner.Id).ToList();
        var before = all().Select(d => d.Id).ToHashSet();
        var menu = tree.CreateMenuForSingleNode(Node(tree, owner.Id))!;
        var create = menu.Items.OfType<MenuItem>().Single(m => (string)m.Header! == "新建元素");
        create.Items.OfType<MenuItem>().SelectMany(g => g.Items.OfType<MenuItem>()).First(m => (string)m.Header! == caption).Command!.Execute(null);
        // Exactly one item owned by owner must be new; any other count fails the test.
        return Assert.Single(all(), d => !before.Contains(d.Id));
    }

    [AvaloniaFact]
    public void The_type_picker_of_a_part_property_offers_the_value_type_of_the_project()
    {
        var (tree, panel, root) = NewProject();
        var valueType = Create(tree, root, "值类型");
        var block = Create(tree, root, "模块");
        var part = Create(tree, block, "部件属性");

        // The new part property is focused, so the panel shows its rows; "…" on 类型 opens the picker as its editor does.
        var row = Assert.Single(panel.PropertyTab.DataSource.Cast<GridEditor>(), r => r.Key == "type");
        Assert.Equal("类型", row.Name);
        Assert.IsType<ListyleSingleSelectedEditor>(row);
        var picker = new ListyleSingleSelectEditorViewModel();
        // The picker is set up from the row's own data, key and control, the same inputs the row's
        // editor would pass.
        picker.InitData(row.MainData, row.Key, row.SchemaProperty.Control);
        Assert.Contains(picker.ListDataSource, n => n.DataId == block.Id);
        // The search box narrows the list to the value type.
        picker.SearchText = "值";
        // After searching 值, the list is an entry with an empty DataId followed only by the value
        // type, so the block no longer appears.
        Assert.Equal(new[] { "", valueType.Id }, picker.ListDataSource.Select(n => n.DataId));
    }
}
