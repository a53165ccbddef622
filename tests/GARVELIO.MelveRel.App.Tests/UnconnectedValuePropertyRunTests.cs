/*
 * Runs a simulation of a constraint block whose value property weight is on no connector, and
 * checks how that value reaches the run. Lever builds the block, with body moment = force * arm,
 * force 12 and arm 4, plus weight with a default literal of 7, then compiles, starts and waits for
 * moment to get a runtime value, 12 × 4 = 48. One test reads weight's runtime value from the
 * engine's data center; the other exports the variables as a new instance under the root and
 * checks its slot for weight.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.UserControls.ViewModels;
using System.Reactive.Linq;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class UnconnectedValuePropertyRunTests
{
    /// <summary>
    /// Lever, a constraint block `moment = force * arm` (force 12, arm 4) with a value property weight 7 typed by
    /// a 值类型 (or the given type) and on no connector: 编译仿真, 模型编译 and 开始 until moment is 48.
    /// </summary>
    private static async Task<(DataItem Root, DataItem Lever, DataItem Weight, SimulationContainerViewModel Area)> Lever(string name, string? type = null)
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject(name);
        var main = SimulationMenusTests.Main();
        var lever = ValidationRunTests.Create("ConstraintBlock", root.Id);
        // The constraint block owns a Constraint item, and that item owns exactly one
        // specification, whose body holds the equation.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(lever.Id, out List<DataItem> owned));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owned.Single(o => o.SchemaId == "Constraint".ToSchemaId()).Id, out List<DataItem> specification));
        ValidationRunTests.SetProperty(specification.Single(), "body", "moment = force * arm");
        SimulationRunTests.ConstraintParameter(lever, "force", "12");
        SimulationRunTests.ConstraintParameter(lever, "arm", "4");
        // moment gets no value of its own; the run computes it from force and arm.
        var moment = SimulationRunTests.ConstraintParameter(lever, "moment", null);
        var weight = ValidationRunTests.Create("ValueProperty", lever.Id);
        weight.Value = "weight";
        // Without a given type, a new value type is created under the root and used.
        ValidationRunTests.SetProperty(weight, "type", type ?? ValidationRunTests.Create("ValueType", root.Id).Id);
        var literal = ValidationRunTests.Create("LiteralReal", weight.Id);
        ValidationRunTests.SetProperty(literal, "value", "7");
        // The literal is owned by weight and set as its default value, so 7 is what the run should
        // pick up.
        ValidationRunTests.SetProperty(weight, "defaultValue", literal.Id);
        var area = await SimulationMenusTests.Compile(main, lever);
        await area.SimulationTool.StartPauseCommand.Execute();
        // Waits until the data center holds a runtime value for moment on this block, which shows
        // the run has computed at least once.
        await SimulationMenusTests.Until(() => global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(lever.Id, moment.Id)?.RuntimeValue != null);
        return (root, lever, weight, area);
    }

    [AvaloniaFact]
    public async Task A_typed_value_property_on_no_connector_is_a_parameter_of_the_run()
    {
        var (_, lever, weight, _) = await Lever("LeverWeight");

        // weight is on no connector, yet the run still holds its default value 7 as a parameter.
        Assert.Equal(7d, Convert.ToDouble(global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(lever.Id, weight.Id)?.RuntimeValue));
    }

    /// <summary>
    /// weight typed by the built-in Real (SysML): the 变量 panel's 导出为新实例, the model's root picked: an instance of
    /// Lever whose slot for weight holds 7.
    /// </summary>
    [AvaloniaFact]
    public async Task Export_as_a_new_instance_makes_a_slot_for_each_value()
    {
        var (root, lever, weight, area) = await Lever("LeverExport", "5eca90b6-09a5-0d98-49fe-b11656942fe2");
        var opened = new List<Window>();
        // Every window opened from now on is recorded, so the export's picker dialog can be found.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        // The non-public lifetime field is found by its type, as in Start; it is set for the
        // export and cleared again afterwards.
        var lifetime = typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        var main = new GARVELIO.MelveRel.App.Views.MainWindow();
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        // The variables view model is read from the simulation area's non-public VariableViewModel
        // field.
        var variables = (UcVariableViewModel)typeof(SimulationContainerViewModel).GetField("VariableViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;

        variables.ExportNewCommand.Execute().Subscribe();
        var pick = await ReqifExcelTests.Opened<ProjectTreeSingleSelectionView>(opened);
        await SimulationMenusTests.Until(() => pick.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id));
        // The root item is picked as the place for the new instance, then confirmed with 确定.
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id);
        ReqifExcelTests.Click(pick, "确定");
        DataItem? instance = null;
        // Waits until an InstanceSpecification appears under the root, keeping it in instance for
        // the checks below.
        await SimulationMenusTests.Until(() => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem> items) && (instance = items.FirstOrDefault(o => o.SchemaId == "InstanceSpecification".ToSchemaId())) != null);
        lifetime.SetValue(Application.Current, null);

        var all = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(x => x.DataModels.Values);
        // Exactly one slot is owned by the instance with weight as its defining feature.
        var slot = Assert.Single(all, s => s.OwnerId == instance!.Id && s.TryGetDataProperty("definingFeature", out var f) && f.Value == weight.Id);
        // That slot owns an item whose value property is 7, the default given to weight.
        Assert.Contains(all, v => v.OwnerId == slot.Id && v.TryGetDataProperty("value", out var value) && value.Value == "7");
    }
}
