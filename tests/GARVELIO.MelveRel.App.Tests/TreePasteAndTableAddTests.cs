/*
 * Checks pasting in the model tree and re-adding rows to a 需求表 through the same menus and dialogs
 * a user reaches, on the project that TreeTablesAndChartsTests.Start makes. Menu opens a node's
 * context menu with a right click, takes that menu from a private field of CentralTreeView and
 * runs an item's command directly. SaveOpen saves, closes and reopens the same project file, so
 * the paste test can check that pasted data and node order survive storage. Waiting for
 * asynchronous results uses the polling helpers of other test classes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The model tree's 粘贴 of a diagram and of a block, and the 需求表's 添加 after 新建子级.</summary>
public class TreePasteAndTableAddTests
{
    /// <summary>
    /// These properties are expression-bodied, so each use looks the object up again; View searches
    /// T.window's visual tree every time.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static CentralTreeView View => T.window.GetVisualDescendants().OfType<CentralTreeView>().Single();
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;

    /// <summary>The tree node's right-click menu item (as ModelTreeCopyMoveTests does it).</summary>
    private static void Menu(DataItem data, string header)
    {
        T.Click(data.Id, MouseButton.Right);
        // The context menu lives in a non-public field of CentralTreeView; it is closed before the
        // item's command is run directly.
        var menu = (ContextMenu)typeof(CentralTreeView).GetField("contextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(View)!;
        menu.Close();
        menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// An owner with no children gives an empty list rather than null.
    /// </summary>
    private static List<DataItem> Children(DataItem owner) => Work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? items) ? items! : new();

    private static ModelingDesignViewModel Open(DataItem diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        // The canvas view model of the tab just opened for this diagram.
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    /// <summary>
    /// Draws one 模块 shape at (x, 150) with a fresh id through DiagramKindsTests.Draw and returns
    /// the first element it reports, as an IShape.
    /// </summary>
    private static IShape Block(ModelingDesignViewModel vm, double x) => (IShape)DiagramKindsTests.Draw(vm, "模块",
        t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    private static async Task SaveOpen()
    {
        Main.CloseAllView();
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        // The file path is read before CloseProject, because reopening needs it.
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        // The tree is reloaded after OpenProject, as Start does.
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
    }

    /// <summary>
    /// P holding BDD1 that shows blocks A and B: P › 复制, Q › 粘贴: the copy of BDD1 opens its own canvas, showing the
    /// copies of A and B, and a block drawn on it is not on BDD1, also after 保存/打开. A › 复制, P › 粘贴 twice, 上移 of
    /// the lower copy: the order of P's nodes is kept after 保存/打开.
    /// </summary>
    [AvaloniaFact]
    public async Task A_pasted_diagram_has_its_own_canvas_and_pasted_blocks_keep_their_order()
    {
        // Adds the Dock Fluent theme to the application styles before Start builds the window.
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var root = await T.Start();
        var p = T.Create(root, "包");
        var q = T.Create(root, "包");
        var bdd = T.NewView(p, DiagramKindsTests.Bdd);
        var vm = Open(bdd);
        Block(vm, 150);
        Block(vm, 400);
        // The two drawn blocks are owned by P, so P's children hold them.
        var shown = Children(p).Where(d => d.SchemaId == "c.Block").ToList();
        Assert.Equal(2, shown.Count);
        // Element count of BDD1's map set, compared again after saving and reopening.
        int elements = vm.CurrentMapsetModel.ElementModels.Count;

        Menu(p, "复制");
        Menu(q, "粘贴");
        // The paste finishes later, so the test waits until Q has one child: the copy of P.
        await T.Until(() => Children(q).Count == 1);
        var pCopy = Assert.Single(Children(q));
        var copy = Children(pCopy).Single(d => d.SchemaId == bdd.SchemaId);
        var copyVm = Open(copy);
        // A different view model and a canvas id equal to the copy's id show that the copy has its
        // own canvas.
        Assert.NotSame(vm, copyVm);
        Assert.Equal(copy.Id, copyVm.CurrentCanvas.DiagramID);
        var shapes = copyVm.CurrentCanvas.GetAllElement().OfType<IShape>().Select(s => s.TryGetDataItem(out var d) ? d : null).OfType<DataItem>().ToList();
        Assert.Equal(shown.Select(d => d.Value).Order(), shapes.Select(d => d.Value).Order());
        Assert.All(shapes, d => Assert.Equal(pCopy.Id, d.OwnerId));
        var drawn = Block(copyVm, 650);
        // The block drawn on the copy must not appear in BDD1's map set.
        Assert.DoesNotContain(drawn.ID, vm.CurrentMapsetModel.ElementModels.Keys);

        var a = shown[0];
        Menu(a, "复制");
        Menu(p, "粘贴");
        Menu(p, "粘贴");
        // Original A plus two pasted copies, all named like A, so three.
        await T.Until(() => Children(p).Count(d => d.Value == a.Value) == 3);
        var tree = (CentralTreeViewModel)View.DataContext!;
        List<string> Order() => tree.AllDataSource.Single(n => n.DataId == p.Id).SubNodes.Select(n => n.DataId).ToList();
        // The copy lowest in P's node order, excluding A itself.
        var lowest = Order().Last(id => id != a.Id && Children(p).Any(d => d.Id == id && d.Value == a.Value));
        Menu(Children(p).Single(d => d.Id == lowest), "上移");
        var order = Order();

        await SaveOpen();
        Assert.Equal(order, Order());
        Assert.True(Work.TryGetMapSet(bdd.Id, out var original));
        // BDD1 keeps its original element count after reopening.
        Assert.Equal(elements, original!.ElementModels.Count);
        Assert.True(Work.TryGetMapSet(copy.Id, out var reopened));
        Assert.Contains(drawn.ID, reopened!.ElementModels.Keys);
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>
    /// A 需求表 of P with R1, R2, R3: 新建子级 under R1, 从模型删除 of R1, then R2 and R3 taken off with 从视图移除 and
    /// brought back with 添加: both rows show at once.
    /// </summary>
    [AvaloniaFact]
    public async Task Rows_brought_back_with_add_after_a_new_child_show_at_once()
    {
        var root = await T.Start();
        var package = T.Create(root, "包");
        var requirements = new[] { T.Create(package, "需求"), T.Create(package, "需求"), T.Create(package, "需求") };
        var table = T.NewView(package, T.RequirementTable);
        Main.OpenForm(table);
        Dispatcher.UIThread.RunJobs();
        // The table's tab form must be a TableViewModel.
        var vm = Assert.IsType<TableViewModel>(Main.TabContainer.FindBaseChildForm(table.Id));
        List<string> Rows() => vm.BaseTable.GetAllTableRows().Select(r => r.DataId).ToList();
        void RowMenu(DataItem row, string header)
        {
            vm.BaseTable.SelectedRow = vm.BaseTable.GetAllTableRows().Single(r => r.DataId == row.Id);
            var menu = new ContextMenu();
            // Fills a fresh context menu from the selected row. A header without a command has
            // exactly one sub-item, which is run instead.
            vm.FillDataItemMenu(menu, false);
            var item = menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);
            item = item.Command == null ? item.Items.OfType<MenuItem>().Single() : item; // 新建子级 › its one kind
            item.Command!.Execute(item.CommandParameter);
            Dispatcher.UIThread.RunJobs();
        }
        // Rows appear after the table opens, so the test waits for all three.
        await SimulationMenusTests.Until(() => Rows().Count == 3);
        RowMenu(requirements[0], "新建子级");
        Assert.Single(Children(requirements[0]));
        RowMenu(requirements[0], "从模型删除");
        foreach (var row in requirements[1..])
        {
            RowMenu(row, "从视图移除");
        }
        // R1 is deleted from the model and R2 and R3 are removed only from the view, so no row is
        // left.
        Assert.Empty(Rows());

        foreach (var row in requirements[1..])
        {
            // Subscribing runs the add command, which opens the selection dialog.
            vm.AddDataCommand.Execute().Subscribe();
            var pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
            // The dialog's list fills later, so the test waits until it holds this row.
            await SimulationMenusTests.Until(() => pick.ViewModel!.ListDataSource.Any(n => n.DataId == row.Id));
            pick.ViewModel!.SelectedEntity = pick.ViewModel.ListDataSource.First(n => n.DataId == row.Id);
            DependencyMatrixTests.Click(pick, "确定");
            await SimulationMenusTests.Until(() => Rows().Contains(row.Id));
        }
        // Both the R2 and R3 rows are back, in any order.
        Assert.Equal(requirements[1..].Select(r => r.Id).Order(), Rows().Order());
    }
}
