/*
 * Drives simulation jobs through the studio's own view models and panels in a headless Avalonia
 * session. Main builds and initialises a main view model and sets the global status bar, menu and
 * property services. Compile then opens the simulation area, builds a simulation instance for an
 * element, loads it and compiles it. Until runs dispatcher jobs while it polls a condition. Most
 * tests build a model in a new project, record the ids that NotificationEventHub reports as
 * entered, start the run and assert on what was recorded. State is shared through singletons such
 * as GlobalInterfaceController, SimoxController, SingleApp and DataCenter, so Main must run before
 * Compile.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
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
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.ViewModels;
using System.Reactive.Linq;
using Xunit;
using Absent = GARVELIO.MelveRel.App.Tests.SimulationRunTests.Absent;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// Simulation jobs reached from the studio's menus: the 事件 panel's 激活 for a signal without
/// attributes, a trigger made under a transition, a sequence diagram drawn with the mouse, a constraint
/// typed in the property panel, and the two-way merge's target column.
/// </summary>
public class SimulationMenusTests
{
    /// <summary>
    /// Builds a main view model and sets services on the global controller. The menu and property
    /// services become Absent dispatch proxies: a call returns the default of a value return type
    /// and null otherwise, so a bool method gives false and a void or reference method gives null.
    /// </summary>
    internal static MainViewModel Main()
    {
        // Each dock container is the data context of a new dock view; the as cast gives null if
        // that context is not an IDockContainer.
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        GlobalInterfaceController.Instance().MenuViewOperate = System.Reflection.DispatchProxy.Create<IMenuViewOperate, Absent>();
        GlobalInterfaceController.Instance().PropertyOperate = System.Reflection.DispatchProxy.Create<IPropertyOperate, Absent>();
        return main;
    }

    /// <summary>仿真 on the element: the simulation area builds and compiles its run (as SimulationInit does).</summary>
    internal static async Task<SimulationContainerViewModel> Compile(MainViewModel main, DataItem element)
    {
        main.ShowOperateArea(OperateAreaType.Simulation);
        var area = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;
        SimulationDiagramService.Instance.ClearAnimationCache();
        area.SimulationInstance = new SimInstanceService().GenerateSimInstance(element, true);
        // LoadSimulationInstance is non-public, so it is looked up by reflection and invoked with
        // the new instance; a missing method makes the null-forgiven Invoke throw.
        typeof(SimulationContainerViewModel).GetMethod("LoadSimulationInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(area, [area.SimulationInstance]);
        // Awaiting the reactive command's Execute through System.Reactive.Linq waits for the
        // compile to finish before the queued UI jobs are run below.
        await area.SimulationTool.CompileCommand.Execute();
        Dispatcher.UIThread.RunJobs();
        return area;
    }

    /// <summary>
    /// Polls done up to 100 times, running dispatcher jobs and waiting 50 ms between checks, so it
    /// gives up after about 5 seconds without failing; the caller's next assertion then reports the
    /// failure.
    /// </summary>
    internal static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(50); }
    }

    /// <summary>
    /// 转换 > 新建元素 offers 触发器 (the menu reads a relation kind's SuggestedOwnedTypes); the trigger made there on
    /// a signal event whose signal has no attributes moves the state machine when 激活 is clicked in 事件.
    /// </summary>
    [AvaloniaFact]
    public async Task A_trigger_made_under_a_transition_moves_the_state_machine_when_its_signal_without_attributes_is_activated()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("SignalNoAttributes");
        var main = Main();
        var machine = ValidationRunTests.Create("StateMachine", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLStateMachineDiagram).CreateNew(machine.Id, "");
        // The machine's creator gives it one Region child, which Single picks; no region or a
        // second one would make Single throw.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(machine.Id, out List<DataItem> owned));
        var region = owned.Single(o => o.SchemaId == "Region".ToSchemaId());
        var initial = ValidationRunTests.Create("Pseudostate", region.Id);
        var idle = ValidationRunTests.Create("State", region.Id);
        var busy = ValidationRunTests.Create("State", region.Id);
        var signal = ValidationRunTests.Create("Signal", root.Id);
        var signalEvent = ValidationRunTests.Create("SignalEvent", root.Id);
        ValidationRunTests.SetProperty(signalEvent, "signal", signal.Id);
        var transitions = DataCreationService.GetService<IRelationalDataCreation>("Transition".ToSchemaId());
        // The first transition leads from the pseudostate into idle; the second, from idle to
        // busy, is the one that gets the trigger.
        transitions.CreateNew(region.Id, initial.Id, idle.Id);
        var start = transitions.CreateNew(region.Id, idle.Id, busy.Id);
        Assert.True(GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService(out ICustomizationAccess access));
        // Flattens the groups of kinds the customisation offers under a transition's schema and
        // picks the one captioned 触发器; Single fails if the menu offers none or several.
        var offered = access.GetAllCreateElements(start.SchemaId).Values.SelectMany(v => v).Single(c => c.Caption == "触发器");
        // The trigger is made by the offered kind's own creation service, with the transition as
        // owner, rather than by schema name.
        var trigger = DataCreationService.GetService<INonRelationalDataCreation>(offered.Id).CreateNew(start.Id, "", LogicalMark.All);
        ValidationRunTests.SetProperty(trigger, "event", signalEvent.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(trigger, "event", out var eventProperty));
        // Hands the event change to the property triggers, as the property grid does after an
        // edit.
        GARVELIO.MelveRel.Property.PropertyValueTrigger.PropertyRefreshService.Instance().PropertyValueChanged(trigger, eventProperty, signalEvent.Id);

        var area = await Compile(main, machine);
        var states = new List<string>();
        // Records each entered element's message id under a lock; for a state the id is its Id,
        // "@@" and its name, which is how the waits below build it.
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (states) states.Add(e.Message.Id); };
        await area.SimulationTool.StartPauseCommand.Execute();
        await Until(() => states.Contains(idle.Id + "@@" + idle.Value));
        // The 事件 panel's view model is held in the area's non-public TriggerViewModel field and is
        // read by reflection.
        var panel = (global::MelveRel.Sim.UserControls.ViewModels.UcTriggerViewModel)typeof(SimulationContainerViewModel)
            .GetField("TriggerViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(area)!;
        // A bare Button carries the single listed item as its DataContext, as a row's 激活 button
        // would; Assert.Single fails if the compile listed no item or more than one.
        var button = new Button { DataContext = Assert.Single(panel.Items) };
        // BtnAction_Click is non-public, so it is invoked by reflection with the button as sender
        // and a Click routed event.
        typeof(global::MelveRel.Sim.UserControls.ViewModels.UcTriggerViewModel).GetMethod("BtnAction_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(panel, [button, new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)]);
        await Until(() => states.Contains(busy.Id + "@@" + busy.Value));

        // Busy must be the last entry, so no other state was entered after the transition.
        Assert.Equal(busy.Id + "@@" + busy.Value, states.Last());
    }

    /// <summary>
    /// On a sequence diagram of an interaction, two lifelines drawn from the toolbox and a 消息 drawn between them
    /// with the mouse: the message goes under the interaction with its ends on the lifelines, and the run plays it.
    /// </summary>
    [AvaloniaFact]
    public async Task A_message_drawn_with_the_mouse_on_a_sequence_diagram_is_played()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("DrawnSequence");
        // The main view's model tree and property panel, which the diagram tells of what is drawn.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        var interaction = ValidationRunTests.Create("Interaction", root.Id);
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLSequenceDiagram).CreateNew(interaction.Id, "");
        // Constructed only for their constructors; the instances are discarded.
        _ = new ModelValidationViewModel();
        _ = new BottomMenuViewModel();
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        // Draw is given the toolbox caption 生命线 and a callback that creates a shape of the given
        // type t at (150, 100); the first element it returns is kept. The second lifeline is
        // placed 350 to the right.
        var a = DiagramKindsTests.Draw(vm, "生命线", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 100))))[0];
        var b = DiagramKindsTests.Draw(vm, "生命线", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 100))))[0];
        var line = DiagramKindsTests.Connect(vm, "消息", a, b);
        Assert.True(line.TryGetDataItem(out DataItem message));
        // The drawn message must be owned by the interaction, not by either lifeline.
        Assert.Equal(interaction.Id, message.OwnerId);
        // Its sendEvent must name an item that exists in the current work.
        Assert.True(message.TryGetDataProperty("sendEvent", out var sendEvent) && SingleApp.Instance().CurrentWork.TryGetDataItem(sendEvent.Value, out _));

        var main = Main();
        var area = await Compile(main, interaction);
        var steps = new List<string>();
        NotificationEventHub.ExecuteEntry += (_, e) => { lock (steps) steps.Add(e.Message.Id); };
        await area.SimulationTool.StartPauseCommand.Execute();
        await Until(() => steps.Contains(message.Id));

        // Comparing with a one-item array means the message was the only entry reported.
        Assert.Equal(new[] { message.Id }, steps);
    }

    /// <summary>
    /// A constraint block's 约束 focused in the property panel: its 规范 row is the specification editor, where
    /// `area = width * height` is typed; with width 3 and height 4 the run gives area 12.
    /// </summary>
    [AvaloniaFact]
    public async Task A_constraint_typed_in_the_property_panel_is_solved_in_the_run()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("TypedConstraint");
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 }.Show();
        Dispatcher.UIThread.RunJobs();
        // The shown MainView's property panel is read back from the global controller and cast to
        // its concrete view model; any other type there throws.
        var panel = (GARVELIO.MelveRel.Property.ViewModels.PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        var block = ValidationRunTests.Create("ConstraintBlock", root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out List<DataItem> owned));
        var constraint = owned.Single(o => o.SchemaId == "Constraint".ToSchemaId());
        ((IPropertyOperate)panel).ShowProperty(constraint);
        Dispatcher.UIThread.RunJobs();
        // Picks the single row keyed "specification"; Cast throws if any row is not a GridEditor.
        var row = Assert.Single(panel.PropertyTab.DataSource.Cast<GARVELIO.MelveRel.Property.Editors.GridEditor>(), r => r.Key == "specification");
        Assert.IsType<GARVELIO.MelveRel.Property.Editors.SpecificationEditor>(row);
        // Assigning the row's Value is the typed text; nothing else here sets the constraint's
        // body, so the run sees the expression only through this edit.
        row.Value = "area = width * height";
        // Width and height get real defaults 3 and 4, while area has none, so area's run value can
        // only come from solving: 3 × 4 = 12.
        SimulationRunTests.ConstraintParameter(block, "width", "3");
        SimulationRunTests.ConstraintParameter(block, "height", "4");
        var area = SimulationRunTests.ConstraintParameter(block, "area", null);

        // Main() sets the global property service to an Absent proxy, so the panel had to be read
        // from the controller before this call.
        var simulation = await Compile(Main(), block);
        await simulation.SimulationTool.StartPauseCommand.Execute();
        object? value = null;
        // The assignment inside the lambda keeps the last value read from the data center; null
        // means area is not solved yet.
        await Until(() => (value = global::MelveRel.Engine.SchedulingEngine.DC.DataCenter.Instance.GetDataByParameterId(block.Id, area.Id)?.RuntimeValue) != null);

        Assert.Equal(12d, Convert.ToDouble(value));
    }

    /// <summary>
    /// 工程合并 of a saved copy into the open project, two ways (the open project is its own ancestor): the
    /// renamed block shows the open project's name in the 目标工程 column beside the source's.
    /// </summary>
    [AvaloniaFact]
    public async Task A_two_way_merge_shows_the_target_projects_values()
    {
        var opened = new List<Window>();
        // The class handler records every Window opened from here on, so the merge viewer can be
        // found by its DataContext.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await ValidationRunTests.LoadStudioWithNewProject("TwoWayMerge");
        _ = new ModelValidationViewModel();
        GlobalInterfaceController.Instance().BottomMenuOperate = new ValidationRunTests.StatusBar();
        var main = new Window();
        // Finds the one non-public instance field of Application typed IApplicationLifetime;
        // Single throws if there is none or more than one.
        var lifetime = typeof(Application).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Single(f => f.FieldType == typeof(Avalonia.Controls.ApplicationLifetimes.IApplicationLifetime));
        // Installs a desktop lifetime whose MainWindow is the new window; it is set back to null
        // before the assertion.
        lifetime.SetValue(Application.Current!, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        var engine = ValidationRunTests.Create("Block", root.Id);
        // The project is saved before the rename, so the copied file holds the block's old name.
        Assert.True(DataStorageService.Instance().SaveProjectData());
        // The copy is placed beside the project file and named Saved plus the global suffix.
        var saved = Path.Combine(Path.GetDirectoryName(DataStorageService.Instance().ModzipPath)!, "Saved" + Global.Suffix);
        File.Copy(DataStorageService.Instance().ModzipPath, saved);
        var before = engine.Value;
        engine.Value = "Motor";

        // The merge task is discarded, not awaited; the wait below looks for the viewer window
        // instead.
        _ = MergeProjectService.Instance().ProjectMergeAsync(DataStorageService.Instance().ExtractOnlyProjectInstance(saved), SingleApp.Instance().CurrentWork.ProjectMode, false, false);
        await Until(() => opened.Any(w => w.DataContext is GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel));
        // The last opened window is taken as the viewer; the wait only proved that some opened
        // window holds one.
        var viewer = (GARVELIO.MelveRel.UI.ProjectMerge.ViewModels.ProjectMergeViewerViewModel)opened.Last().DataContext!;
        viewer.UcProjectMergeViewModel.ProjectMergeTreeViewModel.FixPositionNode(engine.Id);
        // Single requires exactly one row in the property grid once the tree is positioned on the
        // block.
        var name = Assert.Single(viewer.UcProjectMergeViewModel.ProjectMergePropertyViewModel.DataGridDataSource.Cast<GARVELIO.MelveRel.UI.ProjectMerge.Editor.MergeGridEditor>());
        // Clearing the lifetime before the assertion means a failing assertion still leaves it
        // cleared.
        lifetime.SetValue(Application.Current, null);

        // Ancestor and target both read Motor because the open project is its own ancestor; the
        // source column holds the saved name.
        Assert.Equal(("Motor", before, "Motor"), (name.AncestorRealValue, name.SourceRealValue, name.TargetRealValue));
    }
}
