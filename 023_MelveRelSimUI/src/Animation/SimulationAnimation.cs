/*
 * Animates one diagram while a simulation runs, reacting to the static engine events it subscribes
 * to and to the container view model's compile-succeeded and stop actions. Every handler first
 * compares the message sender or job key with the diagram owner, so each instance reacts only to
 * its own diagram. State-machine execution messages recolor states and the transitions found
 * between them. Listened IBD messages animate signal lines, write passed values to ports and swap
 * part images, using lookup tables that InitElementInfo builds on the first such message. Elements
 * that are recolored or get new text store their original look first, so ClearAllHeightLight,
 * ResumeColored and SimulationStop can put it back. OnSimulationStart must be paired with Dispose,
 * because the handlers sit on static events.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.UI.ExternalFunc;
using MelveRel.Sim.UI.Models;
using MelveRel.Sim.UI.ViewModels;
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using MelveRel.Sim.Interfaces.Models;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.Sim.DataService;
using BelreVan.ScriptExcute;

namespace MelveRel.Sim.UI.Animation;

/// <summary>
/// Holds per-diagram animation state between engine callbacks; it keeps no reference to the events
/// beyond its own handler delegates.
/// </summary>
public class SimulationAnimation
{
    /// <summary>
    /// Its OwnerId is the filter every state-machine handler and both job handlers compare the
    /// incoming Sender or Key against, and the form that auto-open shows.
    /// </summary>
    private readonly MapSetModel _currentMapSetModel;
    private readonly Diagram _currentCanvas;
    private SimulationContainerViewModel _containerViewModel;
    /// <summary>
    /// Resolved once in the constructor; its schema decides whether execute messages take the
    /// state-machine branch or the node-and-edge branch.
    /// </summary>
    private readonly DataItem _ownerItem;

    /// <summary>
    /// Original color, width and text of each element HeightLightAsync recolored. An id is added
    /// only the first time it is seen, so repeated highlights keep the look from before the first
    /// one.
    /// </summary>
    private readonly List<HeightElement> _highlightElements = [];
    /// <summary>
    /// Message id to drawn element. It may hold null for ids with no element on this canvas;
    /// ExecuteStop empties it, so the next run looks the elements up again.
    /// </summary>
    private readonly ConcurrentDictionary<string, IElement> _mapElement = [];
    /// <summary>
    /// In the non-state-machine branch these are transform ids whose elements ExecuteEntry turns to
    /// the passed color and then clears. In the state-machine branch the source and target ids of
    /// each transition are appended.
    /// </summary>
    public readonly List<string> TransitionStates = [];
    private bool _isEnd = false;
    /// <summary>
    /// Element ids that ResumeColored leaves untouched. Exit, flashed path steps and flashed lines
    /// add to it, and state-machine entry clears it.
    /// </summary>
    protected readonly List<string> ExceptMapIds = [];


    #region IBD力和运动动画相关参数

    /// <summary>
    /// Parameter id to the shape that shows the parameter. SetDefaultValue rebuilds it and
    /// ParameterChanged looks up each changed parameter here.
    /// </summary>
    private ConcurrentDictionary<string, IShape> ParShapElements = [];
    /// <summary>
    /// Original text color and text of every shape whose text SetElementText rewrote.
    /// SimulationStop puts them back; entries stay in the bag afterwards, so an id recorded once
    /// keeps its first color.
    /// </summary>
    private readonly ConcurrentBag<HeightElement> parHeightElements = [];
    /// <summary>
    /// Stays true until the first listened message has built the IBD tables; SimulationStop sets it
    /// back so the next run rebuilds them.
    /// </summary>
    private bool firstIBD = true;

    /// <summary>
    /// Key is either the type id of a Property element, mapping to every drawn part of that type,
    /// or a port id, mapping to the drawn port elements found on connector ends.
    /// </summary>
    private Dictionary<string, List<IElement>> taggedDic = [];
    /// <summary>
    /// Keyed by the id of a drawn connector end. It gives the port, part and class that a signal or
    /// value arriving at that end is forwarded to.
    /// </summary>
    private Dictionary<string, PortInfo> portDic = [];
    /// <summary>
    /// Endpoint of a connector. PortId stays null when the end is a part rather than a port.
    /// </summary>
    private class PortInfo
    {
        public string PortId { get; set; }
        public string PartId { get; set; }
        public string ClassId { get; set; }
    }
    private Dictionary<string, List<SimulationEvent>> signalDic = [];
    /// <summary>
    /// Two entries per connector line, one per direction, so a search on the sending side finds the
    /// line from either end.
    /// </summary>
    private List<LineDrawInfo> elementInfos = [];
    private class LineDrawInfo
    {
        public string SourceClass { get; set; }
        public string SourcePart { get; set; }
        public IElement SourceMap { get; set; }
        public string TargetClass { get; set; }
        public string TargetPart { get; set; }
        public IElement TargetMap { get; set; }
        public ILine Line { get; set; }
        /// <summary>
        /// Tells the line animation whether the marker runs from the line's source to its target or
        /// back.
        /// </summary>
        public bool IsSourceToTarget { get; set; }
    }
    /// <summary>
    /// Out-port id to in-port id for connectors whose ends have "out" and "in" directions;
    /// PassValue only tests the keys.
    /// </summary>
    private Dictionary<string, string> dataFlows = [];
    /// <summary>
    /// Snapshot of each Property element's image and stereotype style, taken before any state image
    /// is shown, so states without an image and stop handling can restore it.
    /// </summary>
    private List<ElementState> elementStates = [];
    private class ElementState
    {
        public string Id { get; set; }
        private IImage img;
        public IImage Img
        {
            get => img;
            set
            {
                // A null value is ignored, so once an image is stored it cannot be cleared through
                // this property.
                if (value != null)
                {
                    img = value;
                }
            }
        }
        public StereotypeVisibleStyle Style { get; set; }
    }

    #endregion


    /// <summary>
    /// If the controller already has a simulation container, the handlers are hooked now. Otherwise
    /// the caller must call OnSimulationStart later.
    /// </summary>
    public SimulationAnimation(MapSetModel mapSet, Diagram diagram)
    {
        this._currentMapSetModel = mapSet;
        this._currentCanvas = diagram;
        CurrentService.TryGetDataItem(mapSet.OwnerId, out _ownerItem);

        _containerViewModel = (SimulationContainerViewModel)SimoxController.Instance().SimulationContainer;

        if (_containerViewModel != null)
            OnSimulationStart(_containerViewModel);
    }

    /// <summary>
    /// Each call adds the handlers again. Calling it twice without Dispose makes every event run
    /// the handlers twice.
    /// </summary>
    public void OnSimulationStart(SimulationContainerViewModel container)
    {
        _containerViewModel = container;

        NotificationEventHub.ExecuteEntry += NotificationEventHub_ExecuteEntry;
        NotificationEventHub.ExecuteExit += NotificationEventHub_ExecuteExit;
        NotificationEventHub.ExecuteTransform += NotificationEventHub_ExecuteTransform;
        NotificationEventHub.ExecuteStop += NotificationEventHub_ExecuteStop;
        JobManager.JobStartAction += JobManager_JobStartAction;
        JobManager.JobEndAction += JobManager_JobEndAction;
        _containerViewModel.CompileSucceedAction += SetDefaultValue;
        _containerViewModel.SimulationStopAction += SimulationStop;
        NotificationEventHub.ParameterChanged += NotificationEventHub_ParameterChanged;
        NotificationEventHub.MessageListened += NotificationEventHub_MessageListened;
    }

    /// <summary>
    /// Removes exactly what OnSimulationStart added. The container check covers a constructor that
    /// found no container.
    /// </summary>
    public void Dispose()
    {
        NotificationEventHub.ExecuteEntry -= NotificationEventHub_ExecuteEntry;
        NotificationEventHub.ExecuteExit -= NotificationEventHub_ExecuteExit;
        NotificationEventHub.ExecuteTransform -= NotificationEventHub_ExecuteTransform;
        NotificationEventHub.ExecuteStop -= NotificationEventHub_ExecuteStop;
        JobManager.JobStartAction -= JobManager_JobStartAction;
        JobManager.JobEndAction -= JobManager_JobEndAction;
        if (_containerViewModel != null)
        {
            _containerViewModel.CompileSucceedAction -= SetDefaultValue;
            _containerViewModel.SimulationStopAction -= SimulationStop;
        }
        NotificationEventHub.ParameterChanged -= NotificationEventHub_ParameterChanged;
        NotificationEventHub.MessageListened -= NotificationEventHub_MessageListened;
    }

    /// <summary>
    /// 数据属性访问接口
    /// </summary>
    private IDataPropertyAccess DataPropertyAccess
    {
        get
        {
            // A new lookup runs on every property read; the success flag is dropped and whatever
            // the out parameter holds is returned.
            _ = DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess);
            return dataPropertyAccess;
        }
    }

    /// <summary>
    /// 数据项访问接口
    /// </summary>
    private IDataItemAccess DataItemAccess
    {
        get
        {
            _ = DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess);
            return dataItemAccess;
        }
    }

    /// <summary>
    /// Resolved on every access from the application singleton, so it follows the current work.
    /// </summary>
    private ICurrentService CurrentService => SingleApp.Instance().CurrentWork;

    #region  状态机动画相关方法

    /// <summary>
    /// Entry of a node or state. In a state machine, the entered state is resolved, cached and
    /// shown in the current color, and ExceptMapIds is cleared. Otherwise the transforms taken
    /// since the last entry are first turned to the passed color.
    /// </summary>
    private void NotificationEventHub_ExecuteEntry(string arg1, ExecuteMessageEventArg arg2)
    {
        if (arg2.Sender != _currentMapSetModel.OwnerId)
        {
            return;
        }
        if (_ownerItem.SchemaId.IsGeneralizationFrom
                      (CustomizationExtend.ToSchemaId("StateMachine")))
        {
            if (!_mapElement.TryGetValue(arg2.Message.Id, out IElement element))
            {
                element = GetShapeElement(arg2.Message.Id);
                _mapElement.TryAdd(arg2.Message.Id, element);
            }
            // Clearing here lets the next ResumeColored restore every earlier step again.
            ExceptMapIds.Clear();
            // The value is read back from the dictionary rather than kept from the lookup, so a
            // value another thread stored first is the one used.
            element = _mapElement[arg2.Message.Id];
            HeightLightAsync(element, true);
        }
        else
        {
            if (!_mapElement.TryGetValue(arg2.Message.Id, out IElement element))
            {
                element = GetShapeElement(arg2.Message.Id);
                _mapElement.TryAdd(arg2.Message.Id, element);
            }

            foreach (var item in TransitionStates)
            {
                if (_mapElement.TryGetValue(item, out IElement transition))
                {
                    HeightLightAsync(transition, false);
                }
            }
            TransitionStates.Clear();

            element = _mapElement[arg2.Message.Id];
            HeightLightAsync(element, true);
        }
        // The form is opened only when this handler runs off the UI thread; a call already on the
        // UI thread opens nothing.
        if (AnimationInstanceManager.Instance.AutoOpenDiagrams)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(_currentMapSetModel, true);
                }, DispatcherPriority.Default);
            }
        }
    }

    /// <summary>
    /// Only ids cached by an earlier entry are handled. The element is turned to the passed color
    /// and its id kept so ResumeColored does not reset it.
    /// </summary>
    private void NotificationEventHub_ExecuteExit(string arg1, ExecuteMessageEventArg arg2)
    {
        if (arg2.Sender != _currentMapSetModel.OwnerId)
        {
            return;
        }
        if (_mapElement.TryGetValue(arg2.Message.Id, out IElement element))
        {
            HeightLightAsync(element, false);
            ExceptMapIds.Add(element?.ID);
        }
    }

    /// <summary>
    /// An async void handler, so the caller does not wait for the state-machine flashing, which can
    /// span several Speed.AnimationSpeed delays.
    /// </summary>
    private async void NotificationEventHub_ExecuteTransform(string arg1, ExecuteMessageEventArg arg2)
    {
        if (arg2.Sender != _currentMapSetModel.OwnerId)
        {
            return;
        }
        if (_ownerItem.SchemaId.IsGeneralizationFrom
                      (CustomizationExtend.ToSchemaId("StateMachine")))
        {
            await StateDiagramAnimation(arg2);            
        }
        else
        {
            if (!_mapElement.TryGetValue(arg2.Message.Id, out IElement element))
            {
                DataItem diagramDataItem;
                _ = this.CurrentService.TryGetDataItem(arg2.Message.Id, out diagramDataItem);
                _ = diagramDataItem.TryGetAllElementItems(out var allElementItems);
                // A null element list is treated as empty.
                foreach (var item in allElementItems ?? [])
                {
                    element = _currentCanvas.GetElement(item.Id);
                    if (element != null)
                        _mapElement.TryAdd(arg2.Message.Id, element);
                }
                // Not drawn on the diagram: cached as null, as the entry of a node is.
                _mapElement.TryAdd(arg2.Message.Id, null);
            }
            // The key is present at this point, because one of the TryAdd calls above stored it.
            element = _mapElement[arg2.Message.Id];
            HeightLightAsync(element, true);
            // Kept so that the next entry event turns this transform to the passed color and drops
            // it from the list.
            TransitionStates.Add(arg2.Message.Id);
        }
    }

    /// <summary>
    /// Only the element cache is emptied; colors stay until the job ends or the next reset.
    /// </summary>
    private void NotificationEventHub_ExecuteStop(string arg1, ExecuteMessageEventArg arg2)
    {
        if (arg2.Sender != _currentMapSetModel.OwnerId)
        {
            return;
        }
        _mapElement.Clear();
    }

    /// <summary>
    /// When raised off the UI thread, the handler posts itself back onto it; the UI-thread branch
    /// has no statements.
    /// </summary>
    private void JobManager_JobStartAction(JobStartInfo obj)
    {
        if (obj.Key != _currentMapSetModel.OwnerId)
            return;
        if (!Dispatcher.UIThread.CheckAccess())
            Dispatcher.UIThread.Post(() =>
            {
                this.JobManager_JobStartAction(obj);
            }, DispatcherPriority.Default);
        else
        {

        }
    }

    /// <summary>
    /// Once on the UI thread, every recorded highlight is restored and the canvas permission is set
    /// to None.
    /// </summary>
    private void JobManager_JobEndAction(JobEndInfo obj)
    {
        if (obj.Key != _currentMapSetModel.OwnerId)
            return;
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() =>
            {
                this.JobManager_JobEndAction(obj);
            }, DispatcherPriority.Default);
        }
        else
        {
            ClearAllHeightLight();
            _currentCanvas.PermissionType = PermissionType.None;
        }
    }

    /// <summary>
    /// Both message ids must reduce through TryGetAtAtId, or nothing happens. The path between
    /// source and target is then flashed one step at a time: current color, a wait of
    /// Speed.AnimationSpeed, then the passed color.
    /// </summary>
    private async Task StateDiagramAnimation(ExecuteMessageEventArg arg2)
    {
        if (!arg2.Message.SourceId.TryGetAtAtId(out string sourceId) || !arg2.Message.TargetId.TryGetAtAtId(out string targetId))
            return;
        // StartsWith of an empty string is true for any string, so the reset of earlier colors is
        // skipped for an empty event, for the source's own ondo event, and for events ending in
        // ".Waiting" or ".Sending".
        if (!string.IsNullOrEmpty(arg2.Message.Event)
            && arg2.Message.Event != $"state.ondo.{sourceId}.ondo" && !arg2.Message.Event.EndsWith(".Waiting")
            && (!arg2.Message.Event.StartsWith($"") || !arg2.Message.Event.EndsWith(".Sending")))
        {
            ResumeColored(ExceptMapIds);
        }
        // The full source and target ids are stored, not the reduced ones.
        TransitionStates.Add(arg2.Message.SourceId);
        TransitionStates.Add(arg2.Message.TargetId);
        // A self transition carrying the source's ondo event adds the ids above but flashes
        // nothing.
        if (sourceId.Equals(targetId) && arg2.Message.Event == $"state.ondo.{sourceId}.ondo")
            return;
        var betweenMaps = GetBetweenElements(sourceId, targetId, arg2.Message.Cond, arg2.Message.Event);
        foreach (var item in betweenMaps)
        {
            IElement element;
            // For a step whose kind property is "internal", the step's source element is also
            // shown in the current color and left that way.
            if (item.TryGetDataProperty("kind", out var kindProperty))
            {
                if (kindProperty.Value == "internal")
                {
                    element = GetShapeElement(item.SourceId);
                    HeightLightAsync(element, true);
                }
            }
            // Connection point references record their id and value, joined by "@@", in
            // InoutPointCache before being flashed.
            this.CurrentService.TryGetDataItem(item.Id, out var dataItem);
            if (dataItem.SchemaId.IsGeneralizationFrom
                    (CustomizationExtend.ToSchemaId("ConnectionPointReference")))
            {
                InoutPointCache.SetCurrInOutPoint(item.Id + "@@" + item.Value);
            }
            element = GetShapeElement(item.Id);
            HeightLightAsync(element, true);
            await Task.Delay(Speed.AnimationSpeed);
            HeightLightAsync(element, false);
            if (element != null)
            {
                ExceptMapIds.Add(element.ID);
            }
        }
        // A single step whose Value equals the source id is treated as a direct hop, and only then
        // is the transition line itself flashed. GetLineElement returns null for a line not drawn
        // on this diagram, and then nothing is flashed and only a null id is kept.
        if (betweenMaps.Count == 1 && betweenMaps[0].Value == sourceId)
        {
            if (!string.IsNullOrEmpty(arg2.Message.Id))
            {
                var line = GetLineElement(arg2.Message.Id);
                HeightLightAsync(line, true);
                await Task.Delay(Speed.AnimationSpeed);
                HeightLightAsync(line, false);
                ExceptMapIds.Add(line?.ID);
            }
        }
    }

    /// <summary>
    /// Returns null when the id has no element on this canvas or the element is not a line.
    /// </summary>
    private ILine GetLineElement(string id)
    {
        return _currentCanvas.GetElement(id) is not ILine lineOperation ? null : lineOperation;
    }

    /// <summary>
    /// 获取处理后的条件
    /// </summary>
    /// <param name="originalCond"></param>
    /// <returns></returns>
    private string GetRealCond(string originalCond)
    {
        string condResult;
        // Keeps only the part before "is_in(". Example: "(x>1)&&is_in(S1)" splits to "(x>1)&&",
        // which starts with "(" and ends with ")&&", so Substring(1, 7 - 4) gives "x>1".
        // "a&&is_in(S)" stays "a&&", and null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(originalCond))
        {
            condResult = originalCond;
        }
        else
        {
            if (originalCond.Contains("is_in("))
            {
                string[] splitResult = originalCond.Split(["is_in("], StringSplitOptions.None);
                condResult = splitResult[0];
                if (condResult.StartsWith("(") && condResult.EndsWith(")&&"))
                    condResult = condResult.Substring(1, condResult.Length - 4);
            }
            else
            {
                condResult = originalCond;
            }
        }
        return condResult;
    }

    /// <summary>
    /// 获取退出点
    /// </summary>
    /// <param name="sourceId"></param>
    /// <param name="targetId"></param>
    /// <returns></returns>
    private DataItem FindExitPoint(string sourceId, string targetId)
    {
        if (!CurrentService.TryGetDataItem(sourceId, out DataItem dataItem))
            return null;
        if (!dataItem.EqualType("SubmachineState", StateType.General))
            return null;
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out List < DataItem > childDataItems);
        var connectionPointReferences = childDataItems.Where(child =>
                child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConnectionPointReference")));
        foreach (var connectionPoint in connectionPointReferences)
        {
            // 获取 source 是指定点的边
            if (CurrentService.TryGetDataItemBySource(connectionPoint.Id, out var outgoingPaths))
            {
                // 检查边的 target 是否需要查询的节点
                var targetPath = outgoingPaths.Find(c => c.TargetId == targetId);
                if (targetPath != null)
                {
                    return connectionPoint;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 获取元素图形
    /// </summary>
    /// <returns></returns>
    private IElement GetShapeElement(string id)
    {
        // Ids containing '@' are reduced through TryGetAtAtId before the lookup; other ids are
        // looked up as given.
        string elementId = id;
        if (id.Contains('@'))
            if (id.TryGetAtAtId(out elementId))
                return GetShapeElementById(elementId);
        return GetShapeElementById(elementId);
    }

    /// <summary>
    /// 根据元素id获取对应图形
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private IElement GetShapeElementById(string id)
    {
        // Follows the relations that have this id as source and returns the first target drawn on
        // the canvas, or null when none is drawn.
        if (this.CurrentService.TryGetDataRelationBySource(id, out var afters))
        {
            foreach (var item in afters)
            {
                var iElement = _currentCanvas.GetElement(item.TargetId);
                if (iElement != null)
                    return iElement;
            }
        }
        return null;
    }

    /// <summary>
    /// 获取两个元素中间的所有元素
    /// </summary>
    /// <param name="sourceId"></param>
    /// <param name="targetId"></param>
    /// <returns></returns>
    private List<DataItem> GetBetweenElements(string sourceId, string targetId, string cond, string @event)
    {
        // The result interleaves edges and the nodes they reach. Example: edge a from S to J and
        // edge b from J to X, both accepted, give [a, J, b, X]. Removing the endpoints leaves [a,
        // J, b], which StateDiagramAnimation flashes in that order.
        var result = new List<DataItem>();
        var visited = new HashSet<string>(); // 用于防止重复访问节点

        // The condition is reduced once here, so every edge compares against the same text.
        cond = GetRealCond(cond);

        // 从源节点开始查找，如果中途满足路径，则返回
        FindPath(sourceId, targetId, cond, @event, result, visited);
        result.RemoveAll(item => item.Id == sourceId || item.Id == targetId);

        return result;
    }

    /// <summary>
    /// 获取路劲
    /// </summary>
    /// <param name="currentId"></param>
    /// <param name="targetId"></param>
    /// <param name="result"></param>
    /// <param name="visited"></param>
    /// <returns></returns>
    private bool FindPath(string currentId, string targetId, string cond, string @event,
        List<DataItem> result, HashSet<string> visited)
    {
        // 如果已经访问过该节点，则返回
        if (visited.Contains(currentId))
            return false;
        // Marking before the edge scan stops cycles; the mark is removed again on the failing
        // exit, so other branches may pass through this node.
        visited.Add(currentId);
        // 获取 source 是指定点的边
        if (CurrentService.TryGetDataItemBySource(currentId, out var outgoingPaths))
        {
            // 遍历所有 source 是指定点的边
            foreach (var path in outgoingPaths)
            {
                // Edges that CalculatePath rejects are skipped before anything is added.
                if (!CalculatePath(path, cond, @event))
                    continue;
                result.Add(path);
                // When the edge's target item cannot be resolved, the edge is taken back out and
                // the next edge is tried.
                if (!CurrentService.TryGetDataItem(path.TargetId, out DataItem nextItem))
                {
                    result.Remove(path);
                    continue;
                }
                result.Add(nextItem);
                bool isFind = false;
                // 检查边的 target 是否需要查询的节点
                if (path.TargetId == targetId)
                {
                    isFind = true;
                }
                else
                {
                    // A target that is a connection point reference is not searched further; only
                    // its owner is compared with the wanted target.
                    if (nextItem.SchemaId.IsGeneralizationFrom
                       (CustomizationExtend.ToSchemaId("ConnectionPointReference")))
                    {
                        if (CurrentService.TryGetDataItem(nextItem.OwnerId, out DataItem owner))
                        {
                            result.Add(owner);
                            if (owner.Id == targetId)
                                isFind = true;
                            else
                                result.Remove(owner);
                        }
                    }
                    else
                    {
                        isFind = FindPath(path.TargetId, targetId, cond, @event, result, visited);
                    }
                }
                if (isFind)
                {
                    return true;
                }
                // 如果没有找到目标节点，则将当前边从结果集合中移除
                result.Remove(nextItem);
                result.Remove(path);
            }
        }
        // 获取当前节点拥有的子元素
        if (CurrentService.TryGetAllDataItemsByOwner(currentId, out var childPorts))
        {
            // 遍历其中带退出点的连接点引用
            foreach (var childPort in childPorts)
            {
                if (childPort.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConnectionPointReference")))
                {
                    if (childPort.TryGetDataProperty("exit", out var exitPoint))
                    {
                        var isFind = FindPath(childPort.Id, targetId, cond, @event, result, visited);
                        if (isFind)
                        {
                            result.Add(childPort);
                        }
                    }
                }
            }
        }
        // 回溯：将当前节点从访问标记中移除
        visited.Remove(currentId);
        return false;
    }

    /// <summary>
    /// 判断边是否满足条件
    /// 判断边是否真正需要打印
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private bool CalculatePath(DataItem dataItem, string condition, string @event)
    {
        // An edge passes only when both event and condition match. An empty or whitespace
        // condition or event counts as matched from the start.
        string valueResult = default;
        ValueCategory category = default;
        // Items that are not SimpleState, CompositeState or OrthogonalState, and any
        // SubmachineState, are rejected outright.
        if ((!dataItem.EqualType("SimpleState", StateType.General) &&
            !dataItem.EqualType("CompositeState", StateType.General) &&
            !dataItem.EqualType("OrthogonalState", StateType.General))
            || dataItem.EqualType("SubmachineState", StateType.General))
        {
            return false;
        }
        // An item with no child items is accepted without checking trigger or guard.
        if (this.CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> childItems))
        {
            bool conditionIsNull = string.IsNullOrWhiteSpace(condition);
            bool eventIsNull = string.IsNullOrWhiteSpace(@event);
            // Only the first child that is a Trigger is used.
            DataItem item = childItems.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
            if (item != null)
            {
                DataProperty property = DataPropertyAccess.GetDataPropertyBy(item, "event");
                if (this.CurrentService.TryGetDataItem(property.Value, out DataItem value))
                {
                    if (value.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
                    {
                        DataProperty signalElement = DataPropertyAccess.GetDataPropertyBy(value, "signal");
                        if (string.IsNullOrWhiteSpace(signalElement.Value))
                            return false;
                        if (!this.CurrentService.TryGetDataItem(signalElement.Value, out DataItem signalItem))
                            return false;
                        // A signal trigger matches when the signal's id and value, joined by "@@",
                        // equal the event. Signal triggers with no resolvable signal reject the
                        // edge.
                        if (signalItem.Id + "@@" + signalItem.Value == @event)
                            eventIsNull = true;
                    }
                    else if (value.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
                    {
                        // A time trigger matches an event built from the edge's own id and value
                        // followed by ".Waiting".
                        if (dataItem.Id + "@@" + dataItem.Value + ".Waiting" == @event)
                        {
                            eventIsNull = true;
                        }
                    }
                    else if (value.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AnyReceiveEvent")))
                    {
                    }
                    else if (value.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
                    {
                        var changeExpressionProperty = DataPropertyAccess.GetDataPropertyBy(value, "changeExpression");
                        if (changeExpressionProperty != null)
                        {
                            if (!string.IsNullOrWhiteSpace(changeExpressionProperty.Value))
                            {
                                if(this.CurrentService.TryGetDataItem(changeExpressionProperty.Value, out var valueSpecification))
                                {
                                    string body = string.Empty;
                                    ScriptLanguage language = ScriptLanguage.FQL;
                                    if (valueSpecification.TryGetDataProperty("body", out var bodyProperty))
                                        body = bodyProperty.Value;
                                    if (valueSpecification.TryGetDataProperty("language", out var languageProperty))
                                        language = ScriptLanguageMap.Parse(languageProperty.Value);
                                    // A change trigger matches when the event, parsed as script
                                    // content, has the same language and body as the change
                                    // expression. The language defaults to FQL and the body to
                                    // empty when the properties are absent.
                                    var changeContent = CollaborationScriptContent.Parsing(@event);
                                    if (ScriptLanguageMap.Parse(changeContent.Language) == language && changeContent.Body == body)
                                    {
                                        eventIsNull = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (value.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallAction")))
                    {
                    }
                }
            }

            var guardProperty = DataPropertyAccess.GetDataPropertyBy(dataItem, "guard");
            this.CurrentService.TryGetDataItem(guardProperty.Value, out var guardValue);
            guardValue.TryGetDisplayValueOfValueSpecification("specification", out valueResult, out category);
            // The condition matches only when it equals the display text of the guard's
            // specification exactly. Example: condition "x>1" against guard text "x>1" passes, "x
            // > 1" does not.
            if (condition == valueResult)
                conditionIsNull = true;
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConnectionPointReference")))
            {
                if (!dataItem.TryGetDataProperty("exit", out var exit))
                    return false;
                if (CurrentService.TryGetDataItem(exit.Value.TrimEnd(';'), out var exitPort))
                {
                    if (CurrentService.TryGetDataItem(exitPort.OwnerId, out var submachineState))
                    {
                        var statemachine = DataItemAccess.GetFirstBehaviorDiagram(submachineState.Id);
                        // An exit reference also accepts an event made of the owning state
                        // machine's owner id, "@@", the item value and ".Sending".
                        if (statemachine != null && @event == statemachine.OwnerId + "@@" + dataItem.Value + ".Sending")
                            eventIsNull = true;
                    }
                }
            }
            // The non-short-circuit & gives the same result as && here, since both operands are
            // plain bools.
            return conditionIsNull & eventIsNull;
        }
        else
            return true;
    }

    #endregion

    #region IBD内力和运动动画

    /// <summary>
    /// 设置默认值
    /// </summary>
    public void SetDefaultValue()
    {
        // Runs when compilation succeeds: the canvas leaves design mode, stops business
        // notifications and shows tooltips while the run lasts.
        _currentCanvas.DesignMode = false;
        _currentCanvas.TriggerBusinessNotify = false;
        _currentCanvas.ToolTipVisible = true;
        ParShapElements.Clear();
        List<IElement> elements = _currentCanvas.GetAllElement();
        foreach (IElement item in elements)
        {
            // Elements with an empty TypeID, ports and non-shapes never get a parameter label.
            if (item.TypeID == "")
                continue;
            if (item is IPort)
                continue;
            if (item is not IShape shape)
                continue;
            string actionScopes = string.Empty;
            List<DataRelation> relations = null;
            if (CurrentService.TryGetDataRelationByTarget(item.ID, out relations))
            {
                if (!string.IsNullOrEmpty(shape.AttachID))
                {
                    List<string> scopes = [];
                    // Scopes are gathered from the attachment chain, outermost first, and joined
                    // with "@".
                    GetFullActionScope(shape, scopes);
                    actionScopes = string.Join("@", scopes);
                }
                else
                {
                    actionScopes = _currentMapSetModel.OwnerId;
                }
                string InstanceId = _containerViewModel.insKey;
                // The parameter is looked up by the model element that the first relation
                // targeting this shape starts from, within the current instance key.
                var contextParameter = DataCenter.Instance.GetDataByParameterId(InstanceId, relations[0].SourceId, "");
                if (contextParameter == null)
                    continue;
                // A parameter whose first alternate value is null is not registered and keeps its
                // text.
                if (contextParameter.AlternateValues.Length != 0 && contextParameter.AlternateValues[0] == null)
                {
                    continue;
                }
                ParShapElements.TryAdd(contextParameter.Id, shape);
                // Alternate values are listed in brackets, otherwise the initial value is shown.
                // Example: values 1 and 2 give "Name =  [1, 2]", with two spaces, because
                // showValue already starts with one.
                string showValue = contextParameter.AlternateValues.Length != 0 ? $" [{string.Join(", ", contextParameter.AlternateValues)}]" : contextParameter.InitialValue?.ToString();
                SetElementText(item, $"{contextParameter.Name} = {showValue}");
            }
        }
    }

    /// <summary>
    /// 获取完成的动作范围
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="scopes"></param>
    private void GetFullActionScope(IShape shape, List<string> scopes)
    {
        List<DataRelation> relations = null;
        if (!string.IsNullOrEmpty(shape.AttachID))
        {
            if (CurrentService.TryGetDataRelationByTarget(shape.AttachID, out relations))
            {
                // Inserting at index 0 while walking up to the parents puts the outermost scope
                // first. A shape attached to B, itself attached to A, yields [source of A's
                // relation, source of B's relation].
                scopes.Insert(0, relations[0].SourceId);
                if (shape.AttachElem != null && shape.AttachElem is IShape parentShape)
                {
                    GetFullActionScope(parentShape, scopes);
                }
            }
        }
    }

    private void NotificationEventHub_ParameterChanged(string arg1, List<SceneData> datas)
    {
        try
        {
            string InstanceId = _containerViewModel.insKey;
            // 目前是通过id来对应的
            if (arg1 != InstanceId)
                return;
            string parName = string.Empty;
            foreach (var item in datas)
            {
                foreach (var par in item.ContextParameters)
                {
                    if (ParShapElements.TryGetValue(par.Id, out IShape shape))
                    {
                        ((ShapeMeta)shape).TextMeta.FontPattern.FontColor = Color.Parse("#FF0000");
                        string value = string.Empty;
                        if (par.AlternateValues.Length != 0)
                        {
                            List<string> speValues = [];
                            for (int i = 0; i < par.AlternateValues.Length; i++)
                            {
                                // Numeric entries are rounded to five decimals. Example:
                                // 3.14159265 becomes "3.14159", while "abc" or null entries pass
                                // through as text.
                                if (double.TryParse(par.AlternateValues[i]?.ToString(), out double result))
                                {
                                    speValues.Add(Math.Round(result, 5).ToString());
                                }
                                else
                                {
                                    speValues.Add(par.AlternateValues[i]?.ToString());
                                }
                            }
                            value = "[" + string.Join(", ", speValues) + "]";
                        }
                        else
                        {
                            // Only parameters typed "Real" are rounded; other runtime values use
                            // their own text, and a null value gives empty text after " = ".
                            value = par.Type == "Real" && par.RuntimeValue != null ? Math.Round((double)par.RuntimeValue, 5).ToString() : par.RuntimeValue?.ToString();
                        }
                        SetElementText(shape, par.Name + " = " + value);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the rest of the batch; only its message is written to the
            // console.
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// 仿真结束后要恢复颜色
    /// </summary>
    private void SimulationStop()
    {
        // Text color and original text are put back for every shape rewritten during the run,
        // before IBD images and canvas modes are restored.
        foreach (var par in parHeightElements)
        {
            var element = _currentCanvas.GetElement(par.Id);
            if (element != null)
            {
                ((ShapeMeta)element).TextMeta.FontPattern.FontColor = par.Color;
                _currentCanvas.TriggerTextChanged(element, par.Name, false);
            }
            _currentCanvas.Invalidate();
        }
        // The reset makes the next listened message rebuild the IBD tables for a fresh run.
        firstIBD = true;
        ClearIbdHeightLight();
        _currentCanvas.ToolTipVisible = false;
        _currentCanvas.DesignMode = true;
        _currentCanvas.TriggerBusinessNotify = true;
    }

    /// <summary>
    /// 更改元素文本
    /// </summary>
    /// <param name="element"></param>
    /// <param name="text"></param>
    private void SetElementText(IElement element, string text)
    {
        PermissionType permissionType = _currentCanvas.PermissionType;
        _currentCanvas.PermissionType = PermissionType.None;
        // The original color and text are captured only the first time this element is rewritten,
        // before the color change below.
        if (parHeightElements.All(o => o.Id != element.ID))
            parHeightElements.Add(new HeightElement() { Id = element.ID, Color = ((ShapeMeta)element).TextMeta.FontPattern.FontColor, Name = element.Text });
        ((ShapeMeta)element).TextMeta.FontPattern.FontColor = Color.Parse("#FF0000");
        ((Shape)element).AllowChangeBorderByTextChanged = false;
        // The text change is posted to the UI thread. Resetting the border points and dropping the
        // formatted text makes the label be measured again for the new value.
        Dispatcher.UIThread.Post(() =>
        {
            _currentCanvas.TriggerTextChanged(element, text, false);
            if (element is ITextOper iTextOper)
            {
                iTextOper.TextMeta.ResetFormBorderPoints();
                iTextOper.TextMeta.FormattedText = null;
            }
            _currentCanvas.Invalidate();
        }, DispatcherPriority.Default);
    }

    /// <summary>
    /// 初始化该IBD下所有数据
    /// </summary>
    private void InitElementInfo()
    {
        // Every table is rebuilt from scratch from the elements now on the canvas.
        taggedDic.Clear();
        portDic.Clear();
        signalDic.Clear();
        elementInfos.Clear();
        dataFlows.Clear();
        elementStates.Clear();

        var elements = _currentCanvas.GetAllElement();
        foreach (var element in elements)
        {
            if (element.TryGetDataItem(out var item))
            {
                // A Property element is listed under its type id, and its image and style are
                // snapshotted for later restore.
                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    if (item.TryGetDataProperty("type", out var type))
                    {
                        if (taggedDic.TryGetValue(type.Value, out var elements1))
                        {
                            elements1.Add(element);
                        }
                        else
                        {
                            taggedDic[type.Value] = [element];
                        }
                        elementStates.Add(new ElementState
                        {
                            Id = element.ID,
                            Img = element.Image,
                            Style = element.Stereotype.VisibleStyle
                        });
                    }
                }
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                {
                    // For each connector line, both ends are resolved into class, part and drawn
                    // element. Port ends also feed taggedDic, portDic and the direction pair used
                    // for dataFlows.
                    if (element is ILine line)
                    {
                        string sourceClass = string.Empty;
                        string sourcePart = string.Empty;
                        string targetClass = string.Empty;
                        string targetPart = string.Empty;
                        IElement sourceMap = null;
                        IElement targetMap = null;
                        string outport = string.Empty;
                        string inport = string.Empty;

                        if (CurrentService.TryGetDataItem(item.SourceId, out var source))
                        {
                            PortInfo sourcePort = new PortInfo();
                            if (source.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                            {
                                // For a port end, the class is the port's owner and the part is
                                // the connector end's partWithPort property. The source end uses
                                // GetConnectorEnd's default argument; the target end passes false.
                                sourceClass = source.OwnerId;
                                sourceMap = line.GetSourceElement();
                                sourcePort.ClassId = sourceClass;
                                sourcePort.PortId = source.Id;
                                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                                {
                                    var partConnector = dataItemAccess.GetConnectorEnd(item.Id);
                                    if (partConnector != null)
                                    {
                                        if (partConnector.TryGetDataProperty("partWithPort", out var partProperty))
                                        {
                                            sourcePort.PartId = partProperty.Value;
                                            sourcePart = partProperty.Value;
                                        }
                                    }
                                }
                                if (taggedDic.TryGetValue(source.Id, out var portMaps))
                                {
                                    if (sourceMap != null)
                                    {
                                        portMaps.Add(sourceMap);
                                    }
                                }
                                else
                                {
                                    taggedDic[source.Id] = [sourceMap];
                                }
                                if (source.TryGetDataProperty("direction", out var direction))
                                {
                                    if (direction.Value == "in")
                                    {
                                        inport = source.Id;
                                    }
                                    else if (direction.Value == "out")
                                    {
                                        outport = source.Id;
                                    }
                                }
                            }
                            else if (source.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                            {
                                // For a part end, the part is the property itself and the class is
                                // the item its type property resolves to.
                                sourcePort.PartId = source.Id;
                                sourcePart = source.Id;
                                sourceMap = line.GetSourceElement();
                                if (source.TryGetDataProperty("type", out var type))
                                {
                                    if (CurrentService.TryGetDataItem(type.Value, out var classItem))
                                    {
                                        sourceClass = classItem.Id;
                                        sourcePort.ClassId = classItem.Id;
                                    }
                                }
                            }
                            if (sourceMap != null && sourceMap.ID != null)
                                portDic[sourceMap.ID] = sourcePort;
                        }
                        if (CurrentService.TryGetDataItem(item.TargetId, out var target))
                        {
                            PortInfo targetPort = new PortInfo();
                            if (target.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                            {
                                targetClass = target.OwnerId;
                                targetMap = line.GetTargetElement();
                                targetPort.ClassId = targetClass;
                                targetPort.PortId = target.Id;
                                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                                {
                                    var partConnector = dataItemAccess.GetConnectorEnd(item.Id, false);
                                    if (partConnector != null)
                                    {
                                        if (partConnector.TryGetDataProperty("partWithPort", out var partProperty))
                                        {
                                            targetPort.PartId = partProperty.Value;
                                            targetPart = partProperty.Value;
                                        }
                                    }
                                }
                                if (taggedDic.TryGetValue(target.Id, out var portMaps) && targetMap != null)
                                {
                                    portMaps.Add(targetMap);
                                }
                                else
                                {
                                    taggedDic[target.Id] = [targetMap];
                                }
                                if (target.TryGetDataProperty("direction", out var direction))
                                {
                                    if (direction.Value == "in")
                                    {
                                        inport = target.Id;
                                    }
                                    else if (direction.Value == "out")
                                    {
                                        outport = target.Id;
                                    }
                                }
                            }
                            else if (target.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                            {
                                targetPort.PartId = target.Id;
                                targetMap = line.GetTargetElement();
                                targetPart = target.Id;
                                if (target.TryGetDataProperty("type", out var type))
                                {
                                    if (CurrentService.TryGetDataItem(type.Value, out var classItem))
                                    {
                                        targetClass = classItem.Id;
                                        targetPort.ClassId = classItem.Id;
                                    }
                                }
                            }
                            if (targetMap != null && targetMap.ID != null)
                                portDic[targetMap.ID] = targetPort;
                        }
                        // An out port joined to an in port is recorded, whichever side each sits
                        // on.
                        if (!string.IsNullOrEmpty(outport) && !string.IsNullOrEmpty(inport))
                        {
                            dataFlows[outport] = inport;
                        }
                        // Both directions are stored, so a signal sent from either end finds this
                        // line with IsSourceToTarget telling which way to draw it.
                        elementInfos.Add(new LineDrawInfo
                        {
                            SourceClass = sourceClass,
                            SourcePart = sourcePart,
                            TargetClass = targetClass,
                            TargetPart = targetPart,
                            SourceMap = sourceMap,
                            TargetMap = targetMap,
                            Line = line,
                            IsSourceToTarget = true
                        });
                        elementInfos.Add(new LineDrawInfo
                        {
                            SourceClass = targetClass,
                            SourcePart = targetPart,
                            TargetClass = sourceClass,
                            TargetPart = sourcePart,
                            SourceMap = targetMap,
                            TargetMap = sourceMap,
                            Line = line,
                            IsSourceToTarget = false
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// IBD信号传播,状态机动画
    /// </summary>
    /// <param name="arg1"></param>
    /// <param name="msg"></param>
    private void NotificationEventHub_MessageListened(string arg1, ListenMessageEventArg msg)
    {
        // Work is always done on the UI thread; off-thread calls re-post the whole handler.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() =>
            {
                NotificationEventHub_MessageListened(arg1, msg);
            }, DispatcherPriority.Default);
        }
        else
        {
            // The tables are built on the first message rather than at start, so they use the
            // canvas as it is when the run actually sends messages.
            if (firstIBD)
            {
                InitElementInfo();
                firstIBD = false;
            }
            switch (msg.Message.Type)
            {
                case ListenMessage.MessageType.Transition:
                    StateTransition(msg.Message);
                    break;
                case ListenMessage.MessageType.Signal:
                    SendSignal(msg.Context, msg.Message);
                    break;
                case ListenMessage.MessageType.Assign:
                    PassValue(msg.Message);
                    break;
                case ListenMessage.MessageType.EndExecution:
                    StopBahevior(msg.Message);
                    break;
            }
        }
    }

    /// <summary>
    /// 信号传播动画
    /// </summary>
    /// <param name="msg"></param>
    private async Task SendSignal(string context, ListenMessage msg)
    {
        // The sending class comes from the sender's owner chain. When that is empty, the context
        // part's type chain is used instead.
        var sourceClass = GetClassByBehavior(msg.Sender);
        if (string.IsNullOrEmpty(sourceClass))
        {
            sourceClass = GetClassByPart(context);
        }
        if (msg.Content is SignalMessage signalMsg)
        {
            SimLog.Output(LogKind.Normal, $"IBD信号接收：(上下文Id){msg.Sender}_(信号Id){signalMsg.Id}_(信号名称){signalMsg.Name}_(参数列表){GetParameterInfo(signalMsg.Parameters)}");
            // Lines qualify when their sending class equals or inherits the found class and their
            // sending part equals the message context.
            var infos = elementInfos.FindAll(o => (o.SourceClass == sourceClass || sourceClass.IsInheritedFrom(o.SourceClass)) && o.SourcePart == context);
            if (infos.Count > 0)
            {
                foreach (var info in infos)
                {
                    // With a via-port, the line's sending element must be one of that port's drawn
                    // elements. Example: a connector from p1's out1 to p2's in1 and a signal from
                    // p1 via out1 animates out1 to in1 and forwards the signal to context p2
                    // through in1.
                    if (!string.IsNullOrEmpty(signalMsg.ViaPort))
                    {
                        if (taggedDic.TryGetValue(signalMsg.ViaPort, out List<IElement> ports))
                        {
                            if (ports.Exists(o => o.ID == info.SourceMap.ID))
                            {
                                // In silent mode nothing is drawn or delayed, but the signal is
                                // still forwarded below.
                                if (!SchedulingMQ.Slient)
                                {
                                    // IBD动画自动跳转
                                    if (AnimationInstanceManager.Instance.AutoOpenDiagrams)
                                    {
                                        if (!Dispatcher.UIThread.CheckAccess())
                                        {
                                            Dispatcher.UIThread.Post(() =>
                                            {
                                                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(_currentMapSetModel, true);
                                            }, DispatcherPriority.Default);
                                        }
                                        else
                                        {
                                            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(_currentMapSetModel, true);
                                        }
                                    }
                                    _currentCanvas.SetSimulationAnimationState([info.Line], new LineSimulationInfo(signalMsg.Name, Speed.AnimationSpeed, 10)
                                    {
                                        IsTriangle = true,
                                        FromSrcToTrg = info.IsSourceToTarget
                                    });
                                    await Task.Delay(Speed.AnimationSpeed);
                                    HeightLightAsync(info.TargetMap, false);
                                }
                                // A via-port signal is forwarded only when the receiving end's
                                // part equals the line's target part.
                                if (portDic.TryGetValue(info.TargetMap.ID, out PortInfo portInfo) && portInfo.PartId == info.TargetPart)
                                {
                                    string InstanceId = _containerViewModel.insKey;
                                    _ = SchedulingMQ.SendMessage(InstanceId, new SignalMessageEventArg
                                    {
                                        Sender = msg.Sender,
                                        Context = portInfo.PartId,
                                        Message = new SignalMessage
                                        {
                                            SendType = SignalSendType.Direct,
                                            Id = signalMsg.Id,
                                            Name = signalMsg.Name,
                                            FormPort = portInfo.PortId,
                                            EventOccurrence = signalMsg.EventOccurrence,
                                            Parameters = signalMsg.Parameters
                                        }
                                    }
                                    );
                                    SimLog.Output(LogKind.Normal, $"IBD信号转发：(上下文Id){portInfo.PartId}_(信号Id){signalMsg.Id}_(信号名称){signalMsg.Name}");
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(signalMsg.ViaPort))
                    {
                        // Without a via-port, the sending element must be one of the drawn parts
                        // of the sending class, and the signal is forwarded to the receiving end
                        // without the part check.
                        if (taggedDic.TryGetValue(sourceClass, out List<IElement> parts))
                        {
                            if (parts.Exists(o => o.ID == info.SourceMap.ID))
                            {
                                if (!SchedulingMQ.Slient)
                                {
                                    HeightLightAsync(info.SourceMap, true);
                                    _currentCanvas.SetSimulationAnimationState([info.Line], new LineSimulationInfo(signalMsg.Name, Speed.AnimationSpeed, 10)
                                    {
                                        IsTriangle = true,
                                        FromSrcToTrg = info.IsSourceToTarget
                                    });
                                    await Task.Delay(Speed.AnimationSpeed);
                                    HeightLightAsync(info.TargetMap, false);
                                }
                                if (portDic.TryGetValue(info.TargetMap.ID, out PortInfo portInfo))
                                {
                                    string InstanceId = _containerViewModel.insKey;
                                    _ = SchedulingMQ.SendMessage(InstanceId, new SignalMessageEventArg
                                    {
                                        Sender = msg.Sender,
                                        Context = portInfo.PartId,
                                        Message = new SignalMessage
                                        {
                                            SendType = SignalSendType.Direct,
                                            Id = signalMsg.Id,
                                            Name = signalMsg.Name,
                                            FormPort = portInfo.PortId,
                                            EventOccurrence = signalMsg.EventOccurrence,
                                            Parameters = signalMsg.Parameters
                                        }
                                    }
                                    );
                                    SimLog.Output(LogKind.Normal, $"IBD信号转发：(上下文Id){portInfo.PartId}_(信号Id){signalMsg.Id}_(信号名称){signalMsg.Name}");
                                }
                            }
                        }
                    }
                }
                // All highlights from this signal are restored once every qualifying line has been
                // handled.
                ClearAllHeightLight();
            }
        }
    }

    /// <summary>
    /// 获取信号参数信息
    /// </summary>
    /// <param name="pars"></param>
    /// <returns></returns>
    private string GetParameterInfo(SignalParameter[] pars)
    {
        // Example: parameters a=1 and b=2 give "a:1;b:2"; a null or empty array gives the fixed
        // no-parameter text.
        var parmaters = new List<string>();
        if (pars != null)
        {
            foreach (var par in pars)
            {
                parmaters.Add($"{par.Name}:{par.RuntimeValue}");
            }
        }
        if (parmaters.Count > 0)
        {
            return string.Join(";", parmaters);
        }
        return "无参";
    }

    private string GetClassByBehavior(string behaviorId)
    {
        // Walks up the owner chain until an item whose schema counts as Class; a behavior owned by
        // a state machine owned by class C yields C's id. An unresolved item or a broken chain
        // gives an empty string.
        if (CurrentService.TryGetDataItem(behaviorId, out var behavior))
        {
            while (!behavior.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, true))
            {
                CurrentService.TryGetDataItem(behavior.OwnerId, out behavior);
                if (behavior == null)
                {
                    break;
                }
            }
            if (behavior != null)
            {
                return behavior.Id;
            }
        }
        return string.Empty;
    }

    private string GetClassByPart(string partId)
    {
        // Follows the type property from item to item until a Class; a missing type or an
        // unresolvable id ends with an empty string.
        if (CurrentService.TryGetDataItem(partId, out var port))
        {
            while (!port.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, true))
            {
                if (port.TryGetDataProperty("type", out var type))
                {
                    CurrentService.TryGetDataItem(type.Value, out port);
                    if (port == null)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            if (port != null)
            {
                return port.Id;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// 赋值传播动画
    /// </summary>
    /// <param name="msg"></param>
    private void PassValue(ListenMessage msg)
    {
        var sourceClass = GetClassByBehavior(msg.Sender);
        // Content maps port ids to values. Only keys that are out ports in dataFlows and whose
        // drawn port is the sending end of a line are passed on.
        if (msg.Content is Dictionary<string, object> dic)
        {
            foreach (var kv in dic)
            {
                var infos = elementInfos.FindAll(o => o.SourceClass == sourceClass || sourceClass.IsInheritedFrom(o.SourceClass));
                if (infos.Count > 0)
                {
                    foreach (var info in infos)
                    {
                        if (dataFlows.ContainsKey(kv.Key))
                        {
                            if (taggedDic.TryGetValue(kv.Key, out List<IElement> ports))
                            {
                                if (ports.Exists(o => o.ID == info.SourceMap.ID))
                                {
                                    HeightLightAsync(info.SourceMap, false);
                                    HeightLightAsync(info.TargetMap, false);
                                    if (portDic.TryGetValue(info.TargetMap.ID, out var portInfo))
                                    {
                                        // The value is written under the receiving port's id for
                                        // the current instance, with the "All" argument.
                                        DataCenter.Instance.UpdateDataByParameterId(_containerViewModel.insKey, portInfo.PortId, "All", kv.Value);
                                    }
                                }
                            }
                        }
                    }
                    // Restored after each key, so highlights from one key do not carry into the
                    // next.
                    ClearAllHeightLight();
                }
            }
        }
    }

    /// <summary>
    /// 当前IBD状态转移动画
    /// </summary>
    /// <param name="msg"></param>
    private void StateTransition(ListenMessage msg)
    {
        // Content is the state id and the state's text joined by "@@". Example: "S1@@Idle" shows
        // "[Idle]" on every part of the sending class.
        var arr = msg.Content.ToString().ToListBySplit("@@");
        if (arr.Length > 1)
        {
            var classId = GetClassByBehavior(msg.Sender.ToString());
            List<IElement> maps = null;
            // When the class itself has no parts on the canvas, the parts of a tagged type it
            // inherits from are used; with several such types, the last one met wins.
            if (!taggedDic.TryGetValue(classId, out maps))
            {
                foreach (var item in taggedDic)
                {
                    if (classId.IsInheritedFrom(item.Key))
                    {
                        maps = item.Value;
                    }
                }
            }
            if (maps != null)
            {
                foreach (var item in maps)
                {
                    if (item is IShape shape)
                    {
                        if (shape.SimInfo == null)
                        {
                            shape.SimInfo = new SimulationInfo($"[{arr[1]}]");
                        }
                        else
                        {
                            shape.SimInfo = new SimulationInfo($"[{arr[1]}]");
                        }
                        if (CurrentService.TryGetDataItem(arr[0], out var state))
                        {
                            // A state with an Image property whose id is in the project images
                            // replaces the part's image and hides its stereotype. Any other state
                            // brings back the snapshot taken in InitElementInfo.
                            if (state.TryGetDataProperty("Image", out var prop))
                            {
                                if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectImages.TryGetValue(prop.Id, out byte[] imgs))
                                {
                                    shape.SetStereotypeVisibleStyle(StereotypeVisibleStyle.None, false);
                                    shape.Image = imgs.ToImage();
                                }
                            }
                            else
                            {
                                var elementState = elementStates.Find(o => o.Id == item.ID);
                                if(elementState!= null)
                                {
                                    shape.SetStereotypeVisibleStyle(elementState.Style, false);
                                    shape.Image = elementState.Img;
                                }
                            }
                        }
                    }
                }
            }
            Dispatcher.UIThread.Post(() => _currentCanvas.Invalidate(), DispatcherPriority.Default);
        }
    }

    /// <summary>
    /// 停止指定行为的显示动画
    /// </summary>
    /// <param name="msg"></param>
    private void StopBahevior(ListenMessage msg)
    {
        // Restores the image and style of every part of the sending class; the state text set by
        // StateTransition is left as it is.
        var classId = GetClassByBehavior(msg.Sender);
        if (taggedDic.TryGetValue(classId, out var classElements))
        {
            foreach (var item in classElements)
            {
                if (item is IShape element)
                {
                    var elementState = elementStates.Find(o => o.Id == item.ID);
                    if (elementState != null)
                    {
                        element.Image = elementState.Img;
                        element.SetStereotypeVisibleStyle(elementState.Style, false);
                    }
                }
            }
        }
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 异步高亮呈现
    /// </summary>
    /// <param name="element"></param>
    /// <param name="isCurrent"></param>
    private void HeightLightAsync(IElement element, bool isCurrent = false)
    {
        // Runs synchronously despite its name. The first call per element records its look; then
        // the element gets the current or passed color and width 3. Elements that are neither
        // lines nor shapes, and null, only cause a redraw.
        if (element is ILine line)
        {
            #region 设置线颜色代码
            if (!_highlightElements.Exists(o => o.Id == element.ID))
                _highlightElements.Add(new HeightElement
                {
                    Id = line.ID,
                    Color = line.LinePattern.LineColor,
                    Width = line.LinePattern.LineWidth,
                    Name = line.Text
                });
            line.LinePattern.LineColor = isCurrent == true ?
                     Avalonia.Media.Color.FromArgb(255, 255, 2, 255) :
                     Avalonia.Media.Color.FromArgb(255, 128, 128, 0);
            line.LinePattern.LineWidth = 3;
            #endregion
        }
        else if (element is IShape shape)
        {
            #region 设置图形颜色代码
            if (!_highlightElements.Exists(o => o.Id == element.ID))
                _highlightElements.Add(new HeightElement
                {
                    Id = shape.ID,
                    Color = shape.BorderPattern.LineColor,
                    Width = shape.BorderPattern.LineWidth,
                    Name = shape.Text
                });
            shape.BorderPattern.LineColor = isCurrent == true ?
                      Avalonia.Media.Color.FromArgb(255, 255, 2, 255) :
                      Avalonia.Media.Color.FromArgb(255, 128, 128, 0);
            shape.BorderPattern.IsDraw = true;
            shape.BorderPattern.LineWidth = 3;
            #endregion
        }

        Dispatcher.UIThread.Post(() => _currentCanvas.Invalidate(), DispatcherPriority.Default);
    }

    /// <summary>
    /// Puts back the recorded color and width of every highlighted element still on the canvas,
    /// then forgets all of them.
    /// </summary>
    private void ClearAllHeightLight()
    {
        foreach (var item in _highlightElements)
        {
            if (string.IsNullOrEmpty(item.Id))
                continue;
            IElement element = _currentCanvas.GetElement(item.Id);
            if (element is ILine line)
            {
                line.LinePattern.LineColor = item.Color;
                line.LinePattern.LineWidth = item.Width;
            }
            else if (element is IShape shape)
            {
                shape.BorderPattern.LineColor = item.Color;
                shape.BorderPattern.LineWidth = item.Width;
            }
        }

        _highlightElements.Clear();
        Dispatcher.UIThread.Post(() => _currentCanvas.Invalidate(), DispatcherPriority.Default);
    }

    /// <summary>
    /// 清除IBD正在显示的状态
    /// </summary>
    private void ClearIbdHeightLight()
    {
        // Restores each snapshotted part's image and style and removes any state text shown on it.
        foreach (var elementState in elementStates)
        {
            IElement element = _currentCanvas.GetElement(elementState.Id);
            if (element != null)
            {
                element.Image = elementState.Img;
                element.SetStereotypeVisibleStyle(elementState.Style, false);
                if (element is IShape shape)
                {
                    shape.SimInfo = null;
                }
            }
        }
        Dispatcher.UIThread.Post(() => _currentCanvas.Invalidate(), DispatcherPriority.Default);
    }

    private async Task ResumeColored(List<string> excepts)
    {
        // Iterates a copy because entries are removed during the loop. Lines are always reset, but
        // shapes only when they show the passed color, which equals the 128, 128, 0 value
        // HeightLightAsync uses, so current-color states stay highlighted.
        foreach (var ele in _highlightElements.ToArray())
        {
            var element = _currentCanvas.GetElement(ele.Id);
            if (excepts.Contains(element.ID))
            {
                continue;
            }
            if (element is ILine line)
            {
                line.LinePattern.LineColor = ele.Color;
                line.LinePattern.LineWidth = ele.Width;
                _highlightElements.Remove(ele);
            }
            else if (element is IShape shape)
            {
                if (shape.BorderPattern.LineColor == Color.FromRgb(128, 128, 0))
                {
                    shape.BorderPattern.LineColor = ele.Color;
                    shape.BorderPattern.LineWidth = ele.Width;
                    _highlightElements.Remove(ele);
                }
            }
        }
        await Dispatcher.UIThread.InvokeAsync(() => _currentCanvas.Invalidate());
    }
    #endregion
}
