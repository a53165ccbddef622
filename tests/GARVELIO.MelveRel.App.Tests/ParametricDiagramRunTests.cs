/*
 * Runs one end-to-end parametric scenario in the headless studio. A constraint block gets the text
 * area = width * height and its parameters are parsed from it. On a block's parametric diagram, a
 * constraint property is drawn, typed by a drag from the tree, and given three parameter ports.
 * Value properties with defaults 3 and 4, plus one for area, are bound to those ports. The
 * simulation area then builds, compiles and starts a run on the block, and the test polls until
 * area equals 12.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.ViewModels;
using System.Reactive.Linq;
using Xunit;
using Absent = GARVELIO.MelveRel.App.Tests.SimulationRunTests.Absent;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// A block bound to a constraint block on its 参数图 (Data/Defaults/Diagrams/par.cdf), drawn from the
/// diagram's toolbox and the model tree, is solved when 仿真 runs on the block.
/// </summary>
public class ParametricDiagramRunTests
{
    [AvaloniaFact]
    public async Task A_block_bound_to_a_constraint_on_its_parametric_diagram_shows_area_12_in_the_run()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Parametric");
        // The central and diagram tree subscribers are dropped before the main view is shown, and
        // the tree is emptied afterwards.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        var panel = (GARVELIO.MelveRel.Property.ViewModels.PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // The constraint block: its 约束's text typed in the property panel, then 解析并创建参数.
        var rect = ValidationRunTests.Create("ConstraintBlock", root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(rect.Id, out List<DataItem> owned));
        ((IPropertyOperate)panel).ShowProperty(owned.Single(o => o.SchemaId == "Constraint".ToSchemaId()));
        Dispatcher.UIThread.RunJobs();
        Assert.Single(panel.PropertyTab.DataSource.Cast<GARVELIO.MelveRel.Property.Editors.GridEditor>(), r => r.Key == "specification").Value = "area = width * height";
        // Parsing runs after the text is set, and creates the constraint block's parameters from
        // it.
        ParameterParseService.Instance().ParseAndCreatePars(rect);

        // The block's 参数图 (新建视图 under the block), opened in the designer.
        var block = ValidationRunTests.Create("Block", root.Id);
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLParameterDiawgram).CreateNew(block.Id, "");
        // Both view models are made and discarded before the designer; only their construction
        // matters here.
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1200, Height = 800 }.Show();
        // InitUI runs once the view is in a shown window. The dispatcher is then drained so the
        // canvas is ready for drawing.
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        // A 约束属性 from the toolbox, typed by the constraint block dragged onto it from the model tree; 显示全部参数
        // shows the constraint block's parameters as ports on it.
        var usage = (IShape)DiagramKindsTests.Draw(vm, "约束属性", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(450, 400))))[0];
        Assert.True(usage.TryGetDataItem(out DataItem constraintProperty));
        var data = new DataObject();
        // The drag payload is text: a JSON list holding one tree node that names the constraint
        // block by id, kind and name.
        data.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { new() { DataId = rect.Id, KindID = rect.SchemaId, Name = rect.Value } }));
        var canvas = vm.CurrentCanvas;
        // The drop point is the centre of the constraint property's shape, converted from scene to
        // diagram coordinates.
        var at = canvas.GetDiagramPtByScenePt(usage.GetSceneRectangle().Center);
        // DragOver is raised before Drop, as in a real drag. The drop must set the property's type
        // to the constraint block.
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, data, canvas, at, KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, data, canvas, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        Assert.True(constraintProperty.TryGetDataProperty("type", out var type) && type.Value == rect.Id);
        // The private DisplayAllConstrainParams is called by reflection with the shape and the
        // constraint block, so the parameters appear as ports.
        typeof(ModelingDesignViewModel).GetMethod("DisplayAllConstrainParams", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(vm, [usage, rect]);
        Dispatcher.UIThread.RunJobs();
        // Ports are sorted left to right by scene X so the loop's indexes match the x positions
        // used above them. Three are expected, one per parameter.
        var ports = usage.GetAttachElement<IPort>().OrderBy(p => p.GetSceneRectangle().X).ToList();
        Assert.Equal(3, ports.Count);
        // A 值属性 from the toolbox above each port (named as the port's parameter, width 3 and height 4), bound to
        // it by a 绑定连接器 drawn with the mouse from the port.
        DataItem? areaProperty = null;
        for (var i = 0; i < ports.Count; i++)
        {
            Assert.True(ports[i].TryGetDataItem(out DataItem parameter));
            // Each value property is drawn at y 80: the first at x 100, the second above the
            // middle port's centre, the third at x 850.
            var x = new[] { 100, ports[1].GetSceneRectangle().Center.X, 850 }[i];
            var shape = DiagramKindsTests.Draw(vm, "值属性", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 80))))[0];
            Assert.True(shape.TryGetDataItem(out DataItem property));
            // Because it is drawn on the block's diagram, the property must be owned by the block.
            Assert.Equal(block.Id, property.OwnerId);
            property.Value = parameter.Value;
            // width and height get the LiteralReal defaults 3 and 4. Any other name, here area,
            // gets no default and is kept to read the result.
            var value = parameter.Value switch { "width" => "3", "height" => "4", _ => null };
            if (value != null)
            {
                var literal = ValidationRunTests.Create("LiteralReal", property.Id);
                ValidationRunTests.SetProperty(literal, "value", value);
                ValidationRunTests.SetProperty(property, "defaultValue", literal.Id);
            }
            else
            {
                areaProperty = property;
            }
            // A binding connector joins each port to the value property drawn above it.
            DiagramKindsTests.Connect(vm, "绑定连接器", ports[i], shape);
        }

        // 仿真 on the block.
        var main = new MainViewModel { TabContainer = new AvaDockContainerView().DataContext as IDockContainer, BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer };
        main.Init();
        // The status bar is replaced, and the menu and property services are swapped for
        // DispatchProxy objects built on Absent.
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        // The animation cache is cleared before a new instance is generated for the block.
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(block, true);
        // The private LoadSimulationInstance is invoked by reflection to load the new instance
        // into the area before compiling.
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        Dispatcher.UIThread.RunJobs();
        await area.SimulationTool.StartPauseCommand.Execute();
        object? result = null;
        // Polls up to 100 times with 50 ms waits, about five seconds, until area has a runtime
        // value. With 3 × 4 it should be 12.
        for (var i = 0; i < 100 && (result = global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, areaProperty!.Id)?.RuntimeValue) == null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }

        Assert.Equal(12d, Convert.ToDouble(result));
    }
}
