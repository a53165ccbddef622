/*
 * Turns stored data items from the current work into UML action and activity objects. The Create
 * methods choose a concrete constructor by testing the item's schema with IsGeneralizationFrom.
 * Each concrete creator sets base attributes first. It then either records the id with
 * AddSimpleCreateData and returns a shell, returns the shell when DecideIsFullCreatedData reports
 * the id, or goes on to fill references. The FillChildItemsFor methods resolve each reference by
 * looking up an id in SingleApp.Instance().CurrentWork and creating the referenced element
 * recursively. Null results are dropped through IsNotNullNodeElement.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        #region 1 作用
        #region 1.3 变量

        /// <summary>
        /// Fills a VariableAction with the common action data, then links the single variable named
        /// by its "variable" property.
        /// </summary>
        private void FillChildItemsForVariableAction(VariableAction variable, DataItem dataItem)
        {
            FillChildItemsForAction(variable, dataItem);

            // Both lookups must succeed: the property has to exist and its value has to name an
            // item in the current work. Otherwise the variable stays unset and no error is raised.
            if (dataItem.TryGetDataProperty("variable", out var variableDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(variableDataProperty.Value, out var variableData))
            {
                var variableNode = CreateVariable(variableData);
                // A null node from CreateVariable is never assigned, so a reference that fails to
                // build leaves the field as it was.
                if (IsNotNullNodeElement(variableNode))
                {
                    variable.setVariable(variableNode);
                }
            }
        }

        #endregion

        #region 1.4 链接

        /// <summary>
        /// Fills a LinkAction. The endData and inputValue references are resolved independently, so
        /// a missing or unknown id for one does not stop the other.
        /// </summary>
        private void FillChildItemsForLinkAction(LinkAction link, DataItem dataItem)
        {
            FillChildItemsForAction(link, dataItem);

            if (dataItem.TryGetDataProperty("endData", out var endDataDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(endDataDataProperty.Value, out var endDataData))
            {
                var endDataNode = CreateLinkEndData(endDataData);
                if (IsNotNullNodeElement(endDataNode))
                {
                    link.setEndData(endDataNode);
                }
            }

            if (dataItem.TryGetDataProperty("inputValue", out var inputValueDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(inputValueDataProperty.Value, out var inputValueData))
            {
                // The inputValue reference is always built as an input pin, whatever the
                // referenced item's schema is.
                var inputValueNode = CreateInputPin(inputValueData);
                if (IsNotNullNodeElement(inputValueNode))
                {
                    link.setInputValue(inputValueNode);
                }
            }
        }

        /// <summary>
        /// Fills a LinkEndData with element data, then three optional references. "end" is built as
        /// a property, "qualifier" as a qualifier value and "value" as an input pin. Each is
        /// skipped on its own when its property, item or node is missing.
        /// </summary>
        private void FillChildItemsForLinkEndData(LinkEndData link, DataItem dataItem)
        {
            FillChildItemsForElement(link, dataItem);

            if (dataItem.TryGetDataProperty("end", out var endDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(endDataProperty.Value, out var endData))
            {
                var endNode = CreateProperty(endData);
                if (IsNotNullNodeElement(endNode))
                {
                    link.setEnd(endNode);
                }
            }

            if (dataItem.TryGetDataProperty("qualifier", out var qualifierDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(qualifierDataProperty.Value, out var qualifierData))
            {
                var qualifierNode = CreateQualifierValue(qualifierData);
                if (IsNotNullNodeElement(qualifierNode))
                {
                    link.setQualifier(qualifierNode);
                }
            }

            if (dataItem.TryGetDataProperty("value", out var valueDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(valueDataProperty.Value, out var valueData))
            {
                var valueNode = CreateInputPin(valueData);
                if (IsNotNullNodeElement(valueNode))
                {
                    link.setValue(valueNode);
                }
            }
        }

        #endregion

        #region 2.8 创建一个链接动作

        /// <summary>
        /// Fills a CreateLinkAction with the write-link data first. Its endData is then built with
        /// CreateLinkEndCreationData instead of the CreateLinkEndData used for a plain LinkAction.
        /// </summary>
        private void FillChildItemsForCreateLinkAction(CreateLinkAction action, DataItem dataItem)
        {
            FillChildItemsForWriteLinkAction(action, dataItem);

            if (dataItem.TryGetDataProperty("endData", out var endDataDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(endDataDataProperty.Value, out var endDataData))
            {
                var endDataNode = CreateLinkEndCreationData(endDataData);
                if (IsNotNullNodeElement(endDataNode))
                {
                    action.setEndData(endDataNode);
                }
            }
        }

        #endregion

        #region 2.38 接收事件动作

        /// <summary>
        /// Fills an AcceptEventAction. Its results come from the items it owns, not from a property
        /// value.
        /// </summary>
        private void FillChildItemsForAcceptEventAction(AcceptEventAction action, DataItem dataItem)
        {
            FillChildItemsForAction(action, dataItem);

            // OutputPin
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var elementDataItems))
            {
                // Each owned child whose schema generalizes OutputPin becomes a result, in the
                // order the owner lookup returns them. Children of any other schema are ignored.
                foreach (var elementDataItem in elementDataItems)
                {
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                    {
                        var element = CreateOutputPin(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            action.addResult(element);
                        }
                    }
                }
            }

            // isUnmarshall
            if (dataItem.TryGetDataProperty("isUnmarshall", out var propertyDataItem)
                && bool.TryParse(propertyDataItem.Value, out var isSetValue))
            {
                // Only set when the stored text parses as a boolean, such as "True" or "false" in
                // any case. Text like "yes" or an empty value leaves the action's default in
                // place.
                action.setIsUnmarshall(isSetValue);
            }
        }

        #endregion
        #endregion

        #region 2 行为

        /// <summary>
        /// Builds an Activity. A simple request only records the id and returns the shell with base
        /// attributes. A full request fills behavior data, nodes from the "node" property, owned
        /// edges, groups, structured nodes, partitions and variables, and then the two boolean
        /// flags.
        /// </summary>
        private Activity CreateActivity(DataItem dataItem, bool isSimple = false)
        {
            var activity = new Activity();
            SetBaseAttribute(activity, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            // Simple creation stops here, so none of the activity's nodes or edges are expanded.
            if (isSimple) return activity;
            // On this early return the caller gets the object built in this call, which holds only
            // the base attributes.
            if (DecideIsFullCreatedData(dataItem.Id)) return activity;

            // 行为
            FillChildItemsForBehavior(activity, dataItem);

            // node
            if (TryGetPropertyDataByDataSpecification(dataItem, "node", out var nodeValue)
                && GeneralExtensionClass.IsGuids(nodeValue, out var nodeGuids))
            {
                // The "node" property must parse as a list of guids through IsGuids. Each id that
                // is missing from the current work, or whose item does not generalize
                // ActivityNode, is skipped.
                foreach (var nodeGuid in nodeGuids)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(nodeGuid, out var ndoeDataItem)
                        && ndoeDataItem.SchemaId.IsGeneralizationFrom("ActivityNode".ToSchemaId()))
                    {
                        // Nodes are created in full form and dispatched by CreateActivityNode to
                        // the concrete node type.
                        var node = CreateActivityNode(ndoeDataItem);
                        if (IsNotNullNodeElement(node))
                        {
                            activity.addNode(node);
                        }
                    }
                }
            }

            // Edges, groups, structured nodes, partitions and variables come from owned children
            // rather than from property values.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var elementDataItems))
            {
                foreach (var elementDataItem in elementDataItems)
                {
                    // edge
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId()))
                    {
                        // CreateActivityEdge can return null when a control flow lacks a source or
                        // a target, so such an edge is left out of the activity.
                        var element = CreateActivityEdge(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            activity.addEdge(element);
                        }
                    }

                    // group
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()))
                    {
                        var element = CreateActivityGroup(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            activity.addGroup(element);
                        }
                    }

                    // structuredNode
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("StructuredActivityNode".ToSchemaId()))
                    {
                        var element = CreateStructuredActivityNode(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            activity.addStructuredNode(element);
                        }
                    }

                    // partition
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                    {
                        var element = CreateActivityPartition(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            activity.addPartition(element);
                        }
                    }

                    // variable
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("Variable".ToSchemaId()))
                    {
                        var element = CreateVariable(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            activity.addVariable(element);
                        }
                    }
                }
            }

            // isReadOnly
            if (dataItem.TryGetDataProperty("isReadOnly", out var isReadOnlyDataProperty)
                && bool.TryParse(isReadOnlyDataProperty.Value, out var isReadOnlyReturn))
            {
                // Applied only when the stored text parses as a boolean, the same as
                // isSingleExecution below.
                activity.setIsReadOnly(isReadOnlyReturn);
            }

            // isSingleExecution
            if (dataItem.TryGetDataProperty("isSingleExecution", out var isSingleExecutionDataProperty)
                && bool.TryParse(isSingleExecutionDataProperty.Value, out var isSingleExecutionReturn))
            {
                activity.setIsSingleExecution(isSingleExecutionReturn);
            }

            return activity;
        }

        #endregion

        #region 3 行为的边

        /// <summary>
        /// Chooses the edge type. An item generalizing ControlFlow becomes a control flow, and
        /// every other item is treated as an object flow. isSimple is passed through unchanged.
        /// </summary>
        private ActivityEdge CreateActivityEdge(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ControlFlow".ToSchemaId()))
            {
                return CreateControlFlow(dataItem, isSimple);
            }
            return CreateObjectFlow(dataItem, isSimple);
        }

        #endregion

        #region 4 活动最终节点

        /// <summary>
        /// Builds an ActivityFinalNode following the same simple and full pattern. A full build
        /// adds only the final-node fill.
        /// </summary>
        private ActivityFinalNode CreateActivityFinalNode(DataItem dataItem, bool isSimple = false)
        {
            var node = new ActivityFinalNode();
            SetBaseAttribute(node, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple) return node;
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            // 行为最终节点
            FillChildItemsForFinalNode(node, dataItem);

            return node;
        }
        #endregion

        #region 5 活动群

        /// <summary>
        /// Chooses the group type, checking ActivityPartition first and then
        /// InterruptibleActivityRegion. Any other schema falls through to
        /// CreateTempStructuredActivityNodeForActivityGroup.
        /// </summary>
        private ActivityGroup CreateActivityGroup(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
            {
                return CreateActivityPartition(dataItem, isSimple);
            }

            if (dataItem.SchemaId.IsGeneralizationFrom("InterruptibleActivityRegion".ToSchemaId()))
            {
                return CreateInterruptibleActivityRegion(dataItem, isSimple);
            }

            return CreateTempStructuredActivityNodeForActivityGroup(dataItem, isSimple);
        }
        #endregion

        #region 6 活动节点基类

        /// <summary>
        /// Chooses the node family: ControlNode first, then ObjectNode. Anything matching neither
        /// becomes an executable node. isSimple is forwarded, so a simple request stays simple down
        /// to the concrete creator.
        /// </summary>
        private ActivityNode CreateActivityNode(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ControlNode".ToSchemaId()))
            {
                return CreateControlNode(dataItem, isSimple);
            }

            if (dataItem.SchemaId.IsGeneralizationFrom("ObjectNode".ToSchemaId()))
            {
                return CreateObjectNode(dataItem, isSimple);
            }

            return CreateExecutableNode(dataItem, isSimple);
        }
        #endregion

        #region 7 活动参数节点

        /// <summary>
        /// Builds an ActivityParameterNode. A full build fills the object-node data, then links the
        /// parameter named by the "parameter" property if that item exists and the created
        /// parameter is not null.
        /// </summary>
        private ActivityParameterNode CreateActivityParameterNode(DataItem dataItem, bool isSimple = false)
        {
            var node = new ActivityParameterNode();
            SetBaseAttribute(node, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple) return node;
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            // 对象节点
            FillChildItemsForObjectNode(node, dataItem);

            // parameter
            if (dataItem.TryGetDataProperty("parameter", out var parameterDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(parameterDataProperty.Value, out var parameterData))
            {
                var parameterNode = CreateParameter(parameterData);
                if (IsNotNullNodeElement(parameterNode))
                {
                    node.setParameter(parameterNode);
                }
            }

            return node;
        }
        #endregion

        #region 8 活动分区

        /// <summary>
        /// Builds an ActivityPartition. Unlike the other creators, it resolves "represents" before
        /// the simple check.
        /// </summary>
        private ActivityPartition CreateActivityPartition(DataItem dataItem, bool isSimple = false)
        {
            var node = new ActivityPartition();
            SetBaseAttribute(node, dataItem);

            // represents
            if (dataItem.TryGetDataProperty("represents", out var representsDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(representsDataProperty.Value, out var representsDataItem))
            {
                // The represented element is created with the second argument true. Because this
                // runs before the simple check, even a simple partition carries it.
                var represents = CreateElement(representsDataItem, true);
                if (IsNotNullNodeElement(represents))
                {
                    node.setRepresents(represents);
                }
            }

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple) return node;
            // Below this point come full-only data: group fill, edges, flags, nodes, subpartitions
            // and the super partition.
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            // 活动群
            FillChildItemsForActivityGroup(node, dataItem);

            // edge
            if (TryGetPropertyDataByDataSpecification(dataItem, "edge", out var edgeValue))
            {
                // The "edge" property is split on ';' without a guid check. Each part that names
                // no item in the current work is skipped.
                foreach (var edgeGuid in edgeValue.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(edgeGuid, out var edgeDataItem))
                    {
                        // Edges are built in full form. A control flow missing an end comes back
                        // null and is not added.
                        var edge = CreateActivityEdge(edgeDataItem);
                        if (IsNotNullNodeElement(edge))
                        {
                            node.addEdge(edge);
                        }
                    }
                }
            }

            // isDimension
            if (dataItem.TryGetDataProperty("isDimension", out var isDimensionDataProperty)
                && bool.TryParse(isDimensionDataProperty.Value, out var isDimensionReturn))
            {
                node.setIsDimension(isDimensionReturn);
            }

            // isExternal
            if (dataItem.TryGetDataProperty("isExternal", out var isExternalDataProperty)
                && bool.TryParse(isExternalDataProperty.Value, out var isExternalReturn))
            {
                node.setIsExternal(isExternalReturn);
            }

            // node
            if (TryGetPropertyDataByDataSpecification(dataItem, "node", out var nodeValue))
            {
                foreach (var partGuid in nodeValue.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(partGuid, out var nodeDataItem))
                    {
                        // Nodes are passed isSimple true through the dispatchers. For the creators
                        // shown here, each node returns with base attributes only and its id
                        // recorded through AddSimpleCreateData.
                        var element = CreateActivityNode(nodeDataItem,true);
                        if (IsNotNullNodeElement(element))
                        {
                            node.addNode(element);
                        }
                    }
                }
            }

            //  ActivityPartition
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var dataItems))
            {
                // Owned children generalizing ActivityPartition become subpartitions. They are
                // built in full, so the recursion walks the whole ownership tree below this
                // partition.
                foreach (var elementDataItem in dataItems)
                {
                    if (elementDataItem.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                    {
                        var element = CreateActivityPartition(elementDataItem);
                        if (IsNotNullNodeElement(element))
                        {
                            node.addSubpartition(element);
                        }
                    }
                }
            }

            // superPartition
            if (TryGetPropertyDataByDataSpecification(dataItem, "superPartition", out var superPartitionValue)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(superPartitionValue, out var superPartitionDataItem))
            {
                // The super partition is built with isSimple true, so it is returned unfilled. A
                // full build of it would again create its owned subpartitions.
                var superPartition = CreateActivityPartition(superPartitionDataItem, true);
                if (IsNotNullNodeElement(superPartition))
                {
                    node.setSuperPartition(superPartition);
                }
            }

            return node;
        }
        #endregion

        #region 9 中央缓冲区节点

        /// <summary>
        /// Builds a CentralBufferNode. An item whose schema generalizes DataStoreNode is handed to
        /// CreateDataStoreNode before any node is constructed here.
        /// </summary>
        private CentralBufferNode CreateCentralBufferNode(DataItem dataItem, bool isSimple = false)
        {
            // DataStoreNode
            if (dataItem.SchemaId.IsGeneralizationFrom("DataStoreNode".ToSchemaId()))
            {
                return CreateDataStoreNode(dataItem, isSimple);
            }

            var node = new CentralBufferNode();
            SetBaseAttribute(node, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple) return node;
            // A full build only adds the object-node data.
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            // 对象节点
            FillChildItemsForObjectNode(node, dataItem);

            return node;
        }
        #endregion

        #region 10 控制流

        /// <summary>
        /// Builds a ControlFlow. SimpleFillChildItemsForActivityEdge runs before the simple check,
        /// so source and target are filled on both the simple path and the full path.
        /// </summary>
        private ControlFlow CreateControlFlow(DataItem dataItem, bool isSimple = false)
        {
            var edge = new ControlFlow();
            SetBaseAttribute(edge, dataItem);
            SimpleFillChildItemsForActivityEdge(edge, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            // Covers both early exits. The null check still runs on them, so even a simple or
            // already reported flow is discarded when an end is missing.
            if (isSimple || DecideIsFullCreatedData(dataItem.Id))
            {
                // Returning null makes callers that test IsNotNullNodeElement drop the edge. For
                // example, a flow with a source but no target is never added to an activity or
                // partition.
                if (edge.source == null || edge.target == null) return null;
                return edge;
            }

            // 行为边
            FillChildItemsForActivityEdge(edge, dataItem);

            // The full fill can also leave an end unset, so the check is repeated after
            // FillChildItemsForActivityEdge.
            if (edge.source == null || edge.target == null) return null;
            return edge;
        }
        #endregion

        #region 11 活动控制节点基类

        /// <summary>
        /// Chooses the control node type. It tests in order DecisionNode, FinalNode, ForkNode,
        /// InitialNode and JoinNode, and any schema matching none of them becomes a merge node.
        /// </summary>
        private ControlNode CreateControlNode(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("DecisionNode".ToSchemaId()))
            {
                return CreateDecisionNode(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom("FinalNode".ToSchemaId()))
            {
                return CreateFinalNode(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom("ForkNode".ToSchemaId()))
            {
                return CreateForkNode(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom("InitialNode".ToSchemaId()))
            {
                return CreateInitialNode(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom("JoinNode".ToSchemaId()))
            {
                return CreateJoinNode(dataItem, isSimple);
            }

            return CreateMergeNode(dataItem, isSimple);
        }
        #endregion

        #region 12 数据存储节点

        /// <summary>
        /// Builds a DataStoreNode through its full namespace-qualified type. It follows the same
        /// simple and full pattern and, when full, adds only the object-node data.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Activities.DataStoreNode CreateDataStoreNode(DataItem dataItem, bool isSimple = false)
        {
            var node = new GARVELIO.MelveRel.UMLSyntax.Activities.DataStoreNode();
            SetBaseAttribute(node, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple) return node;
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            // 对象节点
            FillChildItemsForObjectNode(node, dataItem);

            return node;
        }
        #endregion
    }
}
