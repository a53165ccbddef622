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

public class NestedPartCompileTests
{
    /// <summary>A 值属性 `name : Real` with a 默认值, as the property panel makes it.</summary>
    private static DataItem Value(DataItem owner, string name, string value)
    {
        var property = ValidationRunTests.Create("ValueProperty", owner.Id);
        property.Value = name;
        ValidationRunTests.SetProperty(property, "type", "5eca90b6-09a5-0d98-49fe-b11656942fe2");
        var literal = ValidationRunTests.Create("LiteralReal", property.Id);
        ValidationRunTests.SetProperty(literal, "value", value);
        ValidationRunTests.SetProperty(property, "defaultValue", literal.Id);
        return property;
    }

    private static DataItem Part(DataItem owner, DataItem type)
    {
        var part = ValidationRunTests.Create("PartProperty", owner.Id);
        ValidationRunTests.SetProperty(part, "type", type.Id);
        return part;
    }

    /// <summary>
    /// Blocks A and B joined by an 关联, A with a part cpart : C, C with w = 2.25; D with a part pe : E, E with a part q : C.
    /// 编译仿真 from the model tree: 变量 of A lists cpart › w, of B A › cpart › w, of D pe › q › w.
    /// </summary>
    [AvaloniaFact]
    public async Task Compiling_lists_a_part_of_an_associated_block_and_a_part_of_a_part()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var a = ValidationRunTests.Create("Block", root.Id);
        var b = ValidationRunTests.Create("Block", root.Id);
        var c = ValidationRunTests.Create("Block", root.Id);
        var d = ValidationRunTests.Create("Block", root.Id);
        var e = ValidationRunTests.Create("Block", root.Id);
        DataCreationService.GetService<IRelationalDataCreation>("c.Association").CreateNew(root.Id, a.Id, b.Id);
        Value(b, "speed", "3.5");
        Value(a, "mass", "7");
        var cpart = Part(a, c);
        var w = Value(c, "w", "2.25");
        var pe = Part(d, e);
        var q = Part(e, c);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(b.Id, out List<DataItem> owned));
        var aEnd = owned.Single(p => p.TryGetDataProperty("type", out var t) && t.Value == a.Id);
        foreach (var (block, path) in new[] { (a, new[] { a.Id, cpart.Id, w.Id }), (b, new[] { b.Id, aEnd.Id, cpart.Id, w.Id }), (d, new[] { d.Id, pe.Id, q.Id, w.Id }) })
        {
            // Right-click the block in the model tree > 仿真 > 编译仿真.
            TreeTablesAndChartsTests.MenuOf(block, "仿真").Items.OfType<MenuItem>().Single(m => (string)m.Header! == "编译仿真").Command!.Execute(null);
            SimulationContainerViewModel? area = null;
            await SimulationMenusTests.Until(() => (area = SimoxController.Instance().SimulationContainer as SimulationContainerViewModel)?.SimulationInstance?.Element == block);
            await area!.SimulationTool.CompileCommand.Execute();
            var variables = (UcVariableViewModel)typeof(SimulationContainerViewModel).GetField("VariableViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;
            // Each row with the ids of the rows above it, from the listed rows down.
            IEnumerable<(SimulationParameter Row, List<string> Ids)> All(IEnumerable<SimulationParameter>? rows, List<string> above) =>
                rows?.SelectMany(p => All(p.Children, [.. above, p.DataId]).Prepend((p, [.. above, p.DataId]))) ?? [];
            var listed = All(variables.Items, []).ToList();
            Assert.Contains(listed, r => r.Row.Value == "2.25" && r.Ids.SequenceEqual(path));
        }
    }
}
