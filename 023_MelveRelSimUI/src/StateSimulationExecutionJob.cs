/*
 * Runs one state machine diagram as a scheduler job by driving an SCXMLExecutor. The ContextData
 * setter supplies the diagram. Build then generates the SCXML, creates the executor and records
 * which signal triggers belong to which state. It also loads local variables from DataCenter and
 * runs Compile, whose model checks report errors to the console and clear the shared _successed
 * flag. Start, Pause, Continue and Stop move RunningState and forward to the executor. Handlers
 * subscribed in the constructor feed parameter changes, signals and stop requests into the
 * executor until Unsubscribe removes them.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.Engine.CalculateEngine;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;
using MelveRel.Engine.Scxml2;
using MelveRel.Engine.Scxml2.Common;
using MelveRel.Engine.Scxml2.Model;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ExternalFunc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl;
using SingleApp = MelveRel.AppFrame.Core.SingleApp;

namespace MelveRel.Sim.UI
{
    /// <summary>
    /// 状态机执行作业
    /// </summary>
    public class StateSimulationExecutionJob : IExecutionJob
    {
        /// <summary>
        /// Diagram set this job runs. Key, Build, the checks and the handlers all dereference it,
        /// so ContextData must be set to a MapSetModel before any of them is used.
        /// </summary>
        private MapSetModel _mapset = null;
        /// <summary>
        /// Created only in Build and null until then. Start, Pause and Continue call it without a
        /// null check, so Build must come first; Stop, OnStop and ParameterChanged use ?. instead.
        /// </summary>
        private SCXMLExecutor _scxmlExecutor;
        private readonly Dictionary<string, List<string>> _dicDelayTriggers = new Dictionary<string, List<string>>();
        /// <summary>
        /// Result flag shared by Compile and the Output* helpers. Build resets it to true before
        /// Compile, any reported problem sets it to false, and Compile returns it.
        /// </summary>
        private bool _successed = true;
        /// <summary>
        /// Step interval in milliseconds, handed to the executor's StepMilliseconds in Build.
        /// </summary>
        private int sleep = 150;
        /// <summary>
        /// Display name used only in console messages. The ContextData setter fills it from the
        /// owner item's Value.
        /// </summary>
        private string statemachineName = string.Empty;//状态机名称

        public bool IsSynchronized { get; } = true;

        /// <summary>
        /// Moves Created → Ready (Build) → Running (Start), between Running and Pause, and to Stop.
        /// Continue, Pause, Stop and the event handlers all test it before acting.
        /// </summary>
        public RunningStates RunningState { get; set; } = RunningStates.Created;

        /// <summary>
        /// The hub events are static, so the hub keeps a reference to this job until Unsubscribe
        /// detaches all three handlers again.
        /// </summary>
        public StateSimulationExecutionJob()
        {
            NotificationEventHub.JobParameterChanged += ParameterChanged;

            NotificationEventHub.SignalTrigger += SignalTrigger;

            NotificationEventHub.ExecuteStop += OnStop;
        }
        #region 属性
        /// <summary>
        /// 执行上下文
        /// </summary>
        public JobContext ExecuteContext { get; set; }

        /// <summary>
        /// 作业类型
        /// </summary>
        public JobKinds JobKind => JobKinds.State;

        /// <summary>
        /// 标识
        /// </summary>
        public string Key => _mapset.OwnerId;

        /// <summary>
        /// 仿真开始需执行的批量数据
        /// </summary>
        public string PreCondition { get; set; }

        /// <summary>
        /// 仿真结束需执行的批量数据
        /// </summary>
        public string PostCondition { get; set; }
        public object PreData { get; set; }
        /// <summary>
        /// The getter returns the current diagram. The setter acts only on a MapSetModel; any other
        /// value is ignored and leaves the previous diagram and name in place.
        /// </summary>
        public object ContextData
        {
            get
            {
                return _mapset;
            }
            set
            {
                if (value is MapSetModel model)
                {
                    _mapset = model;
                    // If the owner item is not found in the current work, statemachineName keeps
                    // its previous value, which starts as empty.
                    if(DataExtends.TryGetDataItem(MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, _mapset.OwnerId,out var curModel))
                    {
                        statemachineName = curModel.Value;
                    }
                }
            }
        }
        #endregion

        #region 构建执行作业
        /// <summary>
        /// Returns false without creating an executor when the owner item cannot be found or SCXML
        /// generation throws. Otherwise it returns Compile's result. RunningState becomes Ready
        /// even when Compile fails, so callers must check the return value.
        /// </summary>
        public bool Build()
        {
            if(DataExtends.TryGetDataItem(MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, _mapset.OwnerId,out var curModel))
            {
                try
                {
                    // A generation failure only prints its message to the console and ends the
                    // build with false.
                    ScXmlService.Instnace.GenerateScxml(_mapset.OwnerId);
                }
                catch (Exception ex)
                {
                    SimoxController.Instance().ConsoleService.WriteLine(ex.Message, MsgType.Error);
                    return false;
                }
                // Builds the executor from the owner id and name, the XMI stream just generated
                // and the job context. The delegate lets the executor ask whether an event is a
                // delay trigger for the currently active states.
                _scxmlExecutor = new SCXMLExecutor(curModel.Id, curModel.Value, ScXmlService.Instnace.GetXmiStream(), ExecuteContext)
                {
                    CurrentStateContainDelayTrigger = evt =>
                    {
                        return IsDelayTrigger(evt.Name);
                    }
                };
                _scxmlExecutor.StepMilliseconds = sleep;
                // Order matters here. Both init steps need the executor, and Compile's VarCheck
                // reads _scxmlExecutor.Vars(), so the variables must be loaded before Compile
                // runs.
                InitDelayTriggers();
                InitEngineVars();
                _successed = true;
                _successed = Compile();
                RunningState = RunningStates.Ready;
                return _successed;
            }
            return false;
        }
        #endregion

        #region 作业控制
        /// <summary>
        /// Only acts from Pause; in any other state it does nothing.
        /// </summary>
        public void Continue()
        {
            if (RunningState == RunningStates.Pause)
            {
                RunningState = RunningStates.Running;
                _scxmlExecutor.Resume();
            }
        }

        /// <summary>
        /// Only acts from Running; the console message appears once per actual pause.
        /// </summary>
        public void Pause()
        {
            if (RunningState == RunningStates.Running)
            {
                RunningState = RunningStates.Pause;
                _scxmlExecutor.Pause();
                // 控制台仿真暂停
                SimoxController.Instance().ConsoleService.WriteLine("状态机[" + statemachineName + "]仿真暂停...", MsgType.Info);
            }
        }

        public void RunStep()
        {
        }

        /// <summary>
        /// RunningState is set to Running before any other work. ParameterChanged and SignalTrigger
        /// ignore events unless the state is Running, so events raised while Go starts are
        /// accepted.
        /// </summary>
        public void Start()
        {
            try
            {
                RunningState = RunningStates.Running;
                // 控制台仿真开始
                SimoxController.Instance().ConsoleService.WriteLine("状态机[" + statemachineName + "]仿真开始", MsgType.Info);
                // A non-empty PreCondition is used as the executor's initial state; when it is
                // empty the executor's own initial state is used.
                if (!string.IsNullOrEmpty(PreCondition))
                {
                    _scxmlExecutor.SetInitialState(PreCondition);
                }
                // Announces a SimulationStep message for this instance, with the owner id as both
                // sender and content, before the executor starts.
                SchedulingMQ.SendMessage(ExecuteContext.InstanceId, new ListenMessageEventArg
                {
                    Message = new ListenMessage { Type = ListenMessage.MessageType.SimulationStep, Sender = _mapset.OwnerId, Content = _mapset.OwnerId }
                });//通知接收
                _scxmlExecutor.Go();

            }
            catch (Exception e)
            {
                // Exceptions are only logged and not rethrown, so RunningState stays Running after
                // a failed start.
                Serilog.Log.Error(e, "");
            }
        }

        /// <summary>
        /// Repeated calls do nothing after the first, so the end message prints once. The ?. lets
        /// Stop run before Build.
        /// </summary>
        public void Stop()
        {
            if (RunningState != RunningStates.Stop)
            {
                RunningState = RunningStates.Stop;
                //控制台仿真结束
                SimoxController.Instance().ConsoleService.WriteLine("状态机[" + statemachineName + "]仿真结束", MsgType.Info);
                _scxmlExecutor?.Stop();
            }
        }

        /// <summary>
        /// Detaches the three handlers added in the constructor; until this runs, the job keeps
        /// receiving hub events for its instance.
        /// </summary>
        public void Unsubscribe()
        {
            NotificationEventHub.JobParameterChanged -= ParameterChanged;
            NotificationEventHub.SignalTrigger -= SignalTrigger;
            NotificationEventHub.ExecuteStop -= OnStop;
        }

        #endregion

        /// <summary>
        /// Walks every element of the diagram and keeps only those whose schema derives from State.
        /// For each child of such a state it follows the chain event property → SignalEvent item →
        /// signal property → signal item. Any missing link skips that child.
        /// </summary>
        private void InitDelayTriggers()
        {
            DataItem data;
            foreach (var item in _mapset.ElementModels)
            {
                if (!item.Value.TryGetDataItem(out data))
                    continue;
                if (!data.SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
                    continue;
                // A state whose child lookup fails is skipped.
                if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, data.Id, out var dataList))
                    continue;
                foreach (var childData in dataList)
                {
                    if (!childData.TryGetDataProperty("event", out var dataProperty))
                        continue;
                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var signaldata))
                        continue;
                    if (!signaldata.SchemaId.IsGeneralizationFrom("SignalEvent".ToSchemaId()))
                        continue;
                    if (!signaldata.TryGetDataProperty("signal", out var pSignaldata))
                        continue;
                    if (pSignaldata == null)
                        continue;
                    // The return value is ignored; the null check on the next step covers a failed
                    // lookup.
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pSignaldata.Value, out var signaldata2);
                    if (signaldata2 == null)
                        continue;

                    // For example, a state with Id "S1" and Value "Idle" gives the key "S1@@Idle".
                    // A second trigger child on the same state appends its signal id to the same
                    // list.
                    var key = $"{data.Id}@@{data.Value}";
                    if (_dicDelayTriggers.ContainsKey(key))
                    {
                        _dicDelayTriggers[key].Add(signaldata2.Id);//一定时间后退出状态，这个时间可能还与更新的状态变量相关
                    }
                    else
                    {
                        _dicDelayTriggers.Add(key, new List<string> { signaldata2.Id });
                    }
                }
            }
        }

        /// <summary>
        /// 判断是否延迟触发事件
        /// </summary>
        /// <param name="triggerId">触发事件的ID，如果触发事件为事件组合，需要分解</param>
        /// <returns></returns>
        private bool IsDelayTrigger(string triggerId)
        {
            // Returns true as soon as any active state's list holds the trigger id, and false when
            // no active state is in the table or the executor reports no active states.
            bool isDelay = false;
            var enterStates = _scxmlExecutor.GetStatus().GetActiveStates();
            foreach (var state in enterStates)
            {
                // The lookup uses each active state's Id, while InitDelayTriggers builds its keys
                // as "id@@value".
                if (_dicDelayTriggers.TryGetValue(state.Id, out var ids))
                {
                    // If TryGetAtAtId yields an id, that id is compared; otherwise the triggerId
                    // is compared as given.
                    if (ids.Contains(triggerId.TryGetAtAtId(out var id) ? id : triggerId))
                    {
                        isDelay = true;
                        break;
                    }
                }
            }
            return isDelay;
        }
        /// <summary>
        /// Clears the executor's locals, then copies each stored context parameter's name and
        /// runtime value into them. The data key joins ContextId and owner id with "_"; for example
        /// ContextId "C1" and owner "M1" give "C1_M1". A null list leaves the locals empty.
        /// </summary>
        private void InitEngineVars()
        {
            _scxmlExecutor.ClearLocal();
            var dataList = DataCenter.Instance.GetData(ExecuteContext.InstanceId,ExecuteContext.ContextId+"_"+ _mapset.OwnerId);
            if (dataList != null)
            {
                foreach (var cp in dataList)
                {
                    _scxmlExecutor.SetLocal(cp.Name, cp.RuntimeValue);
                }
            }
        }
        /// <summary>
        /// 语法检查
        /// </summary>
        /// <returns></returns>
        private bool Compile()
        {
            try
            {
                var allData = new List<DataItem>();
                var errorMsgs = new List<string>();
                if (!CheckSpecialMapElement(ref errorMsgs, ref allData))
                {
                    foreach (var str in errorMsgs)
                        SimoxController.Instance().ConsoleService.WriteLine(str, MsgType.Error);

                    return false;
                }

                foreach (var data in allData)
                {
                    // For a state, each of its doActivity, entry and exit properties that resolves
                    // to an OpaqueBehavior has that behavior's language and body handed to
                    // GrammarCheck.
                    if (data.SchemaId.IsGeneralizationFrom("State".ToSchemaId(), false, true))
                    {
                        var stateProperties = new List<DataProperty>();
                        if (data.TryGetDataProperty("doActivity", out var doActivityDataProperty))
                        {
                            stateProperties.Add(doActivityDataProperty);
                        }

                        if (data.TryGetDataProperty("entry", out var entryDataProperty))
                        {
                            stateProperties.Add(entryDataProperty);
                        }

                        if (data.TryGetDataProperty("exit", out var exitDataProperty))
                        {
                            stateProperties.Add(exitDataProperty);
                        }

                        foreach (var dataProperty in stateProperties)
                        {
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var valueDataItem))
                            {
                                continue;
                            }

                            if (!valueDataItem.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
                            {
                                continue;
                            }

                            // GetDataPropertyBy can yield null, hence the ?. when reading the
                            // values.
                            var language = DataPropertyAccess.GetDataPropertyBy(valueDataItem, "language");
                            var body = DataPropertyAccess.GetDataPropertyBy(valueDataItem, "body");
                            GrammarCheck(data, "body", language?.Value, body?.Value);
                        }
                    }
                    else if (data.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
                    {
                        // The guard's variables are checked first; then each child of the
                        // transition is handled by kind, with Trigger children examined through
                        // their event.
                        VarCheck(data, "guard");
                        if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, data.Id, out var childItems))
                            continue;
                        foreach (var childBase in childItems)
                        {
                            if (childBase.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
                            {
                                var eventProperty = DataPropertyAccess.GetDataPropertyBy(childBase, "event");
                                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventProperty.Value, out var valueDataItem))
                                {
                                    continue;
                                }

                                // For a signal trigger, the Property children of the signal are
                                // paired by position with the ActivityParameterNode children of
                                // the target state's entry Activity.
                                if (valueDataItem.SchemaId.IsGeneralizationFrom("SignalEvent".ToSchemaId()))
                                {
                                    var signalProperty = DataPropertyAccess.GetDataPropertyBy(valueDataItem, "signal");
                                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signalProperty.Value, out var signalItem);
                                    List<DataItem> propertyChilds = new List<DataItem>();
                                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, signalItem?.Id, out var dataList))
                                    {
                                        foreach (var item in dataList)
                                        {
                                            if (item.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                                            {
                                                propertyChilds.Add(item);
                                            }
                                        }

                                    }
                                    // A signal without Property children, or whose signal item
                                    // could not be resolved, has nothing to pair, so the trigger
                                    // is skipped.
                                    if (propertyChilds.Count == 0)
                                        continue;
                                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.TargetId, out var targetBase))
                                        continue;
                                    // Only a target of one of these four state kinds is checked;
                                    // any other target skips the pairing.
                                    if (!targetBase.EqualType("SimpleState", StateType.Basic) && !targetBase.EqualType("SubmachineState", StateType.Basic) && !targetBase.EqualType("CompositeState", StateType.Basic) && !targetBase.EqualType("OrthogonalState", StateType.Basic))
                                    {
                                        continue;
                                    }
                                    if (!DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, targetBase, "entry", out var entryDataProperty))
                                    {
                                        continue;
                                    }
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entryDataProperty.Value, out var entryDataItem))
                                    {
                                        if (entryDataItem.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
                                        {
                                            List<DataItem> activityParameterNodeChilds = new List<DataItem>();
                                            if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, entryDataItem.Id, out var childDataItems))
                                                continue;
                                            var activitys = childDataItems.FindAll(delegate (DataItem c)
                                            {
                                                return c.SchemaId.IsGeneralizationFrom("ActivityParameterNode".ToSchemaId());
                                            });
                                            foreach (var activity in activitys)
                                            {
                                                // A parameter node that cannot be resolved by its id
                                                // is left out, which lowers the count compared
                                                // below.
                                                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, activity.Id, out var activityItem))
                                                    continue;
                                                activityParameterNodeChilds.Add(activity);
                                            }
                                            // The pairing runs only when the counts match. For
                                            // example, a signal with 2 properties and an entry
                                            // activity with 3 parameter nodes is skipped without
                                            // any message.
                                            if (propertyChilds.Count != activityParameterNodeChilds.Count)
                                                continue;
                                            // The i-th property is paired with the i-th node. The
                                            // property must have a type, and the node must have a
                                            // type and a parameter that resolves. The first
                                            // failure prints a message with a 1-based position and
                                            // returns false at once, ending all of Compile.
                                            for (int i = 0; i < propertyChilds.Count; i++)
                                            {
                                                var propertyChild = propertyChilds[i];
                                                var activityParameterNodeChild = activityParameterNodeChilds[i];
                                                if (!DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, propertyChild, "type", out var dataProperty1))
                                                {
                                                    SimoxController.Instance().ConsoleService.WriteLine($"入口行为[{entryDataItem.Value}]中的第[{i + 1}]个活动参数节点[{activityParameterNodeChild.Value}]关联的类型[{propertyChild.Value}]未设置类型", MsgType.Error);
                                                    _successed = false;
                                                    return false;
                                                }
                                                if (!DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, activityParameterNodeChild, "type", out var dataProperty2))
                                                {
                                                    SimoxController.Instance().ConsoleService.WriteLine($"入口行为[{entryDataItem.Value}]中的第[{i + 1}]个活动参数节点[{activityParameterNodeChild.Value}]未设置类型", MsgType.Error);
                                                    _successed = false;
                                                    return false;
                                                }
                                                if (!DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, activityParameterNodeChild, "parameter", out var dataProperty3))
                                                {
                                                    SimoxController.Instance().ConsoleService.WriteLine($"入口行为中的[{entryDataItem.Value}]中第[{i + 1}]个活动参数节点[{activityParameterNodeChild.Value}]未关联参数", MsgType.Error);
                                                    _successed = false;
                                                    return false;
                                                }
                                                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty3.Value, out var dataParameter))
                                                {
                                                    SimoxController.Instance().ConsoleService.WriteLine($"入口行为中的[{entryDataItem.Value}]中第[{i + 1}]个活动参数节点[{activityParameterNodeChild.Value}]关联参数不存在", MsgType.Error);
                                                    _successed = false;
                                                    return false;
                                                }
                                                string defaultValue = string.Empty;
                                                if (propertyChild.TryGetDisplayValueOfValueSpecification("defaultValue", out var name, out var valueCategory))
                                                {
                                                    // A text value is stripped of surrounding double
                                                    // quotes, so "\"abc\"" becomes abc; other value
                                                    // categories are kept as displayed.
                                                    defaultValue = valueCategory == ValueCategory.TextValue ? name.Trim('\"') : name;
                                                }
                                                else if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, propertyChild, "defaultValue", out var dataProperty4))
                                                {
                                                    defaultValue = dataProperty4.Value;
                                                }
                                            }
                                        }

                                    }
                                }
                                else if (valueDataItem.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
                                {
                                    // A time trigger must have a non-empty when value; the unbound
                                    // message names the trigger rather than the event.
                                    EmptyCheck(valueDataItem, "when", childBase);
                                }
                                else if (valueDataItem.SchemaId.IsGeneralizationFrom("ChangeEvent".ToSchemaId()))
                                {
                                    // A change trigger's expression must use only variables the
                                    // executor knows.
                                    VarCheck(valueDataItem, "changeExpression");
                                }
                                else if (valueDataItem.SchemaId.IsGeneralizationFrom("CallEvent".ToSchemaId()))
                                {
                                }
                                // A Trigger child is fully handled above, so it is not tested
                                // against the kinds below.
                                continue;
                            }
                            if (childBase.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
                            {
                                continue;
                            }
                            if (childBase.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
                            {
                                continue;
                            }
                            if (childBase.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
                            {
                                continue;
                            }
                            // Activity, StateMachine and Interaction children are passed over;
                            // only an OpaqueBehavior child is grammar-checked.
                            if (childBase.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
                            {
                                var language = DataPropertyAccess.GetDataPropertyBy(childBase, "language");
                                var body = DataPropertyAccess.GetDataPropertyBy(childBase, "body");
                                GrammarCheck(childBase, "body", language?.Value, body?.Value);
                            }
                        }
                    }
                    else if (data.SchemaId.IsGeneralizationFrom("ConnectionPointReference".ToSchemaId()))
                    {
                        // A connection point reference is not validated here; its entry mapping is
                        // recorded in InoutPointCache.
                        EntryExitPointCheck(data);
                    }
                    else if (data.EqualType("EntryPoint", StateType.Basic))
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var item))
                        {
                            if (item.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
                            {
                                var target = allData.FindAll(c => c.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()) && c.TargetId == data.Id);
                                if (target == null || target.Count == 0)
                                {
                                    continue;
                                }
                                SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]的入口点[{data.Value}]存在输入转换", MsgType.Error);
                                _successed = false;
                                break;
                            }
                            var source = allData.FindAll(c => c.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()) && c.SourceId == data.Id);
                            if (source == null || source.Count == 0)
                            {
                                continue;
                            }
                            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]的入口点[{data.Value}]存在输出转换", MsgType.Error);
                            _successed = false;
                            break;
                        }
                    }
                    else if (data.EqualType("ExitPoint", StateType.Basic))
                    {
                        // Mirror of the entry point rule: a machine-level exit point may have no
                        // outgoing transition, and any other exit point may have no incoming one.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var item))
                        {
                            if (item.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
                            {
                                var source = allData.FindAll(c => c.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()) && c.SourceId == data.Id);
                                if (source == null || source.Count == 0)
                                {
                                    continue;
                                }
                                SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]的出口点[{data.Value}]存在输出转换", MsgType.Error);
                                _successed = false;
                                break;
                            }
                            var target = allData.FindAll(c => c.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()) && c.TargetId == data.Id);
                            if (target == null || target.Count == 0)
                            {
                                continue;
                            }
                            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]的出口点[{data.Value}]存在输入转换", MsgType.Error);
                            _successed = false;
                            break;
                        }
                    }

                }
                return _successed;
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, "");
                return false;
            }
        }
        /// <summary>
        /// 检查派生同步条的目标图元与连接同步条的源图元是否属于同一个复杂状态的不同区域
        /// </summary>
        /// <returns></returns>
        private bool CheckSpecialMapElement(ref List<string> errorMsgs, ref List<DataItem> dataItems)
        {
            foreach (var item in _mapset.ElementModels)
            {
                var model = item.Value;
                if (!model.TryGetDataItem(out var data))
                    continue;
                dataItems.Add(data);
                if (data.EqualType("Fork", StateType.Basic))
                {
                    string regionId = string.Empty;
                    string compositeStateId = string.Empty;
                    // Transitions whose source is the fork; a fork without any is skipped.
                    if (!DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var values))
                        continue;
                    {
                        foreach (var transition in values)
                        {
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, transition.TargetId, out var target))
                            {
                                continue;
                            }
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, target.OwnerId, out var targetRegion))
                                continue;
                            if (string.IsNullOrWhiteSpace(regionId))
                            {
                                regionId = target.OwnerId;
                                compositeStateId = targetRegion.OwnerId;
                            }
                            else
                            {
                                // Each later target is compared only with the first one, not with
                                // the targets in between.
                                if (regionId == target.OwnerId || (compositeStateId != targetRegion.OwnerId))
                                {
                                    errorMsgs.Add($"[{_mapset.Value}]中的派生同步条[{data.Value}]的目标图元必须属于同一个复杂状态的不同区域");
                                }
                            }
                        }
                    }
                }
                if (data.EqualType("Join", StateType.Basic))
                {
                    string regionId = string.Empty;
                    string compositeStateId = string.Empty;
                    // For a join, the transitions whose target is the join are examined, and their
                    // sources are held to the same region rule.
                    if (!DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out var values))
                        continue;
                    {
                        foreach (var transition in values)
                        {
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, transition.SourceId, out var source))
                            {
                                continue;
                            }
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, source.OwnerId, out var sourceRegion))
                                continue;
                            if (string.IsNullOrWhiteSpace(regionId))
                            {
                                regionId = source.OwnerId;
                                compositeStateId = sourceRegion.OwnerId;
                            }
                            else
                            {
                                if (regionId == source.OwnerId || (compositeStateId != sourceRegion.OwnerId))
                                {
                                    errorMsgs.Add($"[{_mapset.Value}]中的连接同步条[{data.Value}]的源图元必须属于同一个复杂状态的不同区域");
                                }
                            }
                        }
                    }
                }
            }

            // True only when neither a Fork nor a Join added a message.
            return errorMsgs.Count == 0;
        }
        private void GrammarCheck(DataItem dataItem, string property, string language, string body)
        {
            // An empty or null body is not checked.
            if (string.IsNullOrEmpty(body)) return;
            if (language == ScriptLanguageMap.ToString(ScriptLanguage.WOLF))
            {
            }
        }

        /// <summary>
        /// Reads the property's value specification as displayed text. If it names a variable the
        /// executor does not know, that variable is reported. The value "else", trimmed and in any
        /// case, is exempt. For example, the guard "x &gt; 0" with no x in Vars reports x as
        /// undefined.
        /// </summary>
        private void VarCheck(DataItem dataItem, string property)
        {
            if (dataItem.TryGetDisplayValueOfValueSpecification(property, out var value1, out var valueCategory))
            {
                if (!IsVarDefined(value1, out var para))
                    if (value1.ToLower().Trim() != "else") OutputVarUndefine(dataItem, property, para);//动态变量映射未定义
            }
        }

        /// <summary>
        /// Reports the property as unbound when it is missing or empty. When ownerData is given,
        /// the message names it instead of dataItem.
        /// </summary>
        private void EmptyCheck(DataItem dataItem, string property, DataItem ownerData = null)
        {
            //当定时变量为空时进行提示 如果是动态变量 可以运行过程中绑定速度 但是即使绑定也需是指针变量，直接进行语法校验，如果为动态变量还需执行过程中进行校验
            if (dataItem.TryGetDataProperty(property, out var data1))
                if (!String.IsNullOrEmpty(data1.Value)) return;
            OutputUnBinding(dataItem, property, ownerData);//参数未绑定
        }

        private void EntryExitPointCheck(DataItem data)
        {
            if (data.TryGetDataProperty("entry", out var value1) && !string.IsNullOrWhiteSpace(value1.Value))
            {
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value1.Value.TrimEnd(';'), out DataItem d);
                InoutPointCache.AddInOutPoint($"{data.Id}@@{data.Value}", $"{d.Id}@@{d.Value}");
            }
        }

        /// <summary>
        /// 判断变量是否定义
        /// </summary>
        /// <param name="str"></param>
        /// <param name="para"></param>
        /// <returns>返回true说明变量全部定义</returns>
        public bool IsVarDefined(string str, out string para)
        {
            // Tokens containing a double quote count as literals and are skipped. The first
            // unknown name is returned in para. The result is true when every name is known,
            // including when no names are found.
            para = string.Empty;
            var pars = GetParameters(str);
            foreach (var par in pars)
            {
                if (par.Contains("\""))
                {
                    continue;
                }
                if (!_scxmlExecutor.Vars().ContainsKey(par))
                {
                    para = par;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 获取状态机参数名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string[] GetParameters(string str)
        {
            // The script is split into language and body. WOLF bodies have every '@' removed
            // before names are extracted. JAVASCRIPT yields an empty string, so no variables are
            // checked for it. Any other language uses the body unchanged.
            var source = CollaborationScriptContent.Parsing(str);
            if (ScriptLanguageMap.Parse(source.Language) == ScriptLanguage.WOLF)
                return CollaborationParameters.GetVariableParameters(source.Body.Trim().Replace("@", string.Empty));
            if (ScriptLanguageMap.Parse(source.Language) == ScriptLanguage.JAVASCRIPT)
                return CollaborationParameters.GetVariableParameters("");
            //参数规则：字母开头 数字字母下划线组成
            return CollaborationParameters.GetVariableParameters(source.Body);
        }

        private void OutputGrammarError(DataItem dataItem, string property, string errorInfo = "")
        {
            // Any grammar error clears the shared result, so Compile returns false even while it
            // keeps checking.
            _successed = false;
            if (!string.IsNullOrEmpty(errorInfo))//custom optput error message
            {
                SimoxController.Instance().ConsoleService.WriteLine(errorInfo, MsgType.Error);
            }
            else
            {
                // Without a custom text, the message carries "mapsetId@itemId" and the property as
                // extra arguments to the console line.
                SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{dataItem.Value}]中的{property}语法错误。", MsgType.Error, false, _mapset.Id + "@" + dataItem.Id, property);
            }
        }

        private void OutputVarUndefine(DataItem dataItem, string property, string para)
        {
            // Clears the shared result and passes the undefined name itself as the last console
            // argument.
            _successed = false;
            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{dataItem.Value}]中的{property}参数{para}未定义", MsgType.Error, false, _mapset.Id + "@" + dataItem.Id, para);
        }

        private void OutputUnBinding(DataItem dataItem, string property, DataItem ownerData = null)
        {
            _successed = false;
            // Uses the owner's display value when one is given, otherwise the item's own.
            string name = ownerData?.Value ?? dataItem.Value;
            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{name}]中的{property}未绑定", MsgType.Error, false, _mapset.Id + "@" + dataItem.Id, property);
        }
        /// <summary>
        /// Resolves the property access service again on every read; nothing is cached.
        /// </summary>
        private static IDataPropertyAccess DataPropertyAccess
        {
            get
            {
                DataAccessService.GetProxy().GetService(out IDataPropertyAccess ipa);
                return ipa;
            }
        }
        /// <summary>
        /// 数值改变处理
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="datas"></param>
        private void ParameterChanged(string instanceId, List<SceneData> datas)
        {
            // Events for other instances are ignored.
            if (ExecuteContext.InstanceId != instanceId)
            {
                return;
            }
            foreach (var data in datas)
            {
                // Accepts scene data whose SceneId starts with this context id or equals the owner
                // id. Each parameter is written into the executor's locals even when the job is
                // not running, so the values are in place at the next start.
                if (data.SceneId.StartsWith(ExecuteContext.ContextId) || data.SceneId == _mapset.OwnerId)
                {
                    List<string> changeVars = new List<string>();
                    foreach (var cp in data.ContextParameters)
                    {
                        changeVars.Add(cp.Name);
                        _scxmlExecutor?.SetLocal(cp.Name, cp.RuntimeValue);
                    }
                    // Only while running, one ChangeTrigger event carries all changed names joined
                    // by ";"; for example, a and b give "a;b".
                    if (changeVars.Count > 0 && RunningState == RunningStates.Running)
                    {
                        var changeEvent = new EventBuilder(string.Join(";", changeVars), StepType.ChangeTrigger, _mapset.OwnerId, null)
                        {
                            Data = null
                        }.Build();
                        _scxmlExecutor?.TriggerEvents(changeEvent);
                    }
                }
            }
        }

        /// <summary>
        /// 信号触发事件处理
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="signalArg"></param>
        private void SignalTrigger(string instanceId, SignalMessageEventArg signalArg)
        {
            // Accepts signals for this instance, and environment trigger events from any instance.
            if (instanceId != ExecuteContext.InstanceId && !(signalArg.Message.SendType == SignalSendType.EnvironmentTriggerEvent))
            {
                return;
            }
            try
            {
                if (_scxmlExecutor != null && RunningState == RunningStates.Running)
                {
                    var sender = signalArg.Sender;
                    if (signalArg.Message.SendType == SignalSendType.SimulationTriggerSignal)
                    {
                        // Signals sent from the simulation itself are given the sender "user".
                        sender = "user";
                    }
                    // A message that has a ViaPort but no FormPort is dropped.
                    if (!string.IsNullOrEmpty(signalArg.Message.ViaPort) && string.IsNullOrEmpty(signalArg.Message.FormPort))
                        return;
                    // The event name joins the message id and name with "@@", and FormPort is
                    // passed as the port.
                    var signalEvent = new EventBuilder(signalArg.Message.Id + "@@" + signalArg.Message.Name, StepType.SignalTrigger, sender, signalArg.Message.FormPort)
                    {
                        Data = signalArg.Message
                    }.Build();
                    // The delay test uses only the message id. A match goes through
                    // DelayTriggerEvents; any other signal is triggered at once.
                    if (IsDelayTrigger(signalArg.Message.Id))
                        _scxmlExecutor.DelayTriggerEvents(signalEvent);
                    else
                        _scxmlExecutor.TriggerEvents(signalEvent);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "");
            }
        }

        /// <summary>
        /// Switches on propertyType after CapitalizeFirstLetter. Integer and Int parse to int, Real
        /// to double and Boolean to bool, falling back to 0, 0d or false when parsing fails.
        /// String, an unknown type or a null type returns the text unchanged. For example, ("Real",
        /// "2.5") gives 2.5 and ("Boolean", "yes") gives false.
        /// </summary>
        private static object ConvertPropertyValue(string propertyType, string propertyValue)
        {
            switch (propertyType?.CapitalizeFirstLetter())
            {
                case "Integer":
                case "Int":
                    if (int.TryParse(propertyValue, out var i)) return i;
                    return 0;
                case "Real":

                    if (double.TryParse(propertyValue, out var d)) return d;
                    return 0d;
                case "String":
                    return propertyValue;
                case "Boolean":
                    if (bool.TryParse(propertyValue, out var b)) return b;
                    return false;

            }
            return propertyValue;
        }
        public void OnStop(string instanceId, ExecuteMessageEventArg eventArg)
        {
            // Acts only when both the instance and the context match this job.
            if (instanceId != ExecuteContext.InstanceId || eventArg.Context != ExecuteContext.ContextId)
            {
                return;
            }
            // Only a stop request sent by this diagram's owner stops it. Unlike Stop, it prints no
            // console message and does not check whether the job is already stopped.
            if (eventArg.Sender == _mapset.OwnerId)
            {
                RunningState = RunningStates.Stop;
                _scxmlExecutor?.Stop();
            }
        }

    }
}
