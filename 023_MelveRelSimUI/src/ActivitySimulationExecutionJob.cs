/*
 * Runs one fUML activity as a scheduler job and checks its model. Build finds the activity's data
 * item by Key, creates the executor from the XMI stream and loads stored parameters from
 * DataCenter. Start pushes incoming signal parameters into the executor and runs it. Pause,
 * Continue, RunStep and Stop move RunningState and toggle the executor. The constructor subscribes
 * to three NotificationEventHub events, filtered by ExecuteContext ids, that carry parameter
 * changes, signals and stop requests into the executor until Unsubscribe. Compile and its helpers
 * walk the mapset's elements and report unbound properties, undefined variables and pin
 * mismatches, clearing _successed.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;
using MelveRel.Sim.DataService;
using MelveRel.Sim.DataService.GenerateXmi;
using MelveRel.Sim.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace MelveRel.Sim.UI
{
    public class ActivitySimulationExecutionJob : IExecutionJob
    {
        /// <summary>
        /// Assigned only through the ContextData setter. Compile reads its elements, and the
        /// Output* methods use its Value and Id to build a "mapsetId@itemId" locator.
        /// </summary>
        MapSetModel _mapset = null;
        global::Fuml.FUMLExecutor _fumlExecutor;
        /// <summary>
        /// Build resets this to true. Every Output* helper and each failed check in
        /// InputOutputPinCheck set it to false.
        /// </summary>
        bool _successed = true;
        /// <summary>
        /// Used only in console and log text, so it stays empty until ContextData receives a
        /// MapSetModel and Key resolves to a data item.
        /// </summary>
        string _activityName = string.Empty;
        public bool IsSynchronized { get; } = true;
        public RunningStates RunningState { get; private set; }
        /// <summary>
        /// The handlers stay attached to the static hub events until Unsubscribe runs. Every
        /// handler first compares instance ids, because all jobs receive every event.
        /// </summary>
        public ActivitySimulationExecutionJob(string key) 
        {
            this.Key = key;
            NotificationEventHub.JobParameterChanged += ParameterChanged;
            NotificationEventHub.SignalTrigger += SignalTrigger;
            NotificationEventHub.ExecuteStop += OnStop;
        }       
        public JobContext ExecuteContext { get; set; }
        public JobKinds JobKind => JobKinds.Activity;
        public string Key { get; set; }
        public string PreCondition { get; set; }
        public string PostCondition { get; set; }
        public object PreData { get; set; }
        /// <summary>
        /// Values that are not a MapSetModel are ignored, and the previous mapset is kept. The
        /// activity name is refreshed only when Key resolves in the current work.
        /// </summary>
        public object ContextData 
        { 
            get => _mapset;
            set 
            {
                if(value is MapSetModel model)
                {
                    _mapset = model;
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(id:Key, out DataItem data ))
                        _activityName = data.Value;
                }
            }
        }      
        /// <summary>
        /// Returns false without touching state when Key is not a data item in the current work.
        /// Otherwise it returns true; the model checks do not run here.
        /// </summary>
        public bool Build()
        {
            DataItem data;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id: Key, out data))
            {                
                // The stream is closed as soon as the executor has been constructed. The
                // null-conditional close tolerates a null stream.
                var stream = FumlXmiService.Instance.GetXmiStream();
                _fumlExecutor = new global::Fuml.FUMLExecutor(data.Id, data.Value, stream, this.ExecuteContext);
                stream?.Close();
                // Needs ExecuteContext to be set beforehand, because InitEngineVars reads its
                // InstanceId and ContextId.
                InitEngineVars();
                _successed = true;
                RunningState = RunningStates.READY;
                return _successed;
            }
            else
                return false;            
        }
        /// <summary>
        /// Accepted only from PAUSEING or DEBUG, and ignored in any other state. It clears both the
        /// pause flag and the step flag, so the executor runs freely again.
        /// </summary>
        public void Continue()
        {
            if (this.RunningState == RunningStates.PAUSEING || this.RunningState == RunningStates.DEBUG)
            {
                this.RunningState = RunningStates.RUNNING;
                this._fumlExecutor.Pause(false);
                this._fumlExecutor.RunningStep(false);
            }
        }
        /// <summary>
        /// Has an effect only while RUNNING, so repeated calls print the paused message once.
        /// </summary>
        public void Pause()
        {
            if(this.RunningState == RunningStates.RUNNING)
            {
                this.RunningState = RunningStates.PAUSEING;
                this._fumlExecutor.Pause(true);
                SimoxController.Instance().ConsoleService?.WriteLine($"活动[{_activityName}]仿真暂停...", MsgType.MSG);
            }
        }
        /// <summary>
        /// Has no state guard. Setting DEBUG lets a later Continue resume from step mode. The step
        /// flag is turned on and then one step is triggered.
        /// </summary>
        public void RunStep()
        {
            this.RunningState = RunningStates.DEBUG;
            this._fumlExecutor.RunningStep(true);
            this._fumlExecutor.TriggerStep(true);
        }
        /// <summary>
        /// Every exception is logged and not rethrown. An error in the parameter block therefore
        /// also skips the state change and the executor start below.
        /// </summary>
        public void Start()
        {
            SignalMessage signalMessage = null;
            try
            {
                if(PreData != null)
                {
                    // PreData of any type other than SignalMessage, or a signal with no
                    // parameters, leaves the executor's current parameters unchanged.
                    signalMessage = PreData as SignalMessage;
                    if(signalMessage!=null && signalMessage.Parameters?.Length>0 )
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id: Key, out DataItem data))
                        {
                            // Each parameter goes to the executor first, and then all of them are
                            // stored in DataCenter under Caller + "_" + data.Id. For example,
                            // caller "C1" and item "A7" give "C1_A7". Duplicate parameter names
                            // make ToDictionary throw after the executor has already been updated.
                            foreach (var sp in signalMessage.Parameters)
                                _fumlExecutor.SetParameter(sp.Name, sp.RuntimeValue);
                            DataCenter.Instance.UpdateData(ExecuteContext.InstanceId, ExecuteContext.Caller + "_" + data.Id,
                                signalMessage.Parameters.ToDictionary(c => c.Name, c => (object)c.RuntimeValue));
                        }
                        // The start is logged even when Key did not resolve and nothing was
                        // stored.
                        SimLog.Output(LogKind.INFO, $"活动【{_activityName}】启动仿真：(信号Id){signalMessage.Id}_(信号名称){signalMessage.Name}_(参数列表){GetParameterInfo(signalMessage.Parameters)}");

                    }                    
                }
                // The state becomes RUNNING before the executor starts, so ParameterChanged
                // already fires change events while the executor is starting.
                RunningState = RunningStates.RUNNING;
                SimoxController.Instance().ConsoleService.WriteLine($"活动[{_activityName}]仿真开始", MsgType.MSG);
                _fumlExecutor.Start();
            }
            catch(Exception ex) 
            {
                Log.Error("", ex);
            }         
        }

        /// <summary>
        /// Formats parameters as "name:value" joined by ";". For example, x=1 and y=2 give
        /// "x:1;y:2". A null or empty array returns the fixed no-parameter text.
        /// </summary>
        string GetParameterInfo(SignalParameter[] pars)
        {
            List<string> infos = new List<string>();
            if (pars != null) 
            {
                foreach (var p in pars)
                    infos.Add($"{p.Name}:{p.RuntimeValue}");
            }
            if (infos.Count > 0)
                return string.Join(";", infos);
            else
                return "无参";
        }

        /// <summary>
        /// Runs its body once until the state leaves STOP. The null-conditional call lets Stop run
        /// before Build has created an executor.
        /// </summary>
        public void Stop()
        {
            if(this.RunningState!= RunningStates.STOP)
            {
                this.RunningState = RunningStates.STOP;                
                SimoxController.Instance().ConsoleService?.WriteLine($"活动[{_activityName}]仿真结束",MsgType.MSG);
                _fumlExecutor?.Stop();
            }
        }
        /// <summary>
        /// Clears every parameter, then loads the ones stored under InstanceId and ContextId + "_"
        /// + Key. A null result leaves the executor with no parameters.
        /// </summary>
        private void InitEngineVars()
        {
            _fumlExecutor.ClearParameter();
            var datas = DataCenter.Instance.GetData(this.ExecuteContext.InstanceId, this.ExecuteContext.ContextId + "_" + Key);
            if(datas!=null)
            {
                foreach (var data in datas)
                    _fumlExecutor.SetParameter(data.Name, data.RuntimeValue);
            }          
        }
        /// <summary>
        /// For each element whose data item resolves, the first matching schema branch decides the
        /// checks. On an edge, guard must be non-empty only when the source is a DecisionNode, and
        /// variables are checked on every edge. The first ActivityParameterNode ends the whole
        /// loop, so elements enumerated after it are not checked. Exceptions are logged.
        /// </summary>
        private void Compile()
        {
            try
            {
                List<ElementItem> elementItems = _mapset.ElementModels.Values.ToList();
                foreach (ElementItem elementItem in elementItems)
                {
                    if (elementItem.TryGetDataItem(out DataItem dataItem))
                    {
                        // IsGeneralizationFrom also matches subtypes, so the order of the else-if
                        // chain decides which branch a derived schema takes.
                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")) ||//判断为控制边
                            dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))//判断为对象边
                        {
                            // The source is compared by exact schema equality, so subtypes of
                            // DecisionNode do not get the empty-guard check.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem sourceData))
                                if (sourceData.SchemaId == CustomizationExtend.ToSchemaId("DecisionNode"))//判断是否来源于决策节点
                                    EmptyCheck(dataItem, "guard");
                            VarCheck(dataItem, "guard");//判断是否使用未定义的自定义变量

                            Act_GrammarCheck(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SendSignalAction")))
                        {
                            EmptyCheck(dataItem, "signal");

                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
                        {
                            Act_GrammarCheck(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
                        {
                            Act_GrammarCheck(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction")))
                        {
                            Act_GrammarCheck(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallAction")))
                        {
                            Act_GrammarCheck(dataItem);
                        }
                        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }

        }
        /// <summary>
        /// Dispatches on the item's schema. Accept actions check their triggers' events, time
        /// events need "when", and opaque actions and behaviors call by CallBehaviorAction pass
        /// their body and language to GrammarCheck. Other call actions get no checks here.
        /// </summary>
        private void Act_GrammarCheck(DataItem dataItem)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
            {
                if(DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
                {
                    // The "event" property of each Trigger child names an event item. The property
                    // that must be bound depends on the event's exact schema: TimeEvent needs
                    // "when", SignalEvent needs "signal" and CallEvent needs "operation". An error
                    // names the accept action through ownerData.
                    var list = access.GetChildDataBySchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Trigger"));
                    foreach (var item in list)
                    {
                        if (item == null)
                            OutputGrammarError(dataItem, "Trigger");
                        var eventProperty = DataPropertyAccess.GetDataPropertyBy(item, "event");
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(eventProperty.Value, out DataItem wantedData))
                        {
                            if (wantedData.SchemaId == CustomizationExtend.ToSchemaId("TimeEvent"))
                                EmptyCheck(wantedData, "when", dataItem);
                            else if (wantedData.SchemaId == CustomizationExtend.ToSchemaId("SignalEvent"))
                                EmptyCheck(wantedData, "signal", dataItem);
                            else if (wantedData.SchemaId == CustomizationExtend.ToSchemaId("CallEvent"))
                                EmptyCheck(wantedData, "operation", dataItem);
                        }
                    }
                }           
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
            {
                EmptyCheck(dataItem, "when");
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction"))) 
            {
                // A missing body or language property leaves a null value, which is passed on to
                // GrammarCheck as null.
                dataItem.TryGetDataProperty("body", out DataProperty body);
                dataItem.TryGetDataProperty("language", out DataProperty language);
                Dictionary<string, object> outputParams = new Dictionary<string, object>();
                // Input pin names are keyed by their Value, so two pins with the same name share
                // one entry.
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> datas))
                {
                    foreach (var item in datas)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                        {
                            outputParams[item.Value] = new object();
                        }
                    }
                }
                GrammarCheck(language?.Value, body?.Value);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
            {
                // An Activity behavior gets its pins matched against its parameters. An
                // OpaqueBehavior gets its script checked, with the pins read from the action
                // itself rather than from the behavior.
                if (dataItem.TryGetDataProperty("behavior", out DataProperty behavior))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(behavior.Value, out DataItem behaviorData))
                    {
                        if (behaviorData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                        {
                            InputOutputPinCheck(dataItem, behaviorData);
                        }
                        else if (behaviorData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                        {
                            behaviorData.TryGetDataProperty("body", out DataProperty body);
                            behaviorData.TryGetDataProperty("language", out DataProperty language);
                            Dictionary<string, object> outputParams = new Dictionary<string, object>();
                            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> datas))
                            {
                                foreach (var item in datas)
                                {
                                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                                    {
                                        outputParams[item.Value] = new object();
                                    }
                                }
                            }
                            GrammarCheck(language?.Value, body?.Value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns at once for a null or empty body, then maps the language name to a
        /// ScriptLanguage value.
        /// </summary>
        private void GrammarCheck(string language, string body)
        {
            if (string.IsNullOrEmpty(body))
                return;
            var type = ScriptLanguageMap.Parse(language);
            if (type == ScriptLanguage.TEXT)
            {
            }
        }

        /// <summary>
        /// Collects the parameters referenced by the sub-activity's ActivityParameterNodes, then
        /// matches each Pin on the action to a parameter by name. Input pins need direction in or
        /// inout, and output pins need out or inout. Types must have equal values. Each failure
        /// writes an error and clears _successed.
        /// </summary>
        private void InputOutputPinCheck(DataItem callBehaviorAction, DataItem activity)
        {
            List<DataItem> actionPins;
            SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(activity.Id, out actionPins);
            var parameterNode = actionPins.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")));
            List<DataItem> behPins;
            SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(callBehaviorAction.Id, out behPins);
            var pins = behPins.FindAll(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin")));
            List<DataItem> paramsDatas = new List<DataItem>();
            foreach (var item in parameterNode)
            {
                if (item.TryGetDataProperty("parameter", out DataProperty result))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(result.Value, out DataItem parameter))
                    {
                        paramsDatas.Add(parameter);
                    }
                    else
                    {
                        SimoxController.Instance().ConsoleService.WriteLine($"子活动[{activity.Value}]的活动参数节点[{item.Value}]关联参数的参数[{result.Value}]不存在。", MsgType.ERROR);
                        this._successed = false;
                    }
                }
                else
                {
                    SimoxController.Instance().ConsoleService.WriteLine($"子活动[{activity.Value}]的活动参数节点[{item.Value}]未关联参数。", MsgType.ERROR);
                    this._successed = false;
                }
            }
            foreach (var pin in pins)
            {
                // Find returns the first parameter whose name matches, so with duplicate parameter
                // names only the first is compared.
                var paraPin = paramsDatas.Find(c => c.Value == pin.Value);
                if (paraPin != null)
                {
                    paraPin.TryGetDataProperty("direction", out DataProperty direction);
                    if (pin.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        // A missing direction property yields null, which fails both comparisons
                        // and is reported as a direction mismatch.
                        if (direction?.Value != "in" && direction?.Value != "inout")
                        {
                            SimoxController.Instance().ConsoleService.WriteLine($"子活动图的[{callBehaviorAction.Value}]上的引脚[{pin.Value}]与活动中的参数[{paraPin.Value}]方向不一致", MsgType.ERROR);
                            this._successed = false;
                        }
                    }
                    if (pin.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        if (direction?.Value != "out" && direction?.Value != "inout")
                        {
                            SimoxController.Instance().ConsoleService.WriteLine($"子活动图的[{callBehaviorAction.Value}]上的引脚[{pin.Value}]与活动中的参数[{paraPin.Value}]方向不一致", MsgType.ERROR);
                            this._successed = false;
                        }
                    }
                    paraPin.TryGetDataProperty("type", out DataProperty type);
                    pin.TryGetDataProperty("type", out DataProperty pinType);
                    if (type.Value != pinType.Value)
                    {
                        SimoxController.Instance().ConsoleService.WriteLine($"子活动[{activity.Value}]的参数{paraPin.Value}与主活动图的{callBehaviorAction.Value}的动作引脚{pin.Value}类型不一致。",MsgType.ERROR);
                        this._successed = false;
                    }
                }
                else
                {
                    SimoxController.Instance().ConsoleService.WriteLine($"子活动图的[{callBehaviorAction.Value}]上的引脚[{pin.Value}]在[{activity.Value}]中未找到名称与之名称相同的参数",MsgType.ERROR);
                    this._successed = false;
                }
            }
        }
        /// <summary>
        /// A missing value specification passes silently. A guard whose text is "else", ignoring
        /// case and surrounding spaces, is exempt even when its variables are undefined.
        /// </summary>
        private void VarCheck(DataItem dataItem, string property)
        {
            string content;
            ValueCategory category;
            if (dataItem.TryGetDisplayValueOfValueSpecification(property, out content, out category))
            {
                string para;
                if (!IsVarDefined(content, out para))
                {
                    if(content.ToLower().Trim() != "else")
                        OutputVarUndefine(dataItem, property, para);
                }                    
            }
        }
        /// <summary>
        /// Reports when the property is absent or its value is null or empty. ownerData lets the
        /// message name the owning element instead of the checked one.
        /// </summary>
        private void EmptyCheck(DataItem dataItem, string property, DataItem ownerData = null)
        {
            if (dataItem.TryGetDataProperty(property, out DataProperty result))
            {
                if (!string.IsNullOrEmpty(result.Value))
                    return;
            }
            OutputUnBinding(dataItem, property, ownerData);

        }
        /// <summary>
        /// A name passes when the executor defines it, or when the optional pinsVar contains it.
        /// Names containing a double quote are skipped as literals. For example, with executor
        /// parameters {x} and text using x and y, the method returns false with para "y". Needs
        /// Build first for _fumlExecutor.
        /// </summary>
        public bool IsVarDefined(string str, out string para, Dictionary<string, object> pinsVar = null)
        {
            para = string.Empty;
            var paras = GetParameters(str);
            foreach (var pr in paras)
            {
                if (pr.Contains("\""))
                {
                    continue;
                }
                if (!_fumlExecutor.GetParameters().ContainsKey(pr))
                {
                    if (pinsVar == null)
                    {
                        para = pr;
                        return false;
                    }
                    else if (!pinsVar.ContainsKey(pr))
                    {
                        para = pr;
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// For TEXT scripts "@" is stripped from the trimmed body, and EXEC scripts yield the
        /// variables of an empty string. Any other language passes the body unchanged.
        /// </summary>
        private string[] GetParameters(string str)
        {
            CollaborationScriptContent content = CollaborationScriptContent.Parsing(str);
            if (ScriptLanguageMap.Parse(content.Language) == ScriptLanguage.TEXT)
                return CollaborationParameters.GetVariableParameters(content.Body.Trim().Replace("@", string.Empty));
            else if(ScriptLanguageMap.Parse(content.Language)==ScriptLanguage.EXEC)
                return CollaborationParameters.GetVariableParameters("");
            else
                return CollaborationParameters.GetVariableParameters(content.Body);


        }
        /// <summary>
        /// A non-empty errorInfo is printed verbatim. Otherwise the message names the mapset and
        /// item and carries the "mapsetId@itemId" locator and the property.
        /// </summary>
        private void OutputGrammarError(DataItem dataItem, string property, string errorInfo = "")
        {
            this._successed = false;
            if (!string.IsNullOrEmpty(errorInfo))
                SimoxController.Instance().ConsoleService.WriteLine(errorInfo, MsgType.ERROR, true, "", "");
            else
                SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{dataItem.Value}]中的{property}语法错误。", MsgType.ERROR, false, $"{_mapset.Id}@{dataItem.Id}", property);
        }
        private void OutputVarUndefine(DataItem dataItem, string property, string para)
        {
            this._successed = false;
            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{dataItem.Value}]中的{property}参数{para}未定义", MsgType.ERROR, false, $"{_mapset.Id}@{dataItem.Id}", para);
        }
        private void OutputUnBinding(DataItem dataItem, string property, DataItem ownerData = null)
        {
            this._successed = false;
            SimoxController.Instance().ConsoleService.WriteLine($"[{_mapset.Value}]中[{ownerData?.Value ?? dataItem.Value}]中的{property}未绑定", MsgType.ERROR, false, $"{_mapset.Id}@{dataItem.Id}", property);
        }

        /// <summary>
        /// Fetched from the data access proxy on every read; no instance is cached.
        /// </summary>
        private static IDataPropertyAccess DataPropertyAccess
        {
            get
            {
                DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess access);
                return access;
            }
        }

        /// <summary>
        /// Only scenes whose SceneId equals Key are applied, and each parameter value is copied
        /// into the executor. A change event fires only while RUNNING and only if at least one
        /// parameter arrived, so a paused or ready job takes the values without reacting.
        /// </summary>
        private void ParameterChanged(string instanceId, List<Engine.SchedulingEngine.DC.SceneData> datas)
        {            
            if (this.ExecuteContext.InstanceId!=instanceId)
                return;            
            foreach (var data in datas)
            {
                if(data.SceneId==Key)
                {
                    //同步数据引擎中数据到当前活动执行中心
                    List<string> changedParas = new List<string>();
                    foreach(var p in data.ContextParameters)
                    {
                        changedParas.Add(p.Name);                       
                        _fumlExecutor?.SetParameter(p.Name, p.RuntimeValue);
                    }

                    if (changedParas.Count > 0 && this.RunningState == RunningStates.RUNNING)
                        _fumlExecutor?.FireChangeEvent(changedParas);
                }
            }
        }
        /// <summary>
        /// Drops signals from other instances and local signals sent from another context. Remote
        /// signals with a FormPort are dropped unless their Context matches. Signals with a ViaPort
        /// but no FormPort, and signals with an empty Id, are also dropped. Before Build, a null
        /// executor ignores every signal.
        /// </summary>
        private void SignalTrigger(string instanceId, SignalMessageEventArg signalArg)
        {
            if (instanceId != this.ExecuteContext.InstanceId)//判断是否为本调度的对象执行
                return;
            try
            {
                if (this._fumlExecutor != null)
                {
                    if (signalArg.Message.SendType == SignalSendType.Local  && signalArg.Sender != this.ExecuteContext.ContextId)//判断是否为本上下文场景
                        return;
                    if (signalArg.Message.SendType == SignalSendType.Remote && !string.IsNullOrEmpty(signalArg.Message.FormPort))
                    {
                        if (signalArg.Context != this.ExecuteContext.ContextId)//判断是否为本上下文场景
                            return;
                    }
                    if (!string.IsNullOrEmpty(signalArg.Message.ViaPort) && string.IsNullOrEmpty(signalArg.Message.FormPort))
                        return;
                    if(!string.IsNullOrEmpty( signalArg.Message.Id))
                        _fumlExecutor.FireSignalEvent(signalArg.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
            }
        }
        /// <summary>
        /// Acts only when instance and context both match and the sender is this job's Key. Unlike
        /// Stop, it sets STOP without the state guard and without a console message.
        /// </summary>
        public void OnStop(string instanceId, ExecuteMessageEventArg eventArg)
        {
            if (instanceId != this.ExecuteContext.InstanceId || eventArg.Context != this.ExecuteContext.ContextId)//判断是否为本上下文场景
                return;            
            if (eventArg.Sender == this.Key)
            {
                this.RunningState = RunningStates.STOP;
                this._fumlExecutor?.Stop();
            }
        }
        /// <summary>
        /// Detaches the three handlers the constructor attached. Removing a handler that is not
        /// attached has no effect.
        /// </summary>
        public void Unsubscribe()
        {
            NotificationEventHub.JobParameterChanged -= ParameterChanged;

            NotificationEventHub.SignalTrigger -= SignalTrigger;
            NotificationEventHub.ExecuteStop -= OnStop;
        }
    }
}
