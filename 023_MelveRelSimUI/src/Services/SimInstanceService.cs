/*
 * Turns a model element into a tree of SimulationInstance nodes for the simulation engine.
 * GenerateSimInstance picks a builder by schema kind: simulation configuration, behavior, class,
 * instance specification or instance table. Each builder recurses into called behaviors, typed
 * properties, slot values and lifelines, adding the results to SubInstances. One service object
 * keeps build state across these recursive calls: existInstanceList records each built
 * context_element key so repeated or cyclic pairs are skipped, contextMapping links contexts or
 * properties to instance specifications, and startObjectBehavior collects feature_behavior keys
 * that later flag instances. Calling GenerateSimInstance with isStartPoint true clears the key
 * list and starts a fresh mapping, so a new build begins that way.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.Interfaces.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UI.DiagramModeling;

namespace MelveRel.Sim.UI.Services
{
    /// <summary>
    /// All builder methods read and write the same fields, so the lists and dictionaries of one
    /// build stay in this object until the next start-point call resets some of them.
    /// </summary>
    public class SimInstanceService
    {
        /// <summary>
        /// Captured once when the service is constructed and used for lookups, map sets and child
        /// queries; several lookups go through SingleApp.Instance().CurrentWork again at call time
        /// instead.
        /// </summary>
        private ICurrentService currentService = SingleApp.Instance().CurrentWork;
        /// <summary>
        /// Filled by the constructor through the data access proxy; used for behavior diagrams,
        /// associated items through references and items inherited through generalization.
        /// </summary>
        private IDataItemAccess dataItemAccess = null;
        /// <summary>
        /// 用于存储上下文
        /// </summary>
        private List<string> existInstanceList = new List<string>();

        /// <summary>
        /// Set on every GenerateSimInstance call, nested ones included, and read by
        /// CreateSimInstanceByClass to add one extra behavior owned by the class being built.
        /// Nested calls pass no value, so they reset it to null.
        /// </summary>
        private DataItem specifiedBehavior = null;

        /// <summary>
        /// 用于存储有触发关系的对象
        /// </summary>
        private List<string> startObjectBehavior = new List<string>();

        /// <summary>
        /// 上下文映射
        /// </summary>
        private Dictionary<string, string> contextMapping = new Dictionary<string, string>();

        /// <summary>
        /// 正在判断求解类别的元素
        /// </summary>
        private HashSet<string> parameterKindVisiting = new HashSet<string>();

        /// <summary>
        /// Only resolves dataItemAccess; the other fields are initialised inline.
        /// </summary>
        public SimInstanceService()
        {
            // GetService fills the field through its out parameter; GetParameterSolvingKind checks
            // the field for null before using it.
            DataAccessService.GetProxy().GetService<IDataItemAccess>(out this.dataItemAccess);
        }


        #region 生成全局仿真实例
        /// <summary>
        /// 生成仿真实例
        /// </summary>
        /// <param name="dataItem">仿真实例根元素</param>
        /// <param name="isStartPoint">是否为仿真开始节点</param>
        /// <returns></returns>
        public SimulationInstance? GenerateSimInstance(DataItem? dataItem, bool isStartPoint = false, DataItem specifiedBehavior = null)
        {
            //如果是入口，则清空存储实例的集合
            //用于等于循环依赖时终止对于构建参数以及行为的仿真实例
            if (isStartPoint)
            {
                // Clearing here keeps an earlier build's keys from blocking anything in this one;
                // nested calls with isStartPoint false keep the list, so repeats anywhere in the
                // whole tree are detected.
                existInstanceList.Clear();
                // A new dictionary rather than Clear, so a mapping already attached to a
                // previously returned instance keeps its entries.
                contextMapping = new Dictionary<string, string>();
            }

            SimulationInstance? _simInstance = null;
            //如果元素为图形并且为相关类元素
            DataItem _diagramData = dataItem;
            // Stored in the field before any builder runs, because CreateSimInstanceByClass reads
            // the field rather than a parameter.
            this.specifiedBehavior = specifiedBehavior;
            // For a diagram, the element that owns it is built instead, such as the class behind a
            // structure diagram. The schema id tested next keeps the diagram element itself, which
            // the last branch below builds as a table. If the owner lookup fails, the diagram
            // stays and usually matches no branch.
            if (_diagramData.SchemaId.IsGeneralizationFrom("Diagram"))
            {
                //如果ic图
                if (_diagramData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700")
                {

                }
                else
                {
                    //如果为图，则获取图对应的类
                    if( currentService.TryGetDataItem( _diagramData.OwnerId, out DataItem _diaOwnerData))
                    {
                        _diagramData = _diaOwnerData;
                    }                    
                }                
            }

            //根据元素类型，生成仿真实例
            if (_diagramData.SchemaId.IsGeneralizationFrom( "SimulationConfig"))
            {
                // A configuration builds its execution target as a new start point, which clears
                // existInstanceList and replaces contextMapping during this call.
                _simInstance = CreateSimInstanceBySimConfig(_diagramData);
            }
            else if( _diagramData.SchemaId.IsGeneralizationFrom( "Behavior"))
            {
                // A behavior chosen directly is its own context, so its key becomes
                // behaviorId_behaviorId.
                _simInstance = CreateSimInstanceByBehavior(_diagramData, _diagramData);
            }
            // Any kind of class, a SysML block too: the shipped kinds of blocks target their stereotype, which the
            // special (first stereotype) match would compare with Class.
            else if (_diagramData.SchemaId.IsGeneralizationFrom("Class"))
            {
                // The class is passed as its own context, which makes CreateSimInstanceByClass
                // fill structure properties for it; in a start-point build, classId_classId is the
                // first key recorded, which the cycle check in CreateSimInstanceByClass compares
                // against.
                _simInstance = CreateSimInstanceByClass(_diagramData, _diagramData);
            }
            else if (_diagramData.SchemaId.IsGeneralizationFrom("InstanceSpecification"))
            {
                //此处的元素本身，可能是根数据，也能够是子数据，然后构建后，部分子数据替换根数据提供的属性
                _simInstance = CreateSimInstanceByInstanceSpe(_diagramData);
            }
            else if (_diagramData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700")  //InstanceSpecificationTable
            {
                //此处的元素本身，可能是根数据，也能够是子数据，然后构建后，部分子数据替换根数据提供的属性
                _simInstance = CreateSimInstanceByInstanceTab(_diagramData);
            }

            if( _simInstance != null)
            {
                // All roots of one build share the mapping dictionary of this service. A start
                // point begins a new dictionary, so entries from earlier builds do not carry over.
                _simInstance.ContextMapping = contextMapping;
            }

            // Null when the element matches none of the kinds, or when the chosen builder declines
            // it, for example an already built behavior, a behavior without a diagram or a
            // detected cycle.
            return _simInstance;
        }

        /// <summary>
        /// 生成含参仿真实例，仅用于求解，不能用作仿真
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        public SimulationInstance? GenerateParametricSimInstance( DataItem? dataItem)
        {
            // Nothing is cleared here and ContextMapping is not set, so keys left in
            // existInstanceList by an earlier build still cause matching context_element pairs to
            // be skipped.
            if (dataItem.SchemaId.IsGeneralizationFrom("Class"))
            {
                // isOnlyPara true skips classifier and specified behaviors at every level of the
                // class tree, leaving structure and solution models only.
                return CreateSimInstanceByClass(dataItem, dataItem, isOnlyPara : true);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("InstanceSpecification"))
            {
                // Instance specifications go through the normal builder, which also builds
                // classifier behaviors.
                return CreateSimInstanceByInstanceSpe(dataItem);
            }
            // Any other element kind yields null.
            return null;
        }


        #region 生成mas
        #region 创建依据【模拟配置】构建实例
        /// <summary>
        /// Builds the configuration root. It copies each present setting into SimConfigItems as its
        /// raw string, adds the execution target tree and one UI instance per listed UI id as
        /// children, then may flag start-object behaviors. Missing properties are simply left out
        /// of SimConfigItems.
        /// </summary>
        private SimulationInstance CreateSimInstanceBySimConfig(DataItem simConfig)
        {
            SimulationInstance _root = new SimulationInstance();
            // Element is the configuration itself; Context stays unset for configuration roots.
            _root.Element = simConfig;          
            _root.Type = ExecutionType.SimulationConfig;
            if (simConfig.TryGetDataProperty("timeVariableName", out DataProperty? timeVariableName))
            {
                _root.SimConfigItems["timeVariableName"] = timeVariableName.Value;
                // The time variable name is also pushed to SimulationParameterService for the
                // whole simulation, not only stored on this root.
                SimulationParameterService.Instance().SetSimTime(timeVariableName.Value);
            }
            if (simConfig.TryGetDataProperty("numberOfRuns", out DataProperty? numberOfRuns))
            {
                _root.SimConfigItems["numberOfRuns"] = numberOfRuns.Value;
            }
            if (simConfig.TryGetDataProperty("durationSimulationMode", out DataProperty? durationSimulationMode))
            {
                _root.SimConfigItems["durationSimulationMode"] = durationSimulationMode.Value;
            }
            //执行目标
            if (simConfig.TryGetDataProperty("executionTarget", out DataProperty? executionTarget))
            {
                //获得执行目标数据
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(executionTarget.Value, out DataItem? executionTargetData))
                {
                    //生成子实例
                    SimulationInstance? _subInstance = GenerateSimInstance(executionTargetData, true);
                    // The target was built with isStartPoint true, so existInstanceList now holds
                    // only its keys. contextMapping is the dictionary that the outer
                    // GenerateSimInstance call will also attach to this configuration root, and
                    // specifiedBehavior was reset to null.
                    if (_subInstance != null)
                    {
                        _root.SubInstances.Add(_subInstance);
                    }
                }
            }
            //UI
            if (simConfig.TryGetDataProperty("UI", out DataProperty? ui))
            {
                // IsGuids splits the property into ids; a value that does not parse gives no UI
                // children, and ids with no data item are skipped.
                if (GeneralExtensionClass.IsGuids(ui.Value, out List<string> uiIds))
                {
                    foreach (string id in uiIds)
                    {
                        //获得执行目标数据
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? uiData))
                        {
                            //生成子实例
                            SimulationInstance? _subInstance = CreateSimInstanceByUI(uiData);
                            if (_subInstance != null)
                            {
                                _root.SubInstances.Add(_subInstance);
                            }
                        }
                    }
                }
            }
            //silent
            if (simConfig.TryGetDataProperty("silent", out DataProperty? silent))
            {
                _root.SimConfigItems["silent"] = silent.Value;
            }
            //autoStart
            if (simConfig.TryGetDataProperty("autoStart", out DataProperty? autostart))
            {
                _root.SimConfigItems["autoStart"] = autostart.Value;
            }
            //clockRatio
            if (simConfig.TryGetDataProperty("clockRatio", out DataProperty? clockRatio))
            {
                _root.SimConfigItems["clockRatio"] = clockRatio.Value;
            }
            //startTime
            if (simConfig.TryGetDataProperty("startTime", out DataProperty? startTime))
            {
                _root.SimConfigItems["startTime"] = startTime.Value;
            }
            //endTime
            if (simConfig.TryGetDataProperty("endTime", out DataProperty? endTime))
            {
                _root.SimConfigItems["endTime"] = endTime.Value;
            }
            //stepSize
            if (simConfig.TryGetDataProperty("stepSize",out DataProperty? stepSize))
            {
                _root.SimConfigItems["stepSize"] = stepSize.Value;
            }
            //stepDelay
            if (simConfig.TryGetDataProperty("stepDelay", out DataProperty? stepDelay))
            {
                _root.SimConfigItems["stepDelay"] = stepDelay.Value;
            }
            //timeValue
            if (simConfig.TryGetDataProperty("timeValue", out DataProperty? timeValue))
            {
                _root.SimConfigItems["timeValue"] = timeValue.Value;
            }
            //timeUnit
            if (simConfig.TryGetDataProperty("timeUnit", out DataProperty? timeUnit))
            {
                _root.SimConfigItems["timeUnit"] = timeUnit.Value;
            }
            //fireValueChangeEvent
            if (simConfig.TryGetDataProperty("fireValueChangeEvent", out DataProperty? fireValueChangeEvent))
            {
                _root.SimConfigItems["fireValueChangeEvent"] = fireValueChangeEvent.Value;
            }


            // Runs after the target tree is built, because startObjectBehavior is filled while
            // activities are built.
            if (simConfig.TryGetDataProperty("autostartActiveObjects", out DataProperty? autostartActiveObjects))
            {
                // A value that is not a valid boolean, or is true, leaves all instances unflagged.
                if( bool.TryParse( autostartActiveObjects.Value, out bool autostartActiveObjectsResult))
                {
                    if( !autostartActiveObjectsResult && startObjectBehavior.Count > 0)
                    {
                        // Marks any instance in the tree whose context_element key matches a
                        // recorded feature_behavior pair. startObjectBehavior is never cleared in
                        // this class, so keys recorded in earlier builds also take part.
                        ResetUsedStartObjectBehaviorAction(_root.SubInstances);
                    }
                }
            }
            return _root;
        }
        #endregion

        #region 创建依据【行为】构建实例
        /// <summary>
        /// 创建依据【行为】构建实例 entry、doActivity、exit
        /// </summary>
        /// <param name="behabior"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByBehavior( DataItem behabior, DataItem context)
        {
            //如果已经构建，则直接结速
            if (existInstanceList.Exists(o => o == context.Id + "_" + behabior.Id))
            {
                // Already built for this context: returning null keeps a behavior that is reached
                // twice, or through a cycle, from appearing twice and stops endless recursion.
                // Callers drop null results.
                return null;
            }
            else
            {
                //如果为活动
                if (behabior.SchemaId.IsGeneralizationFrom("Activity"))
                {
                    // Each of the three builders records context_behavior in existInstanceList
                    // before it recurses, so a nested call back to the same pair stops at the
                    // check above.
                    return CreateSimInstanceByActivity(behabior, context);
                }
                //如果为状态图
                else if (behabior.SchemaId.IsGeneralizationFrom("StateMachine"))
                {
                    return CreateSimInstanceByStateMachine(behabior, context);
                }
                //如果为交互
                else if (behabior.SchemaId.IsGeneralizationFrom("Interaction"))
                {
                    // Other behavior kinds, opaque behaviors included, return null here; the class
                    // and instance specification builders create opaque classifier behaviors
                    // themselves.
                    return CreateSimInstanceByInteraction(behabior, context);
                }
                else
                {
                    //其他情况不需要进行构建
                    return null;
                }
            }
        }
        /// <summary>
        /// 如果为活动
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByActivity(DataItem activity, DataItem context)
        {
            // Builds an activity instance whose children are the behaviors reachable from its
            // actions; signals from signal events and accept-event triggers become Triggers.
            SimulationInstance _root = new SimulationInstance();
            _root.Element = activity;
            _root.Context = context;
            // The key is recorded before the diagram check, so an activity without a behavior
            // diagram returns null now and is also skipped on every later visit in the same build.
            existInstanceList.Add(context.Id + "_" + _root.Element.Id);
            _root.Type = ExecutionType.Activity;
            // Solution models for the activity are filled for this context before the children are
            // scanned.
            _root.SolutionModels = SimulationParameterService.Instance().FillSolutionModelsDataByBehavior(activity, context);
            //活动映射关系
            DataItem? _bDiagram = dataItemAccess.GetFirstBehaviorDiagram(activity.Id);
            if (_bDiagram != null)
            {
                // The stored map set is cloned per context id, while the original goes to the
                // animation cache; without a map set the instance is still built, just without
                // MapSetModel.
                if (currentService.TryGetMapSet(_bDiagram.Id, out MapSetModel? _mapset))
                {
                    SimulationDiagramService.Instance.AddAnimationCache(_mapset);
                    _root.MapSetModel = _mapset.CloneSimulationData(context.Id);
                }
            }
            else
            {
                return null;
            }
            //获得子节点
            if (currentService.TryGetChildDataItemsByOwner(activity.Id, out List<DataItem>? children))
            {
                // Replaces whatever list the instance started with; an activity with no children
                // returns null below instead of an empty instance.
                _root.SubInstances = new List<SimulationInstance>();
                //行为调用
                foreach (DataItem item in children)
                {
                    //CallBehaviorAction
                    if (item.SchemaId.IsGeneralizationFrom("CallBehaviorAction"))
                    {
                        if (item.TryGetDataProperty("behavior", out DataProperty propValue))
                        {
                            // A call back to this activity, or to the context element itself, is
                            // not expanded.
                            if (propValue.Value == activity.Id || propValue.Value == context?.Id)
                            {
                                continue;
                            }
                            if (currentService.TryGetDataItem(propValue.Value, out DataItem? calledBehaviorData))
                            {
                                // Called behaviors keep the outer context, so their keys are
                                // context_calledBehavior and each is built at most once per
                                // context.
                                SimulationInstance? _subInstance = CreateSimInstanceByBehavior(calledBehaviorData, context);
                                if (_subInstance != null) _root.SubInstances.Add(_subInstance);
                            }
                        }                        
                    }
                    //CallOperationAction
                    else if( item.SchemaId.IsGeneralizationFrom( "CallOperationAction"))
                    {
                        if (!item.TryGetDataProperty("operation", out DataProperty operation))
                        {
                            continue;
                        }
                        //根据操作获得方法属性
                        if (!currentService.TryGetDataItem(operation.Value, out DataItem operationData))
                        {
                            continue;
                        }
                        if (!operationData.TryGetDataProperty("method", out DataProperty method))
                        {
                            continue;
                        }
                        // The method property may list several behavior ids joined by semicolons;
                        // for example "a;b" yields two candidate behaviors, and a null value
                        // yields none.
                        string[] _methods = method.Value?.ToListBySplit(";") ?? Array.Empty<string>();

                        foreach( string _method in _methods)
                        {
                            //不能调试本身，避免无限循环调用
                            if (_method == context?.Id)
                            {
                                continue;
                            }
                            //将新行为构建
                            if( !SingleApp.Instance().CurrentWork.TryGetDataItem(_method, out DataItem? calledBehaviorData))
                            {
                                continue;
                            }
                            SimulationInstance? _subInstance = CreateSimInstanceByBehavior(calledBehaviorData, context);
                            if (_subInstance != null) _root.SubInstances.Add(_subInstance);

                        }                        
                    }
                    //SignalEvent
                    else if( item.SchemaId.IsGeneralizationFrom( "SignalEvent"))  //信号
                    {
                        if (item.TryGetDataProperty("signal", out DataProperty signal))
                        {
                            // Trigger names are kept unique, so a signal named by several events
                            // is stored once.
                            if (!_root.Triggers.Contains(signal.Value)) _root.Triggers.Add(signal.Value);
                        }
                    }
                    //如果为触发器
                    else if (item.SchemaId.IsGeneralizationFrom("AcceptEventAction"))
                    {
                        // For an accept-event action, only its first child that derives from
                        // Trigger is used, and signals come from the SignalEvents it references
                        // through "ref" associations.
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(item.Id, out List<DataItem>? accNodes))
                        {
                            //查找触发器
                            DataItem? _acc = accNodes.Find(o => o.SchemaId.IsGeneralizationFrom("Trigger"));
                            if (_acc != null)
                            {
                                List<DataItem> _signals = dataItemAccess.GetAssociatedDataItemBySource(_acc.Id, "ref");
                                foreach (DataItem _data in _signals)
                                {
                                    if (_data.SchemaId.IsGeneralizationFrom("SignalEvent"))
                                    {
                                        if (_data.TryGetDataProperty("signal", out DataProperty signal))
                                        {
                                            if (!_root.Triggers.Contains(signal.Value)) _root.Triggers.Add(signal.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (item.SchemaId.IsGeneralizationFrom("CreateObjectAction"))
                    {
                        if (item.TryGetDataProperty("classifier", out DataProperty classifier))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(classifier.Value, out DataItem classifierData))
                            {
                                if (classifierData.SchemaId.IsGeneralizationFrom("Class"))
                                {
                                    if (classifierData.TryGetDataProperty("classifierBehavior", out DataProperty classifierBehavior))
                                    {
                                        // A created class whose classifier behavior is this same
                                        // activity is not expanded again.
                                        if (classifierBehavior.Value == activity.Id)
                                        {
                                            continue;
                                        }
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(classifierBehavior.Value, out DataItem? calledBehaviorData))
                                        {
                                            SimulationInstance? _subInstance = CreateSimInstanceByBehavior(calledBehaviorData, context);
                                            if (_subInstance != null) _root.SubInstances.Add(_subInstance);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //StartObjectBehaviorAction，找到StartObjectBehaviorAction关系引入的对象行为
                    else if (item.SchemaId.IsGeneralizationFrom("StartObjectBehaviorAction"))
                    {
                        // Records which object behaviors are started, without building them. The
                        // chain runs from an InputPin of the action, through an incoming relation
                        // from an OutputPin, to the ReadStructuralFeatureAction owning that pin,
                        // the feature it reads, the feature's type and that type's
                        // classifierBehavior.
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(item.Id, out List<DataItem>? startNodes))
                        {
                            //找到与输出相关节点，如输出对应类的属性
                            foreach (DataItem _object in startNodes)
                            {
                                if (!_object.SchemaId.IsGeneralizationFrom("InputPin"))
                                {
                                    continue;
                                }
                                //获取特征，用于找到特征的值
                                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(_object.Id, out List<DataItem>? _sValues))
                                {
                                    foreach (DataItem _source in _sValues)
                                    {
                                        // Only relations whose source exists and derives from
                                        // OutputPin continue.
                                        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(_source.SourceId, out DataItem readSF) || !readSF.SchemaId.IsGeneralizationFrom("OutputPin"))
                                        {
                                            continue;
                                        }
                                        //获取属性节点
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(readSF.OwnerId, out DataItem readStruNode))
                                        {
                                            if (readStruNode.SchemaId.IsGeneralizationFrom("ReadStructuralFeatureAction"))
                                            {
                                                if (readStruNode.TryGetDataProperty("structuralFeature", out DataProperty structuralFeature))
                                                {
                                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(structuralFeature.Value, out DataItem structuralFeatureI))
                                                    {
                                                        if (structuralFeatureI.TryGetDataProperty("type", out DataProperty proType) && SingleApp.Instance().CurrentWork.TryGetDataItem(proType.Value, out DataItem proData))
                                                        {
                                                            // The key featureId_behaviorId equals the
                                                            // context_element key of the behavior instance built
                                                            // when the class tree reaches that feature as a
                                                            // property, which is what
                                                            // ResetUsedStartObjectBehaviorAction looks for.
                                                            if (proData.TryGetDataProperty("classifierBehavior", out DataProperty behavior))
                                                            {
                                                                //调用封装
                                                                startObjectBehavior.Add(structuralFeatureI.Id + "_" + behavior.Value);
                                                            }
                                                        }
                                                    }                                                    
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // An activity with no owned children gives no instance.
                return null;
            }
            return _root;
        }
        /// <summary>
        /// 如果为状态图
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByStateMachine(DataItem stateMachine, DataItem context)
        {
            // Builds a state machine instance from the states and transitions in its regions.
            // State entry, doActivity, exit and submachine behaviors and transition effects become
            // children, and SignalEvent triggers become Triggers.
            SimulationInstance _root = new SimulationInstance();
            _root.Element = stateMachine;
            _root.Context = context;
            // The key is recorded first, as with activities, so recursion into state behaviors
            // that lead back here stops.
            existInstanceList.Add(context.Id + "_" + _root.Element.Id);
            _root.Type = ExecutionType.StateMachine;
            _root.SolutionModels = SimulationParameterService.Instance().FillSolutionModelsDataByBehavior(stateMachine, context);
            //活动映射关系
            DataItem? _bDiagram = dataItemAccess.GetFirstBehaviorDiagram(stateMachine.Id);
            if (_bDiagram != null)
            {
                if (currentService.TryGetMapSet(_bDiagram.Id, out MapSetModel? _mapset))
                {
                    _root.MapSetModel = _mapset.CloneSimulationData(context.Id);
                    SimulationDiagramService.Instance.AddAnimationCache(_mapset);
                }
            }
            else
            {
                // Without a behavior diagram there is no instance, even though the key stays
                // recorded.
                return null;
            }

            if (currentService.TryGetChildDataItemsByOwner(stateMachine.Id, out List<DataItem>? children))
            {
                foreach (DataItem _data in children)
                {
                    //如果为【Region】
                    if (_data.SchemaId.IsGeneralizationFrom("Region"))
                    {
                        if (currentService.TryGetAllDataItemsByOwner(_data.Id, out List<DataItem>? chilidren))
                        {
                            foreach (DataItem item in chilidren)
                            {
                                //如果为状态【State】
                                if (item.SchemaId.IsGeneralizationFrom("State", true))
                                {
                                    //判断状态Entry属性
                                    if (item.TryGetDataProperty("entry", out DataProperty entry))
                                    {
                                        // A state whose entry is the context element skips the
                                        // rest of that state, so its doActivity, exit and
                                        // submachine are not examined.
                                        if (entry.Value == context?.Id)
                                        {
                                            continue;
                                        }
                                        //获得执行数据
                                        if (currentService.TryGetDataItem(entry.Value, out DataItem entryData))
                                        {
                                            // entry, doActivity and exit are built in that order
                                            // for each state, all under the same context.
                                            SimulationInstance? subIns = CreateSimInstanceByBehavior(entryData, context);
                                            if (subIns != null)
                                            {
                                                _root.SubInstances.Add(subIns);
                                            }
                                        }
                                    }
                                    //判断状态DoAction属性
                                    if (item.TryGetDataProperty("doActivity", out DataProperty DoAction))
                                    {
                                        if (DoAction.Value == context?.Id)
                                        {
                                            continue;
                                        }
                                        //获得执行数据
                                        if (currentService.TryGetDataItem(DoAction.Value, out DataItem DoActionData))
                                        {
                                            SimulationInstance? subIns = CreateSimInstanceByBehavior(DoActionData, context);
                                            if (subIns != null)
                                            {
                                                _root.SubInstances.Add(subIns);
                                            }
                                        }
                                    }
                                    //判断状态Exit属性
                                    if (item.TryGetDataProperty("exit", out DataProperty exit))
                                    {
                                        if (exit.Value == context?.Id)
                                        {
                                            continue;
                                        }
                                        //获得执行数据
                                        if (currentService.TryGetDataItem(exit.Value, out DataItem exitData))
                                        {
                                            SimulationInstance? subIns = CreateSimInstanceByBehavior(exitData, context);
                                            if (subIns != null)
                                            {
                                                _root.SubInstances.Add(subIns);
                                            }
                                        }
                                    }
                                    //判断StateMachine
                                    if (item.TryGetDataProperty("submachine", out DataProperty submachine))
                                    {
                                        //获得执行数据
                                        if (submachine.Value != stateMachine.Id && currentService.TryGetDataItem(submachine.Value, out DataItem submachineData))
                                        {
                                            // A submachine equal to this state machine is not
                                            // expanded.
                                            SimulationInstance? subIns = CreateSimInstanceByBehavior(submachineData, context);
                                            if (subIns != null)
                                            {
                                                _root.SubInstances.Add(subIns);
                                            }
                                        }
                                    }
                                }
                                //如果为转换【Transition】
                                else if (item.SchemaId.IsGeneralizationFrom("Transition", true))
                                {
                                    // Transition effects are built only when they derive from
                                    // Behavior; a transition's single trigger adds its signal to
                                    // Triggers when it is a SignalEvent.
                                    if (item.TryGetDataProperty("effect", out DataProperty effect))
                                    {
                                        //获得执行数据
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(effect.Value, out DataItem effectData))
                                        {
                                            //如果为行为
                                            if (effectData.SchemaId.IsGeneralizationFrom("Behavior"))
                                            {
                                                SimulationInstance? subIns = CreateSimInstanceByBehavior(effectData, context);
                                                if (subIns != null) _root.SubInstances.Add(subIns);
                                            }
                                        }
                                    }
                                    if (item.TryGetDataProperty("trigger", out DataProperty trigger))
                                    {
                                        //获得执行数据
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(trigger.Value, out DataItem triggerData))
                                        {
                                            //如果为SignalEvent
                                            if (triggerData.SchemaId.IsGeneralizationFrom("SignalEvent"))
                                            {
                                                if (triggerData.TryGetDataProperty("signal", out DataProperty signal))
                                                {
                                                    if (!_root.Triggers.Contains(signal.Value)) _root.Triggers.Add(signal.Value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Unlike an activity, a state machine with no children still returns its instance.
            return _root;
        }
        /// <summary>
        /// 如果为交互
        /// </summary>
        /// <param name="interaction"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByInteraction(DataItem interaction, DataItem context)
        {
            // Builds an interaction instance whose children are the trees of the classes that type
            // the properties its lifelines represent.
            SimulationInstance _root = new SimulationInstance();
            _root.Element = interaction;
            _root.Context = context;
            existInstanceList.Add(context.Id + "_" + _root.Element.Id);
            // No solution models are filled for interactions.
            _root.Type = ExecutionType.Interaction;

            //活动映射关系
            DataItem? _bDiagram = dataItemAccess.GetFirstBehaviorDiagram(interaction.Id);
            if (_bDiagram != null)
            {
                if (currentService.TryGetMapSet(_bDiagram.Id, out MapSetModel? _mapset))
                {
                    _root.MapSetModel = _mapset.CloneSimulationData(context.Id);
                    SimulationDiagramService.Instance.AddAnimationCache(_mapset);
                }
            }
            else
            {
                return null;
            }

            if (currentService.TryGetChildDataItemsByOwner(interaction.Id, out List<DataItem>? children))
            {
                foreach (DataItem _data in children)
                {
                    //如果为角色
                    if (!_data.SchemaId.IsGeneralizationFrom("Lifeline"))
                    {
                        continue;
                    }
                    // Each Lifeline leads through represents to a property and then to its type;
                    // any missing link skips that lifeline.
                    if (!_data.TryGetDataProperty("represents", out DataProperty represents))
                    {
                        continue;
                    }
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(represents.Value, out DataItem represents_p))
                    {
                        continue;
                    }
                    if (!represents_p.TryGetDataProperty("type", out DataProperty represents_pType))
                    {
                        continue;
                    }
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(represents_pType.Value, out DataItem represents_pTypeD))
                    {
                        continue;
                    }
                    // The type is built through GenerateSimInstance as a non-start point, so
                    // existInstanceList is kept, but specifiedBehavior is reset to null and the
                    // returned instance gets the current contextMapping.
                    SimulationInstance? subIns = GenerateSimInstance(represents_pTypeD);
                    if (subIns != null) _root.SubInstances.Add(subIns);
                }
            }
            return _root;
        }

        /// <summary>
        /// Builds a leaf for an opaque behavior: no key is added to existInstanceList, no diagram
        /// is looked up and no children are added, so it is built again each time a class refers to
        /// it.
        /// </summary>
        private SimulationInstance? CreateSimInstanceByOpaqueBehavior(DataItem opaqueBehavior, DataItem context)
        {
            SimulationInstance _root = new SimulationInstance();
            _root.Element = opaqueBehavior;
            _root.Context = context;
            _root.Type = ExecutionType.OpaqueBehavior;
            _root.SolutionModels = SimulationParameterService.Instance().FillSolutionModelsDataByBehavior(opaqueBehavior, context);

            return _root;
        }
        #endregion

        #region 创建依据【Class】构建实例
        /// <summary>
        /// 创建依据【Class】构建实例
        /// <para>需要继续构建组合结构与行为的数据，行为暂不构建，需要传递参数</para>
        /// <para>组合结构需要构建超类数据、属性数据相关行为</para>
        /// </summary>
        /// <param name="_class"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByClass( DataItem _class, DataItem context, ExecutionType ownerType = ExecutionType.None, bool isOnlyPara = false)
        {
            // Builds a class instance holding the class's behaviors and, for each property typed
            // by another class, a child class instance whose context is that property.
            SimulationInstance root = new SimulationInstance();
            root.Element = _class;//自身
            root.Context = context;
            // The key is recorded before the parametric check and before the children, so the
            // property loop below skips a property whose property_type pair is already built.
            existInstanceList.Add(context.Id + "_" + root.Element.Id);
            //含参数求解元素处理
            ParametricKind _parakind = GetParameterSolvingKind(_class, out bool isInherit);
            // A class becomes a parametric solve master when it is classified as constraint,
            // Modelica (Strong), FMU or Simulink block, unless an ancestor already is one; nested
            // classes inside a master fall to the else branch.
            if (ownerType != ExecutionType.ParametricSolveMaster &&  (_parakind == ParametricKind.Constraint || _parakind == ParametricKind.Strong || _parakind == ParametricKind.FMU || _parakind == ParametricKind.SimulinkBlock ))
            {
                root.Type = ExecutionType.ParametricSolveMaster;
                //数据节点组合
                root.SolutionModels = SimulationParameterService.Instance().FillSolutionModelsByParameter(_class);
                //物理结构图
                if (TryGetCompositeStructureDiagram(_class.Id, isInherit, out MapSetModel? _mapset, out List<MapSetModel>? _defaultmapset))
                {
                    // The first composite structure diagram becomes MapSetModel and any others go
                    // to DefaultMapset.
                    root.MapSetModel = _mapset;
                    root.DefaultMapset = _defaultmapset;
                }
            }
            else
            {
                // Inside a parametric master, reaching the class the build started from ends this
                // branch. For example, a build starting at class A records A_A first; if a part
                // below a master is typed by A again, this returns null with a warning.
                if (ownerType == ExecutionType.ParametricSolveMaster && _class.Id + "_" + _class.Id == existInstanceList.FirstOrDefault())
                {
                    Log.Warning($"组织仿真实例识别到模型结构存在循环：【{context.Value}:{_class.Value}】");
                    return null;
                }
                //如果是组合结构图
                if (TryGetCompositeStructureDiagram(_class.Id, isInherit, out MapSetModel _mapset, out List<MapSetModel> _defaultmapset))
                {
                    root.MapSetModel = _mapset;
                    root.DefaultMapset = _defaultmapset;
                }

                // Under a parametric master a class stays None even when it has a diagram, so only
                // the master runs as a structure.
                if (root.MapSetModel != null &&  ownerType != ExecutionType.ParametricSolveMaster) //如果存在组合结构图并且不伴随含参的执行
                {
                    root.Type = ExecutionType.CompositeStructure;
                }
                else
                {
                    root.Type = ExecutionType.None;
                }

                // Only a class built as its own context, the root of a class build, gets structure
                // properties; classes reached through properties have the property as context and
                // get none.
                if (_class.Id == context.Id)
                {
                    root.SolutionModels = SimulationParameterService.Instance().FillStructurePropertiesByClass(_class);
                }
            }
            //类行为
            if (!isOnlyPara)
            {
                // Skipped when isOnlyPara is set, so parametric-only builds carry no behaviors.
                if(_class.TryGetDataProperty("classifierBehavior", out DataProperty classifierBehaviorProp))
                {
                    //获得类元素绑定的行为
                    if (currentService.TryGetDataItem(classifierBehaviorProp.Value, out DataItem classifierBehavior))
                    {                        
                        if( classifierBehavior.SchemaId.IsGeneralizationFrom( "OpaqueBehavior"))
                        {
                            // Opaque classifier behaviors are added without a key check;
                            // CreateSimInstanceByOpaqueBehavior always returns an instance.
                            root.SubInstances.Add(CreateSimInstanceByOpaqueBehavior(classifierBehavior, context));
                        }
                        else if( classifierBehavior.SchemaId.IsGeneralizationFrom("Behavior"))
                        {
                            // Checked here as well as inside CreateSimInstanceByBehavior; both use
                            // the same context_behavior key.
                            if (!existInstanceList.Exists(o => o == context.Id + "_" + classifierBehavior.Id))
                            {
                                SimulationInstance? behaviorIns = CreateSimInstanceByBehavior(classifierBehavior, context);
                                if (behaviorIns != null)
                                {
                                    root.SubInstances.Add(behaviorIns);
                                }
                            }                            
                        }
                    }
                }
                if( specifiedBehavior != null)
                {
                    // The specified behavior is added only to the class that owns it, and only
                    // when it is not already the classifier behavior, so it is not built twice.
                    // classifierBehaviorProp is null when the class has no classifierBehavior,
                    // which the conditional access allows.
                    if (specifiedBehavior.Id != classifierBehaviorProp?.Value && currentService.TryGetDataItem(specifiedBehavior.OwnerId, out DataItem specifiedBehaviorOwner) && specifiedBehaviorOwner.Id == _class.Id)
                    {
                        if (!existInstanceList.Exists(o => o == context.Id + "_" + specifiedBehavior.Id))
                        {
                            SimulationInstance? behaviorIns = CreateSimInstanceByBehavior(specifiedBehavior, context);
                            if (behaviorIns != null)
                            {
                                root.SubInstances.Add(behaviorIns);
                            }
                        }
                    }
                }
            }

            #region
            //查找通过类的特征关联的类进行构建
            //获得类的特征
            //Property,查找type关联数据，互相引用可能会导致死循环
            if (currentService.TryGetChildDataItemsByOwner(_class.Id, out List<DataItem>? properties))
            {
                foreach (DataItem item in properties)
                {
                    //如果为属性节点
                    if (item.SchemaId.IsGeneralizationFrom("Property"))
                    {
                        // Properties without a type add nothing.
                        if (!item.TryGetDataProperty("type", out DataProperty typeProperty))
                        {
                            continue;
                        }
                        //引用，则不再构建
                        if (typeProperty.Value == _class.Id)
                        {
                            continue;
                        }
                        //继承，则不再构建
                        if (typeProperty.Value == _class.OwnerId)
                        {
                            // Also skipped: a property typed by the element that owns this class.
                            continue;
                        }
                        //如果已经构建，则不再构建
                        if (existInstanceList.Exists(o => o == item.Id + "_" + typeProperty.Value))
                        {
                            // Matches the key that an earlier visit recorded with this property as
                            // context and this type as element.
                            continue;
                        }
                        //获得属性对应类型数据
                        if (currentService.TryGetDataItem(typeProperty.Value, out DataItem? getClassData))
                        {
                            //当属性为类，则依据类构建的仿真实例，构建的实例不为类的本身，而是类的特征
                            if (getClassData.SchemaId.IsGeneralizationFrom("Class"))
                            {
                                // The child uses the property as context. ownerType passes
                                // ParametricSolveMaster down once any ancestor is a master;
                                // otherwise it passes this root's type, which matters only when
                                // this class itself is the master.
                                SimulationInstance? subIns = CreateSimInstanceByClass(getClassData, item, ownerType == ExecutionType.ParametricSolveMaster ? ExecutionType.ParametricSolveMaster : root.Type, isOnlyPara);
                                if (subIns != null)
                                {
                                    root.SubInstances.Add(subIns);
                                }
                            }
                        }
                    }
                }
            }


            #endregion

            // Every path returns an instance except the cycle case above.
            return root;
        }

        /// <summary>
        /// 构建实例规范
        /// </summary>
        /// <param name="instanceSpe"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByInstanceSpe(DataItem instanceSpe)
        {
            // _replace walks the finished tree depth first and lets SimulationParameterService
            // overwrite solution data and behavior data with values from this instance
            // specification; it is declared as null first so the lambda can call itself.
            Action<SimulationInstance> _replace = null;
            _replace = ins =>
            {
                SimulationParameterService.Instance().SolutionDataReplaceByInstanceSpe(ins.SolutionModels, instanceSpe);
                SimulationParameterService.Instance().BehaviorDataReplaceByInstanceSpe(ins, instanceSpe);
                foreach( SimulationInstance _item in ins.SubInstances)
                {
                    _replace(_item);
                }                
            };

            SimulationInstance? _root = null;
            //获得【分类器】属性
            if( instanceSpe.TryGetDataProperty( "classifier", out DataProperty classifierProp) && GeneralExtensionClass.IsGuids(classifierProp.Value, out List<string> classifierIds))
            {
                // Each classifier builds a full tree, but _root is overwritten on each pass, so
                // with several classifiers only the last one found is returned.
                foreach( var _id in classifierIds)
                {
                    //根据分类器找到数据
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(_id, out DataItem classData))
                    {                        
                        // The specification is passed as both the root instance and the instance,
                        // and the classifier is its own context, so the classifier's structure
                        // properties are filled.
                        _root = CreateSimInstanceByClassifierWithInstanceSpe( instanceSpe, classData, instanceSpe, classData);
                        // After building, Element is switched from the classifier to the
                        // specification, so the root stands for the specification.
                        _root.Element = instanceSpe;
                        _replace(_root);
                    }
                }
            }

            return _root;
        }

        /// <summary>
        /// 根据实例规范创建实例
        /// </summary>
        /// <param name="classifier"></param>
        /// <param name="instanceSpe"></param>
        /// <param name="context"></param>
        /// <param name="ownerType"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByClassifierWithInstanceSpe( DataItem rootInstance, DataItem classifier, DataItem instanceSpe, DataItem context, ExecutionType ownerType = ExecutionType.None)
        {
            // Builds a classifier instance as CreateSimInstanceByClass does, but properties with a
            // slot in the instance specification are built from the slot's instance and its
            // classifier, and slot values override behavior parameters.
            SimulationInstance root = new SimulationInstance();
            root.Element = classifier;//自身
            root.Context = context;
            // The key is instanceSpecId_classifierId, so the same classifier may be built once per
            // instance specification.
            existInstanceList.Add(instanceSpe.Id + "_" + root.Element.Id);
            //含参数求解元素处理
            ParametricKind _parakind = GetParameterSolvingKind(classifier, out bool isInherit);
            if (ownerType != ExecutionType.ParametricSolveMaster && (_parakind == ParametricKind.Constraint || _parakind == ParametricKind.Strong || _parakind == ParametricKind.FMU || _parakind == ParametricKind.SimulinkBlock))
            {
                root.Type = ExecutionType.ParametricSolveMaster;
                //数据节点组合
                root.SolutionModels = SimulationParameterService.Instance().FillSolutionModelsByParameter(classifier);
                //物理结构图
                if (TryGetCompositeStructureDiagram(classifier.Id, isInherit, out MapSetModel? _mapset, out List<MapSetModel>? _defaultmapset))
                {
                    root.MapSetModel = _mapset;
                    root.DefaultMapset = _defaultmapset;
                }
            }
            else
            {
                //如果是组合结构图
                if (TryGetCompositeStructureDiagram(classifier.Id, isInherit, out MapSetModel _mapset, out List<MapSetModel> _defaultmapset))
                {
                    root.MapSetModel = _mapset;
                    root.DefaultMapset = _defaultmapset;
                }

                // Here any classifier with a diagram becomes CompositeStructure, whatever
                // ownerType is.
                if (root.MapSetModel != null)
                {
                    root.Type = ExecutionType.CompositeStructure;
                }
                else
                {
                    root.Type = ExecutionType.None;
                }

                // True only for the top call from CreateSimInstanceByInstanceSpe; nested calls
                // pass the property as context.
                if (classifier.Id == context.Id)
                {
                    root.SolutionModels = SimulationParameterService.Instance().FillStructurePropertiesByClass(classifier);
                }
            }            
            //类行为            
            if (classifier.TryGetDataProperty("classifierBehavior", out DataProperty classifierBehaviorProp))
            {
                //获得类元素绑定的行为
                if (currentService.TryGetDataItem(classifierBehaviorProp.Value, out DataItem classifierBehavior))
                {
                    SimulationInstance? instanceIns = null;
                    if (classifierBehavior.SchemaId.IsGeneralizationFrom("OpaqueBehavior"))
                    {
                        instanceIns = CreateSimInstanceByOpaqueBehavior(classifierBehavior, context);
                    }
                    else if (classifierBehavior.SchemaId.IsGeneralizationFrom("Behavior"))
                    {
                        // This check uses specId_behaviorId; CreateSimInstanceByBehavior then
                        // checks contextId_behaviorId as well.
                        if (!existInstanceList.Exists(o => o == instanceSpe.Id + "_" + classifierBehavior.Id))
                        {
                            // Before the behavior is built, the context is mapped to the instance
                            // specification that supplies its values: the classifier at top level,
                            // or the property in nested calls.
                            contextMapping[context.Id] = instanceSpe.Id;
                            instanceIns = CreateSimInstanceByBehavior(classifierBehavior, context);
                           
                        }
                    }
                    if( instanceIns != null)
                    {
                        // Slot values override parameters of the behavior's solution models by
                        // feature id. For example, a slot whose defining feature is X with first
                        // value "5" sets every parameter whose DataId is X to "5".
                        Dictionary<string,string> slotswithValue = TryGetSlotValueOfInstance(instanceSpe);
                        if (slotswithValue.Count > 0)
                        {
                            foreach (SolutionModel solutionModel in instanceIns.SolutionModels)
                            {
                                foreach (var _para in solutionModel.Parameters)
                                {
                                    if(slotswithValue.TryGetValue( _para.DataId, out string value))
                                    {
                                        _para.Value = value;
                                    }
                                }
                            }
                        }
                        // Opaque behaviors are added too, since their builder never returns null.
                        root.SubInstances.Add(instanceIns);
                    }
                   
                }
            }
            #region
            //查找通过类的特征关联的类进行构建
            //获得类的特征
            //Property,查找type关联数据，互相引用可能会导致死循环
            if (currentService.TryGetChildDataItemsByOwner(classifier.Id, out List<DataItem>? properties))
            {
                //构建对应关系
                foreach (DataItem item in properties)
                {
                    //如果为属性节点
                    if (item.SchemaId.IsGeneralizationFrom("Property"))
                    {
                        if (!item.TryGetDataProperty("type", out DataProperty typeProperty))
                        {
                            continue;
                        }
                        //引用，则不再构建
                        if (typeProperty.Value == classifier.Id)
                        {
                            continue;
                        }
                        //继承，则不再构建
                        if (typeProperty.Value == classifier.OwnerId)
                        {
                            continue;
                        }
                        //如果已经构建，则不再构建
                        if (existInstanceList.Exists(o => o == instanceSpe.Id + "_" + typeProperty.Value))
                        {
                            // Keys here use the instance specification id, so a type already built
                            // for this specification is skipped.
                            continue;
                        }
                        //获得属性对应类型数据
                        if (currentService.TryGetDataItem(typeProperty.Value, out DataItem? getClassData))
                        {
                            //如果存于实例规范中
                            if( TryGetSlotValueByFeature(instanceSpe, item, out DataItem insSlotData, out DataItem ins))
                            {
                                //当属性为类，则依据类构建的仿真实例，构建的实例不为类的本身，而是类的特征
                                if (ins.SchemaId.IsGeneralizationFrom("Class"))
                                {
                                    //判断映射关系中是否存在
                                    if( existInstanceList.Exists(o => o == item.Id + "_" + insSlotData.Id))
                                    {
                                        // A property already mapped to this slot instance was
                                        // reached through another path, so it is not built again.
                                        continue;
                                    }
                                    //如果属性对应实例
                                    if(insSlotData.Id == rootInstance.Id)
                                    {
                                        // A slot that points back at the top instance
                                        // specification would loop, so it is skipped.
                                        continue;
                                    }
                                    // Recorded before recursing, so reaching the same property and
                                    // slot instance again through the nested build stops at the
                                    // check above.
                                    existInstanceList.Add(item.Id + "_" + insSlotData.Id);
                                    // Links the property to the slot's instance specification; the
                                    // nested call maps the same pair again just before building
                                    // its behavior.
                                    contextMapping[item.Id] = insSlotData.Id;
                                    // Recurses with the slot's instance as instanceSpe and the
                                    // property as context, so the nested instance takes its values
                                    // from that slot instance while rootInstance stays the top
                                    // specification.
                                    root.SubInstances.Add( CreateSimInstanceByClassifierWithInstanceSpe(rootInstance, ins, insSlotData, item, ownerType == ExecutionType.ParametricSolveMaster ? ExecutionType.ParametricSolveMaster : root.Type) );
                                }
                            }
                            else
                            {
                                //当属性为类，则依据类构建的仿真实例，构建的实例不为类的本身，而是类的特征
                                if (getClassData.SchemaId.IsGeneralizationFrom("Class") && !getClassData.SchemaId.IsGeneralizationFrom("ConstraintBlock"))
                                {
                                    // Properties with no slot in the instance specification fall
                                    // back to plain class building. Constraint blocks are left out
                                    // here, and a null result from the cycle check is not added to
                                    // SubInstances.
                                    SimulationInstance? classIns = CreateSimInstanceByClass(getClassData, item, ownerType == ExecutionType.ParametricSolveMaster ? ExecutionType.ParametricSolveMaster : root.Type);
                                    if (classIns != null) root.SubInstances.Add(classIns);
                                }
                            }                            
                        }
                    }
                }            
            }
            #endregion

            return root;
        }


        #endregion

        #region 创建依据【表】构建实例规范
        /// <summary>
        /// 创建依据【表】构建实例规范
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        private SimulationInstance? CreateSimInstanceByInstanceTab(DataItem tab)
        {
            //获得行属性
            List<DataItem> ownDatas = GetInstanceSpesOfTable(tab);
            // Rows go through CreateSimInstanceByInstanceSpe; a row without a usable classifier
            // property returns null there and is dropped.
            SimulationInstance _root = new SimulationInstance();
            _root.Element = tab;
            _root.Type = ExecutionType.InstanceSpecificationTable;
            // All rows share existInstanceList, but keys carry each row's specification id, so a
            // classifier built for one row does not block the same classifier in another row.
            foreach ( var _data in ownDatas)
            {
                SimulationInstance _Instance = CreateSimInstanceByInstanceSpe(_data);
                if (_Instance != null) _root.SubInstances.Add(_Instance);
            }
            return _root;
        }
        #endregion

        #region 创建依据【界面】构建实例
        /// <summary>
        /// UI entries carry only their element and type, with no children or context.
        /// </summary>
        private SimulationInstance CreateSimInstanceByUI(DataItem ui)
        {
            SimulationInstance instance = new SimulationInstance();
            instance.Element = ui;
            instance.Type = ExecutionType.UI;
            return instance;           
            
        }

        #endregion
        #endregion

        #region 优化
        /// <summary>
        /// Walks the whole tree depth first and flags every instance whose contextId_elementId
        /// appears in startObjectBehavior; an instance without a context gives the key
        /// "_elementId".
        /// </summary>
        private void ResetUsedStartObjectBehaviorAction(List<SimulationInstance> instances)
        {
            foreach (SimulationInstance item in instances)
            {
                if( startObjectBehavior.Exists(o => o == item.Context?.Id + "_" + item.Element.Id))
                {
                    item.UsedStartObjectBehaviorAction = true;
                }
                if( item.SubInstances.Count > 0)
                {
                    ResetUsedStartObjectBehaviorAction(item.SubInstances);
                }
            }
        }
        #endregion

        #endregion

        #region 相关操作
        /// <summary>
        /// 通过数据，判断求解参数的类别，依据不同类，构建不同求解参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private ParametricKind GetParameterSolvingKind(DataItem data, out bool isInherit)
        {
            // isInherit stays false unless a parametric part is found through an inherited
            // property.
            isInherit = false;
            // Stereotypes win over structure and are checked in the order fmu, Modelica,
            // SimulinkBlock, so a class with both fmu and Modelica applied counts as FMU.
            if (currentService.IsApplyStereotypes(data, CustomizationExtend.ToStereotypeId("fmu")))
                return ParametricKind.FMU;
            else if (currentService.IsApplyStereotypes(data, CustomizationExtend.ToStereotypeId("Modelica")))
                return ParametricKind.Strong;
            else if (currentService.IsApplyStereotypes(data, CustomizationExtend.ToStereotypeId("SimulinkBlock")))
                return ParametricKind.SimulinkBlock;
            else
            {
                // Own children and items inherited through generalization are scanned together,
                // own items first.
                List<DataItem> properties = new List<DataItem>();
                if (currentService.TryGetChildDataItemsByOwner(data.Id, out List<DataItem>? items))
                {
                    properties.AddRange(items);
                }
                // Without dataItemAccess, only own children are scanned.
                if (dataItemAccess != null)
                {
                    properties.AddRange(dataItemAccess.GetInheritedDataItemsByGeneralization(data.Id));
                }
                foreach (DataItem item in properties)
                {
                    //如果为约束
                    if (item.SchemaId.IsGeneralizationFrom("Constraint"))
                    {
                        if (item.TryGetDataProperty("constrainedElement", out DataProperty constraint))
                        {
                            // A Constraint counts only when its constrainedElement is this element
                            // itself.
                            if (constraint.Value == data.Id)
                            {
                                return ParametricKind.Constraint;
                            }
                        }
                    }
                    //如果为属性
                    else if (item.SchemaId.IsGeneralizationFrom("ConstraintProperty") || item.SchemaId.IsGeneralizationFrom("PartProperty"))
                    {
                        // ConstraintProperty and PartProperty items make the element parametric
                        // when their type is, checked recursively; for example, a block with a
                        // part typed by an FMU block is reported as FMU.
                        if (item.TryGetDataProperty("type", out DataProperty type))
                        {
                            if (currentService.TryGetDataItem(type.Value, out DataItem ctypeData))
                            {
                                if (ctypeData.Id == data.Id || parameterKindVisiting.Contains(ctypeData.Id))
                                {
                                    // A part typed by its own class, or by a class already being
                                    // examined higher up, is skipped so the recursion does not
                                    // loop on type cycles.
                                    continue;
                                }
                                ParametricKind isCBKind;
                                // Adds the element being examined, not its part type, so the check
                                // above recognises a type further up the chain. The finally block
                                // removes it even if the recursion throws, which keeps the set
                                // limited to the current path.
                                parameterKindVisiting.Add(data.Id);
                                try
                                {
                                    isCBKind = GetParameterSolvingKind(ctypeData, out isInherit);
                                }
                                finally
                                {
                                    parameterKindVisiting.Remove(data.Id);
                                }
                                if (isCBKind != ParametricKind.None)
                                {
                                    // True when the deciding property is not owned by this
                                    // element, which is the case for items from
                                    // GetInheritedDataItemsByGeneralization.
                                    isInherit = item.OwnerId != data.Id;
                                    return isCBKind;
                                }
                            }
                        }
                    }
                }

                // No stereotype, constraint or parametric part was found.
                return ParametricKind.None;
            }
        }
        /// <summary>
        /// 获得物理结构图
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="mainMapset"></param>
        /// <returns></returns>
        private bool TryGetCompositeStructureDiagram(string classId, bool isInherit, out MapSetModel? mainMapset,out List<MapSetModel>? defaultMapset )
        {
            // Both outs are set before any lookup, so callers get null and an empty list when
            // nothing is found.
            mainMapset = null;
            defaultMapset = new List<MapSetModel>();
            MapSetModel mapset = null;
            List<MapSetModel> defaultLst = new List<MapSetModel>();
            Action<string> _test = null;
            _test = id =>
            {
                // Scans the items returned for the class id; only data-view items whose schema
                // derives from the composite structure diagram type count.
                if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(id, out List<DataItem>? items))
                {
                    foreach( var _data in items)
                    {
                        if( SingleApp.Instance().CurrentWork.GetDataItemCategory(_data.SchemaId) == DataCategory.DataView)
                        {
                            if( _data.SchemaId.IsGeneralizationFrom( UMLDiagramType.CompositeStructureDiagram))
                            {
                                if (currentService.TryGetMapSet(_data.Id, out MapSetModel? _setMap))
                                {
                                    // The original map set of every diagram found is added to the
                                    // animation cache, while the instance gets clones made with an
                                    // empty context id.
                                    SimulationDiagramService.Instance.AddAnimationCache(_setMap);
                                    // The first diagram in the returned order becomes the main map
                                    // set and later ones go to the default list; for example,
                                    // three diagrams give one main and two defaults.
                                    if (mapset == null)
                                    {
                                        mapset = _setMap.CloneSimulationData("");
                                    }
                                    else
                                    {
                                        defaultLst.Add(_setMap.CloneSimulationData(""));
                                    }
                                }   
                            }
                        }                        
                    }
                }
            };

            _test(classId);
            mainMapset = mapset;
            defaultMapset = defaultLst;
            // True exactly when at least one composite structure diagram with a map set was found.
            return mainMapset != null;
        }


        /// <summary>
        /// 通过表的数据，获得实例规范集合
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<DataItem> GetInstanceSpesOfTable(DataItem data)
        {
            List<DataItem> datas = new List<DataItem>();
            //遍历列的数据
            if (data.TryGetDataProperty("rowElements", out DataProperty rowElements))
            {
                // rowElements holds the row ids; a value that fails IsGuids gives an empty list,
                // and ids with no data item are dropped while row order is kept.
                if (GeneralExtensionClass.IsGuids(rowElements.Value, out List<string> ownDataIds))
                {
                    foreach (var id in ownDataIds)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem ownData))
                        {
                            datas.Add(ownData);
                        }
                    }
                }
            }
            return datas;
        }

        /// <summary>
        /// 通过实例规范与对应的特征，获得槽位对应的数据
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="feature"></param>
        /// <param name="instanceValue"></param>
        /// <param name="classifier"></param>
        /// <returns></returns>
        private bool TryGetSlotValueByFeature( DataItem instance, DataItem feature,out DataItem instanceValue,out DataItem classifier)
        {
            // Finds the first slot of the instance whose definingFeature is the given feature,
            // then follows its first value to an instance specification and that specification's
            // classifier.
            instanceValue = null; classifier = null;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner( instance.Id, out List<DataItem>? slots))
            {
                foreach (var item in slots)
                {
                    if (item.TryGetDataProperty("definingFeature", out DataProperty featureProp))
                    {
                        if (featureProp.Value == feature.Id)
                        {
                            // A matching slot without values lets the search go on to later slots.
                            if (item.TryGetValuesOfSlot(out List<string>? values))
                            {
                                // Once a matching slot has values, the answer is final: a missing
                                // instance or classifier returns false without trying other slots.
                                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(values[0], out instanceValue)) return false;
                                if (!instanceValue.TryGetDataProperty("classifier", out DataProperty classifierProp)) return false;
                                SingleApp.Instance().CurrentWork.TryGetDataItem(classifierProp.Value, out classifier);
                                // classifier is null when the lookup fails, which gives false
                                // while instanceValue stays set.
                                return classifier != null;
                            }
                        }                        
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 获得实例中的槽位值
        /// </summary>
        /// <returns></returns>
        private Dictionary<string,string> TryGetSlotValueOfInstance( DataItem instance)
        {
            // Maps each slot's defining feature id to its first value; for example, a slot for
            // feature F with values ["3","4"] gives F -> "3". A feature with several slots keeps
            // the last one, and slots whose feature item is missing or that have no values are
            // left out.
            Dictionary<string, string> slots = new Dictionary<string, string>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(instance.Id, out List<DataItem>? _slots))
            {
                foreach (var item in _slots)
                {
                    if (item.TryGetDataProperty("definingFeature", out DataProperty featureProp))
                    {
                        if( SingleApp.Instance().CurrentWork.TryGetDataItem( featureProp.Value, out DataItem featurData))
                        {
                            if (item.TryGetValuesOfSlot(out List<string>? values))
                            {
                                slots[featurData.Id] = values[0];
                            }
                        }                        
                    }
                }
            }
            return slots;
        }

        #endregion
    }
}
