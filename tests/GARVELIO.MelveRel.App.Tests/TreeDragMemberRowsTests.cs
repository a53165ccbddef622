using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;
using V = GARVELIO.MelveRel.App.Tests.ValidationRunTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A block or a requirement dragged from the tree onto a diagram shows its member rows.</summary>
public class TreeDragMemberRowsTests
{
    private static IMainViewOperate Main => GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>The item dragged from the tree onto a new diagram of the kind: the texts its shape shows.</summary>
    private static string[] Dropped(DataItem owner, string kindId, DataItem item)
    {
        var diagram = T.NewView(owner, kindId);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var shape = ConnectorItemFlowTests.Drop((ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id), item, new Point(200, 200));
        return ((ITextOper)shape).GetAllTextMeta().Where(t => t.Visible).Select(t => t.FullText).ToArray();
    }

    /// <summary>
    /// Pump (value property flow, part property motor) dragged onto a 模块定义图: a row for each, once; R1 (文本 Deliver 10 l/s)
    /// dragged onto a 需求图: its id= and text= rows.
    /// </summary>
    [AvaloniaFact]
    public async Task A_block_and_a_requirement_dragged_from_the_tree_show_their_member_rows()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var flow = T.Create(pump, "值属性");
        flow.Value = "flow";
        var motor = T.Create(pump, "部件属性");
        motor.Value = "motor";
        var r1 = T.Create(root, "需求");
        V.SetProperty(r1, "text", "Deliver 10 l/s");

        var rows = Dropped(root, DiagramKindsTests.Bdd, pump);
        Assert.Single(rows, t => t.StartsWith("flow"));
        Assert.Single(rows, t => t.StartsWith("motor"));
        rows = Dropped(root, "dbda92be-f397-4832-938c-a076cfa242f9", r1);
        Assert.Single(rows, t => t.StartsWith("id="));
        Assert.Single(rows, t => t == "text=Deliver 10 l/s");
    }
}
