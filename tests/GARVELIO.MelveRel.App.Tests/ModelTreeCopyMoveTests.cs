using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The model tree's 复制 › 粘贴, 上移/下移 on a node not selected, and the 图表模型 tree's menu.</summary>
public class ModelTreeCopyMoveTests
{
    private static CentralTreeView View => T.window.GetVisualDescendants().OfType<CentralTreeView>().Single();
    private static CentralTreeViewModel Tree => (CentralTreeViewModel)View.DataContext!;
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;

    /// <summary>The menu the view opened on a right-click of the node.</summary>
    private static MenuItem Menu(Control view, string dataId, string header)
    {
        T.Click(dataId, MouseButton.Right, view);
        var menu = (ContextMenu)view.GetType().GetField("contextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(view)!;
        menu.Close();
        return menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);
    }

    private static List<DataItem> Children(DataItem owner, DataItem like) =>
        Work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? items) ? items!.Where(i => i.SchemaId == like.SchemaId && i.Value == like.Value).ToList() : new();

    /// <summary>
    /// R1 › 复制, root › 粘贴: a second R1 under the root; A with a 值属性 › 复制, P › 粘贴 twice: two copies with their own
    /// property, a copy renamed in the panel leaves A; 撤销 takes the last paste back; 保存/打开 keeps the copy.
    /// </summary>
    [AvaloniaFact]
    public async Task Copy_and_paste_makes_new_copies_under_the_target()
    {
        var root = await T.Start();
        var p = T.Create(root, "包");
        var a = T.Create(p, "模块");
        var value = T.Create(a, "值属性");
        var r1 = T.Create(p, "需求");
        Assert.False(Menu(View, root.Id, "粘贴").Command!.CanExecute(null));

        Menu(View, r1.Id, "复制").Command!.Execute(null);
        Menu(View, root.Id, "粘贴").Command!.Execute(null);
        await T.Until(() => Children(root, r1).Count == 1);
        Assert.NotEqual(r1.Id, Assert.Single(Children(root, r1)).Id);
        Assert.Equal(p.Id, r1.OwnerId);

        Menu(View, a.Id, "复制").Command!.Execute(null);
        Menu(View, p.Id, "粘贴").Command!.Execute(null);
        await T.Until(() => Children(p, a).Count == 2);
        var first = Children(p, a).Single(c => c.Id != a.Id);
        Menu(View, p.Id, "粘贴").Command!.Execute(null);
        await T.Until(() => Children(p, a).Count == 3);
        var second = Children(p, a).Single(c => c.Id != a.Id && c.Id != first.Id);
        var properties = new[] { first, second }.Select(c => Assert.Single(Children(c, value))).ToList();
        Assert.Equal(3, properties.Select(v => v.Id).Append(value.Id).Distinct().Count());
        Assert.Single(Children(a, value));

        new MenuViewModel().UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.False(Work.TryGetDataItem(second.Id, out _));
        Assert.False(Work.TryGetDataItem(properties[1].Id, out _));
        Assert.False(ProductTreeServiceProxyer.Instance().IsExistTreeNode(second.Id, "Central"));

        // The copy picked in the tree shows itself in the panel: its rename there leaves A.
        T.Click(first.Id);
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "name").Value = "A2";
        Assert.Equal("A2", first.Value);
        Assert.Equal("模块", a.Value);

        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(Work.TryGetDataItem(first.Id, out var copy));
        Assert.Equal(p.Id, copy!.OwnerId);
        Assert.True(Work.TryGetDataItem(properties[0].Id, out var property));
        Assert.Equal(copy.Id, property!.OwnerId);
        Assert.Equal(2, Children(root, r1).Count + Children(p, r1).Count);
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>B clicked, A right-clicked: A's 上移 greyed, 下移 moves it; B clicked again, A right-clicked: 上移 moves it.</summary>
    [AvaloniaFact]
    public async Task Move_up_and_down_are_those_of_the_node_right_clicked()
    {
        var root = await T.Start();
        var p = T.Create(root, "包");
        var a = T.Create(p, "模块");
        var b = T.Create(p, "模块");
        List<string> Order() => Tree.AllDataSource.Single(n => n.DataId == p.Id).SubNodes.Select(n => n.DataId).ToList();
        Assert.Equal(new[] { a.Id, b.Id }, Order());

        T.Click(b.Id);
        Assert.False(Menu(View, a.Id, "上移").Command!.CanExecute(null));
        Menu(View, a.Id, "下移").Command!.Execute(null);
        Assert.Equal(new[] { b.Id, a.Id }, Order());

        T.Click(b.Id);
        Menu(View, a.Id, "上移").Command!.Execute(null);
        Assert.Equal(new[] { a.Id, b.Id }, Order());
    }

    /// <summary>In 图表模型 a diagram's right-click menu offers 在工程模型中定位, which selects it in the model tree.</summary>
    [AvaloniaFact]
    public async Task The_diagram_tree_s_menu_locates_a_diagram_in_the_model_tree()
    {
        var root = await T.Start();
        var tree = Tree;
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        tree.FocusedNodeEntity = tree.AllDataSource.Single(n => n.DataId == root.Id);
        T.MenuOf(diagram, "在图表模型中定位").Command!.Execute(null);
        var diagramTree = T.window.GetVisualDescendants().OfType<DiagramTreeView>().Single();

        var locate = Menu(diagramTree, diagram.Id, "在工程模型中定位");
        Assert.True(locate.IsVisible);
        locate.Command!.Execute(null);
        Assert.Equal(diagram.Id, tree.FocusedNodeEntity.DataId);
    }
}
