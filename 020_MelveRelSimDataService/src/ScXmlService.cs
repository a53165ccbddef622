/*
 * Builds an SCXML document from a state machine model item in the current workspace, then hands it
 * out as a stream or writes it to a file. GenerateScxml loads the item, checks that its schema
 * derives from StateMachine, looks up its first behavior diagram, and builds the document.
 * CreateStateMachine passes each top-level item to GetItemElement, which picks a builder by state
 * type. The builders recurse through GetTransition, which follows outgoing Transition items and
 * writes transition elements carrying guards, trigger events and behavior sends. Every state id
 * has the form "<item id>@@<item value>", so a transition can target a state by rebuilding the
 * same string. The document is kept in instance state, so GetXmiStream and SaveScxml only have
 * something to write after GenerateScxml has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using BelreVan.ScriptExcute;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace MelveRel.Sim.DataService;

/// <summary>
/// Generation state lives in instance fields and is replaced on each GenerateScxml call. Callers
/// normally reach the class through the shared Instnace property.
/// </summary>
public class ScXmlService
{
    /// <summary>
    /// The state machine item being exported. It is set by GenerateScxml and read both when
    /// collecting top-level children and when building the default file name.
    /// </summary>
    private DataItem _stateMachineDateItem = null!;
    /// <summary>
    /// The state machine's first behavior diagram. GetExitPoint uses its OwnerId as the prefix of
    /// exit-point "Sending" event names.
    /// </summary>
    private DataItem mapSetModel = null!;

    private const int MillisecondScale = 1000;
    private const int MinuteScale = 60;
    private const int HourScale = 60;

    /// <summary>
    /// Namespace given to every generated element name. Attributes are created without a namespace.
    /// </summary>
    private XNamespace _aw = "http://www.w3.org/2005/07/scxml";

    private static ScXmlService? _instance;

    private XDocument Document { get; set; } = null!;

    /// <summary>
    /// Pairs of (source state element, Join helper state) where the source had no parent when the
    /// helper was built. GenerateScXml attaches each helper beside its source once the whole tree
    /// exists.
    /// </summary>
    private readonly List<Tuple<XElement, XElement>> _pendingJoinStates = new List<Tuple<XElement, XElement>>();

    /// <summary>
    /// Creates the instance lazily on first access through the null-coalescing assignment.
    /// </summary>
    public static ScXmlService Instnace => _instance ?? (_instance = new ScXmlService());


    public void GenerateScxml(string id)
    {
        DataExtends.TryGetDataItem(CurrentService, id, out _stateMachineDateItem);
        // If the item is not a StateMachine or derived from one, the method returns early and
        // Document keeps whatever the previous generation produced.
        if (!_stateMachineDateItem.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId())) return;
        mapSetModel = DataItemAccess.GetFirstBehaviorDiagram(_stateMachineDateItem?.Id);
        Document = GenerateScXml();
    }

    /// <summary>
    ///     生成scxml文件
    /// </summary>
    /// <returns></returns>
    private XDocument GenerateScXml()
    {
        XDocument doc = new XDocument(
            new XElement(_aw + "scxml")
        );
        // Cleared first so that helpers left over from an earlier run are not attached into the
        // new document.
        _pendingJoinStates.Clear();
        // Builders such as GetInitial, GetEntryPoint and GetCompositeState create transitions
        // before their element is added to a parent. Join helpers made at that moment are queued
        // and then placed by the loop below.
        CreateStateMachine(doc.Root!);
        // Each helper is added to its source's final parent, so it becomes a sibling of the
        // source. If the source never received a parent, the null-conditional call drops that
        // helper.
        foreach (Tuple<XElement, XElement> pending in _pendingJoinStates) pending.Item1.Parent?.Add(pending.Item2);
        return doc;
    }

    private string GetXmiFileName()
    {
        // Default path: LocalConfigPath/Simulation/Files/<CurrentToken>/<state machine id>.scxml.
        // The directory is created when it does not exist.
        string path = Path.Combine(GARVELIO.MelveRel.CommonClass.Global.LocalConfigPath, "Simulation", "Files",
            GARVELIO.MelveRel.CommonClass.Global.CurrentToken!);
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        string absolutePath = Path.Combine(path, _stateMachineDateItem?.Id + ".scxml");
        return absolutePath;
    }

    /// <summary>
    ///     返回要导出的流
    /// </summary>
    /// <returns></returns>
    public Stream GetXmiStream()
    {
        MemoryStream stream = new MemoryStream();
        // CloseOutput = false keeps the MemoryStream open after the writer is disposed, so it can
        // still be returned and read.
        XmlWriterSettings setting = new XmlWriterSettings { CloseOutput = false };
        using (XmlWriter writer = XmlWriter.Create(stream, setting))
        {
            Document?.WriteTo(writer);
            writer.Flush();
        }

        // The position is rewound so the caller reads from the start. When Document is null the
        // stream stays empty.
        stream.Position = 0;

        // As a side effect, the same document is also saved to the default file path.
        SaveScxml("");
        return stream;
    }

    public string SaveScxml(string fileName = "")
    {
        // A null, empty or whitespace name falls back to the default path from GetXmiFileName. The
        // path actually used is returned.
        if (string.IsNullOrWhiteSpace(fileName)) fileName = GetXmiFileName();
        Document?.Save(fileName);
        return fileName;
    }

    /// <summary>
    ///     创建状态机
    /// </summary>
    /// <param name="rootElement"></param>
    private void CreateStateMachine(XElement rootElement)
    {
        // The top level combines entry and exit points owned directly by the machine with the
        // children of its first Region child. Union places the points first and removes duplicates
        // by DataItem equality.
        CurrentService.TryGetChildDataItemsByOwner(_stateMachineDateItem!.Id, out List<DataItem> children);
        List<DataItem> points = children.FindAll(c =>
            c.EqualType("EntryPoint", StateType.AbstractState) ||
            c.EqualType("ExitPoint", StateType.AbstractState));
        // Only the first region found is exported at the top level; any further regions of the
        // machine are not read here.
        DataItem? region = children.Find(c => c.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()));
        CurrentService.TryGetChildDataItemsByOwner(region!.Id, out List<DataItem> regionChildren);
        IEnumerable<DataItem> all = points.Union(regionChildren);
        foreach (DataItem data in all) GetItemElement(data, rootElement);
    }


    /// <summary>
    ///     创建元素
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parentElement"></param>
    /// <param name="root"></param>
    private void GetItemElement(DataItem data, XElement parentElement, bool root = true)
    {
        // Each check is a separate if rather than an else-if. Initial and SimpleState builders
        // attach themselves to parentElement; the other builders return an element that is
        // appended here.
        if (data.EqualType("Initial", StateType.AbstractState))
            GetInitial(data, parentElement, root);
        if (data.EqualType("EntryPoint", StateType.AbstractState))
        {
            XElement el = GetEntryPoint(data);
            parentElement.Add(el);
        }

        if (data.EqualType("ExitPoint", StateType.AbstractState))
        {
            XElement el = GetExitPoint(data);
            parentElement.Add(el);
        }

        if (data.EqualType("SimpleState", StateType.AbstractState)) GetSimpleState(data, parentElement);
        // CompositeState and OrthogonalState share one builder. It chooses between "state" and
        // "parallel" by counting regions, so the two kinds can differ only in that count.
        if (data.EqualType("CompositeState", StateType.AbstractState))
        {
            XElement el = GetCompositeState(data);
            parentElement.Add(el);
        }

        if (data.EqualType("OrthogonalState", StateType.AbstractState))
        {
            XElement el = GetCompositeState(data);
            parentElement.Add(el);
        }

        if (data.EqualType("SubmachineState", StateType.AbstractState))
        {
            XElement el = GetSubMachineState(data);
            parentElement.Add(el);
        }

        if (data.EqualType("", StateType.AbstractState))
        {
            XElement el = GetFinalState(data);
            parentElement.Add(el);
        }

        if (data.EqualType("Terminate", StateType.AbstractState))
        {
            XElement el = GetTerminate(data);
            parentElement.Add(el);
        }

        if (data.EqualType("Fork", StateType.AbstractState))
        {
            XElement el = GetFork(data);
            parentElement.Add(el);
        }

        // DeepHistory and ShallowHistory go through the same builder; the flag selects the "deep"
        // or "shallow" history type.
        if (data.EqualType("DeepHistory", StateType.AbstractState))
        {
            XElement el = GetShallowHistory(data, true);
            parentElement.Add(el);
        }

        if (data.EqualType("ShallowHistory", StateType.AbstractState))
        {
            XElement el = GetShallowHistory(data, false);
            parentElement.Add(el);
        }
    }


    #region 元素

    /// <summary>
    ///     起始节点
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parentElement"></param>
    private void GetInitial(DataItem data, XElement parentElement, bool root)
    {
        //向父节点添加
        XAttribute attribute = new XAttribute("initial", data.Id + "@@" + data.Value);
        // Points the parent's "initial" attribute at this pseudostate's state, so entering the
        // parent starts here and moves on through its outgoing transitions. A second Initial under
        // the same parent would add a duplicate "initial" attribute, which XElement.Add rejects
        // with an exception.
        parentElement.Add(attribute);
        // For example, id "a1" with value "Init" produces the state id "a1@@Init". Transitions
        // from other states target it with that same string.
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        // Transitions are built before the state is attached, so any Join helper created here goes
        // through the pending list.
        GetTransition(data, state);
        //向父节点添加
        parentElement.Add(state);
    }


    /// <summary>
    ///     入口点
    /// </summary>
    /// <param name="data"></param>
    private XElement GetEntryPoint(DataItem data)
    {
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        GetTransition(data, state);
        return state;
    }

    /// <summary>
    ///     出口点
    /// </summary>
    /// <param name="data"></param>
    private XElement GetExitPoint(DataItem data)
    {
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        //output
        XElement output = new XElement(_aw + "onentry");
        // The event name is "<diagram OwnerId>@@<point value>.Sending". GetSubMachineState builds
        // transitions listening for this pattern with the submachine's diagram OwnerId. The two
        // names match only when the exit point's Value equals the connection point reference's
        // Value.
        XElement send = new XElement(_aw + "send", new XAttribute("event", mapSetModel.OwnerId + "@@" + data.Value + ".Sending"),
            new XAttribute("type", "ExitPoint"));
        output.Add(send);
        state.Add(output);
        return state;
    }


    /// <summary>
    ///     连接点结构生成
    /// </summary>
    /// <param name="targetData"></param>
    /// <param name="entryLine"></param>
    /// <returns></returns>
    private List<XElement> GetJunction(DataItem targetData, DataItem entryLine)
    {
        // Produces one transition for each outgoing transition of the junction, targeting that
        // successor under that line's guard. The caller adds the incoming line's triggers and
        // timers separately.
        List<XElement> result = new List<XElement>();
        List<Tuple<DataItem, DataItem>> behavior = GetAllTargetDataBySource(targetData);
        foreach (Tuple<DataItem, DataItem> item in behavior)
        {
            DataItem target = item.Item1;
            // A blank guard gives a null attribute from GetCondition; LINQ to XML ignores null
            // content, so the transition then has no cond.
            XElement input = new XElement(_aw + "transition", new XAttribute("target", target.Id + "@@" + target.Value),
                GetCondition(item.Item2));
            result.Add(input);
        }

        return result;
    }


    /// <summary>
    /// Collapses chains of Choice pseudostates into direct transitions. Guards met along the way
    /// are joined with "&amp;&amp;", skipping empty ones, and passed down the recursion. For
    /// example, a guard "x&gt;0" into a choice, then "y&lt;1" to state S, gives a transition to S
    /// with cond "x&gt;0&amp;&amp;y&lt;1".
    /// </summary>
    private void GetChoice(DataItem targetData, DataItem dataLine, List<XElement> elements, string condition = "")
    {
        List<Tuple<DataItem, DataItem>> behavior = GetAllTargetDataBySource(targetData);
        foreach (Tuple<DataItem, DataItem> item in behavior)
        {
            DataItem target = item.Item1;
            DataItem line = item.Item2;
            string type = target.GetPseudostateType();
            if (type == "Choice")
                GetChoice(target, dataLine, elements,
                    string.Join("&&", new[] { condition, GetConditionString(line) }.Where(c => !string.IsNullOrEmpty(c))));
            else
            {
                //先获取连线结构
                List<object> lineTag = GetTransitionLine(dataLine);
                // With no accumulated guard, the last line's own guard is used through
                // GetCondition and is omitted when blank.
                if (string.IsNullOrEmpty(condition))
                {
                    XElement input = new XElement(_aw + "transition", new XAttribute("target", target.Id + "@@" + target.Value),
                        GetCondition(line));
                    elements.Add(input);
                    //获取事件
                    List<object> xAttributes = lineTag.FindAll(c => c is XAttribute);
                    input.Add(xAttributes);
                    //获取行为
                    List<object> xElements = lineTag.FindAll(c => c is XElement);
                    input.Add(xElements);
                }
                else
                {
                    string cond = string.Join("&&", condition, GetConditionString(line));
                    XElement input = new XElement(_aw + "transition", new XAttribute("target", target.Id + "@@" + target.Value),
                        GetCondition(cond));
                    elements.Add(input);
                    //获取事件
                    List<object> xAttributes = lineTag.FindAll(c => c is XAttribute);
                    input.Add(xAttributes);
                    //获取行为
                    List<object> xElements = lineTag.FindAll(c => c is XElement);
                    input.Add(xElements);
                }
            }
        }
    }


    /// <summary>
    ///     获取后续节点
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parentElement"></param>
    private void GetTransition(DataItem data, XElement parentElement)
    {
        // Returns a null list when the source lookup fails, in which case no transitions are
        // written. Each outgoing transition is handled according to the kind of its target.
        List<Tuple<DataItem, DataItem>> behavior = GetAllTargetDataBySource(data);
        if (behavior == null) return;
        foreach (Tuple<DataItem, DataItem> item in behavior)
        {
            DataItem target = item.Item1; //targetData
            DataItem line = item.Item2;
            if (target.EqualType("Junction", StateType.AbstractState))
            {
                parentElement.Add(GetJunction(target, line));
                // Called for its side effect: a TimeEvent trigger on the incoming line adds a
                // delayed send to parentElement's onentry.
                GetTransitionLine(parentElement, line);
            }
            else if (target.EqualType("Choice", StateType.AbstractState))
            {
                List<XElement> elements = new List<XElement>();
                GetChoice(target, line, elements);
                parentElement.Add(elements);
                GetTransitionLine(parentElement, line);
            }
            else if (target.EqualType("Join", StateType.AbstractState))
            {
                //先输出跳转节点
                XElement state1 = new XElement(_aw + "transition",
                    new XAttribute("target", $"{target.Id}@@{data.Id}@@{data.Value}"));
                parentElement.Add(state1);

                //另起一个虚拟state节点
                XElement state = new XElement(_aw + "state",
                    new XAttribute("id", $"{target.Id}@@{data.Id}@@{data.Value}"));
                // The helper state is added to the source's parent so that it sits beside the
                // source rather than inside it. When the source element has no parent yet, the
                // helper state is attached once the whole machine has been generated.
                if (parentElement.Parent != null) parentElement.Parent.Add(state);
                else _pendingJoinStates.Add(Tuple.Create(parentElement, state));
                //后续生成逻辑
                //获取后续节点输出条件
                Tuple<DataItem, DataItem> targetData = GetTargetData(target);
                // A join with no outgoing transition leaves the helper state without any
                // transition.
                if (targetData == null) continue;
                XElement input = new XElement(_aw + "transition",
                    new XAttribute("target", targetData.Item1.Id + "@@" + targetData.Item1.Value));
                //获取连线
                List<object> transitionLine = GetTransitionLine(state, targetData.Item2);
                input.Add(transitionLine);
                //获取条件
                List<Tuple<DataItem, DataItem>> behaviors = GetAllSourceByTarget(target);
                StringBuilder condition = new StringBuilder();
                // The guard requires all of the join's incoming sources to be in their helpers.
                // For example, join J with sources A (value a) and B (value b) gives
                // "is_in('J@@A@@a')&&is_in('J@@B@@b')". Every helper of the same join receives
                // this identical condition.
                foreach (Tuple<DataItem, DataItem> tuple in behaviors)
                    condition.Append(condition.Length == 0 ? $"is_in('{target.Id}@@{tuple.Item1.Id}@@{tuple.Item1.Value}')" : $"&&is_in('{target.Id}@@{tuple.Item1.Id}@@{tuple.Item1.Value}')");
                input.SetAttributeValue("cond", condition.ToString());
                state.Add(input);
            }
            else if (target.SchemaId.IsGeneralizationFrom(
                         "ConnectionPointReference".ToSchemaId()))
            {
                // A transition to a connection point reference is redirected to the state that
                // owns the reference.
                if (DataExtends.TryGetDataItem(CurrentService, target.OwnerId, out DataItem ownerData))
                {
                    XElement state = new XElement(_aw + "transition",
                        new XAttribute("target", ownerData.Id + "@@" + ownerData.Value));
                    XAttribute condition = GetCondition(line);
                    state.Add(condition);
                    parentElement.Add(state);
                    List<object> lineMessage = GetTransitionLine(parentElement, line);
                    state.Add(lineMessage);
                }
            }
            else
            {
                //创建节点
                XElement input = new XElement(_aw + "transition",
                    new XAttribute("target", target.Id + "@@" + target.Value));
                //获取条件
                XAttribute condition = GetCondition(line);
                input.Add(condition);
                //获取事件
                XAttribute triggerPort = GetTriggerPort(line);
                input.Add(triggerPort);

                //添加到节点
                parentElement.Add(input);
                //获取连线
                List<object> lineMessage = GetTransitionLine(parentElement, line);
                input.Add(lineMessage);
            }
        }
    }


    /// <summary>
    ///     获取连线下的逻辑元素
    /// </summary>
    /// <param name="parentElement"></param>
    /// <param name="line"></param>
    private List<object> GetTransitionLine(XElement parentElement, DataItem line)
    {
        // Scans the children of a transition item. A Trigger becomes an "event" attribute and may
        // schedule a timer. Activity, StateMachine and OpaqueBehavior children become send
        // elements, and Interaction children are skipped. Two triggers that both produce an
        // "event" attribute would make the caller's Add throw on the duplicate name.
        List<object> list = new List<object>();
        if (!CurrentService.TryGetChildDataItemsByOwner(line.Id, out List<DataItem> childs)) return list;
        foreach (DataItem item in childs)
            if (item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
            {
                DataProperty dp = DataPropertyAccess.GetDataPropertyBy(item, "event");
                // A trigger whose "event" property does not resolve to an item is skipped.
                if (!DataExtends.TryGetDataItem(CurrentService, dp.Value, out DataItem triggerEvent)) continue;
                XAttribute attribute = GetEventByTrigger(line, triggerEvent);
                list.Add(attribute);
                // The timer send is placed on parentElement, the source state, so the wait starts
                // when that state is entered.
                TriggerToEntry(line, triggerEvent, parentElement);
            }
            else if (item.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }
            else if (item.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }
            else if (item.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
            {
                continue;
            }
            else if (item.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }

        return list;
    }


    /// <summary>
    ///     出口路线子节点
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    private List<object> GetTransitionLine(DataItem line)
    {
        // Same scan as the overload above, but it has no element to schedule timers on. The choice
        // flattening and submachine exit transitions use it.
        List<object> list = new List<object>();

        if (!CurrentService.TryGetChildDataItemsByOwner(line.Id, out List<DataItem> childs)) return list;
        foreach (DataItem item in childs)
            if (item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
            {
                DataProperty dp = DataPropertyAccess.GetDataPropertyBy(item, "event");
                if (!DataExtends.TryGetDataItem(CurrentService, dp.Value, out DataItem triggerEvent))
                    continue;
                XAttribute attribute = GetEventByTrigger(line, triggerEvent);
                list.Add(attribute);
            }
            else if (item.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }
            else if (item.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }
            else if (item.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
            {
                continue;
            }
            else if (item.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
            {
                XElement element = GetBehavior(item);
                list.Add(element);
            }

        return list;
    }


    /// <summary>
    ///     简单状态
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parentElement"></param>
    private void GetSimpleState(DataItem data, XElement parentElement)
    {
        // The state is attached before its transitions are built, so Join helpers can be placed
        // directly beside it. Entry and exit behaviors are written ahead of the transitions.
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        parentElement.Add(state);
        GetSelfBehavior(data, state);
        GetTransition(data, state);
    }

    /// <summary>
    ///     复合状态
    /// </summary>
    /// <param name="data"></param>
    private XElement GetCompositeState(DataItem data)
    {
        string type = "state";
        // If the child lookup fails, null is returned and the caller's Add ignores it, so the
        // state is left out entirely.
        if (!CurrentService.TryGetChildDataItemsByOwner(data.Id, out List<DataItem> children)) return null!;
        List<DataItem> regionChilds = children.FindAll(c => c.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()));
        // More than one region turns the state into an SCXML "parallel" element.
        if (regionChilds.Count > 1) type = "parallel";
        XElement state = new XElement(_aw + type, new XAttribute("id", data.Id + "@@" + data.Value));
        XElement parentState = state;
        //添加自身行为逻辑
        GetSelfBehavior(data, state);
        foreach (DataItem item in regionChilds)
        {
            if (item.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
            {
                // Each region gets its own wrapper state, with id "VirtualState@@<region id>",
                // that holds its children. An Initial inside the region sets "initial" on this
                // wrapper rather than on the composite state.
                XElement virtualState = new XElement(_aw + "state",
                    new XAttribute("id", "VirtualState@@" + item.Id));
                state.Add(virtualState);
                parentState = virtualState;
            }

            if (!CurrentService.TryGetChildDataItemsByOwner(item.Id, out List<DataItem> allChilds)) continue;
            foreach (DataItem obj in allChilds)
                GetItemElement(obj, parentState, false);
        }

        // The composite state's own outgoing transitions come after its child content.
        GetTransition(data, state);
        return state;
    }

    /// <summary>
    ///     子状态获取，直连
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="parent"></param>
    private void GetStateChild(DataItem dataItem, XElement parent)
    {
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> child);
        foreach (DataItem item in child)
        {
            GetItemElement(item, parent);
        }
    }

    /// <summary>
    ///     子状态机
    /// </summary>
    /// <param name="data"></param>
    private XElement GetSubMachineState(DataItem data)
    {
        // Entry and exit behaviors come first; through GetSelfBehavior these include the send that
        // starts the submachine.
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        //行为
        GetSelfBehavior(data, state);
        //后续
        GetTransition(data, state);
        //获取exit行为
        if (!CurrentService.TryGetChildDataItemsByOwner(data.Id, out List<DataItem> childs)) return state;
        // Exit transitions are built only from ConnectionPointReference children that have a
        // non-null "exit" property. References without one are skipped.
        List<DataItem> exitPoints = childs.FindAll(c =>
            c.SchemaId.IsGeneralizationFrom("ConnectionPointReference".ToSchemaId()));
        if (exitPoints.Count <= 0) return state;
        if (!GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(data, "submachine",
                out DataProperty submachineid)) return state;
        if (!DataExtends.TryGetDataItem(CurrentService, submachineid.Value, out DataItem submachineState)) return state;
        // The OwnerId of the submachine's first behavior diagram forms the event prefix, matching
        // what that submachine's exit points send.
        DataItem mset = DataItemAccess.GetFirstBehaviorDiagram(submachineState.Id);
        foreach (DataItem item in exitPoints)
        {
            if (!item.TryGetDataProperty("exit", out DataProperty exit))
            {
                continue;
            }

            if (exit.Value == null)
            {
                continue;
            }

            Tuple<DataItem, DataItem> data1 = GetTargetData(item);
            if (data1 == null) continue;
            DataItem target = data1.Item1;
            DataItem line = data1.Item2;
            // Listens for "<OwnerId>@@<reference value>.Sending" and moves to the reference's
            // first successor. Only behavior elements of that line are copied; its trigger
            // attributes are dropped.
            XElement send = new XElement(_aw + "transition",
                new XAttribute("event", mset.OwnerId + "@@" + item.Value + ".Sending"),
                new XAttribute("target", target.Id + "@@" + target.Value));
            send.Add(GetTransitionLine(line).FindAll(c => c is XElement));
            state.Add(send);
        }

        return state;
    }


    private XElement GetFinalState(DataItem data)
    {
        XNamespace aw = "http://www.w3.org/2005/07/scxml";
        // Final states use an SCXML "final" element with the usual id format.
        XElement state = new XElement(aw + "final",
            new XAttribute("id", data.Id + "@@" + data.Value));
        return state;
    }

    private XElement GetTerminate(DataItem data)
    {
        // Emitted as a plain state with no transitions or behaviors, so once entered it has no way
        // out.
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        return state;
    }

    private XElement GetFork(DataItem data)
    {
        XElement state = new XElement(_aw + "state", new XAttribute("id", data.Id + "@@" + data.Value));
        // The fork's outgoing transitions are generated as ordinary transitions inside this state.
        GetTransition(data, state);
        // Every descendant is marked isderive="true", including nested send and content elements.
        // For example, a fork with two outgoing lines yields two transitions, each carrying the
        // mark.
        IEnumerable<XNode> descendants = state.Descendants();
        foreach (XNode node in descendants)
        {
            XElement element = (XElement)node;
            element.Add(new XAttribute("isderive", "true"));
        }

        return state;
    }


    private XElement GetShallowHistory(DataItem data, bool deep)
    {
        // Uses the history element, with type "deep" or "shallow" taken from GetHistoryType.
        XElement state = new XElement(_aw + "history", new XAttribute("id", data.Id + "@@" + data.Value),
            new XAttribute("type", GetHistoryType(deep)));
        //获取后续节点
        List<Tuple<DataItem, DataItem>> behavior = GetAllTargetDataBySource(data);
        // A history pseudostate with no outgoing lookup result gets no default transition.
        if (behavior == null) return state;

        foreach (Tuple<DataItem, DataItem> item in behavior)
        {
            GetTransition(data, state);
        }

        return state;
    }

    /// <summary>
    ///     获取行为子节点
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parentElement"></param>
    private void GetSelfBehavior(DataItem data, XElement parentElement)
    {
        //获取entry和exit方法
        //entry
        DataProperty dataProperty = DataPropertyAccess.GetDataPropertyBy(data, "entry");
        DataExtends.TryGetDataItem(CurrentService, dataProperty.Value, out DataItem entry);

        //exit
        DataProperty dataProperty1 = DataPropertyAccess.GetDataPropertyBy(data, "exit");
        DataExtends.TryGetDataItem(CurrentService, dataProperty1.Value, out DataItem exit);

        //doActivity
        DataProperty dataProperty2 = DataPropertyAccess.GetDataPropertyBy(data, "doActivity");
        DataExtends.TryGetDataItem(CurrentService, dataProperty2.Value, out DataItem doActivity);

        //条件
        CurrentService.TryGetDataRelationByTarget(data.Id, out List<DataRelation> datasRelations);
        //默认条件
        DataItem durationConstraint = null!;
        // Only the first DurationConstraint found among the relations that target this state is
        // used.
        foreach (DataRelation dataRelation in datasRelations)
        {
            DataExtends.TryGetDataItem(CurrentService, dataRelation.SourceId, out DataItem constraint);
            if (constraint.SchemaId
                .IsGeneralizationFrom("DurationConstraint".ToSchemaId()))
            {
                durationConstraint = constraint;
                break;
            }
        }

        XElement exitElement = null!;
        // onexit is added before onentry, so the element order is exit, entry, then transitions.
        if (exit != null)
        {
            exitElement = new XElement(_aw + "onexit");
            //exit
            XElement behavior = GetBehavior(exit);
            exitElement.Add(behavior);
            parentElement.Add(exitElement);
        }

        XElement entryElement = null!;
        if (entry != null)
        {
            entryElement = new XElement(_aw + "onentry");
            //entry
            XElement behavior = GetBehavior(entry);
            entryElement.Add(behavior);
            parentElement.Add(entryElement);
        }

        // doActivity is emitted with the element name "sendasyn" inside onentry. A new onentry is
        // created when the state has no entry behavior.
        if (doActivity != null)
        {
            if (entryElement == null)
            {
                entryElement = new XElement(_aw + "onentry");
                parentElement.Add(entryElement);
            }

            XElement behavior = GetBehavior(doActivity, "sendasyn");
            entryElement.Add(behavior);
        }

        // A duration constraint becomes a delayed send inside onexit.
        if (durationConstraint != null)
        {
            if (exitElement == null)
            {
                exitElement = new XElement(_aw + "onexit");
                parentElement.Add(exitElement);
            }

            XElement behavior = GetBehavior(durationConstraint);
            exitElement.Add(behavior);
        }

        //如果是子状态机
        if (data.EqualType("SubmachineState", StateType.AbstractState))
        {
            //获取状态机
            DataProperty subMachine = DataPropertyAccess.GetDataPropertyBy(data, "submachine");
            if (DataExtends.TryGetDataItem(CurrentService, subMachine.Value, out DataItem subState))
            {
                //添加状态机开启行为
                if (entryElement == null)
                {
                    entryElement = new XElement(_aw + "onentry");
                    parentElement.Add(entryElement);
                }

                XElement behavior = GetBehavior(subState, "send", true);
                entryElement.Add(behavior);
            }
        }
    }


    /// <summary>
    /// Builds a behavior send element named by name. Activities and state machines target their
    /// first behavior diagram "&lt;id&gt;@@&lt;value&gt;" and return null when none exists.
    /// OpaqueBehavior carries its script inline. A null result added to a parent is ignored, which
    /// can leave an empty onentry or onexit behind.
    /// </summary>
    private XElement GetBehavior(DataItem dataItem, string name = "send", bool isSubmachineState = false)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
        {
            DataItem behavior = DataItemAccess.GetFirstBehaviorDiagram(dataItem.Id);
            if (behavior == null) return null!;
            XElement send = new XElement(_aw + name,
                new XAttribute("target", behavior.Id + "@@" +
                                         behavior.Value), new XAttribute("type", "Activity"),
                new XAttribute("event", dataItem.Id + "@@" + dataItem.Value));
            return send;
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId()))
        {
            DataItem behavior = DataItemAccess.GetFirstBehaviorDiagram(dataItem.Id);
            if (behavior == null) return null!;
            XElement send = new XElement(_aw + name,
                new XAttribute("target", behavior.Id + "@@" +
                                         behavior.Value), new XAttribute("type", isSubmachineState?"SubStatemachine":"Statemachine"),
                new XAttribute("event", dataItem.Id + "@@" + dataItem.Value));
            return send;
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
        {
            XElement send = new XElement(_aw + name);
            send.SetAttributeValue("type", "Invoke");
            send.SetAttributeValue("event", dataItem.Id + "@@" + dataItem.Value);
            bool exist = dataItem.TryGetDataProperty("body", out DataProperty dataProperty);
            if (!exist) return send;
            XElement sendContent = new XElement(_aw + "content");
            // Content format is "{language:<language>}{<body>}". The language comes from
            // GetLanguage, which supplies a default when the property is missing or blank.
            sendContent.SetValue("{language:" + GetLanguage(dataItem) + "}{" + dataProperty.Value + "}");
            send.Add(sendContent);
            return send;
        }

        //持续时间行为
        if (dataItem.SchemaId.IsGeneralizationFrom("DurationConstraint".ToSchemaId()))
        {
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "specification",
                    out DataProperty specificationId))
            {
                if (DataExtends.TryGetDataItem(MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork,
                        specificationId.Value, out DataItem valueSpecification))
                {
                    string maxDisplayValue = null!;
                    string minDisplayValue = null!;
                    ValueCategory category = default;
                    GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDisplayValueOfValueSpecification(
                        valueSpecification, "max",
                        out maxDisplayValue, out category);
                    GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDisplayValueOfValueSpecification(
                        valueSpecification, "min",
                        out minDisplayValue, out category);

                    // This branch always emits "send", whatever name was passed. The delay reads
                    // "min..max"; for example, min 2 and max 5 give "2..5".
                    XElement send = new XElement(_aw + "send",
                        new XAttribute("id", dataItem.Id),
                        new XAttribute("delay", minDisplayValue + ".." + maxDisplayValue),
                        new XAttribute("type", "DurationConstraint"));

                    return send;
                }
            }
        }

        return null!;
    }

    /// <summary>
    ///     获取开始到后续的所有信息 target:后续 line:连线
    /// </summary>
    /// <param name="sourceDataItem"></param>
    /// <returns></returns>
    private List<Tuple<DataItem, DataItem>> GetAllTargetDataBySource(DataItem sourceDataItem)
    {
        // Pairs each outgoing Transition item as (target item, transition item). Returns null when
        // the source lookup fails, and drops transitions whose target does not resolve.
        if (!CurrentService.TryGetDataItemBySource(sourceDataItem.Id, out List<DataItem> behvaior)) return null!;

        List<Tuple<DataItem, DataItem>> datas = new List<Tuple<DataItem, DataItem>>();
        //获取后续
        foreach (DataItem item in behvaior)
            if (item.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
            {
                if (DataExtends.TryGetDataItem(CurrentService, item.TargetId, out DataItem element))
                {
                    datas.Add(new Tuple<DataItem, DataItem>(element, item));
                }
            }

        return datas;
    }

    /// <summary>
    ///     获取后续对象
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private Tuple<DataItem, DataItem> GetTargetData(DataItem data)
    {
        // Returns only the first outgoing pair, or null when there is none. Join and submachine
        // exit handling rely on this single successor.
        List<Tuple<DataItem, DataItem>> datas = GetAllTargetDataBySource(data);
        return datas?.FirstOrDefault()!;
    }


    private List<Tuple<DataItem, DataItem>> GetAllSourceByTarget(DataItem targetDataItem)
    {
        // Mirrors GetAllTargetDataBySource for incoming transitions, pairing each one as (source
        // item, transition item).
        if (!CurrentService.TryGetDataItemByTarget(targetDataItem.Id, out List<DataItem> behvaior)) return null!;

        List<Tuple<DataItem, DataItem>> datas = new List<Tuple<DataItem, DataItem>>();
        //获取前序
        foreach (DataItem item in behvaior)
            if (item.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
            {
                if (DataExtends.TryGetDataItem(CurrentService, item.SourceId, out DataItem element))
                {
                    datas.Add(new Tuple<DataItem, DataItem>(element, item));
                }
            }

        return datas;
    }

    /// <summary>
    ///     获取触发器对应的事件
    /// </summary>
    /// <param name="line"></param>
    /// <param name="triggerEvent"></param>
    /// <returns></returns>
    private XAttribute GetEventByTrigger(DataItem line, DataItem triggerEvent)
    {
        // SignalEvent uses the signal's "<id>@@<value>". TimeEvent uses "<line id>@@<line
        // value>.Waiting", the same name the delayed send from TriggerToEntry raises, so the
        // transition fires when the timer ends. AnyReceiveEvent returns null, which leaves the
        // transition with no event attribute.
        XAttribute attribute = null!;
        if (triggerEvent.SchemaId.IsGeneralizationFrom("SignalEvent".ToSchemaId()))
        {
            DataProperty property = DataPropertyAccess.GetDataPropertyBy(triggerEvent, "signal");
            if (!DataExtends.TryGetDataItem(CurrentService, property.Value, out DataItem signal)) return null!;
            attribute = new XAttribute("event", signal.Id + "@@" + signal.Value);
        }
        else if (triggerEvent.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
        {
            attribute = new XAttribute("event", line.Id + "@@" + line.Value + ".Waiting");
        }
        else if (triggerEvent.SchemaId.IsGeneralizationFrom("AnyReceiveEvent".ToSchemaId()))
        {
        }
        else if (triggerEvent.SchemaId.IsGeneralizationFrom("ChangeEvent".ToSchemaId()))
        {
            // A ChangeEvent puts the change expression's script text, in the "{language:..}{body}"
            // form, into the event name.
            DataProperty dataProperty = DataPropertyAccess.GetDataPropertyBy(triggerEvent, "changeExpression");
            if (dataProperty != null && !string.IsNullOrWhiteSpace(dataProperty.Value))
            {
                if (DataExtends.TryGetDataItem(CurrentService, dataProperty.Value, out DataItem psource))
                {
                    if (psource.TryGetDataProperty("body", out DataProperty body))
                    {
                        string evtName = "{language:" + GetLanguage(psource) + "}{" + body.Value + "}";
                        attribute = new XAttribute("event", evtName);
                    }
                }
            }
        }

        return attribute;
    }

    private void TriggerToEntry(DataItem line, DataItem triggerEvent, XElement element)
    {
        // This searches only the element's own children, so the element's own onentry receives
        // the delayed send. A new onentry is created on the element only when none
        // exists.
        XElement onentry = element.Elements().FirstOrDefault(c => c.Name.LocalName == "onentry")!;
        if (triggerEvent.SchemaId.IsGeneralizationFrom("SignalEvent".ToSchemaId()))
        {
        }
        else if (triggerEvent.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
        {
            //TimeConstraint
            string duration = string.Empty;
            string when = null!;
            ValueCategory category = default;
            // The delay comes first from the value specification's display value for "when".
            // Otherwise it is the raw "when" property, as long as that is not a Guid reference.
            // Failing both, it is empty.
            if (triggerEvent.TryGetDisplayValueOfValueSpecification("when", out when, out category))
            {
                duration = when;
            }
            else if (triggerEvent.TryGetDataProperty("when", out DataProperty whenDataProperty) &&
                     !whenDataProperty.Value.IsGuid())
            {
                duration = whenDataProperty.Value;
            }

            DataProperty relativeData = DataPropertyAccess.GetDataPropertyBy(triggerEvent, "isRelative");
            // The send's id is the line id and its event matches what GetEventByTrigger uses for
            // TimeEvent triggers. The type is "after" or "at", depending on isRelative.
            XElement send = new XElement(_aw + "send", new XAttribute("id", line.Id),
                new XAttribute("event", line.Id + "@@" + line.Value + ".Waiting"),
                new XAttribute("delay", duration ?? ""),
                new XAttribute("type", GetRelativeType(relativeData.Value)));
            if (onentry == null)
            {
                onentry = new XElement(_aw + "onentry");
                element.Add(onentry);
            }

            onentry.Add(send);
        }
    }


    private string GetHistoryType(bool deep)
    {
        // true gives "deep"; false gives "shallow".
        if (deep) return "deep";

        return "shallow";
    }


    private string GetRelativeType(string relative)
    {
        //now:即时触发(1秒内) after
        //after :时间流逝后触发  at
        return relative.ToLower() == "true" ? "after" : "at";
    }


    /// <summary>
    ///     获取条件
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private XAttribute? GetCondition(DataItem data)
    {
        // Follows the guard property to its value specification and reads its "specification"
        // display value. A blank result returns null, so no cond attribute is added.
        data.TryGetDataProperty("guard", out DataProperty dataProperty);
        DataExtends.TryGetDataItem(CurrentService, dataProperty.Value, out DataItem valueSpecification);
        string value = null!;
        ValueCategory category = default;
        valueSpecification.TryGetDisplayValueOfValueSpecification("specification", out value, out category);
        return string.IsNullOrWhiteSpace(value) ? null : new XAttribute("cond", value);
    }


    private XAttribute GetTriggerPort(DataItem data)
    {
        // Takes the port from the first Trigger child that has a "port" property. Returns null
        // when there is none.
        if (CurrentService.TryGetChildDataItemsByOwner(data.Id, out List<DataItem> childItems))
            foreach (DataItem item in childItems)
                if (item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
                    if (item.TryGetDataProperty("port", out DataProperty port))
                        return new XAttribute("port", port.Value);

        return null!;
    }

    /// <summary>
    /// Wraps an already-combined expression, such as the joined guards from GetChoice.
    /// </summary>
    private XAttribute GetCondition(string con)
    {
        return new XAttribute("cond", con);
    }


    private string GetConditionString(DataItem data)
    {
        // Same lookup as GetCondition, but returns the raw text, which may be blank. GetChoice
        // filters out blanks when it accumulates guards.
        DataProperty dpCondition = DataPropertyAccess.GetDataPropertyBy(data, "guard");
        DataExtends.TryGetDataItem(CurrentService, dpCondition.Value, out DataItem valueSpecification);
        valueSpecification.TryGetDisplayValueOfValueSpecification("specification", out string value, out ValueCategory category);
        return value;
    }

    #endregion


    #region 服务


    /// <summary>
    /// Resolved on every access, so each use sees the current workspace rather than a cached one.
    /// </summary>
    private static ICurrentService CurrentService => MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork;

    private static IDataPropertyAccess DataPropertyAccess
    {
        get
        {
            // The property accessors are fetched from the data access proxy on each use.
            DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess access);
            return access;
        }
    }

    private static IDataItemAccess DataItemAccess
    {
        get
        {
            DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess access);
            return access;
        }
    }

    private string GetLanguage(DataItem dataItem)
    {
        // A missing or whitespace language falls back to the string form of ScriptLanguage.CSharp
        // from ScriptLanguageMap.
        if (!dataItem.TryGetDataProperty("language", out DataProperty languageData) ||
            string.IsNullOrWhiteSpace(languageData.Value)) return ScriptLanguageMap.ToString(ScriptLanguage.CSharp);

        return languageData.Value;
    }


    #endregion
}
