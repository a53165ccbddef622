using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.UserControls.ViewModels;
using System.Reactive.Linq;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class AssociatedBlockCompileTests
{
    /// <summary>A 值属性 `name : Real` with a 默认值, as the property panel makes it.</summary>
    internal static DataItem Value(DataItem owner, string name, string value)
    {
        var property = ValidationRunTests.Create("ValueProperty", owner.Id);
        property.Value = name;
        ValidationRunTests.SetProperty(property, "type", "5eca90b6-09a5-0d98-49fe-b11656942fe2");
        var literal = ValidationRunTests.Create("LiteralReal", property.Id);
        ValidationRunTests.SetProperty(literal, "value", value);
        ValidationRunTests.SetProperty(property, "defaultValue", literal.Id);
        return property;
    }

    /// <summary>
    /// Blocks A and B joined by an 关联 (A gets `B : B[1]`, B gets `A : A[1]`): 编译仿真 from the model tree on B and
    /// on A ends, and 模型编译's 变量 list shows the block's own value; a block D with a part typed by a third block C
    /// lists the part's value.
    /// </summary>
    [AvaloniaFact]
    public async Task Compiling_a_block_joined_to_another_by_an_association_shows_its_own_values()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var a = ValidationRunTests.Create("Block", root.Id);
        var b = ValidationRunTests.Create("Block", root.Id);
        var c = ValidationRunTests.Create("Block", root.Id);
        DataCreationService.GetService<IRelationalDataCreation>("c.Association").CreateNew(root.Id, a.Id, b.Id);
        bool TypedBy(DataItem owner, DataItem type) => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem> owned)
            && owned.Any(p => p.TryGetDataProperty("type", out var t) && t.Value == type.Id);
        Assert.True(TypedBy(a, b) && TypedBy(b, a));
        var speed = Value(b, "speed", "3.5");
        var load = Value(a, "load", "2");
        var mass = Value(c, "mass", "7");
        var d = ValidationRunTests.Create("Block", root.Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("PartProperty", d.Id), "type", c.Id);
        foreach (var (block, own, value) in new[] { (d, mass, "7"), (b, speed, "3.5"), (a, load, "2") })
        {
            // Right-click the block in the model tree > 仿真 > 编译仿真.
            TreeTablesAndChartsTests.MenuOf(block, "仿真").Items.OfType<MenuItem>().Single(m => (string)m.Header! == "编译仿真").Command!.Execute(null);
            SimulationContainerViewModel? area = null;
            await SimulationMenusTests.Until(() => (area = SimoxController.Instance().SimulationContainer as SimulationContainerViewModel)?.SimulationInstance?.Element == block);
            Assert.Same(block, area!.SimulationInstance.Element);
            await area.SimulationTool.CompileCommand.Execute();
            var variables = (UcVariableViewModel)typeof(SimulationContainerViewModel).GetField("VariableViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;
            IEnumerable<SimulationParameter> All(IEnumerable<SimulationParameter>? rows) => rows?.SelectMany(p => All(p.Children).Prepend(p)) ?? [];
            var shown = All(variables.Items).ToList();
            Assert.Contains(shown, p => p.DataId == own.Id && p.Value == value);
        }
    }
}
