using Avalonia.Headless.XUnit;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.DataService;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.Views;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class SimulationRunTests
{
    public class Absent : System.Reflection.DispatchProxy
    {
        protected override object? Invoke(System.Reflection.MethodInfo? method, object?[]? args) =>
            method!.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    /// <summary>
    /// 编译仿真 on an activity builds its simulation instance (SimInstanceService, as the simulation area does
    /// before it loads the jobs) from the kinds of the shipped schema, with the activity diagram to animate.
    /// </summary>
    [AvaloniaFact]
    public async Task An_activity_with_its_diagram_gives_an_activity_simulation_instance()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Simulation");
        var activity = ValidationRunTests.Create("Activity", root.Id);
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "");
        Assert.NotNull(diagram);

        var instance = new SimInstanceService().GenerateSimInstance(activity, true);

        Assert.NotNull(instance);
        Assert.Equal(ExecutionType.Activity, instance!.Type);
        Assert.Same(activity, instance.Element);
        Assert.NotNull(instance.MapSetModel);
    }

    /// <summary>
    /// 编译仿真 on a block whose part is typed by a second block, which has a part typed by the first, builds the
    /// simulation instance: the second block's part under the first, the first's under it, and no further.
    /// </summary>
    [AvaloniaFact]
    public async Task Two_blocks_whose_parts_are_typed_by_each_other_give_a_simulation_instance()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("PartCycle");
        var car = ValidationRunTests.Create("Block", root.Id);
        var trailer = ValidationRunTests.Create("Block", root.Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("PartProperty", car.Id), "type", trailer.Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("PartProperty", trailer.Id), "type", car.Id);

        var instance = new SimInstanceService().GenerateSimInstance(car, true);

        var part = Assert.Single(instance!.SubInstances);
        Assert.Equal(trailer.Id, part.Element.Id);
        Assert.Equal(car.Id, Assert.Single(part.SubInstances).Element.Id);
    }

    /// <summary>
    /// 编译仿真 on an instance of a block whose in-and-out flow property has two values in its slot builds the
    /// simulation instance, with the two slots on that parameter.
    /// </summary>
    [AvaloniaFact]
    public async Task An_instance_with_two_values_for_an_inout_flow_property_gives_a_simulation_instance()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("InOutSlots");
        var pump = ValidationRunTests.Create("Block", root.Id);
        var number = ValidationRunTests.Create("ValueType", root.Id);
        var flow = ValidationRunTests.Create("FlowProperty", pump.Id);
        ValidationRunTests.SetProperty(flow, "type", number.Id);
        var p1 = ValidationRunTests.Create("InstanceSpecification", root.Id);
        ValidationRunTests.SetProperty(p1, "classifier", pump.Id);
        // As 导出到已有实例 adds a slot to an instance.
        var slot = SingleApp.Instance().CurrentWork.CreateInstance("Slot".ToSchemaId(), p1.Id);
        slot.TrySetDataPropertyValue("definingFeature", flow.Id);
        SingleApp.Instance().CurrentWork.AddNew(root.Id, slot);
        foreach (var value in new[] { "1", "2" })
            ValidationRunTests.SetProperty(ValidationRunTests.Create("LiteralReal", slot.Id), "value", value);

        var instance = new SimInstanceService().GenerateSimInstance(p1, true);

        var parameter = instance!.SolutionModels.SelectMany(m => m.Parameters).Single(p => p.DataId == flow.Id);
        Assert.Equal(("1,2", 2), (parameter.Value, parameter.MultipleSlots));
    }

    /// <summary>
    /// 编译仿真 on a state machine whose first region is empty and whose second holds a state with a script takes
    /// that script into the run.
    /// </summary>
    [AvaloniaFact]
    public async Task A_state_machine_whose_first_region_is_empty_takes_the_script_of_its_second_region()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Regions");
        var machine = ValidationRunTests.Create("StateMachine", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        var busy = ValidationRunTests.Create("State", ValidationRunTests.Create("Region", machine.Id).Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("OpaqueBehavior", busy.Id), "body", "x = 1;");

        var instance = new SimInstanceService().GenerateSimInstance(machine, true);

        Assert.Contains(instance!.SolutionModels, m => m.ScriptExpress == "x = 1;");
    }

    /// <summary>A constraint parameter of the block, with a real default value when one is given.</summary>
    internal static DataItem ConstraintParameter(DataItem block, string name, string? value)
    {
        var parameter = ValidationRunTests.Create("ConstraintParameter", block.Id);
        parameter.Value = name;
        if (value != null)
        {
            var literal = ValidationRunTests.Create("LiteralReal", parameter.Id);
            ValidationRunTests.SetProperty(literal, "value", value);
            ValidationRunTests.SetProperty(parameter, "defaultValue", literal.Id);
        }
        return parameter;
    }

    /// <summary>As the activity diagram's flow tool joins two nodes of an activity.</summary>
    internal static DataItem Flow(DataItem activity, DataItem source, DataItem target)
    {
        var flow = DataCreationService.GetService<IRelationalDataCreation>("ControlFlow".ToSchemaId()).CreateNew(activity.Id, source.Id, target.Id);
        Assert.NotNull(flow);
        return flow;
    }

    /// <summary>
    /// 编译仿真 on an activity (initial node, two actions, final node joined by control flows) opens the simulation
    /// area, which builds the run; 编译 and 开始 of its toolbar run it through the fUML engine, which reports each
    /// node it enters, the actions in their order.
    /// </summary>
    [AvaloniaFact]
    public async Task An_activity_runs_through_the_fuml_engine_and_reports_its_actions_in_order()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("ActivityRun");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        // The studio's menu and property panel, which the animated diagram tells when it comes to the front.
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        var activity = ValidationRunTests.Create("Activity", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "");
        var initial = ValidationRunTests.Create("InitialNode", activity.Id);
        var first = ValidationRunTests.Create("OpaqueAction", activity.Id);
        var second = ValidationRunTests.Create("OpaqueAction", activity.Id);
        var final = ValidationRunTests.Create("ActivityFinalNode", activity.Id);
        Flow(activity, initial, first);
        Flow(activity, first, second);
        Flow(activity, second, final);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        // SimulationInit's work without its loading dialog, which needs the studio's main window.
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(activity, true);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        var steps = new List<string>();
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (steps) steps.Add(e.Message.Id); };
        await area.SimulationTool.StartPauseCommand.Execute();
        for (var i = 0; i < 100 && !steps.Contains(final.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }

        Assert.Equal(new[] { first.Id, second.Id, final.Id }, steps);
    }

    /// <summary>
    /// 编译仿真 on a state machine (initial pseudostate, two states, a transition on a signal's trigger) runs it
    /// through the SCXML engine; 激活 of the trigger in the 事件 panel moves it into the second state.
    /// </summary>
    [AvaloniaFact]
    public async Task A_state_machine_runs_and_its_trigger_moves_it_to_the_second_state()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("StateRun");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        var machine = ValidationRunTests.Create("StateMachine", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        // The state machine's creator gives it its region.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(initial, "kind", "initial");
        var idle = ValidationRunTests.Create("State", region.Id);
        var busy = ValidationRunTests.Create("State", region.Id);
        var signal = ValidationRunTests.Create("Signal", root.Id);
        var signalEvent = ValidationRunTests.Create("SignalEvent", root.Id);
        ValidationRunTests.SetProperty(signalEvent, "signal", signal.Id);
        var transitions = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId());
        Assert.NotNull(transitions.CreateNew(region.Id, initial.Id, idle.Id));
        var start = transitions.CreateNew(region.Id, idle.Id, busy.Id);
        var trigger = ValidationRunTests.Create("Trigger", start.Id);
        ValidationRunTests.SetProperty(trigger, "event", signalEvent.Id);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(machine, true);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        var states = new List<string>();
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (states) states.Add(e.Message.Id); };
        await area.SimulationTool.StartPauseCommand.Execute();
        for (var i = 0; i < 40 && !states.Contains(idle.Id); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }
        Assert.Equal(idle.Id + "@@" + idle.Value, states.Last());

        // As 激活 in the 事件 panel sends the trigger's signal to the run.
        SchedulingMQ.SendMessage(machine.Id, new SignalMessageEventArg
        {
            Sender = machine.Id,
            Context = machine.Id,
            Message = new SignalMessage { SendType = SignalSendType.ActivateTrigger, Id = signal.Id, Name = signal.Value },
        });
        for (var i = 0; i < 40 && states.Count < 3; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }

        Assert.Equal(busy.Id + "@@" + busy.Value, states.Last());
    }

    /// <summary>
    /// 编译仿真 on a state machine writes it as SCXML: a fork whose outgoing transition runs an opaque behaviour
    /// gives a fork state whose transitions and their behaviour are all marked as derived.
    /// </summary>
    [AvaloniaFact]
    public async Task A_fork_whose_transition_runs_an_opaque_behaviour_is_written_as_scxml()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("ForkScxml");
        var machine = ValidationRunTests.Create("StateMachine", root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(initial, "kind", "initial");
        var fork = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(fork, "kind", "fork");
        var left = ValidationRunTests.Create("State", region.Id);
        var right = ValidationRunTests.Create("State", region.Id);
        var transitions = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId());
        transitions.CreateNew(region.Id, initial.Id, fork.Id);
        var toLeft = transitions.CreateNew(region.Id, fork.Id, left.Id);
        transitions.CreateNew(region.Id, fork.Id, right.Id);
        ValidationRunTests.SetProperty(ValidationRunTests.Create("OpaqueBehavior", toLeft.Id), "body", "x = 1;");

        ScXmlService.Instnace.GenerateScxml(machine.Id);

        var scxml = (System.Xml.Linq.XDocument)typeof(ScXmlService).GetProperty("Document", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(ScXmlService.Instnace)!;
        var forkState = scxml.Descendants().Single(e => (string?)e.Attribute("id") == fork.Id + "@@" + fork.Value);
        Assert.Equal(2, forkState.Elements().Count(e => e.Name.LocalName == "transition"));
        Assert.All(forkState.Descendants(), e => Assert.Equal("true", (string?)e.Attribute("isderive")));
        Assert.Contains(forkState.Descendants(), e => e.Name.LocalName == "content" && e.Value.Contains("x = 1;"));
    }

    /// <summary>
    /// 仿真配置图 opens the picker of a mounting place (packages, as its menu sets it up); the picker's tree
    /// starts at the model's root, which can be picked.
    /// </summary>
    [AvaloniaFact]
    public async Task The_simulation_menus_picker_lists_the_models_root()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Picker");
        var picker = new SingleSelectionViewModel
        {
            FilterSchemaIds = new List<string> { BaseSchemaId.PACKAGE.ToSchemaId() },
            IncludeSysMLProfile = false,
            IncludeUnspecified = false,
            PropertyKey = "CreateNew",
        };

        // The model tree of the main window, which loads the project as it opens.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        _ = new GARVELIO.MelveRel.Tree.Views.CentralTreeView();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        var view = new ProjectTreeSingleSelectionView(picker);
        for (var i = 0; i < 40 && picker.TreeDataSource.Count == 0; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }
        await Task.Delay(200);
        Dispatcher.UIThread.RunJobs();

        var top = Assert.Single(picker.TreeDataSource);
        Assert.Equal(root.Id, top.DataId);
        Assert.DoesNotContain(top.SubNodes, n => n.DataId == root.Id);
        picker.SelectedEntity = top;
        Assert.Equal(root.Id, picker.SelectedDataId);
    }

    /// <summary>
    /// The same picker: a double-click on a package it cannot confirm (a used project's, not Normal) leaves it
    /// open; a double-click on the model's root picks the root.
    /// </summary>
    [AvaloniaFact]
    public async Task The_simulation_menus_picker_takes_no_double_clicked_package_it_cannot_confirm()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var package = TreeTablesAndChartsTests.Create(root, "包");
        var tree = (GARVELIO.MelveRel.Tree.ViewModels.CentralTreeViewModel)TreeTablesAndChartsTests.window.GetVisualDescendants().OfType<GARVELIO.MelveRel.Tree.Views.CentralTreeView>().Single().DataContext!;
        tree.DataSource.Single().SubNodes.Single(n => n.DataId == package.Id).State = (int)DataItemState.Referenced;
        var picker = new SingleSelectionViewModel { FilterSchemaIds = new List<string> { BaseSchemaId.PACKAGE.ToSchemaId() }, PropertyKey = "CreateNew" };
        var picked = new ProjectTreeSingleSelectionView(picker).ShowDialog<string>(TreeTablesAndChartsTests.window);

        picker.DoubleClickedTreeNode(package.Id);
        Dispatcher.UIThread.RunJobs();
        Assert.False(picked.IsCompleted);
        picker.DoubleClickedTreeNode(root.Id);
        Assert.Equal(root.Id, await picked);
    }

    /// <summary>
    /// 编译仿真 on an interaction (two lifelines, a signal message between them) runs its sequence diagram
    /// through the sequence engine: the message is played, its signal sent, and the end of the run reported.
    /// </summary>
    [AvaloniaFact]
    public async Task A_sequence_diagram_plays_its_message_and_sends_its_signal()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("SequenceRun");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        var interaction = ValidationRunTests.Create("Interaction", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLSequenceDiagram).CreateNew(interaction.Id, "");
        ValidationRunTests.Create("Lifeline", interaction.Id);
        ValidationRunTests.Create("Lifeline", interaction.Id);
        var signal = ValidationRunTests.Create("Signal", root.Id);
        var message = ValidationRunTests.Create("Message", interaction.Id);
        ValidationRunTests.SetProperty(message, "messageSort", "asynchSignal");
        ValidationRunTests.SetProperty(message, "signature", signal.Id);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(interaction, true);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        var steps = new List<string>();
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (steps) steps.Add("play " + e.Message.Id); };
        NotificationEventHub.SignalTrigger += (_, e) => { lock (steps) steps.Add("signal " + e.Message.Id); };
        NotificationEventHub.ExecuteStop += (_, e) => { lock (steps) steps.Add("end " + e.Sender); };
        await area.SimulationTool.StartPauseCommand.Execute();
        for (var i = 0; i < 100 && !steps.Contains("end " + interaction.Id); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }

        Assert.Equal(new[] { "play " + message.Id, "signal " + signal.Id, "end " + interaction.Id }, steps);
    }

    /// <summary>
    /// 编译仿真 on an activity whose two script actions (a C# one, then a JavaScript one) work on a value of the
    /// activity: the run compiles each script with its engine and runs them in order, and the value shows both.
    /// </summary>
    [AvaloniaFact]
    public async Task A_csharp_and_a_javascript_script_action_run_in_order_on_the_activitys_value()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("ScriptRun");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        // A class with a value whose behaviour is the activity; the value is typed by a value type of the model.
        var block = ValidationRunTests.Create("Class", root.Id);
        var number = ValidationRunTests.Create("ValueType", root.Id);
        var count = ValidationRunTests.Create("Property", block.Id);
        count.Value = "count";
        ValidationRunTests.SetProperty(count, "type", number.Id);
        var activity = ValidationRunTests.Create("Activity", block.Id);
        ValidationRunTests.SetProperty(block, "classifierBehavior", activity.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "");
        var initial = ValidationRunTests.Create("InitialNode", activity.Id);
        var csharp = ValidationRunTests.Create("OpaqueAction", activity.Id);
        ValidationRunTests.SetProperty(csharp, "language", "CSharp");
        ValidationRunTests.SetProperty(csharp, "body", "count = 2;");
        var javascript = ValidationRunTests.Create("OpaqueAction", activity.Id);
        ValidationRunTests.SetProperty(javascript, "language", "JavaScript");
        ValidationRunTests.SetProperty(javascript, "body", "count = count * 10;");
        var final = ValidationRunTests.Create("ActivityFinalNode", activity.Id);
        Flow(activity, initial, csharp);
        Flow(activity, csharp, javascript);
        Flow(activity, javascript, final);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(block, true);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        var steps = new List<string>();
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (steps) steps.Add(e.Message.Id); };
        await area.SimulationTool.StartPauseCommand.Execute();
        for (var i = 0; i < 200 && !steps.Contains(final.Id); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }

        Assert.Equal(new[] { csharp.Id, javascript.Id, final.Id }, steps);
        Assert.Equal(20d, Convert.ToDouble(global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, count.Id)?.RuntimeValue));
    }

    /// <summary>
    /// 仿真配置图 and 图形面板图 of the 仿真 menu make their diagram kinds (OtherDiagramingConst) under the package
    /// picked in their picker; 新建视图 offers both, and each opens with its toolbox.
    /// </summary>
    [AvaloniaFact]
    public async Task The_simulation_configuration_and_ui_diagrams_are_made_offered_and_open_with_their_toolboxes()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("SimDiagrams");
        var offered = new CreateDiagramViewModel { MainData = root }.FilterGroups
            .SelectMany(g => g.ToolBarButtons ?? new List<ToolBarButton>()).Select(b => b.Name).ToList();
        Assert.Contains("仿真配置图", offered);
        Assert.Contains("图形面板图", offered);

        foreach (var (kind, button) in new[] { (OtherDiagramingConst.SimulationConfigDiagram, "仿真配置"), (OtherDiagramingConst.UIDiagram, "按钮") })
        {
            var diagram = DataCreationService.GetService<IDiagramingDataCreation>(kind).CreateNew(root.Id);
            Assert.Equal((kind, root.Id), (diagram.SchemaId, diagram.OwnerId));
            Assert.Equal(typeof(ModelingDesignViewModel), MainViewModel.FormTypeOf(diagram.GetDataType()));
            var vm = new ModelingDesignViewModel();
            vm.InitData(diagram, false);
            new ModelingDesignView { DataContext = vm }.InitUI();
            Assert.Contains(button, vm.ToolBarGroups.SelectMany(g => g.ToolBarButtonExts).Select(b => b.Btn.Name));
        }
    }

    /// <summary>
    /// A transition's trigger whose event is set in the property grid (the grid hands the change to the property
    /// triggers) is listed in the 事件 panel once 编译 has run, under its signal's name.
    /// </summary>
    [AvaloniaFact]
    public async Task The_event_panel_lists_the_signal_of_a_transitions_trigger_after_compiling()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("EventPanel");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        var machine = ValidationRunTests.Create("StateMachine", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        ValidationRunTests.SetProperty(initial, "kind", "initial");
        var idle = ValidationRunTests.Create("State", region.Id);
        var busy = ValidationRunTests.Create("State", region.Id);
        var signal = ValidationRunTests.Create("Signal", root.Id);
        var signalEvent = ValidationRunTests.Create("SignalEvent", root.Id);
        ValidationRunTests.SetProperty(signalEvent, "signal", signal.Id);
        var transitions = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId());
        transitions.CreateNew(region.Id, initial.Id, idle.Id);
        var start = transitions.CreateNew(region.Id, idle.Id, busy.Id);
        var trigger = ValidationRunTests.Create("Trigger", start.Id);
        ValidationRunTests.SetProperty(trigger, "event", signalEvent.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(trigger, "event", out var eventProperty));
        GARVELIO.MelveRel.Property.PropertyValueTrigger.PropertyRefreshService.Instance().PropertyValueChanged(trigger, eventProperty, signalEvent.Id);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(machine, true);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        await area.SimulationTool.CompileCommand.Execute();
        Dispatcher.UIThread.RunJobs();

        var panel = (global::MelveRel.Sim.UserControls.ViewModels.UcTriggerViewModel)typeof(SimulationContainerViewModel)
            .GetField("TriggerViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;
        var listed = Assert.Single(panel.Items);
        Assert.Equal((signal.Value, signal.Id), (listed.Name, listed.DataId));
    }

    /// <summary>
    /// 编译仿真 on a constraint block (its creator gives it a constraint with an expression) with parameters width
    /// and height (default values) and area: 编译 and 开始 solve the constraint through the calculation engine, and
    /// area gets its value.
    /// </summary>
    [AvaloniaFact]
    public async Task A_constraint_blocks_calculation_gives_its_value()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("ConstraintArea");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        var block = ValidationRunTests.Create("ConstraintBlock", root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out List<DataItem> owned));
        var constraint = owned.Single(o => o.SchemaId == "Constraint".ToSchemaId());
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(constraint.Id, out List<DataItem> specification));
        ValidationRunTests.SetProperty(specification.Single(), "body", "area = width * height");
        ConstraintParameter(block, "width", "3");
        ConstraintParameter(block, "height", "4");
        var area = ConstraintParameter(block, "area", null);

        main.ShowOperateArea(OperateAreaType.Simulation);
        var simulation = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        simulation.SimulationInstance = new SimInstanceService().GenerateSimInstance(block, true);
        Assert.NotNull(simulation.SimulationInstance);
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(simulation, [simulation.SimulationInstance]);
        await simulation.SimulationTool.CompileCommand.Execute();
        await simulation.SimulationTool.StartPauseCommand.Execute();
        object? value = null;
        for (var i = 0; i < 100 && value == null; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); value = global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, area.Id)?.RuntimeValue; }

        Assert.Equal(12d, Convert.ToDouble(value));
    }
}
