/*
 * Simulates a block whose Real value flow is 5, exports the run's values first into an existing
 * instance and then into a new instance, and checks that each export puts `*` on the title, that
 * 关闭 with 是 saves both exports, and that the reopened file still holds them. The Slot helper reads
 * the result back from the stored model. A save between the two exports clears the mark again, so
 * each `*` can only come from one export.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.UserControls.ViewModels;
using System.Reactive.Linq;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 变量 panel's 导出到已有实例 and 导出为新实例 mark the project changed, so 关闭 asks and 是 keeps them.</summary>
public class VariablesPanelExportTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>The slot values of the instance's slot for this property.</summary>
    private static IEnumerable<string> Slot(string instanceId, DataItem property)
    {
        // Gathers the data models of every project business, so slots are found wherever the
        // export put them.
        var all = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(x => x.DataModels.Values).ToList();
        // Slots of the instance are the items it owns whose definingFeature holds the property's
        // id.
        var slots = all.Where(s => s.OwnerId == instanceId && s.TryGetDataProperty("definingFeature", out var f) && f.Value == property.Id).Select(s => s.Id).ToList();
        // The values are the items owned by those slots that have a "value" property, given as
        // their value strings.
        return all.Where(v => slots.Contains(v.OwnerId) && v.TryGetDataProperty("value", out _)).Select(v => v.TryGetDataProperty("value", out var value) ? value.Value : "");
    }

    /// <summary>
    /// Saved Pump (flow : Real = 5) and its instance p1, 编译仿真 and 开始: 导出到已有实例 › p1 puts `*` on the title; after
    /// 保存, 导出为新实例 › the root does too; 关闭 asks, 是, and the reopened project holds p1 with flow 5 and Pump01.
    /// </summary>
    [AvaloniaFact]
    public async Task Exporting_the_runs_values_marks_the_project_changed_and_close_yes_keeps_them()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var flow = AssociatedBlockCompileTests.Value(pump, "flow", "5");
        var p1 = ValidationRunTests.Create("InstanceSpecification", root.Id);
        ValidationRunTests.SetProperty(p1, "classifier", pump.Id);
        var menu = new MenuViewModel();
        // The save clears `*` from the title, the starting point for the check after the first
        // export.
        menu.SaveCommand.Execute().Subscribe();
        Assert.DoesNotContain("*", Main.Title);
        T.MenuOf(pump, "仿真").Items.OfType<MenuItem>().Single(m => (string)m.Header! == "编译仿真").Command!.Execute(null);
        SimulationContainerViewModel? area = null;
        // The assignment inside the lambda keeps the simulation container once it is simulating
        // pump.
        await SimulationMenusTests.Until(() => (area = SimoxController.Instance().SimulationContainer as SimulationContainerViewModel)?.SimulationInstance?.Element == pump);
        await area!.SimulationTool.CompileCommand.Execute();
        await area.SimulationTool.StartPauseCommand.Execute();
        // Waits until the engine's data center has a runtime value for flow on pump, so the
        // exports have a value to write.
        await SimulationMenusTests.Until(() => global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(pump.Id, flow.Id)?.RuntimeValue != null);
        // The variables view model is a non-public instance field read by reflection; renaming
        // that field breaks this line.
        var variables = (UcVariableViewModel)typeof(SimulationContainerViewModel).GetField("VariableViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;

        variables.ExportExistCommand.Execute().Subscribe();
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        // The list fills after the dialog opens, so p1 is waited for before it is selected.
        await SimulationMenusTests.Until(() => pick.ViewModel!.ListDataSource.Any(n => n.DataId == p1.Id));
        pick.ViewModel!.SelectedEntity = pick.ViewModel.ListDataSource.Single(n => n.DataId == p1.Id);
        DependencyMatrixTests.Click(pick, "确定");
        // Polls until the slot exists; the next line then expects exactly one value, "5".
        await SimulationMenusTests.Until(() => Slot(p1.Id, flow).Any());
        Assert.Equal(["5"], Slot(p1.Id, flow));
        Assert.EndsWith(" *", Main.Title);

        // The second save clears `*` again, so the mark checked after ExportNew comes from that
        // export alone.
        menu.SaveCommand.Execute().Subscribe();
        Assert.DoesNotContain("*", Main.Title);
        variables.ExportNewCommand.Execute().Subscribe();
        pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        // For a new instance the owner is picked from the tree, here the root.
        await SimulationMenusTests.Until(() => pick.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id));
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id);
        DependencyMatrixTests.Click(pick, "确定");
        DataItem? pump01 = null;
        // The new instance is the root's InstanceSpecification child other than p1.
        await SimulationMenusTests.Until(() => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem> items) && (pump01 = items.FirstOrDefault(o => o.Id != p1.Id && o.SchemaId == "InstanceSpecification".ToSchemaId())) != null);
        Assert.EndsWith(" *", Main.Title);
        // The path is taken before the close, while the project is still loaded.
        string path = DataStorageService.Instance().ModzipPath;

        // 是 answers the save question, so both exports are written to the file.
        Assert.True(await ProjectChangedTests.Close("是"));

        // Opened straight through the data service, after which the checks read only what the file
        // held.
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.Equal(["5"], Slot(p1.Id, flow));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(pump01!.Id, out _));
        Assert.Equal(["5"], Slot(pump01.Id, flow));
        // Closes the reopened project after the checks.
        DataStorageService.Instance().CloseProject();
    }
}
