/*
 * Sets up and runs a simulation session in a docked workspace, and can write run results back into
 * the model. SimulationInit is installed as the diagram service's init callback. It checks whether
 * a run is already active, builds a SimulationInstance, and calls LoadSimulationInstance. That
 * method resets the JobManager and DataCenter singletons, then registers jobs, solvers and signal
 * data for the instance type, walking sub-instances recursively. Compile must succeed before
 * Start: it fills the session, variable and trigger panels from the instance, and Finish clears
 * that panel data again. Output from the variable panel either builds a new InstanceSpecification
 * tree or updates slots of an existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using MelveRel.Engine.CalculateEngine;
using MelveRel.Engine.SequenceEngine;
using MelveRel.Sim.DataService;
using MelveRel.Sim.DataService.GenerateXmi;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.Interfaces.Services;
using MelveRel.Sim.ScriptSolver;
using MelveRel.Sim.UI.AppInterface;
using MelveRel.Sim.UI.Animation;
using MelveRel.Sim.UI.Services;
using MelveRel.Sim.UI.Views;
using MelveRel.Sim.UserControls.Views;
using MelveRel.Sim.UserControls.ViewModels;
using Dock.Model.Avalonia.Core;
using Fuml.Elbenix.Repository.Model;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Sim.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using FormWindowState = Avalonia.Controls.WindowState;
using WindowStartupLocation = Avalonia.Controls.WindowStartupLocation;

namespace MelveRel.Sim.UI.ViewModels;

/// <summary>
/// Implements ISimulationContainer. Init registers it with SimoxController so other services reach
/// it, and the panel view-model fields are swapped out whenever a panel is re-opened from the
/// toolbar.
/// </summary>
public class SimulationContainerViewModel : BaseChildViewModel, ISimulationContainer
{
    /// <summary>
    /// Must be assigned before Init or any panel toggle, because OpenBaseChildForm and CloseForm
    /// dereference it. View templates are registered only when it is an AvaDockContainerViewModel.
    /// </summary>
    public IDockContainer SimTabContainer { set; get; }

    /// <summary>
    /// Panel view models returned by OpenBaseChildForm. Each toolbar toggle reassigns the matching
    /// field, so the handlers below always use the most recently opened panel.
    /// </summary>
    private UcSessionViewModel SessionViewModel;
    private UcConsoleViewModel ConsoleViewModel;
    private UcVariableViewModel VariableViewModel;
    private UcTriggerViewModel TriggerViewModel;
    private UcBreakpointViewModel BreakpointViewModel;
    private UcWatchViewModel WatchViewModel;
    /// <summary>
    /// Init subscribes to the toolbar only when it is non-null. SimulationInit,
    /// CheckSimulationState and ClearSimulationInfo use it without a null check, so it has to be
    /// set before those run.
    /// </summary>
    public UcToolBarViewModel SimulationTool { set; get; }
    /// <summary>
    /// Each key serves as the panel's DataItem Id, which OpenBaseChildForm uses to find an already
    /// open panel of that type, and most of them also serve as the dock group id.
    /// </summary>
    const string ucSessionKey = "ucSessionKey";
    const string ucConsoleKey = "ucConsoleKey";
    const string ucVariableKey = "ucVariableKey";
    const string ucTriggerKey = "ucTriggerKey";
    const string ucBreakpointKey = "ucBreakpointKey";
    const string ucWatchKey = "ucWatchKey";
    /// <summary>
    /// Operation-area data that LoadOperationData fills after a successful compile. The panels
    /// receive these same references, and SimulationStop replaces the fields with fresh empty
    /// collections.
    /// </summary>
    private List<SimulationSession> sessions = new List<SimulationSession>();
    private Dictionary<string, List<SimulationParameter>> parameters = new Dictionary<string, List<SimulationParameter>>();
    private Dictionary<string, List<SimulationEvent>> events = new Dictionary<string, List<SimulationEvent>>();

    /// <summary>
    /// Passed to the variable panel as its TransportChain, next to the parameters dictionary.
    /// </summary>
    private Dictionary<string, List<string>> transport = new Dictionary<string, List<string>>();

    /// <summary>
    /// Created on each sequence-diagram click. Finish closes whichever generator was assigned last.
    /// </summary>
    private ISequenceGenerator _generator;
    private bool _isSync = false;
    /// <summary>
    /// 当前在仿真的实例
    /// </summary>
    public SimulationInstance SimulationInstance = null;
    
    /// <summary>
    /// Installs SimulationInit as the diagram service's init handler. This is a plain assignment,
    /// so the most recently constructed container receives every init request.
    /// </summary>
    public SimulationContainerViewModel()
    {
        SimulationDiagramService.Instance.SimulationInitHandel = SimulationInit;
    }

    /// <summary>
    /// Registers view-to-view-model templates, registers this container with the controller and
    /// animation manager, subscribes to toolbar events, and opens the panels last. Handlers are
    /// added with += and none are removed first, so each extra Init call adds another subscription
    /// to every toolbar event.
    /// </summary>
    public void Init()
    {
        if (SimTabContainer is AvaDockContainerViewModel container)
        {
            container.ViewTemplates.Add(typeof(UcSessionViewModel), typeof(UcSessionView));
            container.ViewTemplates.Add(typeof(UcConsoleViewModel), typeof(UcConsoleView));
            container.ViewTemplates.Add(typeof(UcVariableViewModel), typeof(UcVariableView));
            container.ViewTemplates.Add(typeof(UcTriggerViewModel), typeof(UcTriggerView));
            container.ViewTemplates.Add(typeof(UcBreakpointViewModel), typeof(UcBreakpointView));
            container.ViewTemplates.Add(typeof(UcWatchViewModel), typeof(UcWatchView));
            // Runs after all six ViewTemplates entries are added, so the data templates are built
            // from the complete mapping.
            container.InitDataTemplates();
        }

        SimoxController.Instance().SimulationContainer = this;
        AnimationInstanceManager.Instance.NotifyAllSimulationStart(this);
        // Lets the diagram service clear the panels and end the current run when a new simulation
        // is created.
        SimulationDiagramService.Instance.ClearSimulationInfo = ClearSimulationInfo;
        if (SimulationTool is not null)
        {
            SimulationTool.CompileClickEvent += SimulationTool_CompileClickEvent;
            SimulationTool.StartClickEvent += SimulationTool_StartClickEvent;
            SimulationTool.PauseClickEvent += SimulationTool_PauseClickEvent;
            SimulationTool.ResumeClickEvent += SimulationTool_ResumeClickEvent;
            SimulationTool.StepClickEvent += SimulationTool_StepClickEvent;
            SimulationTool.StepSkipClickEvent += SimulationTool_StepSkipClickEvent;
            SimulationTool.FinishClickEvent += SimulationTool_FinishClickEvent;
            SimulationTool.RefreshClickEvent += SimulationTool_RefreshClickEvent;
            SimulationTool.SeqDiagramClickEvent += SimulationTool_SeqDiagramClickEvent;
            SimulationTool.TriggersWindowsEvent += SimulationToolTriggersWindowsEvent;
            SimulationTool.BreakpointWindowsEvent += SimulationTool_BreakpointWindowsEvent;
            SimulationTool.WatchClickEvent += ToolBar_WatchClickEvent;
            SimulationTool.VarsWindowsEvent += SimulationTool_VarsWindowsEvent;
            SimulationTool.SessionWindowsEvent += SimulationTool_SessionWindowsEvent;
            SimulationTool.ConsoleWindowsEvent += SimulationToolConsoleWindowsEvent;
            SimulationTool.SpeedChangedEvent += SimulationTool_SpeedChangedEvent;
            SimulationTool.AutoOpenDgmsEvent += SimulationTool_AutoOpenDgmsEvent;
        }
        // Opened after the toolbar wiring, so the panels exist before any toolbar visibility event
        // can close or refresh them.
        LoadOperationViews();
    }
    /// <summary>
    /// Keeps only the Id and caption. The readOnly flag is not used by this container.
    /// </summary>
    public override void InitData(DataItem dataItem, bool readOnly)
    {
        ID = dataItem.Id;
        Caption = dataItem.Value;
    }

    /// <summary>
    /// Closing the container also closes the shared property window in the main view.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.PropertyWindow);
    }
    /// <summary>
    /// 加载操作面板（运行-->会话、 控制台、琪异、变量）
    /// </summary>
    private void LoadOperationViews()
    {
        // Session, console and variable panels open through helpers that also register them with
        // the controller or wire events. Trigger, breakpoint and watch are opened directly.
        LoadSessionView();
        LoadConsoleView();
        LoadVariableView();
        TriggerViewModel = OpenBaseChildForm<UcTriggerViewModel>(new DataItem() { Id = ucTriggerKey, Value = "事件" }, ucTriggerKey);
        BreakpointViewModel = OpenBaseChildForm<UcBreakpointViewModel>(new DataItem() { Id = ucBreakpointKey, Value = "断点" }, ucTriggerKey);
        WatchViewModel = OpenBaseChildForm<UcWatchViewModel>(new DataItem() { Id = ucWatchKey, Value = "监视" }, ucTriggerKey);
    }

    /// <summary>
    ///  加载会话操作面板
    /// </summary>
    private void LoadSessionView()
    {
        // Opened with an empty group id. SessionOperate is set even when the result is null, and
        // the events are attached only to a non-null panel.
        SessionViewModel = OpenBaseChildForm<UcSessionViewModel>(new DataItem() { Id = ucSessionKey, Value = "会话" }, "");
        SimoxController.Instance().SessionOperate = SessionViewModel;
        if (SessionViewModel is not null)
        {
            // Selection changes re-initialise the variable and trigger panels, and a double click
            // opens the session's diagram.
            SessionViewModel.SelectNodeChanged += SessionOperate_SelectNodeChanged;
            SessionViewModel.NodeDoubleClick += SessionControl_NodeDoubleClick;
        }
    }

    /// <summary>
    ///  加载控制台操作面板
    /// </summary>
    private void LoadConsoleView()
    {
        // Consumers elsewhere write through SimoxController.Instance().ConsoleService?, so console
        // output is dropped quietly while no console panel is registered.
        ConsoleViewModel = OpenBaseChildForm<UcConsoleViewModel>(new DataItem() { Id = ucConsoleKey, Value = "控制台" }, ucConsoleKey);
        SimoxController.Instance().ConsoleService = ConsoleViewModel;
    }

    /// <summary>
    ///  加载变量操作面板
    /// </summary>
    /// 
    private void LoadVariableView()
    {
        VariableViewModel = OpenBaseChildForm<UcVariableViewModel>(new DataItem() { Id = ucVariableKey, Value = "变量" }, ucVariableKey);
        if (VariableViewModel is not null)
        {
            // Removing before adding leaves exactly one subscription when OpenBaseChildForm
            // returns the panel that is already open on a later toggle.
            VariableViewModel.OutputInstanceEvent -= OutputInstanceEvent;
            VariableViewModel.OutputInstanceEvent += OutputInstanceEvent;
        }
    }

    /// <summary>
    /// Looks for an open panel of type T whose ID equals dataItem.Id. If one exists, it is re-shown
    /// with an empty group. Otherwise a new panel is created, initialised with the read-only flag
    /// for that Id, and shown in gourpId. If the container creates nothing, the result is null (or
    /// default), and callers must check for that.
    /// </summary>
    private T OpenBaseChildForm<T>(DataItem dataItem, string gourpId) where T : IBaseChildItem
    {
        // The lookup is by type first and then by ID, so two panels of the same type with
        // different Ids are kept apart.
        var childItem = SimTabContainer.FindAllBaseChildForm(typeof(T));
        var child = (T)childItem.Find(o => o.ID == dataItem.Id);
        if (child == null)
        {
            child = (T)SimTabContainer.CreateNew(typeof(T));
            if (child is not null)
            {
                child.InitData(dataItem,
                    DataReadOnlyService.IsReadOnlyBy(dataItem.Id)); //为 编辑器 实现IBaseFrom接口 赋初值
                child.ShowMe(gourpId, true);
            }
        }
        else
        {
            child.ShowMe("", true);
        }

        return child;
    }

    /// <summary>
    /// First clears the animation cache and asks CheckSimulationState whether to go on; a false
    /// answer ends the call with nothing else done. The instance is generated inside a loading
    /// overlay. With autoStart set, it compiles at once and starts the run if compiling succeeds;
    /// otherwise compiling is left to the user. Errors are logged and echoed to the console, and
    /// finally closes the progress overlay in every case.
    /// </summary>
    public async Task SimulationInit(DataItem dataItem, DataItem specifiedBehavior)
    {
        try
        {
            SimulationDiagramService.Instance.ClearAnimationCache();
            var result = await CheckSimulationState();
            if (result)
            {
                // Set inside the loading lambda and read after the await. For example, autoStart
                // "True" parses to true, which disables manual compile and triggers the automatic
                // compile below; "yes" fails to parse, which leaves false and re-enables manual
                // compile.
                var autostart = false;
                SimulationUiOperateService.Instance.Dispose();
                await ProgressService.Instance().RunWithLoadingAsync("初始化仿真数据", () =>
                {
                    // Event triggers are paused while the model is read and the jobs are
                    // registered, and resumed once generation finishes normally.
                    SingleApp.PauseEventTrigger();
                    SimInstanceService simInstanceService = new SimInstanceService();
                    SimulationInstance = simInstanceService.GenerateSimInstance(dataItem, true, specifiedBehavior);
                    if (SimulationInstance is not null)
                    {
                        if (SimulationInstance.SimConfigItems.TryGetValue("autoStart", out var autostartValue))
                        {
                            if (bool.TryParse(autostartValue, out autostart) && autostart)
                            {
                                SimulationTool.CanCompile = false;
                            }
                        }

                        // Reached only for a non-null instance. When generation returns null, no
                        // jobs are registered, yet CanCompile is still set to true below unless
                        // autostart was set.
                        LoadSimulationInstance(SimulationInstance);
                    }

                    SingleApp.ContinueEventTrigger();
                    return Task.CompletedTask;
                });
                if (autostart)
                {
                    // Reuses the toolbar compile handler, so the same console messages, panel
                    // loading and CompileSucceedAction follow an automatic start.
                    var compileResult = await SimulationTool_CompileClickEvent();
                    if (compileResult)
                    {
                        SimulationTool.StartPauseCommand.Execute().Subscribe();
                    }
                }
                else
                {
                    // Re-enables compiling, which CheckSimulationState later reads as meaning no
                    // run is in progress.
                    SimulationTool.CanCompile = true;
                }
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "生成仿真实例异常");
            SimoxController.Instance().ConsoleService
                ?.WriteLine("生成仿真实例异常:" + e.Message, MsgType.Error);
        }
        finally
        {
            // Runs even when CheckSimulationState declined or an exception was caught, so the
            // overlay never stays open.
            ProgressService.Instance().Close();
        }

    }

    #region 加载仿真实例



    /// <summary>
    ///  加载仿真实例
    /// </summary>
    private void LoadSimulationInstance(SimulationInstance simulationInstance)
    {
        // Order matters. Jobs and stored data from the previous instance are discarded first, then
        // the job manager is re-initialised with a solver factory. The context mapping and
        // SimConvertService are set before any per-instance initialisation, because the
        // conversions and data entries made there depend on them.
        JobManager.Dispose();
        DataCenter.Instance.Clear();
        JobManager.Initialize(new SolverFactory());
        DataCenter.Instance.SetContextMapping(simulationInstance.ContextMapping);
        SimConvertService.Instance().SetSimInstance(simulationInstance);
        if (simulationInstance.Type == ExecutionType.AggregationSimulation)
        {
            // Each aggregated sub-instance is initialised as a root of its own, so each gets its
            // own element id as insKey, and the field ends up holding the last one.
            foreach (var sub in simulationInstance.SubInstances) InitSingleInstance(sub);
        }
        else if (simulationInstance.Type == ExecutionType.SimulationConfigSimulation)
        {
            // Configuration runs set global time and scheduler options and initialise only their
            // execution target.
            InitSimConfigInstance(simulationInstance);
        }
        else
        {
            InitSingleInstance(simulationInstance);
        }
        // Fuml files are generated after the jobs are registered, and every instance type reaches
        // this call.
        GenerateFumlFile(simulationInstance);
    }

    #region

    /// <summary>
    /// Sets the shared insKey to the element id. It then registers the job, solvers and data for
    /// the instance type. For every type it recurses into sub-instances under the same key. Data
    /// entries use sceneId "ContextId_ElementId"; for example, context "C1" and element "B7" give
    /// sceneId "C1_B7" and InstanceId "B7". Types not listed here, such as constraint instances,
    /// only have their sub-instances loaded.
    /// </summary>
    private void InitSingleInstance(SimulationInstance simInstance)
    {
        // Public field that nested jobs and DataCenter entries share as their instance key.
        // LoadSubInstances receives it as a parameter, so the whole tree is stored under the root
        // id.
        insKey = simInstance.Element.Id;
        if (simInstance.Type == ExecutionType.StateMachineSimulation)
        {
            // A top-level state machine has no owning behaviour, so an empty string is passed as
            // the behaviour context.
            JobManager.AddJob(new StateSimulationExecutionJob
            {
                ExecuteContext = SimConvertService.Instance()
                    .ConvertToExecuteContext(simInstance, insKey, ""),
                ContextData = simInstance.MapSetModel
            });
            // Solution parameters go to DataCenter and script solvers to the calculation engine,
            // both keyed by insKey. Signal data for the instance's triggers follows.
            AddSolverForInstances(simInstance.SolutionModels, simInstance.Element.Id, simInstance.Context.Id, insKey);
            AddSignalParameters(simInstance.Triggers, insKey);
        }
        else if (simInstance.Type == ExecutionType.ActivitySimulation)
        {

            JobManager.AddJob(new ActivitySimulationExecutionJob(insKey)
            {
                ExecuteContext = SimConvertService.Instance()
                    .ConvertToExecuteContext(simInstance, insKey, ""),
                ContextData = simInstance.MapSetModel
            });

            AddSolverForInstances(simInstance.SolutionModels, simInstance.Element.Id, simInstance.Context.Id, insKey);
            AddSignalParameters(simInstance.Triggers, insKey);
        }
        else if (simInstance.Type == ExecutionType.InteractionSimulation)
        {
            // Interaction jobs derive their context data from the element itself through
            // InteractionGenerateService; no solvers or signals are registered for them.
            JobManager.AddJob(new SequenceExecuteEngine()
            {
                ExecuteContext = SimConvertService.Instance()
                    .ConvertToExecuteContext(simInstance, insKey, ""),
                ContextData = new InteractionGenerateService().Generate(simInstance.Element)
            });
        }
        else if (simInstance.Type == ExecutionType.ParameterSimulation)
        {
            // The parameter engine receives its solvers from GetSolverAndAddDataList, which is
            // given the same "ContextId_ElementId" scene key used elsewhere.
            JobManager.AddJob(new ParameterExecutionEngine
            {
                ExecuteContext = SimConvertService.Instance()
                    .ConvertToExecuteContext(simInstance, insKey, ""),
                Key = simInstance.Element.Id,
                ContextData = simInstance.SolutionModels,
                Solvers = SimConvertService.Instance().GetSolverAndAddDataList(simInstance.SolutionModels,
                    simInstance.Context.Id + "_" + simInstance.Element.Id, insKey)
            });
        }
        else if (simInstance.Type == ExecutionType.BlockSimulation)
        {
            // Block instances get no job. Only each parameter of each solution model is stored in
            // DataCenter, so other jobs can read it.
            foreach (var solution in simInstance.SolutionModels)
            {
                foreach (var p in solution.Parameters)
                    DataCenter.Instance.AddData(new DataCenterModel()
                    {
                        InstanceId = insKey,
                        sceneId = simInstance.Context.Id + "_" + simInstance.Element.Id,
                        Parameter = SimConvertService.Instance().ConvertTo(p, "")
                    });
            }
        }
        else if (simInstance.Type == ExecutionType.ComponentSimulation)
        {
            // Component instances are handled like blocks: data entries only, no job.
            if (simInstance.SolutionModels.Any())
            {
                foreach (var solution in simInstance.SolutionModels)
                {
                    foreach (var p in solution.Parameters)
                        DataCenter.Instance.AddData(new DataCenterModel()
                        {
                            InstanceId = insKey,
                            sceneId = simInstance.Context.Id + "_" + simInstance.Element.Id,
                            Parameter = SimConvertService.Instance().ConvertTo(p, "")
                        });
                }
            }
        }

        // Runs for every type, including block and component, so behaviours nested under
        // structural elements still get jobs.
        LoadSubInstances(simInstance.SubInstances, simInstance, insKey);
    }

    /// <summary>
    /// Recursive walk that registers jobs for nested behaviours. Each job is keyed by the
    /// sub-instance's own element id, but its execute context uses the root insKey plus the owner's
    /// behaviour id from GetBehaviorSimInstance. Constraint sub-instances only add solvers.
    /// Parameter sub-instances pass an empty behaviour context.
    /// </summary>
    private void LoadSubInstances(List<SimulationInstance> subInstances, SimulationInstance ownerInstance,
        string insKey)
    {
        foreach (var subInstance in subInstances)
        {
            if (subInstance.Type == ExecutionType.ActivitySimulation)
            {
                JobManager.AddJob(new ActivitySimulationExecutionJob(subInstance.Element.Id)
                {
                    ExecuteContext = SimConvertService.Instance()
                        .ConvertToExecuteContext(subInstance, insKey,
                            GetBehaviorSimInstance(ownerInstance)),
                    ContextData = subInstance.MapSetModel
                });
                AddSolverForInstances(subInstance.SolutionModels, subInstance.Element.Id, subInstance.Context.Id,
                    insKey);
                AddSignalParameters(subInstance.Triggers, insKey);
            }
            else if (subInstance.Type == ExecutionType.StateMachineSimulation)
            {
                JobManager.AddJob(new StateSimulationExecutionJob()
                {
                    ExecuteContext = SimConvertService.Instance()
                        .ConvertToExecuteContext(subInstance, insKey,
                            GetBehaviorSimInstance(ownerInstance)),
                    ContextData = subInstance.MapSetModel
                });
                AddSolverForInstances(subInstance.SolutionModels, subInstance.Element.Id, subInstance.Context.Id,
                    insKey);
                AddSignalParameters(subInstance.Triggers, insKey);
            }
            else if (subInstance.Type == ExecutionType.InteractionSimulation)
            {
                JobManager.AddJob(new SequenceExecuteEngine()
                {
                    ExecuteContext = SimConvertService.Instance()
                        .ConvertToExecuteContext(subInstance, insKey,
                            GetBehaviorSimInstance(ownerInstance)),
                    ContextData = new InteractionGenerateService().Generate(subInstance.Element)
                });
            }
            else if (subInstance.Type == ExecutionType.ConstraintSimulation)
            {
                AddSolverForInstances(subInstance.SolutionModels, subInstance.Element.Id, subInstance.Context.Id,
                    insKey);
            }
            else if (subInstance.Type == ExecutionType.ParameterSimulation)
            {
                JobManager.AddJob(new ParameterExecutionEngine
                {
                    ExecuteContext = SimConvertService.Instance()
                        .ConvertToExecuteContext(subInstance, insKey, ""),
                    Key = subInstance.Element.Id,
                    ContextData = subInstance.SolutionModels,
                    Solvers = SimConvertService.Instance().GetSolverAndAddDataList(subInstance.SolutionModels,
                        subInstance.Context.Id + "_" + subInstance.Element.Id, insKey)
                });
            }

            // Recurses with the current sub-instance as the owner, so a behaviour nested inside
            // another behaviour receives that behaviour's id as its context.
            if (subInstance.SubInstances.Count > 0)
                LoadSubInstances(subInstance.SubInstances, subInstance, insKey);
        }
    }

    /// <summary>
    /// Turns string config entries into global scheduler and time settings; entries that are
    /// missing or fail to parse leave the previous setting untouched. Only the sub-instance named
    /// by executionTarget is initialised. Its sibling UI instances open frame or chart windows.
    /// Without a resolvable target, no jobs are registered.
    /// </summary>
    private void InitSimConfigInstance(SimulationInstance simInstance)
    {
        if (simInstance.SimConfigItems.TryGetValue("silent", out var silentValue))
        {
            if (bool.TryParse(silentValue, out var silentResult)) SchedulingMQ.Slient = silentResult;
        }

        if (simInstance.SimConfigItems.TryGetValue("durationSimulationMode", out var modeValue))
            SchedulingMQ.DurationMode = modeValue;

        if (simInstance.SimConfigItems.TryGetValue("fireValueChangeEvent", out var fireValueValue))
        {
            if (bool.TryParse(fireValueValue, out var fireValueResult)) SchedulingMQ.FireValueChangeEvent = fireValueResult;
        }

        // For example, "3" sets three runs; "3.5" fails int parsing, and the earlier value stays.
        if (simInstance.SimConfigItems.TryGetValue("numberOfRuns", out var numberValue))
        {
            if (int.TryParse(numberValue, out var numberResult))
            {
                JobManager.NumberOfRuns = numberResult;
            }
        }

        if (simInstance.SimConfigItems.TryGetValue("timeUnit", out var unitValue))
        {
            // The comparison is case-sensitive, and any other value selects TimeUnit.None; for
            // example, "Second" ends up as None.
            if (unitValue == "second")
                SimulationTime.SetTimeUnit(TimeUnit.Second);
            else if (unitValue == "minute")
                SimulationTime.SetTimeUnit(TimeUnit.Minute);
            else if (unitValue == "hour")
                SimulationTime.SetTimeUnit(TimeUnit.Hour);
            else SimulationTime.SetTimeUnit(TimeUnit.None);
        }

        if (simInstance.SimConfigItems.TryGetValue("clockRatio", out var ratioValue))
        {
            if (int.TryParse(ratioValue, out var ratioResult)) SimulationTime.SetClockRatio(ratioResult);
        }

        if (simInstance.SimConfigItems.TryGetValue("startTime", out var startValue))
        {
            if (int.TryParse(startValue, out var startResult)) SimulationTime.SetStartTime(startResult);
        }

        if (simInstance.SimConfigItems.TryGetValue("endTime", out var endValue))
        {
            if (int.TryParse(endValue, out var endResult)) SimulationTime.SetEndTime(endResult);
        }

        if (simInstance.SimConfigItems.TryGetValue("stepSize", out var sizeValue))
        {
            if (double.TryParse(sizeValue, out var sizeResult)) SimulationTime.SetStepSize(sizeResult);
        }

        if (simInstance.SimConfigItems.TryGetValue("stepDelay", out var delayValue))
        {
            if (double.TryParse(delayValue, out var delayResult)) SimulationTime.SetStepDelay(delayResult);
        }

        // The executionTarget property holds the element id of one of the config's sub-instances.
        if (simInstance.Element.TryGetDataProperty("executionTarget", out var targetProperty))
        {
            var targetInstance =
                simInstance.SubInstances.Find(o => o.Element.Id == targetProperty.Value);
            if (targetInstance != null)
            {
                InitSingleInstance(targetInstance);
                // The time variable is the target id and the timeValue entry joined by "@"; for
                // example, target "T1" with timeValue "t" gives "T1@t".
                if (simInstance.SimConfigItems.TryGetValue("timeValue", out var timeValue))
                    SimulationTime.SetTimeVariable(targetInstance.Element.Id + "@" + timeValue);
                // Window creation is queued with Dispatcher.UIThread.Post, so the windows appear
                // only after this method has returned and the UI thread processes the queue.
                var uiInstances = simInstance.SubInstances.FindAll(o => o.Type == ExecutionType.SimulationUi);
                foreach (var uiInstance in uiInstances)
                {
                    // Frame elements get a topmost SimulationUi window, titled from the "title"
                    // property or else the element's value. Its data context is keyed to the
                    // target and subscribed to SimulationUiOperateService, so Build, Start, Pause
                    // and Stop broadcasts reach it.
                    if (uiInstance.Element.SchemaId.IsGeneralizationFrom("Frame".ToSchemaId()))
                    {
                        Dispatcher.UIThread.Post(() =>
                        {
                            SimulationUi simulationUi = new SimulationUi
                            {
                                Topmost = true,
                                Title = uiInstance.Element.TryGetDataProperty("title", out var title)
                                    ? title.Value
                                    : uiInstance.Element.Value,
                                ShowInTaskbar = false
                            };
                            simulationUi.Init(uiInstance.Element, targetInstance.Element.Id, this);
                            var operate = (ISimulationUiOperate)simulationUi.DataContext;
                            operate.Key = targetInstance.Element.Id;
                            SimulationUiOperateService.Instance.AddSubscriber(operate);
                            simulationUi.Show();
                        });
                    }
                    else if (uiInstance.Element.SchemaId.IsGeneralizationFrom("Histogram".ToSchemaId()))
                    {
                    }
                    else if (uiInstance.Element.SchemaId.IsGeneralizationFrom("TimeSeriesChart".ToSchemaId()))
                    {
                        // Time-series charts are shown in an 850×350 topmost window centred on its
                        // owner. The chart's view model is subscribed to the UI operate service
                        // only when it exists.
                        Dispatcher.UIThread.Post(() =>
                        {
                            var key = targetInstance.Element.Id;
                            var chartView = new TimeSeriesChart(uiInstance.Element, key);
                            var grid = new Grid();
                            grid.Children.Add(chartView);
                            var win = new Window
                            {
                                Title = targetInstance.Element.Value,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                ShowInTaskbar = false,
                                Topmost = true,
                                Width = 850,
                                Height = 350,
                                Content = grid
                            };
                            // Closing is cancelled and the window is hidden instead, so the Window
                            // object lives on and stays referenced through the view model's
                            // OwnerWindow.
                            win.Closing += (_, e) =>
                            {
                                win.Hide();
                                e.Cancel = true;
                            };
                            var viewModel = chartView.TimeSeriesChartViewModel;
                            if (viewModel != null) // 新增事件订阅
                            {
                                viewModel.OwnerWindow = win;
                                SimulationUiOperateService.Instance.AddSubscriber(viewModel);
                            }
                        });
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Clears the Fuml service first. An activity root gets its own file. For every type, activity
    /// files for the sub-instances are then generated recursively. Failures are rethrown with the
    /// same message and the original as inner exception, so SimulationInit's handler reports them.
    /// </summary>
    private void GenerateFumlFile(SimulationInstance simInstance)
    {
        try
        {
            FumlXmiService.Instance.Dispose();
            if (simInstance.Type == ExecutionType.ActivitySimulation)
            {
                FumlXmiService.Instance.GenerateFumlFile(simInstance.Element, false);
                GenerateFumlModel(simInstance, false);
            }
            else
            {
                GenerateFumlModel(simInstance, false);
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message, e);
        }
    }

    /// <summary>
    /// Depth-first walk that generates a file for every activity sub-instance. The withContext flag
    /// applies only to the first activity met at a given level and is then set to false. Every call
    /// in this file passes false, so all files here are generated without context.
    /// </summary>
    private void GenerateFumlModel(SimulationInstance instance, bool withContext = true)
    {
        try
        {
            // A leaf instance has no sub-instances and ends the recursion.
            if (!instance.SubInstances.Any()) return;
            foreach (var subInstance in instance.SubInstances)
            {
                if (subInstance.Type == ExecutionType.ActivitySimulation)
                {
                   FumlXmiService.Instance.GenerateFumlFile(subInstance.Element, withContext);
                   withContext = false;
                    GenerateFumlModel(subInstance, false);
                }
                else
                {
                    GenerateFumlModel(subInstance, false);
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message, e);
        }
    }

    /// <summary>
    /// Returns the owner's element id only when the owner is a state machine, activity or
    /// interaction; a block owner, for example, yields an empty string.
    /// </summary>
    private string GetBehaviorSimInstance(SimulationInstance simulation)
    {
        if (simulation.Type == ExecutionType.StateMachineSimulation ||
            simulation.Type == ExecutionType.ActivitySimulation ||
            simulation.Type == ExecutionType.InteractionSimulation) return simulation.Element.Id;

        return string.Empty;
    }

    /// <summary>
    /// Stores every parameter of every solution model in DataCenter under insKey and scene
    /// "contextKey_classifierId"; note that contextKey comes first. Each model with a non-blank
    /// script also becomes a CalculationModel registered as a solver. A null or empty list does
    /// nothing.
    /// </summary>
    private void AddSolverForInstances(List<SolutionModel> scriptSolvers, string classifierId, string contextKey,
        string insKey)
    {
        if (scriptSolvers is null || scriptSolvers.Count <= 0) return;
        foreach (var model in scriptSolvers)
        {
            foreach (var p in model.Parameters)
                DataCenter.Instance.AddData(new DataCenterModel()
                {
                    InstanceId = insKey,
                    sceneId = contextKey + "_" + classifierId,
                    Parameter = SimConvertService.Instance().ConvertTo(p, "")
                });
            // Models without a script contribute data only. Their parameters have already been
            // stored above.
            if (string.IsNullOrWhiteSpace(model.ScriptExpress)) continue;
            // Collects the script, its language and tokens, and the DataIds of the model's
            // parameters as the list of inputs the solver works on.
            CalculationModel scriptModel = new CalculationModel
            {
                InstanceKey = insKey,
                ContextKey = contextKey,
                Key = model.Key,
                Language = model.Language,
                Script = model.ScriptExpress,
                ScriptType = (int)model.ExpressType,
                ScriptTokens = model.ScriptTokens,
                ParaIdList = model.Parameters.Select(s => s.DataId).ToList()
            };
            // Pin parameters become input values, and each connection line becomes a
            // source-to-target assignment that carries both scopes.
            foreach (var item in model.PinParameters)
                scriptModel.InputPinParameters.Add(SimConvertService.Instance().ConvertTo(item, ""));
            foreach (var item in model.ConnectionLines)
                scriptModel.AssignmentChain.Add(new AssignmentModel()
                {
                    SourceId = item.SourceParameter.DataId,
                    SourceScope = item.SourceParameter.ActionScope,
                    TargetId = item.TargetParameter.DataId,
                    TargetScope = item.TargetParameter.ActionScope
                });

            // The solver joins the calculation engine owned by JobManager, which JobManager.Build
            // processes at compile time.
            JobManager.Calculation.AddSolver(JobManager.Calculation.CreateSolver(scriptModel));
        }
    }

    /// <summary>
    /// Resolves each trigger id in the current work, skipping ids that do not resolve. It builds
    /// SignalData from the trigger and its Property-derived children, and stores the result under
    /// insKey. SignalParameters stays unset when no child qualifies.
    /// </summary>
    private void AddSignalParameters(List<string> triggers, string insKey)
    {
        if (triggers.Count == 0) return;
        foreach (var trigger in triggers)
        {
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(trigger, out var dataItem))
                continue;
            var signalData = new SignalData
            {
                SignalId = dataItem.Id,
                SignalName = dataItem.Value
            };
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(trigger, out var parameters))
            {
                List<SignalParameter> signalParameters = new List<SignalParameter>();
                foreach (var parameter in parameters)
                    if (parameter.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                        signalParameters.Add(ConvertToSignalParameter(parameter));
                if (signalParameters.Count > 0) signalData.SignalParameters = signalParameters;
            }

            DataCenter.Instance.AddData(insKey, signalData);
        }
    }

    /// <summary>
    /// The type comes from the item referenced by "type". A "type" property that does not resolve
    /// leaves Type at its default. A missing "type" property gives "Real". The initial value is the
    /// display value of defaultValue when one can be read.
    /// </summary>
    private SignalParameter ConvertToSignalParameter(DataItem data)
    {
        SignalParameter p = new SignalParameter()
        {
            Id = data.Id,
            Name = data.Value
        };
        if (data.TryGetDataProperty("type", out var type))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out DataItem typeItem))
                p.Type = typeItem.Value;
        }
        else
        {
            p.Type = "Real";
        }

        if (data.TryGetDisplayValueOfValueSpecification("defaultValue", out string value,
                out ValueCategory _))
            p.InitialValue = value;

        return p;
    }

    #endregion

    #region 操作运行面板数据

    /// <summary>
    /// Public field holding the element id of the instance most recently passed to
    /// InitSingleInstance.
    /// </summary>
    public string insKey;//当前内存中精简仿真实例的key


    /// <summary>
    ///  运行状态下 加载运行面板数据
    /// </summary>
    /// <param name="sessionViewModel"></param>
    /// <param name="variableViewModel"></param>
    public void LoadOperationData(UcSessionViewModel sessionViewModel, UcVariableViewModel variableViewModel, UcTriggerViewModel triggerViewModel)
    {
        // Converts the current SimulationInstance into sessions, parameters, events and transport
        // chains, and replaces the four fields with the results. The same references go to the
        // trigger and variable panels. The session panel is then filled and its first session
        // focused, following the existing comment's note on selection.
        SimInstanceConvert convert = new SimInstanceConvert();
        convert.GenerateOperationAreaData(SimulationInstance);
        convert.TryGetResult(out this.sessions, out this.parameters, out this.events, out this.transport);

        if (triggerViewModel is not null)
            triggerViewModel.EventDic = this.events;

        if (variableViewModel is not null)
        {
            variableViewModel.TransportChain = this.transport;
            variableViewModel.PropertyDic = this.parameters;
        }

        //会话对象加载数据、选中 顶级会话
        if (sessionViewModel is not null)
        {
            sessionViewModel.InitData(this.sessions);
            sessionViewModel.SetFocusedSession(sessions.First()
                .DataId); // 默认选中 html 树的第一节点,  设置该属性 会自动触发 OperateAreaControl.SelectedSessionChanged 事件
        }
    }

    #endregion

    #region 实例的刷新同步
    /// <summary>
    /// Rebuilds the instance from the current element without restarting the UI. It deletes the
    /// per-token temporary files and clears the in-memory repository, DataCenter and jobs, then
    /// re-registers everything per type. Unlike LoadSimulationInstance, it does not regenerate Fuml
    /// files or reload the panels. It returns early when there is no current instance or element.
    /// </summary>
    public void RefreshSimulationInstance()
    {
        var simService = new SimInstanceService();
        if (SimulationInstance?.Element == null) return;
        var simInstance = simService.GenerateSimInstance(SimulationInstance?.Element, true);
        // Temporary files live under LocalConfigPath/Simulation/Files/CurrentToken and are deleted
        // recursively, contents included.
        var tempPath = Path.Combine(Global.LocalConfigPath, "Simulation", "Files", Global.CurrentToken);
        if (Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
        _isSync = true;
        InMemoryRepositoryManage.Clear();
        DataCenter.Instance.Clear();
        JobManager.Clear();
        DataCenter.Instance.SetContextMapping(simInstance.ContextMapping);
        SimConvertService.Instance().SetSimInstance(simInstance);
        // Replaced only after the stores are reset, so a later compile and LoadOperationData work
        // from the rebuilt instance.
        SimulationInstance = simInstance;
        if (simInstance.Type == ExecutionType.AggregationSimulation)
        {
            foreach (var sub in simInstance.SubInstances) InitSingleInstance(sub);
        }
        else if (simInstance.Type == ExecutionType.SimulationConfigSimulation)
        {
            InitSimConfigInstance(simInstance);
        }
        else
        {
            InitSingleInstance(simInstance);
        }
    }

    #endregion

    #region 控件事件

    #region 仿真工具栏事件

    /// <summary>
    /// 编译
    /// </summary>
    private async Task<bool> SimulationTool_CompileClickEvent()
    {
        //添加编译任务
        SimulationTime.Reset();
        // Compiling resets simulation time, builds the UI subscribers and animation view, then
        // runs JobManager.Build on the thread pool. On success it initialises external functions,
        // loads the panels, raises CompileSucceedAction and returns true. A failed build or an
        // exception is written to the console and gives false. SimulationInit's automatic start
        // uses the same handler.
        SimoxController.Instance().ConsoleService?.WriteLine($"开始编译...", MsgType.Warning);
        try
        {
            SimulationUiOperateService.Instance.Build();
            SimulationDiagramService.Instance.InitAnimationView();
            var buildResult =
                await Task.Run(JobManager.Build);
            if (buildResult)
            {
                ExternalFunctionProvider.Instance.Init();
                SimoxController.Instance().ConsoleService?.WriteLine($"编译成功", MsgType.Warning);
                LoadOperationData(SessionViewModel, VariableViewModel, TriggerViewModel);
                CompileSucceed();
                return true;
            }
            else
            {
                SimoxController.Instance().ConsoleService?.WriteLine($"编译失败:", MsgType.Error);
            }
        }
        catch (Exception e)
        {
            SimoxController.Instance().ConsoleService?.WriteLine($"编译失败:" + e.Message, MsgType.Error);
        }

        return false;
    }

    /// <summary>
    /// 开始仿真
    /// </summary>
    private void SimulationTool_StartClickEvent()
    {
        // When called off the UI thread, it posts itself back onto the UI thread and returns. On
        // the UI thread it starts the UI subscribers before the jobs run.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(SimulationTool_StartClickEvent);
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine($"开始仿真", MsgType.Warning);
            SimulationUiOperateService.Instance.Start();
            JobManager.Run();
        }
    }

    /// <summary>
    /// 暂停
    /// </summary>
    private void SimulationTool_PauseClickEvent()
    {
        //添加暂停任务
        JobManager.Pause();
        // Pausing runs on the caller's thread, with the jobs paused before the UI subscribers.
        SimulationUiOperateService.Instance.Pause();
    }

    /// <summary>
    /// 恢复
    /// </summary>
    private void SimulationTool_ResumeClickEvent()
    {
        // Resuming is always queued on the UI thread, even when already there, so the jobs
        // continue after the handler returns.
        Dispatcher.UIThread.Post(() =>
        {
            SimoxController.Instance().ConsoleService?.WriteLine($"继续仿真", MsgType.Warning);
            JobManager.Continue();
            SimulationUiOperateService.Instance.Continue();
        });
    }

    /// <summary>
    /// 下一步
    /// </summary>
    private void SimulationTool_StepClickEvent()
    {
    }

    private void SimulationTool_StepSkipClickEvent()
    {
    }

    /// <summary>
    /// Marshals to the UI thread like Start. Teardown runs in a fixed order: animation view, UI
    /// subscribers, jobs, in-memory repository, then SimulationStop, which raises its event and
    /// empties the panel data. The last sequence generator, if any, is closed at the end.
    /// </summary>
    private void SimulationTool_FinishClickEvent()
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(SimulationTool_FinishClickEvent);
        }
        else
        {
            SimulationDiagramService.Instance.ClearAnimationView();
            SimulationUiOperateService.Instance.Stop();
            JobManager.Stop();
            InMemoryRepositoryManage.Clear();
            SimulationStop();
            _generator?.Close();
        }
    }

    /// <summary>
    /// 更新chx数据,且清空中间文件夹
    /// </summary>
    private void SimulationTool_RefreshClickEvent()
    {

        RefreshSimulationInstance();
    }

    private void SimulationTool_SeqDiagramClickEvent()
    {
        // Each click creates a new generator for the current instance's element id, and only the
        // last one is held for Finish to close.
        _generator = new SequenceGenerator
        {
            InstanceId = SimulationInstance.Element.Id
        };
        _generator.GenerateSequence();
    }

    #endregion

    #region PanelBarControl菜单事件

    /// <summary>
    ///  会话设置开关
    /// </summary>
    /// <param name="isVisible"></param>
    private void SimulationTool_SessionWindowsEvent(bool isVisible)
    {
        // Showing the panel re-opens or re-shows it, refills it from the stored sessions, and
        // focuses the first session only when one exists. Hiding closes the panel found by its Id.
        if (isVisible)
        {
            LoadSessionView();
            if (SessionViewModel is not null && sessions is not null)
            {
                SessionViewModel.InitData(sessions);
                if (sessions.Count > 0)
                    SessionViewModel.SetFocusedSession(sessions.First()
                        .DataId); // 默认选中 html 树的第一节点,  设置该属性 会自动触发 OperateAreaControl.SelectedSessionChanged 事件
            }
        }
        else
        {
            CloseForm(SessionViewModel.Id);
        }
    }

    //  控制台设置开关
    private void SimulationToolConsoleWindowsEvent(bool isVisible)
    {
        if (isVisible)
        {
            LoadConsoleView();
        }
        else
        {
            // CloseForm does nothing when no open panel has this Id.
            CloseForm(ConsoleViewModel.Id);
        }
    }

    /// <summary>
    ///  变量设置开关
    /// </summary>
    /// <param name="isVisible"></param>
    private void SimulationTool_VarsWindowsEvent(bool isVisible)
    {
        // The dictionaries are assigned again because the panel may be a new instance. It is then
        // initialised with whatever session the session panel has selected.
        if (isVisible)
        {
            LoadVariableView();
            if (VariableViewModel is not null)
            {
                VariableViewModel.TransportChain = transport;
                VariableViewModel.PropertyDic = parameters;
                VariableViewModel?.InitData(SessionViewModel.SelectItem);
            }
        }
        else
        {
            CloseForm(VariableViewModel.ID);
        }
    }

    /// <summary>
    ///  监视设置开关
    /// </summary>
    /// <param name="isVisible"></param>
    private void ToolBar_WatchClickEvent(bool isVisible)
    {
        if (isVisible)
        {
            // Re-opening stores the returned panel, so a later hide closes the panel that is
            // actually shown.
            WatchViewModel = OpenBaseChildForm<UcWatchViewModel>(new DataItem() { Id = ucWatchKey, Value = "监视" },
                ucTriggerKey);
        }
        else
        {
            CloseForm(WatchViewModel.ID);
        }
    }

    private void SimulationToolTriggersWindowsEvent(bool isVisible)
    {
        if (isVisible)
        {
            // Re-opened trigger panels get the current events dictionary, and then the selected
            // session.
            TriggerViewModel = OpenBaseChildForm<UcTriggerViewModel>(
                new DataItem() { Id = ucTriggerKey, Value = "事件" }, ucTriggerKey);
            TriggerViewModel.EventDic = events;
            TriggerViewModel?.InitData(SessionViewModel.SelectItem);
        }
        else
        {
            CloseForm(TriggerViewModel.ID);
        }
    }

    private void SimulationTool_BreakpointWindowsEvent(bool isVisible)
    {
        if (isVisible)
        {

            // Breakpoint panels carry no simulation data, so showing one only opens it.
            BreakpointViewModel = OpenBaseChildForm<UcBreakpointViewModel>(
                new DataItem() { Id = ucBreakpointKey, Value = "断点" }, ucTriggerKey);
        }
        else
        {
            CloseForm(BreakpointViewModel.ID);
        }
    }

    private void SimulationTool_SpeedChangedEvent(double obj)
    {
        // The slider value is truncated toward zero by the cast; for example, 2.9 becomes
        // animation speed 2.
        Speed.AnimationSpeed = (int)obj;
    }

    private void SimulationTool_AutoOpenDgmsEvent(bool autoOpenDgms)
    {
        // Tells the animation manager whether to open diagrams on its own during a run.
        AnimationInstanceManager.Instance.AutoOpenDiagrams = autoOpenDgms;
    }

    #endregion

    #region 会话面板事件

    private void SessionOperate_SelectNodeChanged(SimulationSession session)
    {
        // Both panels are re-initialised for the newly selected session. A panel that has never
        // opened stays null and is skipped.
        VariableViewModel?.InitData(session);
        TriggerViewModel?.InitData(session);

    }


    private void SessionControl_NodeDoubleClick(SimulationSession session)
    {
        // A null session passes a null DataId to the diagram service.
        SimulationDiagramService.Instance.OpenSimulationDiagram(session?.DataId);
    }

    #endregion

    #endregion

    #region 初始化相关

    /// <summary>
    /// If compiling is enabled, no simulation is active and the caller can proceed. Otherwise, when
    /// the start/pause button shows its start caption, the compiled but idle run is ended without
    /// asking. A running or paused run needs the user's confirmation, and a refusal returns false,
    /// which stops SimulationInit.
    /// </summary>
    private async Task<bool> CheckSimulationState()
    {
        if (SimulationTool.CanCompile)
        {
            return true;
        }
        else
        {
            if (SimulationTool.StartPauseName.Equals("开始"))
            {
                SimulationTool.EndCommand.Execute().Subscribe();
                return true;
            }
            else//当前有正在进行的仿真，开启新的仿真实例需要关闭当前的仿真
            {
                // The dialog is awaited, so SimulationInit waits until the user answers.
                var result = await SysMessageBox.Show("是否关闭正在运行的仿真?", "提示", SysMessageBoxButtons.YesNo);
                if (SysDialogResult.Yes == result)
                {
                    SimulationTool.EndCommand.Execute().Subscribe();
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }

    #region 

    /// <summary>
    /// Empties the variable, trigger, session and console panels, disposes the UI operate
    /// subscribers, and ends the current run through the toolbar command.
    /// </summary>
    private void ClearSimulationInfo()//用于创建新的仿真实例的时候清除旧的仿真实例的渲染
    {
        VariableViewModel?.Clear();
        TriggerViewModel?.Clear();
        SimoxController.Instance().SessionOperate?.Clear();
        SimoxController.Instance().ConsoleService?.ClearLog();
        SimulationUiOperateService.Instance.Dispose();
        SimulationTool.EndCommand.Execute().Subscribe();
    }

    /// <summary>
    /// Raised by CompileSucceed after a successful compile and by SimulationStop at the start of
    /// teardown.
    /// </summary>
    public event Action CompileSucceedAction;
    public event Action SimulationStopAction;

    /// <summary>
    /// 编译成功
    /// </summary>
    public void CompileSucceed()
    {
        CompileSucceedAction?.Invoke();
    }

    /// <summary>
    /// 停止
    /// </summary>
    public void SimulationStop()
    {
        // The event is raised before the data is reset. Panels keep the old references until the
        // next LoadOperationData call or a toolbar toggle assigns the new ones.
        SimulationStopAction?.Invoke();
        sessions = new List<SimulationSession>();
        parameters = new Dictionary<string, List<SimulationParameter>>();
        events = new Dictionary<string, List<SimulationEvent>>();
        transport = new Dictionary<string, List<string>>();
    }

    #endregion

    private void CloseForm(string Id)
    {
        var Child = SimTabContainer.FindBaseChildForm(Id);
        if (Child is not null)
        {
            SimTabContainer.RemoveBaseChildForm(Child);
        }
    }

    #endregion

    /// <summary>
    /// 吸附实例事件
    /// </summary>
    /// <param name="lst"></param>
    /// <param name="isOutputNew"></param>
    private async void OutputInstanceEvent(List<SimulationParameter> lst, bool isOutputNew)
    {
        // When isOutputNew is set, the user picks a package, and a new instance tree is created
        // there from the root parameter's block. Otherwise existing instance slots are updated. In
        // both paths a cancelled dialog (null result) leaves the model unchanged, and any change
        // marks the project as modified.
        if (isOutputNew)
        {
            SingleSelectionViewModel viewModel = new SingleSelectionViewModel();
            viewModel.FilterSchemaIds = new List<string>
            {
                "Package".ToSchemaId()
            };
            viewModel.IncludeSysMLProfile = false;
            ProjectTreeSingleSelectionView frm = new ProjectTreeSingleSelectionView(viewModel);
            frm.Title = "选择挂载节点";

            var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Window mainWindow = desktop?.MainWindow;
            var result = await frm.ShowDialog<string>(mainWindow);
            if (result != null)
            {
                // The root is the node whose Pid matches no Id in the list. For example, with A
                // (Pid "x") and B (Pid = A.Id), A is the root.
                var root = lst.Find(o => !lst.Exists(a => o.Pid == a.Id));
                if (root is not null)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(root.DataId, out var block))
                    {
                        CreateNewInstanceAndSlotBy(block, root, lst, result);
                        GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
                    }
                }
            }
        }
        else
        {
            // When the simulated element is neither an InstanceSpecification nor of that exact
            // schema id, the user chooses an existing instance to update. Otherwise the first
            // instance node in the list is updated directly.
            if (!SimulationInstance.Element.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()) &&
                !SimulationInstance.Element.SchemaId.Equals("08d914e5-1bd4-4fe7-8849-bbdd91c6b700"))
            {
                SingleSelectionViewModel viewModel = new SingleSelectionViewModel();
                viewModel.IncludeSysMLProfile = false;
                viewModel.FilterSchemaIds = new List<string>
                {
                    "InstanceSpecification".ToSchemaId()
                };
                // The classifier defaults to the simulated element. For a SimulationConfig, the
                // execution target supplies it: the target's own classifier when the target is an
                // instance, otherwise the target's id.
                var classifierId = SimulationInstance.Element.Id;
                if (SimulationInstance.Element.SchemaId.IsGeneralizationFrom("SimulationConfig".ToSchemaId()))
                {
                    if (SimulationInstance.Element.TryGetDataProperty("executionTarget", out var property))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(property.Value,
                                out var target))
                        {
                            if (target.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
                            {
                                if (target.TryGetDataProperty("classifier", out var classifierPro))
                                {
                                    classifierId = classifierPro.Value;
                                }
                            }
                            else
                            {
                                classifierId = target.Id;
                            }
                        }
                    }
                }
                // Limits the selectable instances to those whose classifier property equals
                // classifierId.
                viewModel.FilterRules = new List<FilterRuleEntity>()
                {
                    new FilterRuleEntity("classifier", new string[]
                    {
                        classifierId
                    })
                };
                ProjectTreeSingleSelectionView frm = new ProjectTreeSingleSelectionView(viewModel);
                frm.Title = "选择更新节点";

                var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                Window mainWindow = desktop?.MainWindow;
                var result = await frm.ShowDialog<string>(mainWindow);
                if (result != null)
                {
                    var root = lst.Find(o => !lst.Exists(a => o.Pid == a.Id));
                    if (root is not null)
                    {
                        UpdateInstanceSpe(result, root.Id, lst, new List<string>());
                        GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
                    }
                }
            }
            else
            {
                var instanceNode = lst.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()));
                if (instanceNode is not null)
                {
                    // Updates start from the instance node itself, using the instance id it
                    // carries.
                    UpdateInstanceSpe(instanceNode.InstanceId, instanceNode.Id, lst, new List<string>());
                    GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
                }
            }

            NotificationService.Instance().Show(NotificationType.Success, "更新实例成功");
        }
    }

    private void UpdateInstanceSpe(string InstanceId, string nodeId, List<SimulationParameter> lst,
        List<string> updatedInstances)
    {
        // The instance id is recorded before any recursion, so nested slots that point back to an
        // instance already visited are not updated again, which ends reference cycles.
        updatedInstances.Add(InstanceId);//记录已经更新过的实例，防止循环更新
        //找到当前Instance的Slot
        SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(InstanceId, out var slots);
        //根据当前吸附的节点，取出相应的修改信息
        var nodeInfo = lst.FindAll(o => o.Pid == nodeId);
        foreach (var item in nodeInfo)
        {
            // Only value and group properties are written back, and other kinds are skipped.
            if (CommonMethods.GetPropertyKind(item) != PropertyKind.Value &&
                CommonMethods.GetPropertyKind(item) != PropertyKind.Group)
            {
                continue;
            }

            //更新Slot的值
            var id = item.DataId;
            var index = 0;
            // An id that does not resolve is treated as a multi-instance name. For example, "p_2"
            // maps to property "p" with index 1, zero-based. An id that cannot be split that way
            // is skipped.
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var dataItem))
            {
                var tuple = GetDataIdAndIndexFromMultiInstance(id);
                if (tuple.Item2 == -1)
                {
                    continue;
                }

                id = tuple.Item1;
                index = tuple.Item2 - 1;
                SingleApp.Instance().CurrentWork.TryGetDataItem(id, out dataItem);
            }

            var find = false;
            DataItem slot = null;
            //找到修改信息对应的Slot
            foreach (var slotItem in slots)
            {
                // The matching slot is the first one whose definingFeature points at the resolved
                // property id.
                if (slotItem.TryGetDataProperty("definingFeature", out var defining) &&
                    defining.Value == id)
                {
                    find = true;
                    slot = slotItem;
                    break;
                }
            }

            // A group property whose slot exists recurses into the instances referenced by that
            // slot's values. A group property without a slot falls through to the value path
            // below.
            if (CommonMethods.GetPropertyKind(item) == PropertyKind.Group && slot != null)
            {
                //如果是类型的数据，递归更新其对应的子实例
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(slot.Id, out var subSlots))
                {
                    //重复的数据
                    if (subSlots.Count > 1)
                    {
                        // With several sub-slots, the i-th one pairs with the child node whose
                        // DataId is the item's DataId plus "_" and i+1. For example, "w" with
                        // three sub-slots uses "w_1", "w_2" and "w_3".
                        for (var i = 0; i < subSlots.Count; i++)
                        {
                            var newNode = lst.Find(o =>
                                o.Pid == item.Id && o.DataId == item.DataId + "_" + (i + 1));
                            if (newNode is not null)
                            {
                                if (subSlots[i]
                                    .TryGetValueOfValueSpecification(out var newDataId, out var instanceId,
                                        out var category))
                                {
                                    if (!updatedInstances.Contains(instanceId!)) //防止循环更新
                                        UpdateInstanceSpe(instanceId, newNode.Id, lst, updatedInstances);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single sub-slot recurses with the group node itself, since no numbered
                        // child nodes exist.
                        if (subSlots[0].TryGetValueOfValueSpecification(out var newDataId, out var instanceId,
                                out var category))
                        {
                            if (!updatedInstances.Contains(instanceId!)) //防止循环更新
                                UpdateInstanceSpe(instanceId, item.Id, lst, updatedInstances);
                        }
                    }
                }
            }
            else
            {
                if (find)
                {
                    //get all multi slot value by parameter start with data id
                    if (item.IsMultiSlots && item.Value.Contains(","))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(slot.Id, out var children))
                        {
                            // For example, "[1, 2, 3]" becomes "1", "2" and "3" after trimming.
                            // Each value overwrites the existing child at the same position, and
                            // values beyond the existing children are added through
                            // CreateNewValue.
                            var temp = item.Value.Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries);
                            for (var i = 0; i < temp.Length; i++)
                            {
                                if (children.Count > i)
                                {
                                    children[i].TrySetValueSpecificationValue(temp[i].Trim());
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(children[i]);
                                }
                                else
                                {
                                    CreateNewValue(dataItem, slot.Id, temp[i]);
                                }

                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(slot);
                            }
                        }
                    }
                    else
                    {
                        //更新已经有的value的值
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(slot.Id, out var children))
                        {
                            // A single value replaces the first child's value, and every further
                            // child is deleted from the tree, so the slot ends up with one value.
                            children[0].TrySetDataPropertyValue("value", item.Value);
                            for (var i = 1; i < children.Count; i++)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(children[i]);
                            }

                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(children[0], slot);
                        }
                    }
                }
                else
                {
                    // Empty and "0" values create no new slot. Other values are looked up in
                    // DataCenter, and nothing is created when no runtime data is found.
                    if (!string.IsNullOrEmpty(item.Value) && item.Value != "0")
                    {
                        var value =
                            DataCenter.Instance.GetDataByParameterId(item.InstanceId, id, item.AttachedPart);
                        if (value != null)
                        {
                            if (item.IsMultiSlots && item.Value.Contains(","))
                            {
                                CreateNewSlot(dataItem, InstanceId, (object[])value.AlternateValues);
                            }
                            else
                            {
                                CreateNewSlot(dataItem, InstanceId, new object[] { value.RuntimeValue });
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 创建新的slot的值
    /// </summary>
    /// <param name="property">对应slot的那个多重性为1的property</param>
    /// <param name="ownerId">slot顶层节点id</param>
    /// <param name="values">吸附值</param>
    private void CreateNewSlot(DataItem property, string ownerId, params object[] values)
    {
        // Creates a Slot under ownerId, named after the property and pointing at it through
        // definingFeature. The slot is added to the model only when a package owner is found; it
        // then gets a "createRef" relation from the property and a tree node. When the property
        // has a type, one literal per value is created under the slot, and types outside the
        // switch get no value elements.
        var element = SingleApp.Instance().CurrentWork.CreateInstance("Slot".ToSchemaId(), ownerId);
        element.Value = property.Value;
        element.TrySetDataPropertyValue("definingFeature", property.Id);
        if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out BusinessModel package))
        {
            SingleApp.Instance().CurrentWork.AddNew(package.Id, element);
            DataRelation rel = new DataRelation
            {
                SourceId = property.Id,
                TargetId = element.Id,
                RelationType = "createRef"
            };
            SingleApp.Instance().CurrentWork.AddNew(package.Id, rel);
            ProductTreeServiceProxyer.Instance().AddTreeNode(element);

            // Callers pass a single id or a string array; through params and array covariance,
            // both arrive as object[], and each element becomes one value through ToString.
            if (property.TryGetDataProperty("type", out DataProperty type))
            {
                MetaDataType metaType = SingleApp.Instance().CurrentWork.GetMetaDataType(type.Value);
                foreach (var value in values)
                {
                    switch (metaType)
                    {
                        case MetaDataType.Bool:
                            var literal_boolean = SingleApp.Instance().CurrentWork.CreateInstance("LiteralBoolean".ToSchemaId(), element.Id);
                            literal_boolean.TrySetDataPropertyValue("value", value.ToString());
                            SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_boolean);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(literal_boolean);
                            break;
                        case MetaDataType.Real:

                            var literal_real = SingleApp.Instance().CurrentWork.CreateInstance("LiteralReal".ToSchemaId(), element.Id);
                            literal_real.TrySetDataPropertyValue("value", value.ToString());
                            SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_real);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(literal_real);
                            break;
                        case MetaDataType.Int:

                            var literal_integer = SingleApp.Instance().CurrentWork.CreateInstance("LiteralInteger".ToSchemaId(), element.Id);
                            literal_integer.TrySetDataPropertyValue("value", value.ToString());
                            SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_integer);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(literal_integer);
                            break;
                        case MetaDataType.String:

                            var literal_string = SingleApp.Instance().CurrentWork.CreateInstance("LiteralString".ToSchemaId(), element.Id);
                            literal_string.TrySetDataPropertyValue("value", value.ToString());
                            SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_string);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(literal_string);
                            break;
                        case MetaDataType.Instance:
                            var instance_value = SingleApp.Instance().CurrentWork.CreateInstance("InstanceValue".ToSchemaId(), element.Id);
                            instance_value.TrySetDataPropertyValue("instance", value.ToString());
                            SingleApp.Instance().CurrentWork.AddNew(package.Id, instance_value);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(instance_value);
                            break;
                    }
                }

                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(element);
            }
        }
    }

    /// <summary>
    /// 在已有slot中新加值，或替换原有值
    /// </summary>
    /// <param name="property">slot中被吸附的value对应的那个property</param>
    /// <param name="ownerId">slot顶层节点id</param>
    /// <param name="value">吸附值</param>
    private void CreateNewValue(DataItem property, string ownerId, string value)
    {
        // Adds one literal of the property's type under ownerId, which is the slot id when called
        // from UpdateInstanceSpe. No tree node is added here, because the caller refreshes the
        // slot's name afterwards. A missing type or package owner means nothing is created.
        if (property.TryGetDataProperty("type", out DataProperty type))
        {
            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out BusinessModel package))
            {
                MetaDataType metaType = SingleApp.Instance().CurrentWork.GetMetaDataType(type.Value);
                switch (metaType)
                {
                    case MetaDataType.Bool:
                        var literal_boolean =
                            SingleApp.Instance().CurrentWork.CreateInstance("LiteralBoolean".ToSchemaId(), ownerId);
                        literal_boolean.TrySetDataPropertyValue("value", value);
                        SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_boolean);

                        break;
                    case MetaDataType.Real:
                        var literal_real =
                            SingleApp.Instance().CurrentWork.CreateInstance("LiteralReal".ToSchemaId(), ownerId);
                        literal_real.TrySetDataPropertyValue("value", value);
                        SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_real);
                        break;
                    case MetaDataType.Int:

                        var literal_integer =
                            SingleApp.Instance().CurrentWork.CreateInstance("LiteralInteger".ToSchemaId(), ownerId);
                        literal_integer.TrySetDataPropertyValue("value", value);
                        SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_integer);
                        break;
                    case MetaDataType.String:

                        var literal_string =
                            SingleApp.Instance().CurrentWork.CreateInstance("LiteralString".ToSchemaId(), ownerId);
                        literal_string.TrySetDataPropertyValue("value", value);
                        SingleApp.Instance().CurrentWork.AddNew(package.Id, literal_string);
                        break;
                    case MetaDataType.Instance:
                        var instance_value =
                            SingleApp.Instance().CurrentWork.CreateInstance("InstanceValue".ToSchemaId(), ownerId);
                        instance_value.TrySetDataPropertyValue("instance", value);
                        SingleApp.Instance().CurrentWork.AddNew(package.Id, instance_value);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Creates a new InstanceSpecification under ownerId with the block as classifier and a unique
    /// name. Each child node of curNode becomes a slot. Value properties take their runtime value,
    /// and group properties get nested instances created in the same owner. Returns the new
    /// instance id, or an empty string when block is null or creation fails.
    /// </summary>
    private string CreateNewInstanceAndSlotBy(DataItem block, SimulationParameter curNode,
        List<SimulationParameter> lst, string ownerId, string trimEnd = "")
    {
        if (block is not null)
        {
            var instance =
                DataCreationService
                    .GetService<INonRelationalDataCreation>("InstanceSpecification".ToSchemaId())
                    .CreateNew(ownerId, "", LogicalMark.New);
            if (instance is not null)
            {
                instance.TrySetDataPropertyValue("classifier", block.Id);
                instance.Value = GenerateNewName(block.Value, ownerId);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(instance);

                foreach (var item in lst.Where(o => o.Pid == curNode.Id))
                {
                    // Properties with no value or "0" get no slot in the new instance.
                    if (string.IsNullOrEmpty(item.Value) || item.Value == "0")
                    {
                        continue;
                    }

                    var id = item.DataId;
                    var valueIndex = -1;
                    //block的slot中多实例属性导致的吸附的属性名称不同
                    if (!string.IsNullOrEmpty(trimEnd))
                    {
                        // For example, with trimEnd "_2", id "mass_2" becomes "mass" with
                        // valueIndex 2, and the slot then takes the second alternate value.
                        if (id.EndsWith(trimEnd))
                        {
                            if (int.TryParse(trimEnd.Replace("_",""),out var index))
                            {
                                valueIndex = index;
                            }
                            id = id.Substring(0, id.Length - trimEnd.Length);
                        }
                    }
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var dataItem))
                    {
                        if (CommonMethods.GetPropertyKind(dataItem) == PropertyKind.Value)
                        {
                            var simValue =
                                DataCenter.Instance.GetDataByParameterId(
                                    item.InstanceId, id, item.AttachedPart);
                            if (simValue is null) continue;
                            if (item.IsMultiSlots && item.Value.Contains(","))
                            {
                                CreateNewSlot(dataItem, instance.Id, (object[])simValue.AlternateValues);
                            }
                            else
                            {
                                // valueIndex counts from one, so index 2 reads AlternateValues[1].
                                // Without an index, the single runtime value is used.
                                CreateNewSlot(dataItem, instance.Id,
                                    new object[] { valueIndex > 0 ? ((object[])simValue.AlternateValues)[valueIndex - 1] : (object)simValue.RuntimeValue });
                            }
                        }
                        else if (CommonMethods.GetPropertyKind(dataItem) == PropertyKind.Group)
                        {
                            if (dataItem.TryGetDataProperty("type", out var type))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var blockDef))
                                {
                                    //多实例
                                    var subNodes = lst.FindAll(o =>
                                        o.Pid == item.Id && o.DataId.StartsWith(item.DataId + "_"));
                                    // Multi-instance children are found by the "DataId_" prefix.
                                    // For example, "wheel_1" and "wheel_2" each become their own
                                    // nested instance with trimEnd "_1" or "_2", and one slot
                                    // lists both instance ids.
                                    if (subNodes.Count > 0)
                                    {
                                        List<string> ids = new List<string>();
                                        foreach (var subNode in subNodes)
                                        {
                                            var tmpInsId = CreateNewInstanceAndSlotBy(blockDef, subNode, lst,
                                                instance.OwnerId,subNode.DataId.Replace(item.DataId,""));
                                            ids.Add(tmpInsId);
                                        }

                                        CreateNewSlot(dataItem, instance.Id, ids.ToArray());
                                    }
                                    else
                                    {
                                        // A single nested instance passes the current trimEnd
                                        // down, so numbered children keep their suffix handling at
                                        // the next level.
                                        var insId = CreateNewInstanceAndSlotBy(blockDef, item, lst, instance.OwnerId, trimEnd);
                                        if (insId is not null)
                                        {
                                            CreateNewSlot(dataItem, instance.Id, insId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return instance.Id;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// 创建新的实例名称
    /// </summary>
    /// <param name="name"></param>
    /// <param name="ownerId"></param>
    /// <returns></returns>
    private string GenerateNewName(string name, string ownerId)
    {
        // Appends "0" and a counter, then checks only the owner's direct children. For example,
        // "Car" gives "Car01", or "Car02" if that name is taken; the tenth name is "Car010".
        var i = 1;
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out var children))
        {
            var tempName = name + "0" + i;
            while (children.Exists(o => o.Value == tempName))
            {
                i++;
                tempName = name + "0" + i;
            }

            return tempName;
        }
        else
            return (name + "0" + i);
    }

    //处理吸附了多实例属性的情况
    private Tuple<string,int> GetDataIdAndIndexFromMultiInstance(string dataId)
    {
        // Splits at the last underscore only. "p_3" gives ("p", 3) when "p_3" is not an item
        // itself. An existing item, a non-numeric suffix, or an id without an underscore gives
        // (dataId, -1).
        if (dataId.Contains("_"))
        {
            var numStr = dataId.Substring(dataId.LastIndexOf("_") + 1);
            if (int.TryParse(numStr, out var index))
            {
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var property))
                {
                    dataId = dataId.Substring(0, dataId.LastIndexOf("_"));
                    return new Tuple<string, int>(dataId, index);
                }
            }
        }

        return new Tuple<string,int>(dataId, -1);
    }
}
