/*
 * Converts stored DataItem records of the current work into UML activity elements: decision, fork,
 * join, merge, initial and final control nodes, exception handlers, interruptible regions, object
 * flows, object nodes and variables, together with the shared filling of activity edges. Each
 * Create method builds the element and copies its base attributes. It then takes one of three
 * paths: in simple mode it records the id with AddSimpleCreateData and stops; it stops when
 * DecideIsFullCreatedData reports the id; otherwise it runs the Fill helpers and reads its own
 * properties. References are resolved by taking an id from a property, looking it up with
 * SingleApp.Instance().CurrentWork.TryGetDataItem and calling another Create method, mostly with
 * isSimple true. Multi-valued properties hold ids separated by ';', and lookups that fail, text
 * that doesn't parse and results rejected by IsNotNullNodeElement are skipped without any error.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

/// <summary>
/// 静态语义3-创建服务类
/// </summary>
public partial class SyntaxCreationService
{
    #region 创建UML语法树内常用元素值

    #region 创建决策节点
    /// <summary>
    /// 创建决策节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private DecisionNode CreateDecisionNode(DataItem dataItem, bool isSimple = false)
    {
        DecisionNode decisionNode = new DecisionNode();
        SetBaseAttribute(decisionNode, dataItem);
        // In simple mode the id is recorded through AddSimpleCreateData and the node is returned
        // carrying only what SetBaseAttribute copied. The same record-then-return pair appears in
        // every Create method of this file that has its own body.
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return decisionNode;
        // Outside simple mode, an id that DecideIsFullCreatedData reports returns the bare node
        // here, so FillChildItemsForControlNode and the decision-specific property reads below are
        // skipped for it.
        if (DecideIsFullCreatedData(dataItem.Id))
            return decisionNode;
        // Members shared by all control nodes are filled before the decision-specific references
        // are read.
        FillChildItemsForControlNode(decisionNode, dataItem);
        // decisionInput holds a single item id read with TryGetDataProperty. The behavior is built
        // in simple form and set only when IsNotNullNodeElement accepts it, so a missing property
        // or an unknown id leaves the input unset.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "decisionInput", out var decisionInputProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(decisionInputProperty.Value, out var decisionInputItem))
        {
            var decisionInput = CreateBehavior(decisionInputItem, true);
            if (IsNotNullNodeElement(decisionInput))
            {
                decisionNode.setDecisionInput(decisionInput);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "decisionInputFlow", out var decisionInputFlowProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(decisionInputFlowProperty.Value, out var decisionInputFlowItem))
        {
            // CreateObjectFlow in simple form returns null when the flow lacks a source or a
            // target, so such a flow is never set as the decision input flow.
            var decisionInputFlow = CreateObjectFlow(decisionInputFlowItem, true);
            if (IsNotNullNodeElement(decisionInputFlow))
            {
                decisionNode.setDecisionInputFlow(decisionInputFlow);
            }
        }
        return decisionNode;
    }
    #endregion
    #region 创建异常处理程序
    /// <summary>
    /// 创建异常处理程序
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private ExceptionHandler CreateExceptionHandler(DataItem dataItem, bool isSimple = false)
    {
        // Unlike the other Create methods here, the handler takes its XMI id directly and goes
        // through SetStereotypeNodes instead of SetBaseAttribute.
        ExceptionHandler exceptionHandler = new ExceptionHandler();
        exceptionHandler.setXmiId(dataItem.Id);
        SetStereotypeNodes(dataItem);
        // All four references are resolved before the simple-mode check, so even a simple handler
        // carries its input, types, body and protected node. exceptionInput and protectedNode are
        // read through TryGetPropertyDataByDataSpecification, while exceptionType and handlerBody
        // use TryGetDataProperty.
        if (TryGetPropertyDataByDataSpecification(dataItem, "exceptionInput", out string exceptionInputDataId) && SingleApp.Instance().CurrentWork.TryGetDataItem(exceptionInputDataId, out var exceptionInputItem))
        {
            var exceptionInput = CreateObjectNode(exceptionInputItem, true);
            if (IsNotNullNodeElement(exceptionInput))
            {
                exceptionHandler.setExceptionInput(exceptionInput);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "exceptionType", out var exceptionTypeProperty))
        {
            // exceptionType may list several ids split on ';'. For example "a;b" gives two
            // lookups; an id not found in the current work is skipped, and each found one is added
            // in order as a classifier built in simple form.
            foreach (string exceptionTypeId in exceptionTypeProperty.Value.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(exceptionTypeId, out var exceptionTypeItem))
                {
                    var exceptionType = CreateClassifier(exceptionTypeItem, true);
                    if (IsNotNullNodeElement(exceptionType))
                    {
                        exceptionHandler.addExceptionType(exceptionType);
                    }
                }
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "handlerBody", out var handlerBodyProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(handlerBodyProperty.Value, out var handlerBodyItem))
        {
            // handlerBody and protectedNode both resolve through CreateExecutableNode, which
            // builds them as actions.
            var handlerBody = CreateExecutableNode(handlerBodyItem, true);
            if (IsNotNullNodeElement(handlerBody))
            {
                exceptionHandler.setHandlerBody(handlerBody);
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "protectedNode", out string protectedNodeDataId) && SingleApp.Instance().CurrentWork.TryGetDataItem(protectedNodeDataId, out var protectedNodeItem))
        {
            var protectedNode = CreateExecutableNode(protectedNodeItem, true);
            if (IsNotNullNodeElement(protectedNode))
            {
                exceptionHandler.setProtectedNode(protectedNode);
            }
        }
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        // A simple handler without a handler body is returned as null, so the caller gets no
        // handler at all rather than one missing its body.
        if (isSimple)
            return exceptionHandler.handlerBody == null ? null : exceptionHandler;
        // This early return hands back the handler without the handler-body check that the simple
        // path above and the fill path below both apply.
        if (DecideIsFullCreatedData(dataItem.Id))
            return exceptionHandler;
        FillChildItemsForElement(exceptionHandler, dataItem);
        // After FillChildItemsForElement the same rule holds: a handler whose body did not resolve
        // comes back as null.
        return exceptionHandler.handlerBody == null ? null : exceptionHandler;
    }
    #endregion
    #region 创建执行节点

    /// <summary>
    /// 创建执行节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private ExecutableNode CreateExecutableNode(DataItem dataItem, bool isSimple = false)
    {
        // Executable nodes are built only through CreateAction, so the handling of isSimple and
        // every construction rule come from that method.
        return CreateAction(dataItem, isSimple);
    }
    #endregion

    #region 创建最终节点
    /// <summary>
    /// 创建最终节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>

    private FinalNode CreateFinalNode(DataItem dataItem, bool isSimple = false)
    {
        // The subtype is chosen by schema. A schema that generalizes from ActivityFinalNode
        // becomes an activity final node; every other schema, including one that matches neither
        // final-node kind, falls through to a flow final node.
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "ActivityFinalNode".ToSchemaId(), false, true))
        {
            return CreateActivityFinalNode(dataItem, isSimple);
        }
        return CreateFlowFinalNode(dataItem, isSimple);
    }
    #endregion
    #region 创建流程结束节点
    /// <summary>
    /// 创建流程结束节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private FlowFinalNode CreateFlowFinalNode(DataItem dataItem, bool isSimple = false)
    {
        FlowFinalNode flowFinalNode = new FlowFinalNode();
        SetBaseAttribute(flowFinalNode, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return flowFinalNode;
        if (DecideIsFullCreatedData(dataItem.Id))
            return flowFinalNode;
        // Flow final nodes have no properties of their own, so in full mode only the control-node
        // members are filled, by way of FillChildItemsForFinalNode.
        FillChildItemsForFinalNode(flowFinalNode, dataItem);
        return flowFinalNode;
    }
    #endregion
    #region 创建同步节点

    /// <summary>
    /// 创建同步节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private ForkNode CreateForkNode(DataItem dataItem, bool isSimple = false)
    {
        // Fork nodes have no properties of their own; only base attributes and, in full mode,
        // control-node members are set.
        ForkNode forkNode = new ForkNode();
        SetBaseAttribute(forkNode, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return forkNode;
        if (DecideIsFullCreatedData(dataItem.Id))
            return forkNode;
        FillChildItemsForControlNode(forkNode, dataItem);
        return forkNode;
    }
    #endregion

    #region 创建初始节点
    /// <summary>
    /// 创建初始节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>

    /// <returns></returns>
    private InitialNode CreateInitialNode(DataItem dataItem, bool isSimple = false)
    {
        // Same shape as the fork node: base attributes, the simple and already-created guards,
        // then control-node members.
        InitialNode initialNode = new InitialNode();
        SetBaseAttribute(initialNode, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return initialNode;
        if (DecideIsFullCreatedData(dataItem.Id))
            return initialNode;
        FillChildItemsForControlNode(initialNode, dataItem);
        return initialNode;
    }
    #endregion
    #region 创建中断活动区域
    /// <summary>
    /// 创建中断活动区域
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private InterruptibleActivityRegion CreateInterruptibleActivityRegion(DataItem dataItem, bool isSimple = false)
    {
        InterruptibleActivityRegion interruptibleActivityRegion = new InterruptibleActivityRegion();
        SetBaseAttribute(interruptibleActivityRegion, dataItem);
        // Member nodes are read before the simple-mode check, so a simple region still lists its
        // nodes. Each ';'-separated id becomes an activity node built in simple form, and unknown
        // ids are dropped.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "node", out var nodeProperty))
        {
            foreach (string nodeId in nodeProperty.Value.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(nodeId, out var nodeItem))
                {
                    var node = CreateActivityNode(nodeItem, true);
                    if (IsNotNullNodeElement(node))
                    {
                        interruptibleActivityRegion.addNode(node);
                    }
                }
            }
        }
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return interruptibleActivityRegion;
        if (DecideIsFullCreatedData(dataItem.Id))
            return interruptibleActivityRegion;
        // Group members are filled first. Interrupting edges follow, and they are only resolved in
        // full mode.
        FillChildItemsForActivityGroup(interruptibleActivityRegion, dataItem);
        if (TryGetPropertyDataByDataSpecification(dataItem, "interruptingEdge", out string interruptingEdgeId))
        {
            foreach (string edgeId in interruptingEdgeId.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(edgeId, out var edgeItem))
                {
                    // Interrupting edges are built with the default isSimple false, that is in
                    // full form. FillChildItemsForActivityEdge in turn builds its interrupts
                    // region in full form, so the two methods reach each other; on this side the
                    // DecideIsFullCreatedData check above is always passed before any filling.
                    var edge = CreateActivityEdge(edgeItem);
                    if (IsNotNullNodeElement(edge))
                    {
                        interruptibleActivityRegion.addInterruptingEdge(edge);
                    }
                }
            }
        }
        return interruptibleActivityRegion;
    }
    #endregion
    #region 创建联接节点
    /// <summary>
    /// 创建联接节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private JoinNode CreateJoinNode(DataItem dataItem, bool isSimple = false)
    {
        JoinNode joinNode = new JoinNode();
        SetBaseAttribute(joinNode, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return joinNode;
        if (DecideIsFullCreatedData(dataItem.Id))
            return joinNode;
        FillChildItemsForControlNode(joinNode, dataItem);
        // isCombineDuplicate is parsed with bool.TryParse, which accepts "true" or "false" in any
        // letter case. Any other text leaves the node's value untouched.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isCombineDuplicate", out var isCombineDuplicateProperty) && bool.TryParse(isCombineDuplicateProperty.Value, out var isCombineDuplicate))
        {
            joinNode.setIsCombineDuplicate(isCombineDuplicate);
        }
        // joinSpec is created with the default isSimple false, so its value specification is built
        // in full.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "joinSpec", out var joinSpecProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(joinSpecProperty.Value, out var joinSpecItem))
        {
            var joinSpec = CreateValueSpecification(joinSpecItem);
            if (IsNotNullNodeElement(joinSpec))
            {
                joinNode.setJoinSpec(joinSpec);
            }
        }
        return joinNode;
    }
    #endregion

    #region 创建合并节点
    /// <summary>
    /// 创建合并节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private MergeNode CreateMergeNode(DataItem dataItem, bool isSimple = false)
    {
        MergeNode mergeNode = new MergeNode();
        SetBaseAttribute(mergeNode, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return mergeNode;
        if (DecideIsFullCreatedData(dataItem.Id))
            return mergeNode;
        // Merge nodes reuse the control-node fill unchanged and read no properties of their own.
        FillChildItemsForControlNode(mergeNode, dataItem);
        return mergeNode;
    }
    #endregion

    #region 创建对象流
    /// <summary>
    /// 创建对象流
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private ObjectFlow CreateObjectFlow(DataItem dataItem, bool isSimple = false)
    {
        ObjectFlow objectFlow = new ObjectFlow();
        SetBaseAttribute(objectFlow, dataItem);
        // Source and target are resolved before the simple-mode check, so the null rule below can
        // be applied to simple flows as well.
        SimpleFillChildItemsForActivityEdge(objectFlow, dataItem);
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        // A flow missing its source or its target comes back as null instead of as a
        // half-connected edge. For example, this happens when the target id is not found in the
        // current work.
        if (isSimple)
            return objectFlow.source == null || objectFlow.target == null ? null : objectFlow;
        // This early return hands back the flow without the source and target check used on the
        // other two paths.
        if (DecideIsFullCreatedData(dataItem.Id))
            return objectFlow;
        // The full edge fill resolves source and target a second time, along with the owner,
        // guard, groups, partitions and the other edge references.
        FillChildItemsForActivityEdge(objectFlow, dataItem);
        // isMulticast and isMultireceive are set only when their text parses as a boolean;
        // otherwise the flow keeps its defaults.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isMulticast", out var isMulticastProperty) && bool.TryParse(isMulticastProperty.Value, out var isMulticast))
        {
            objectFlow.setIsMulticast(isMulticast);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "isMultireceive", out var isMultireceiveProperty) && bool.TryParse(isMultireceiveProperty.Value, out var isMultireceive))
        {
            objectFlow.setIsMultireceive(isMultireceive);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "selection", out var selectionProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(selectionProperty.Value, out var selectionItem))
        {
            // selection and transformation behaviors are built with the default isSimple false, so
            // they are created in full form.
            var selection = CreateBehavior(selectionItem);
            if (IsNotNullNodeElement(selection))
            {
                objectFlow.setSelection(selection);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "transformation", out var transformationProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(transformationProperty.Value, out var transformationItem))
        {
            var transformation = CreateBehavior(transformationItem);
            if (IsNotNullNodeElement(transformation))
            {
                objectFlow.setTransformation(transformation);
            }
        }
        return objectFlow.source == null || objectFlow.target == null ? null : objectFlow;
    }
    #endregion
    #region 创建对象节点
    /// <summary>
    /// 创建对象节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private ObjectNode CreateObjectNode(DataItem dataItem, bool isSimple = false)
    {
        // The checks run in this order: activity parameter node, then central buffer node, then
        // expansion node. The first schema match wins, and a schema that matches none of them is
        // built as a pin.
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "ActivityParameterNode".ToSchemaId(), false, true))
        {
            return CreateActivityParameterNode(dataItem, isSimple);
        }
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "CentralBufferNode".ToSchemaId(), false, true))
        {
            return CreateCentralBufferNode(dataItem, isSimple);
        }
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, "ExpansionNode".ToSchemaId(), false, true))
        {
            return CreateExpansionNode(dataItem, isSimple);
        }
        return CreatePin(dataItem, isSimple);
    }
    #endregion

    #region 创建变量
    /// <summary>
    /// 创建变量
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSimple"></param>
    /// <returns></returns>
    private Variable CreateVariable(DataItem dataItem, bool isSimple = false)
    {
        Variable variable = new Variable();
        SetBaseAttribute(variable, dataItem);
        // lower and upper are plain integers parsed with int.TryParse, so text that is not a
        // number or is outside the int range leaves them unset. lowerValue and upperValue are
        // separate value specifications resolved from item ids in simple form.
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out var lowerProperty) && int.TryParse(lowerProperty.Value, out int lower))
        {
            variable.setLower(lower);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out var lowerValueProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValueProperty.Value, out var lowerValueItem))
        {
            var lowerValue = CreateValueSpecification(lowerValueItem, true);
            if (IsNotNullNodeElement(lowerValue))
            {
                variable.setLowerValue(lowerValue);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upper", out var upperProperty) && int.TryParse(upperProperty.Value, out int upper))
        {
            variable.setUpper(upper);
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out var upperValueProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(upperValueProperty.Value, out var upperValueItem))
        {
            var upperValue = CreateValueSpecification(upperValueItem, true);
            if (IsNotNullNodeElement(upperValue))
            {
                variable.setUpperValue(upperValue);
            }
        }
        // Multiplicity is read before this check, so a simple variable already carries its bounds.
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }
        if (isSimple)
            return variable;
        if (DecideIsFullCreatedData(dataItem.Id))
            return variable;
        // Only in full mode does the variable receive its connectable-element members and its
        // owning activity or structured node.
        FillChildItemsForConnectableElement(variable, dataItem);
        if (TryGetPropertyDataByDataSpecification(dataItem, "activityScope", out string activityScopeId) && SingleApp.Instance().CurrentWork.TryGetDataItem(activityScopeId, out var activityScopeItem))
        {
            // activityScope and scope are looked up independently, so a variable can end with
            // both, one or neither set.
            var activityScope = CreateActivity(activityScopeItem, true);
            if (IsNotNullNodeElement(activityScope))
            {
                variable.setActivityScope(activityScope);
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "scope", out string scopeId) && SingleApp.Instance().CurrentWork.TryGetDataItem(scopeId, out var scopeItem))
        {
            var scope = CreateStructuredActivityNode(scopeItem, true);
            if (IsNotNullNodeElement(scope))
            {
                variable.setScope(scope);
            }
        }
        return variable;
    }
    #endregion
    /// <summary>
    /// 创建活动边
    /// </summary>
    /// <param name="activityEdge"></param>
    /// <param name="dataItem"></param>
    private void FillChildItemsForActivityEdge(ActivityEdge activityEdge, DataItem dataItem)
    {
        // Redefinable-element members are filled before any edge-specific reference.
        FillChildItemsForRedefinableElement(activityEdge, dataItem);
        // The owning activity id comes from TryGetPropertyDataByDataSpecification and is built in
        // simple form.
        if (TryGetPropertyDataByDataSpecification(dataItem, "activity", out string ownerId) && SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var ownerItem))
        {
            var owner = CreateActivity(ownerItem, true);
            if (IsNotNullNodeElement(owner))
            {
                activityEdge.setActivity(owner);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "guard", out var guardProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(guardProperty.Value, out var guardItem))
        {
            // guard is built as a full value specification; weight at the end of this method is
            // built the same way.
            var guard = CreateValueSpecification(guardItem);
            if (IsNotNullNodeElement(guard))
            {
                activityEdge.setGuard(guard);
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "inGroup", out string inGroupId))
        {
            foreach (string groupId in inGroupId.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(groupId, out var groupItem))
                {
                    // Each ';'-separated group id is built through
                    // CreateTempStructuredActivityNodeForActivityGroup, and the result is cast to
                    // ActivityGroup before it is added.
                    var inGroup = CreateTempStructuredActivityNodeForActivityGroup(groupItem, true);
                    if (IsNotNullNodeElement(inGroup))
                    {
                        activityEdge.addInGroup((ActivityGroup)inGroup);
                    }
                }
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "inPartition", out var inPartitionProperty))
        {
            foreach (string inPartitionId in inPartitionProperty.Value.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(inPartitionId, out var partitionItem))
                {
                    // Each partition id is resolved on its own, so unknown ids drop out while the
                    // rest are still added in order.
                    var inPartition = CreateActivityPartition(partitionItem, true);
                    if (IsNotNullNodeElement(inPartition))
                    {
                        activityEdge.addInPartition(inPartition);
                    }
                }
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "inStructuredNode", out string inStructuredNodeId) && SingleApp.Instance().CurrentWork.TryGetDataItem(inStructuredNodeId, out var structuredNodeItem))
        {
            var inStructuredNode = CreateStructuredActivityNode(structuredNodeItem, true);
            if (IsNotNullNodeElement(inStructuredNode))
            {
                activityEdge.setInStructuredNode(inStructuredNode);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "interrupts", out var interruptsProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(interruptsProperty.Value, out var interruptsItem))
        {
            // The interrupted region is built in full form, which can in turn create that region's
            // interrupting edges in full form.
            var interrupts = CreateInterruptibleActivityRegion(interruptsItem);
            if (IsNotNullNodeElement(interrupts))
            {
                activityEdge.setInterrupts(interrupts);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedEdge", out var redefinedEdgeProperty))
        {
            foreach (string redefinedEdgeId in redefinedEdgeProperty.Value.ToListBySplit(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(redefinedEdgeId, out var redefinedEdgeItem))
                {
                    // Redefined edges come from CreateActivityEdge in simple form, one per
                    // ';'-separated id.
                    var redefinedEdge = CreateActivityEdge(redefinedEdgeItem, true);
                    if (IsNotNullNodeElement(redefinedEdge))
                    {
                        activityEdge.addRedefinedEdge(redefinedEdge);
                    }
                }
            }
        }
        // Source and target are set again here even when SimpleFillChildItemsForActivityEdge has
        // already set them for the same edge. Both places use the same lookups and simple-form
        // nodes.
        if (TryGetPropertyDataByDataSpecification(dataItem, "source", out string sourceId) && SingleApp.Instance().CurrentWork.TryGetDataItem(sourceId, out var sourceItem))
        {
            var source = CreateActivityNode(sourceItem, true);
            if (IsNotNullNodeElement(source))
            {
                activityEdge.setSource(source);
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "target", out string targetId) && SingleApp.Instance().CurrentWork.TryGetDataItem(targetId, out var targetItem))
        {
            var target = CreateActivityNode(targetItem, true);
            if (IsNotNullNodeElement(target))
            {
                activityEdge.setTarget(target);
            }
        }
        if (ExtendMethodService.TryGetDataProperty(dataItem, "weight", out var weightProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(weightProperty.Value, out var weightItem))
        {
            var weight = CreateValueSpecification(weightItem);
            if (IsNotNullNodeElement(weight))
            {
                activityEdge.setWeight(weight);
            }
        }
    }
    /// <summary>
    /// 创建活动边-简单
    /// </summary>
    /// <param name="activityEdge"></param>
    /// <param name="dataItem"></param>
    private void SimpleFillChildItemsForActivityEdge(ActivityEdge activityEdge, DataItem dataItem)
    {
        // Only the two endpoints are resolved, each as an activity node in simple form. This lets
        // CreateObjectFlow test for source and target before deciding whether any further filling
        // happens.
        if (TryGetPropertyDataByDataSpecification(dataItem, "source", out string sourceId) && SingleApp.Instance().CurrentWork.TryGetDataItem(sourceId, out var sourceItem))
        {
            var source = CreateActivityNode(sourceItem, true);
            if (IsNotNullNodeElement(source))
            {
                activityEdge.setSource(source);
            }
        }
        if (TryGetPropertyDataByDataSpecification(dataItem, "target", out string targetId) && SingleApp.Instance().CurrentWork.TryGetDataItem(targetId, out var targetItem))
        {
            var target = CreateActivityNode(targetItem, true);
            if (IsNotNullNodeElement(target))
            {
                activityEdge.setTarget(target);
            }
        }
    }
    /// <summary>
    /// 创建最终节点
    /// </summary>
    /// <param name="node"></param>
    /// <param name="dataItem"></param>
    private void FillChildItemsForFinalNode(FinalNode node, DataItem dataItem)
    {
        // Final nodes add nothing to the control-node members, so this only forwards to
        // FillChildItemsForControlNode.
        FillChildItemsForControlNode(node, dataItem);
    }
    #endregion
}
