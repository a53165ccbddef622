/*
 * Hosts the real tree panel in a headless window over a small in-memory project and inspects what
 * it shows. ShowProjectTree resets the shared current work and storage, clears the Central and
 * Diagram subscribers, shows the container, loads the trees and drains the UI queue. It then
 * returns the window and the one CentralTreeView inside it. Tests read labels and menus from the
 * view model or the visual tree, run commands directly, and close the window at the end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Xunit;

namespace GARVELIO.MelveRel.Tree.Tests;

public class TreeViewsTests
{
    /// <summary>
    /// Opens a project with a package "Pkg" holding "Block1", hosts the tree panel in a window as the
    /// main view does, and loads the trees through the tree service proxy.
    /// </summary>
    private static (Window window, CentralTreeView central) ShowProjectTree()
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        work.ChangeSchema(new SchemaModelItem());
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        // Unlike the view-model tests, this setup also installs a perspective mode and hands the
        // project to the data storage service as well as to the current work.
        work.ChangePerspective(new PerspectiveMode());
        var project = new ProjectInstance { Key = "p1", ProjectService = new ProjectServiceNode { Key = "p1", ProjectName = "Demo" } };
        var business = new BusinessModel { Id = "b1", OwnerId = "p1" };
        business.DataModels["pkg"] = new DataItem { Id = "pkg", OwnerId = "p1", SchemaId = "s", Value = "Pkg" };
        business.DataModels["blk"] = new DataItem { Id = "blk", OwnerId = "pkg", SchemaId = "s", Value = "Block1", SortIndex = 1 };
        project.ProjectBusiness[business.Id] = business;
        work.ChangeProject(project);
        DataStorageService.Instance().SetProjectInstance(project);

        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        // No subscriber is added here; the container's trees register when it is built, so stale
        // Central and Diagram entries are removed first.
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var container = new TreeContainerView();
        var window = new Window { Content = container, Width = 400, Height = 600 };
        // The window is shown before the load so the tree controls exist. RunJobs then drains
        // queued UI work so the loaded items are realized before the visual tree is searched.
        window.Show();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
        Dispatcher.UIThread.RunJobs();
        var central = container.GetVisualDescendants().OfType<CentralTreeView>().Single();
        return (window, central);
    }

    [AvaloniaFact]
    public void The_tree_panel_shows_the_opened_projects_model_tree()
    {
        var (window, central) = ShowProjectTree();

        // Take(1) keeps one DisplayText per item, because an item's descendants also hold the
        // labels of its expanded child items.
        var texts = central.GetVisualDescendants().OfType<TreeViewItem>()
            .SelectMany(i => i.GetVisualDescendants().OfType<TextBlock>().Where(t => t.Name == "DisplayText").Take(1))
            .Select(t => t.Text).ToList();
        Assert.Contains("Pkg", texts);
        var vm = Assert.IsType<CentralTreeViewModel>(central.DataContext);
        Assert.Equal("p1", Assert.Single(vm.DataSource).DataId);
        window.Close();
    }

    [AvaloniaFact]
    public void A_node_menu_offers_property_rename_copy_and_delete_and_locates_in_the_diagram_tree()
    {
        var (window, central) = ShowProjectTree();
        var vm = (CentralTreeViewModel)central.DataContext!;
        var pkg = vm.DataSource[0].SubNodes[0];

        // The menu is built from the view model without being opened, so its items can be read and
        // their commands run directly.
        var menu = vm.CreateMenuForSingleNode(pkg)!;

        var items = menu.Items.OfType<MenuItem>().ToList();
        var headers = items.Select(m => m.Header as string).ToList();
        Assert.Contains("属性", headers);
        Assert.Contains("重命名", headers);
        Assert.Contains("复制", headers);
        Assert.Contains("删除", headers);
        // In the model tree only the diagram-tree location is shown.
        Assert.True(items.Single(m => (m.Header as string) == "在图表模型中定位").IsVisible);
        Assert.False(items.Single(m => (m.Header as string) == "在工程模型中定位").IsVisible);
        window.Close();
    }

    [AvaloniaFact]
    public void Deleting_a_node_shown_in_a_diagram_first_lists_the_diagram_and_cancel_keeps_the_node()
    {
        var (window, central) = ShowProjectTree();
        var business = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness["b1"];
        // Puts a diagram BDD1 under Pkg with one element, plus a relation from Block1's data id
        // blk to that element, so that Block1 counts as shown in a diagram.
        var map = new MapSetModel { Id = "d1", OwnerId = "pkg", Value = "BDD1" };
        map.ElementModels["e1"] = new ElementItem { Id = "e1", OwnerId = "d1", Name = "Block1Shape" };
        business.MapModels["d1"] = map;
        business.Relations["r1"] = new DataRelation { Id = "r1", SourceId = "blk", TargetId = "e1" };
        var vm = (CentralTreeViewModel)central.DataContext!;
        var pkg = vm.DataSource[0].SubNodes[0];
        // With no owner found the dialog opens on its own; it is caught as it opens.
        var opened = new List<Window>();
        // The handler is disposed when the test ends, so windows opened by later tests are not
        // collected into this list.
        using var watch = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));

        var delete = vm.CreateMenuForSingleNode(pkg.SubNodes[0])!.Items.OfType<MenuItem>().Single(m => (m.Header as string) == "删除");
        delete.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var box = opened.Last().GetVisualDescendants().OfType<SysMessageBoxView>().Single();
        // The dialog lists the diagram's value and the element's name, joined as asserted.
        Assert.Contains(box.GetVisualDescendants().OfType<TextBlock>(), t => t.Text?.Contains("BDD1：Block1Shape") == true);
        // Running the cancel button's command stands in for a click; after the queue drains, Pkg
        // must still hold Block1.
        box.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "取消").Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("blk", Assert.Single(pkg.SubNodes).DataId);
        window.Close();
    }
}
