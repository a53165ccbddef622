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
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A diagram dropped from the tree onto a canvas draws its frame shape, and 显示关系 draws the owner-to-owned lines.</summary>
public class DroppedDiagramAndOwnerLinesTests
{
    private const string Req = "dbda92be-f397-4832-938c-a076cfa242f9";
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    private static ModelingDesignViewModel Open(DataItem diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    /// <summary>The item's node dragged from the model tree (CentralTreeView's payload) and dropped on the canvas: the item's new shape.</summary>
    private static IElement Drop(ModelingDesignViewModel vm, DataItem item, double x)
    {
        var tree = (CentralTreeViewModel)T.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        var data = new DataObject();
        data.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { tree.AllDataSource.First(n => n.DataId == item.Id) }));
        var canvas = vm.CurrentCanvas;
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, data, canvas, new Point(x, 200), KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, data, canvas, new Point(x, 200), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        return Assert.Single(canvas.GetAllElement(), e => e is IShape && e.TryGetDataItem(out DataItem shown) && shown.Id == item.Id);
    }

    /// <summary>保存, 关闭, 打开 of the file; the diagram opened again.</summary>
    private static async Task<ModelingDesignViewModel> Reopen(DataItem diagram)
    {
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return Open(diagram);
    }

    /// <summary>The frame's name label holds the diagram's name and is laid out inside the frame (a label without a place is not painted).</summary>
    private static void AssertNameShown(IElement frame, DataItem diagram)
    {
        var label = ((ITextOper)frame).TextMeta;
        Assert.Equal(diagram.Value, label.Text);
        Assert.True(label.GetSceneRectangle() is { Width: > 0 } r && ((IShape)frame).GetSceneRectangle().Contains(r));
    }

    /// <summary>REQ1 (a 需求图) and BDD2 dropped from the tree onto BDD1: each draws a frame shape showing its name, kept after 保存/打开.</summary>
    [AvaloniaFact]
    public async Task A_diagram_dropped_from_the_tree_draws_a_frame_shape()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var root = await T.Start();
        var bdd1 = T.NewView(root, DiagramKindsTests.Bdd);
        var dropped = new[] { T.NewView(root, Req), T.NewView(root, DiagramKindsTests.Bdd) };
        var vm = Open(bdd1);
        foreach (var (diagram, i) in dropped.Select((d, i) => (d, i)))
        {
            var frame = Drop(vm, diagram, 200 + 300 * i);
            Assert.Equal("10625", frame.TypeID);
            AssertNameShown(frame, diagram);
        }
        vm = await Reopen(bdd1);
        var frames = vm.CurrentCanvas.GetAllElement().Where(e => e.TypeID == "10625").ToList();
        Assert.Equal(dropped.Select(d => d.Id), frames.Select(e => e.TryGetDataItem(out DataItem shown) ? shown.Id : null));
        foreach (var (frame, diagram) in frames.Zip(dropped)) AssertNameShown(frame, diagram);
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>A requirement owning two others, all three dropped on BDD1: 显示关系 on the owner's shape draws a line from each owned
    /// one to it with the ⊕ at the owner's end, kept after 保存/打开.</summary>
    [AvaloniaFact]
    public async Task Display_relations_on_an_owner_draws_the_owner_to_owned_lines()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var root = await T.Start();
        var bdd1 = T.NewView(root, DiagramKindsTests.Bdd);
        var owner = T.Create(root, "需求");
        var owned = new[] { T.Create(owner, "需求"), T.Create(owner, "需求") };
        var vm = Open(bdd1);
        var ownerShape = Drop(vm, owner, 350);
        var ownedShapes = owned.Select((o, i) => Drop(vm, o, 150 + 400 * i).ID).ToList();
        var display = vm.CreateMenuForSingleElement(ownerShape).Items.OfType<MenuItem>().Single(m => (string?)m.Header == "显示");
        display.Items.OfType<MenuItem>().Single(m => (string?)m.Header == "显示关系").Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        foreach (var canvas in new[] { vm.CurrentCanvas, (await Reopen(bdd1)).CurrentCanvas })
        {
            var lines = canvas.GetAllElement().OfType<ILine>().ToList();
            Assert.Equal(ownedShapes.OrderBy(id => id), lines.Select(l => l.GetSourceElement().ID).OrderBy(id => id));
            Assert.All(lines, l => Assert.Equal(ownerShape.ID, l.GetTargetElement()!.ID));
            Assert.All(lines, l => Assert.Equal(LineCapType.CirclePlus, l.EndCap.CapType));
        }
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
