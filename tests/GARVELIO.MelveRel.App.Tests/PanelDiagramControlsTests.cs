/*
 * Tests the panel diagram's simulation controls. They are drawn from the UI diagram toolbox and
 * checked by shape type. A check box made in the model tree gets a value property offered by its
 * property panel picker. A click on a drawn check box must toggle it. A simulation run's window
 * must show the check box bound to a Boolean value and pass a toggle into the run's data. Draw and
 * Click wrap the canvas creation and headless mouse input these tests share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.UI;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Services;
using MelveRel.Sim.UI.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 图形面板图's controls: their shapes, their bound element in the property panel, their clicks.</summary>
public class PanelDiagramControlsTests
{
    /// <summary>
    /// Draws one toolbox item by its caption at the given point, with a fresh Guid id. When attach
    /// is not empty, it becomes the AttachID, which the run test uses to place a check box on a
    /// frame. Only the first element drawn is returned.
    /// </summary>
    private static IElement Draw(ModelingDesignViewModel vm, string caption, Point at, string attach = "") =>
        DiagramKindsTests.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, at) { AttachID = attach }))[0];

    /// <summary>A left click of the mouse on the canvas at a scene point.</summary>
    private static void Click(global::MelveRel.DiagramMap.Core.Views.Diagram canvas, Point scene)
    {
        var window = (Window)canvas.GetVisualRoot()!;
        // The scene point is converted to diagram coordinates and then to the window's, because
        // the headless window takes window positions.
        var at = canvas.TranslatePoint(canvas.GetDiagramPtByScenePt(scene), window)!.Value;
        // The pointer moves onto the point before the press, as it would for a real click.
        window.MouseMove(at);
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        // Runs the queued UI jobs so the click has taken effect before the caller asserts.
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task The_ui_diagrams_toolbox_draws_the_simulation_controls()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(OtherDiagramingConst.UIDiagram);

        Assert.IsType<SimCheckBox>(Draw(vm, "复选框", new Point(200, 200)));
        Assert.IsType<SimComboBox>(Draw(vm, "下拉框", new Point(200, 300)));
        Assert.IsType<SimSlider>(Draw(vm, "滑块", new Point(200, 400)));
    }

    [AvaloniaFact]
    public async Task A_check_box_made_in_the_tree_is_bound_in_the_property_panel_to_a_value_property()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var block = TreeTablesAndChartsTests.Create(root, "模块");
        var on = TreeTablesAndChartsTests.Create(block, "值属性");
        var frame = TreeTablesAndChartsTests.Create(TreeTablesAndChartsTests.Create(root, "界面"), "框架");
        TreeTablesAndChartsTests.Create(frame, "复选框");

        // The new check box is focused, so the panel shows its rows; "…" on its element row opens the picker.
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // The panel must hold exactly one row with the key element, and that row must be the
        // single-select list editor.
        var row = Assert.IsType<ListyleSingleSelectedEditor>(Assert.Single(panel.PropertyTab.DataSource.Cast<GridEditor>(), r => r.Key == "element"));
        var picker = new ListyleSingleSelectEditorViewModel();
        // A new picker view model is filled from the row's data, key and control. The value
        // property created above must be among its choices.
        picker.InitData(row.MainData, row.Key, row.SchemaProperty.Control);
        Assert.Contains(picker.ListDataSource, n => n.DataId == on.Id);
    }

    [AvaloniaFact]
    public async Task A_click_on_the_check_square_of_a_drawn_check_box_toggles_it()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(OtherDiagramingConst.UIDiagram);
        var box = (SimCheckBox)Draw(vm, "复选框", new Point(200, 200));
        var rect = box.GetSceneRectangle();

        // The click lands 8 scene units right of the check box's left edge, at its vertical
        // middle, where the test expects the check square.
        Click(vm.CurrentCanvas, new Point(rect.X + 8, rect.Center.Y));

        // Checked is false after one click. For that to be a toggle, a newly drawn check box must
        // start checked.
        Assert.False(box.Checked);
    }

    /// <summary>
    /// A 仿真配置 of a block whose UI is a panel's frame holding a 复选框 bound to the block's Boolean value: the run's
    /// UI window shows the check box wired to the value (set to its default), and a press toggles it and the run's value.
    /// </summary>
    [AvaloniaFact]
    public async Task The_run_window_shows_the_check_box_wired_to_its_bound_value()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(OtherDiagramingConst.UIDiagram);
        // The project's root item is looked up by the project key, and the model below is built
        // under it.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem root));
        var main = SimulationMenusTests.Main();
        var block = ValidationRunTests.Create("Block", root.Id);
        var boolean = ValidationRunTests.Create("ValueType", root.Id);
        // The ValueType is named Boolean and then used as the value property's type.
        boolean.Value = "Boolean";
        var on = ValidationRunTests.Create("ValueProperty", block.Id);
        ValidationRunTests.SetProperty(on, "type", boolean.Id);
        var literal = ValidationRunTests.Create("LiteralBoolean", on.Id);
        ValidationRunTests.SetProperty(literal, "value", "false");
        // The default value is a LiteralBoolean false owned by the value property, so the run
        // should start with the box unchecked, as asserted below.
        ValidationRunTests.SetProperty(on, "defaultValue", literal.Id);
        var activity = ValidationRunTests.Create("Activity", block.Id);
        ValidationRunTests.SetProperty(block, "classifierBehavior", activity.Id);
        // The block's classifier behaviour is a minimal activity: one initial node flowing to one
        // final node.
        SimulationRunTests.Flow(activity, ValidationRunTests.Create("InitialNode", activity.Id), ValidationRunTests.Create("ActivityFinalNode", activity.Id));

        var frameShape = Draw(vm, "框架", new Point(300, 250));
        // Passing the frame's id attaches the check box to the frame.
        var boxShape = Draw(vm, "复选框", new Point(250, 250), frameShape.ID);
        // The single & evaluates both TryGetDataItem calls, so frame and box are always assigned;
        // && would skip the second call if the first failed.
        Assert.True(frameShape.TryGetDataItem(out DataItem frame) & boxShape.TryGetDataItem(out DataItem box));
        ValidationRunTests.SetProperty(box, "element", on.Id);
        var config = ValidationRunTests.Create("SimulationConfig", root.Id);
        ValidationRunTests.SetProperty(config, "executionTarget", block.Id);
        // The configuration runs the block and uses the frame as its UI.
        ValidationRunTests.SetProperty(config, "UI", frame.Id);

        await SimulationMenusTests.Compile(main, config);
        // The run's UI subscribers are read from a private field by reflection. They are keyed by
        // block id, and the test polls until this block's entry appears.
        var subscribers = (Dictionary<string, ISimulationUiOperate>)typeof(SimulationUiOperateService)
            .GetField("_subscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(SimulationUiOperateService.Instance)!;
        await SimulationMenusTests.Until(() => subscribers.ContainsKey(block.Id));
        var ui = ((SimulationUIViewModel)subscribers[block.Id]).UiWindow.FindControl<global::MelveRel.DiagramMap.Core.Views.Diagram>("Diagram")!;
        var shown = Assert.Single(ui.GetAllElement(false).OfType<SimCheckBox>());
        // The frame must sit at the left edge of the run window, with scene X between 0 and 1.
        Assert.InRange(ui.GetElement(frameShape.ID).GetSceneRectangle().X, 0, 1);

        Assert.False(shown.Checked);
        // The press goes straight to the UI diagram's hit test, not through a window, at the same
        // offset inside the check square as the earlier click test.
        ui.OnHitTest(new Point(shown.GetSceneRectangle().X + 8, shown.GetSceneRectangle().Center.Y), MouseState.MouseDown);
        Assert.True(shown.Checked);
        // After the toggle, the run's data centre must hold True as the value property's runtime
        // value.
        Assert.Equal("True", Convert.ToString(global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, on.Id)?.RuntimeValue));
    }
}
