/*
 * Two headless tests drive parametric simulation through the studio's own controls. The first
 * types a constraint's text and its parameters' default values in the property panel. It then
 * builds the run from the model tree's context menu and expects area to be solved as 12. The
 * second clicks a constraint block on a block definition diagram to open its sidebar, then presses
 * the parse button with the mouse. The sidebar must stay open through the press, and the three
 * parameters must be created.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Models;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ViewModels;
using System.Reactive.Linq;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// Parametric simulation from the studio's own controls: 默认值 typed in the property panel, the diagram
/// sidebar's buttons, and 仿真 on an element of the model tree.
/// </summary>
public class ParametricSimulationControlsTests
{
    /// <summary>
    /// A constraint block's constraint parameters get their 默认值 typed in the property panel (width 3, height 4);
    /// right-click the block in the model tree > 仿真 > 编译仿真 builds its run, and 开始 gives area 12.
    /// </summary>
    [AvaloniaFact]
    public async Task Simulation_from_the_model_tree_solves_the_default_values_typed_in_the_property_panel()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("TreeSimulation");
        // The tree subscribers are dropped and the main view is shown. The tree is then emptied so
        // nodes appear only as elements are created.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var view = new GARVELIO.MelveRel.App.Views.MainView();
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // Row shows an item in the property panel, drains the dispatcher, and returns the one row
        // with the given key. It fails unless exactly one row matches.
        GridEditor Row(DataItem data, string key)
        {
            ((IPropertyOperate)panel).ShowProperty(data);
            Dispatcher.UIThread.RunJobs();
            return Assert.Single(panel.PropertyTab.DataSource.Cast<GridEditor>(), r => r.Key == key);
        }
        var block = ValidationRunTests.Create("ConstraintBlock", root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out List<DataItem> owned));
        Row(owned.Single(o => o.SchemaId == "Constraint".ToSchemaId()), "specification").Value = "area = width * height";
        ParameterParseService.Instance().ParseAndCreatePars(block);
        // owned is read again after parsing so it includes the new parameters. Parameter captures
        // this variable, so it sees the refreshed list.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out owned));
        // Parameter returns the owned item with the given name whose schema derives from Property,
        // and throws unless exactly one matches.
        DataItem Parameter(string name) => owned.Single(o => o.Value == name && o.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()));
        foreach (var (name, value) in new[] { ("width", "3"), ("height", "4") })
        {
            var row = Row(Parameter(name), "defaultValue");
            // The default value row must be a specification editor; its Value is set directly.
            Assert.IsType<SpecificationEditor>(row);
            row.Value = value;
        }

        SimulationMenusTests.Main();
        // The loading window of the run's set-up is owned by the main window.
        var lifetime = typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(f => f.FieldType == typeof(Avalonia.Controls.ApplicationLifetimes.IApplicationLifetime));
        lifetime.SetValue(Application.Current!, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        var tree = (CentralTreeViewModel)view.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        // The block's node is searched for among the top-level nodes and their direct children
        // only.
        var node = tree.DataSource.SelectMany(n => n.SubNodes.Prepend(n)).Single(n => n.DataId == block.Id);
        // The block's menu must have exactly one 仿真 entry. Its 编译仿真 item's command is run with no
        // parameter.
        var simulation = Assert.Single(tree.CreateMenuForSingleNode(node)!.Items.OfType<MenuItem>(), m => (string)m.Header! == "仿真");
        Assert.Single(simulation.Items.OfType<MenuItem>(), m => (string)m.Header! == "编译仿真").Command!.Execute(null);
        SimulationContainerViewModel? area = null;
        // Polls until the simulation container is a SimulationContainerViewModel that has an
        // instance, keeping the last cast in area.
        await SimulationMenusTests.Until(() => (area = SimoxController.Instance().SimulationContainer as SimulationContainerViewModel)?.SimulationInstance != null);
        lifetime.SetValue(Application.Current, null);
        // The instance must be for the very block that was right-clicked.
        Assert.Same(block, area!.SimulationInstance.Element);
        await area.SimulationTool.CompileCommand.Execute();
        await area.SimulationTool.StartPauseCommand.Execute();
        object? result = null;
        // Polls until area has a runtime value, which should be 3 × 4 = 12.
        await SimulationMenusTests.Until(() => (result = global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, Parameter("area").Id)?.RuntimeValue) != null);

        Assert.Equal(12d, Convert.ToDouble(result));
    }

    /// <summary>
    /// A constraint block drawn on a block definition diagram and clicked: its sidebar opens; the pointer moved onto
    /// 解析并创建参数 and pressed takes the focus from the canvas, and the sidebar stays open, so the click runs the
    /// button's command, which makes the constraint's parameters.
    /// </summary>
    [AvaloniaFact]
    public async Task A_sidebar_button_pressed_stays_open_and_runs_its_command()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(SysMLDiagramingConst.SysMLBDDDiagram);
        var shape = DiagramKindsTests.Draw(vm, "约束模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(300, 300))))[0];
        Assert.True(shape.TryGetDataItem(out DataItem block));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out List<DataItem> owned));
        var constraint = owned.Single(o => o.SchemaId == "Constraint".ToSchemaId());
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(constraint.Id, out List<DataItem> specification));
        // The text goes straight into the body of the constraint's only owned specification, not
        // through the panel.
        ValidationRunTests.SetProperty(specification.Single(), "body", "area = width * height");
        var canvas = vm.CurrentCanvas;
        var window = (Window)canvas.GetVisualRoot()!;
        var at = canvas.TranslatePoint(canvas.GetDiagramPtByScenePt(shape.GetSceneRectangle().Center), window)!.Value;
        // The pointer moves onto the shape's centre before the click. The click must open the
        // sidebar and leave the canvas focused.
        window.MouseMove(at);
        Dispatcher.UIThread.RunJobs();
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        Assert.True(vm.IsShowSidebar);
        Assert.True(canvas.IsFocused);
        var popup = window.GetVisualDescendants().OfType<Popup>().Single(p => p.Name == "SidebarPopup");
        // The sidebar is the popup named SidebarPopup. Its parse button is found by the Title of
        // the button's SidebarItem data context.
        var button = popup.Child!.GetVisualDescendants().OfType<Button>().Single(b => ((SidebarItem)b.DataContext!).Title == "解析并创建参数");
        // The popup has its own top level, so the button's centre is translated into it and the
        // mouse input is sent there.
        var sidebar = (TopLevel)button.GetVisualRoot()!;
        var on = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), sidebar)!.Value;
        sidebar.MouseMove(on);
        Dispatcher.UIThread.RunJobs();
        sidebar.MouseDown(on, MouseButton.Left);
        // Focus moves to the button between press and release, and the sidebar must still be open
        // after that focus change.
        button.Focus();
        Dispatcher.UIThread.RunJobs();
        Assert.True(vm.IsShowSidebar);
        sidebar.MouseUp(on, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out owned));
        // Sorted by name, the block's constraint parameters must be exactly area, height and
        // width.
        Assert.Equal(new[] { "area", "height", "width" }, owned.Where(o => o.SchemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId())).Select(o => o.Value).OrderBy(v => v));
    }
}
