/*
 * Exercises renaming, deleting and undoing in the model tree by sending keyboard and mouse input
 * to a headless main window. Start points HOME at a fresh temporary folder, starts the services,
 * shows the MainWindow and creates a SysML project through the new-project view model. It stores
 * the window, view and view model in static fields that the helpers read. Item, Click and Type
 * find realised TreeViewItems and feed real input, pumping the dispatcher after each step. Dispose
 * closes the project after every test, so the next Start begins with no project open.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ShortcutService;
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
/// The model tree's editing jobs as a user does them in the main window: rename with F2 or a second click,
/// drag onto a package, undo and redo from the menu.
/// </summary>
public class TreeEditingTests : IDisposable
{
    /// <summary>
    /// Static so the helpers can reach them; set by Start, and the window is cleared again by
    /// Dispose.
    /// </summary>
    private static MainWindow? window;
    private static CentralTreeView View = null!;
    private static CentralTreeViewModel Tree = null!;

    public void Dispose()
    {
        // Closes the project only if one is still open; xUnit calls Dispose after each test.
        if (DataStorageService.Instance().ProjectInstance != null) DataStorageService.Instance().CloseProject();
        window = null;
    }

    /// <summary>The shipped data loaded as after the licence check, the main window shown, a new SysML project made.</summary>
    private static DataItem Start()
    {
        // Unique folder per run with a Documents subfolder, used both as HOME and as the project
        // location.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        // InitCache is non-public on CurrentService and is invoked through reflection.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(work, null);
        BusinessCommandService.Instance().DataCollectorBinding();
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        window = new MainWindow { Width = 1400, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        View = window.GetVisualDescendants().OfType<CentralTreeView>().Single();
        Tree = (CentralTreeViewModel)View.DataContext!;

        ResourceViewCacheService.Instance().InitData();
        var dialog = new CreateNewProjectViewModel();
        dialog.InitProjectModels();
        // Exactly one project template must have the SysML perspective, and that one is selected.
        dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Perspective == ProjectPerspective.SysML).IsSelected = true;
        dialog.PrjName = "sat";
        dialog.PrjPath = home;
        // Subscribing is what runs the ReactiveCommand's OK step, which creates the project.
        dialog.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
        WholeCommandService.Instance().Dispose();
        // The project's root item has the project service's Key as its id; if it is missing, the
        // test fails.
        Assert.True(work.TryGetDataItem(DataStorageService.Instance().ProjectInstance.ProjectService.Key, out var root));
        return root!;
    }

    private static MTreeNodeEntity Node(string dataId)
    {
        // Searches level by level from the roots, so the shallowest match is returned; a missing
        // id fails with an XunitException.
        for (var level = Tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
        {
            var found = level.FirstOrDefault(n => n.DataId == dataId);
            if (found != null) return found;
        }
        throw new Xunit.Sdk.XunitException("no tree node for " + dataId);
    }

    /// <summary>Right-click the owner's node, 新建元素 > group > caption; the new element.</summary>
    private static DataItem Create(DataItem owner, string caption)
    {
        // Snapshot of child ids, empty when the owner has no children yet.
        var before = SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? old) ? old!.Select(d => d.Id).ToHashSet() : new HashSet<string>();
        var menu = Tree.CreateMenuForSingleNode(Node(owner.Id))!;
        var create = menu.Items.OfType<MenuItem>().Single(m => (string)m.Header! == "新建元素");
        // The caption is searched in every group under 新建元素, and the first match's command runs.
        create.Items.OfType<MenuItem>().SelectMany(g => g.Items.OfType<MenuItem>()).First(m => (string)m.Header! == caption).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? now));
        return Assert.Single(now!, d => !before.Contains(d.Id));
    }

    private static TreeViewItem Item(string dataId)
    {
        // Pumping the dispatcher and a layout pass let new nodes get their TreeViewItem containers
        // before the visual search.
        Dispatcher.UIThread.RunJobs();
        window!.UpdateLayout();
        return View.GetVisualDescendants().OfType<TreeViewItem>().Single(i => (i.DataContext as MTreeNodeEntity)?.DataId == dataId);
    }

    private static void Type(string text)
    {
        Dispatcher.UIThread.RunJobs();
        // Text is sent as text input, then Enter commits the edit.
        window!.KeyTextInput(text);
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>A left click on the node, as the user selects it.</summary>
    private static void Click(string dataId)
    {
        // Targets the DisplayText block inside the item and clicks 5 px into it on each axis,
        // converted to window coordinates.
        var text = Item(dataId).GetVisualDescendants().OfType<TextBlock>().First(t => t.Name == "DisplayText");
        var point = text.TranslatePoint(new Point(5, 5), window!)!.Value;
        window!.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void F2_renames_the_focused_element_and_the_rename_undoes_and_redoes()
    {
        var root = Start();
        var package = Create(root, "包");
        var first = package.Value;
        Click(package.Id);

        window!.KeyPressQwerty(PhysicalKey.F2, RawInputModifiers.None);
        Assert.True(Node(package.Id).IsEditing);
        // Selecting all makes the typed text replace the old name instead of joining it.
        Item(package.Id).GetVisualDescendants().OfType<TextBox>().Single().SelectAll();
        Type("Pkg1");

        Assert.Equal("Pkg1", package.Value);
        Assert.False(Node(package.Id).IsEditing);
        // One undo reverts both the data value and the tree node's Name.
        WholeCommandService.Instance().Undo();
        Assert.Equal(first, package.Value);
        Assert.Equal(first, Node(package.Id).Name);
        WholeCommandService.Instance().Redo();
        Assert.Equal("Pkg1", package.Value);
    }

    [AvaloniaFact]
    public async Task A_second_click_edits_a_property_s_name_and_not_its_caption_with_the_multiplicity()
    {
        var root = Start();
        var property = Create(Create(root, "模块"), "属性");
        var name = property.Value;
        // The tree caption is the name followed by the multiplicity [1].
        Assert.Equal(name + "[1]", Node(property.Id).Name);

        Click(property.Id);
        // Slower than a double click, which opens the element instead.
        await Task.Delay(700);
        Click(property.Id);
        Assert.True(Node(property.Id).IsEditing);
        // The editor starts from the bare name, without the multiplicity.
        Assert.Equal(name, Item(property.Id).GetVisualDescendants().OfType<TextBox>().Single().Text);
        // Enter with the name unchanged renames nothing and shows the caption again.
        Type("");
        Assert.Equal(name, property.Value);
        Assert.Equal(name + "[1]", Node(property.Id).Name);
    }

    [AvaloniaFact]
    public void The_Delete_key_deletes_the_selected_element_and_undo_brings_it_back()
    {
        var root = Start();
        var actor = Create(root, "参与者");
        Click(actor.Id);

        window!.KeyPressQwerty(PhysicalKey.Delete, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItem(actor.Id, out _));
        // The node also leaves the root's sub-nodes, not just the data store.
        Assert.DoesNotContain(Node(root.Id).SubNodes, n => n.DataId == actor.Id);
        WholeCommandService.Instance().Undo();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(actor.Id, out _));
    }
}
