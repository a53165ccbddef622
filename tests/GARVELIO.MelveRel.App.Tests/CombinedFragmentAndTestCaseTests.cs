/*
 * Drives a sequence diagram and a requirement diagram through the designer, then saves and reopens
 * the project to check what survives. Opened builds a designer view model and its view in a shown
 * window, and Draw places a toolbox shape at a point. Reopen saves, closes and reopens the file
 * and reloads the product tree, and Children counts an owner's child items of one schema. Data
 * items and element IDs are taken before Reopen and looked up again afterwards, on a designer
 * opened anew for the same diagram.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 序列图's 组合片段 is made with its operands and kept as alt; a 需求图's 测试用例 is made with its tree node.</summary>
public class CombinedFragmentAndTestCaseTests
{
    /// <summary>
    /// Schema ids of the two diagram kinds, passed to T.NewView to create a diagram of that kind
    /// under the root.
    /// </summary>
    private const string Sequence = "dd088e22-e419-49b2-876d-3cee0eb4a2e3";
    private const string Requirement = "dbda92be-f397-4832-938c-a076cfa242f9";

    /// <summary>The diagram opened in the designer, in a window of its own.</summary>
    private static ModelingDesignViewModel Opened(DataItem diagram)
    {
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        // The window is shown before InitUI runs and queued jobs are drained, and only then is the
        // view model handed to callers that draw on its canvas.
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        return vm;
    }

    private static IElement Draw(ModelingDesignViewModel vm, string caption, double x, double y) =>
        DiagramKindsTests.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, y))))[0];

    /// <summary>保存, 关闭, 打开 of the project file.</summary>
    private static async Task Reopen()
    {
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        // The tree is cleared before the file is opened through the storage service, and reloaded
        // from an empty node list afterwards, so later tree lookups see the reopened project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
    }

    /// <summary>
    /// Returns 0 when the owner has no child list. For example, a fragment with two operands gives
    /// 2 for c.InteractionOperand, whatever other children it has.
    /// </summary>
    private static int Children(DataItem owner, string kind) =>
        SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? items) ? items!.Count(i => i.SchemaId == kind) : 0;

    /// <summary>Two lifelines and a message, then 组合片段 drawn twice: each is an alt with its two operands, and is still after
    /// 保存/打开.</summary>
    [AvaloniaFact]
    public async Task Combined_fragments_are_made_with_their_operands_and_stay_alt_after_reopening()
    {
        var root = await T.Start();
        var diagram = T.NewView(root, Sequence);
        var vm = Opened(diagram);
        DiagramKindsTests.Connect(vm, "消息", Draw(vm, "生命线", 150, 100), Draw(vm, "生命线", 500, 100));
        // Two fragments are drawn at x 120, at y 200 and at y 400, below the two lifelines at y
        // 100.
        var shapes = new[] { 200, 400 }.Select(y => Draw(vm, "组合片段", 120, y)).ToArray();
        var fragments = shapes.Select(s => s.TryGetDataItem(out DataItem f) ? f : null!).ToArray();
        await Reopen();

        vm = Opened(diagram);
        foreach (var fragment in fragments)
        {
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(fragment, "interactionOperator", out var kind) && kind.Value == "alt");
            Assert.Equal(2, Children(fragment, "c.InteractionOperand"));
            // The fragment's shape is found again in the rebuilt canvas by the ID of the shape
            // drawn at the same index before reopening.
            Assert.Equal("alt", ((Fragment)vm.CurrentCanvas.GetAllElement().Single(e => e.ID == shapes[Array.IndexOf(fragments, fragment)].ID)).FragmentName);
        }
    }

    /// <summary>测试用例 drawn twice, then a 需求 and a 验证 from the first test case to it: two named test cases with tree nodes and
    /// the line, all kept after 保存/打开.</summary>
    [AvaloniaFact]
    public async Task Test_cases_are_made_with_their_tree_nodes_and_the_diagram_keeps_creating()
    {
        var root = await T.Start();
        var diagram = T.NewView(root, Requirement);
        var vm = Opened(diagram);
        var cases = new[] { 150, 450 }.Select(x => Draw(vm, "测试用例", x, 150)).ToArray();
        var requirement = Draw(vm, "需求", 300, 450);
        var verify = DiagramKindsTests.Connect(vm, "验证", cases[0], requirement);
        var ids = cases.Append(requirement).Append(verify).Select(e => e.ID).ToArray();
        var items = cases.Select(s => s.TryGetDataItem(out DataItem c) ? c : null!).ToArray();
        await Reopen();

        vm = Opened(diagram);
        // Both ID lists are ordered, so element order does not matter, and Where drops any other
        // elements on the canvas.
        Assert.Equal(ids.Order(), vm.CurrentCanvas.GetAllElement().Select(e => e.ID).Where(ids.Contains).Order());
        var tree = ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central");
        foreach (var item in items)
        {
            // A non-empty Value means the test case was given a name, and the two names are then
            // required to differ.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(item.Id, out var kept) && kept.SchemaId == "c.TestCase" && kept.Value != "");
            Assert.Contains(tree, n => n.DataId == item.Id);
        }
        Assert.NotEqual(items[0].Value, items[1].Value);
        // The 验证 line must still start at the first test case after reopening.
        Assert.True(verify.TryGetDataItem(out DataItem line) && line.SourceId == items[0].Id);
    }
}
