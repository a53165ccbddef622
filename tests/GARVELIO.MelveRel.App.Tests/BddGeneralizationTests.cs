using Avalonia;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DiagramKindsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 模块定义图's toolbox offers 泛化, which draws a generalization between two blocks.</summary>
public class BddGeneralizationTests
{
    /// <summary>
    /// ElecMotor and Motor drawn from the 模块定义图 toolbox, 泛化 clicked at ElecMotor then at Motor: a line ElecMotor → Motor
    /// whose generalization is owned by ElecMotor, specific ElecMotor, general Motor.
    /// </summary>
    [AvaloniaFact]
    public async Task The_bdd_toolbox_generalization_draws_a_generalization_from_one_block_to_another()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        Assert.Equal(new[] { "关联", "依赖", "泛化" }, vm.ToolBarGroups.Single(g => g.ToolBarButtonExts.Any(b => b.Btn.Name == "关联")).ToolBarButtonExts.Select(b => b.Btn.Name));
        var elecMotor = D.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))))[0];
        var motor = D.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 150))))[0];

        var line = (ILine)D.Connect(vm, "泛化", elecMotor, motor);

        Assert.Same(elecMotor, line.GetSourceElement());
        Assert.Same(motor, line.GetTargetElement());
        Assert.True(elecMotor.TryGetDataItem(out DataItem specific));
        Assert.True(motor.TryGetDataItem(out DataItem general));
        Assert.True(line.TryGetDataItem(out DataItem generalization));
        Assert.Equal("991a286f-3462-5d5c-400c-218e7883355f", generalization.SchemaId);
        Assert.Equal(specific.Id, generalization.SourceId);
        Assert.Equal(general.Id, generalization.TargetId);
        Assert.Equal(specific.Id, generalization.OwnerId);
    }
}
