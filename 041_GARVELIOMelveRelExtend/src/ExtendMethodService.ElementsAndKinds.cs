/*
 * Resolves model items to the ends, diagram elements and labels that other code reads from them.
 * For an item flow, GetItemFlowEndsBy takes the item's stored end ids. For a message it takes the
 * ends from GetLifeLinesOfMessage, which reads the message's first main diagram element as a line
 * and maps each end back to a lifeline item. Each end is then walked through ports, properties,
 * lifelines, actions and pins to a Class where one can be reached. The element lookups share one
 * pattern: follow the data relations whose source is the item's id and collect the element items
 * at their targets. The remaining methods classify an item into a data type, build its caption and
 * kind in Chinese or English, and turn sequence-diagram property values such as interaction
 * operators and message kinds into fixed type names.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.Extend
{
    // 扩展方法的统一service
    public static partial class ExtendMethodService
    {
        // 获取itemflow的sourceId和targetId
        public static bool GetItemFlowEndsBy(this DataItem attachedLine, out string sourceId, out string targetId)
        {
            // 检查端点是否满足约束
            System.Func<string, string> checkEndId = null;
            // The lambda maps one end id to the id that should stand for that end. The first
            // schema test that matches picks the branch, so a type deriving from Class is caught
            // before the Port, Property, Lifeline, Action and Pin tests. The Port, Property and
            // Lifeline branches fall back to the original id on any failed lookup. The Action and
            // Pin branches instead keep the deepest id they reached.
            checkEndId = (endId) =>
            {
                // An end id that does not resolve to a data item in the current work skips every
                // branch and comes back unchanged from the final return.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endId, out DataItem endDataItem))
                {
                    // 检查Class/FlowPort
                    if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                    {
                        // A Class-derived end is already the wanted kind and is kept as it is.
                        return endId;
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Port"), false, false))
                    {
                        // 获得Port所归属的Class
                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endDataItem.OwnerId, out DataItem ownerDataItem))
                        {
                            // A port whose owner cannot be found stands for itself.
                            return endId;
                        }
                        else if (CustomizationExtend.IsGeneralizationFrom(ownerDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                        {
                            // Example: port P owned by class C yields C's id, so the flow is
                            // reported as connecting C rather than P.
                            return ownerDataItem.Id;
                        }
                        else
                        {
                            return endId;
                        }
                    }
                    // 检查Class/block/Property
                    else if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Property"), false, false))
                    {
                        // 获取Property的type
                        if (!TryGetDataProperty(endDataItem, "type", out DataProperty type))
                        {
                            // A property stands for itself if its type property is missing, if its
                            // type id does not resolve, or if that type is not Class-derived; only
                            // a Class-typed property is replaced.
                            return endId;
                        }
                        // 获取type的Id
                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out DataItem typeDataItem))
                        {
                            return endId;
                        }
                        // 检查type
                        if (!CustomizationExtend.IsGeneralizationFrom(typeDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                        {
                            return endId;
                        }
                        // Example: property p typed by class B returns B's id.
                        return typeDataItem.Id;
                    }
                    // 检查Interaction/lifeline
                    else if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                    {
                        // 获取lifeline的represents
                        if (!TryGetDataProperty(endDataItem, "represents", out DataProperty represents))
                        {
                            // The Lifeline branch follows represents to a property and then that
                            // property's type. Each of the four lookups falls back to the
                            // lifeline's own id, never to the intermediate property.
                            return endId;
                        }
                        // 获取represents
                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, represents.Value, out DataItem representsDataItem))
                        {
                            return endId;
                        }
                        // 获取represents的type
                        if (!TryGetDataProperty(representsDataItem, "type", out DataProperty type))
                        {
                            return endId;
                        }
                        // 获取type的Id
                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out DataItem typeDataItem))
                        {
                            return endId;
                        }
                        // 检查type
                        if (!CustomizationExtend.IsGeneralizationFrom(typeDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                        {
                            return endId;
                        }
                        // Example: lifeline L represents property p typed by class C, so C's id is
                        // returned. If p had no type, L's id would be returned instead.
                        return typeDataItem.Id;
                    }
                    // action/pin
                    else if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Action"), false, false))
                    {
                        // 获取action所在的分区
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propertyAccess))
                        {
                            // inGroup is read as its real value through the property access
                            // service; when that service is not available the action id is kept.
                            var groupId = propertyAccess.GetRealValueOfProperty(endDataItem, "inGroup");
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, groupId, out DataItem groupDataItem))
                            {
                                // From here endId is overwritten step by step, so the deepest item
                                // reached wins: first the partition, then the partition's
                                // represents, then that item's Class type.
                                endId = groupId;
                                // 获取分区的represents
                                if (TryGetDataProperty(groupDataItem, "represents", out DataProperty represents) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, represents.Value, out DataItem representsDataItem))
                                {
                                    // The represents id replaces the partition id only when it
                                    // resolves to a data item in the current work.
                                    endId = represents.Value;
                                    // 获取represents的type
                                    if (TryGetDataProperty(representsDataItem, "type", out DataProperty type) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out DataItem typeDataItem) && CustomizationExtend.IsGeneralizationFrom(typeDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                                    {
                                        // Example: action A in partition P, which represents
                                        // property r typed by class C, gives C. If r had no Class
                                        // type the result is r's id, and if P had no resolvable
                                        // represents the result is P's id.
                                        endId = typeDataItem.Id;
                                    }
                                }
                            }
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(endDataItem.SchemaId, CustomizationExtend.ToSchemaId("Pin"), false, false) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endDataItem.OwnerId, out DataItem ownerDataItem))
                    {
                        // A pin is handled only when its owner resolves. The owner's id replaces
                        // the pin id, and then the same partition walk as in the Action branch
                        // runs on that owner.
                        endId = endDataItem.OwnerId;
                        // 获取pin所属action所在的分区
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var ownerPropertyAccess))
                        {
                            // The owner, not the pin, is asked for inGroup.
                            var ownerGroupId = ownerPropertyAccess.GetRealValueOfProperty(ownerDataItem, "inGroup");
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerGroupId, out DataItem ownerGroupDataItem))
                            {
                                endId = ownerGroupId;
                                if (TryGetDataProperty(ownerGroupDataItem, "represents", out DataProperty groupRepresents) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, groupRepresents.Value, out DataItem groupRepresentsDataItem))
                                {
                                    endId = groupRepresents.Value;
                                    // As in the Action branch, the Class type of the represented
                                    // item is the last and deepest replacement.
                                    if (TryGetDataProperty(groupRepresentsDataItem, "type", out DataProperty groupType) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, groupType.Value, out DataItem groupTypeDataItem) && CustomizationExtend.IsGeneralizationFrom(groupTypeDataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, true))
                                    {
                                        endId = groupTypeDataItem.Id;
                                    }
                                }
                            }
                        }
                    }
                }
                // 模型中其它情况不检查端点连接的合理性
                return endId;
            };
            // 兼容UML2.5
            if (CustomizationExtend.IsGeneralizationFrom(attachedLine.SchemaId, CustomizationExtend.ToSchemaId("Message"), false, false))
            {
                // For messages the ends come from the diagram, as the lifeline items found at the
                // source and target of the message's line, instead of from the item's SourceId and
                // TargetId.
                var lifeLines = GetLifeLinesOfMessage(attachedLine);
                // A null tuple, or a missing lifeline on one side, leaves that id null while the
                // other side is still resolved.
                sourceId = lifeLines?.Item1 != null ? checkEndId(lifeLines.Item1.Id) : null;
                targetId = lifeLines?.Item2 != null ? checkEndId(lifeLines.Item2.Id) : null;
            }
            else
            {
                // Other items use their stored end ids directly, each passed through the same end
                // check.
                sourceId = checkEndId(attachedLine.SourceId);
                targetId = checkEndId(attachedLine.TargetId);
            }
            // The result is true in every case. Callers must test sourceId and targetId
            // themselves, because either can be null for a message.
            return true;
        }

        /// <summary>
        /// Returns the lifeline items at the two ends of a message's line on a diagram. The result
        /// is null when the first main element item cannot be turned into an element or is not a
        /// line. It is a tuple of two nulls when the message has no main element item. Otherwise it
        /// is a tuple whose sides are filled only where an end resolves to a lifeline.
        /// </summary>
        public static Tuple<DataItem, DataItem> GetLifeLinesOfMessage(this DataItem dataItem)
        {
            DataItem? sourceLifeline = null;
            DataItem? targetLifeline = null;
            ILine? glineLine = null;
            if (TryGetMainElementItems(dataItem, out var elementItems))
            {
                // When a message has several main element items, only the first one is used.
                IElement? iElement = Transform(elementItems[0]);
                if (iElement == null)
                {
                    return null;
                }
                glineLine = iElement as ILine;
                if (glineLine == null)
                {
                    return null;
                }
            }
            // Reached when no main element item exists; both sides stay null.
            if (glineLine == null)
            {
                return new Tuple<DataItem, DataItem>(sourceLifeline, targetLifeline);
            }
            // The line's source and target elements are read from the diagram element, not from
            // the message data item.
            var sourceElement = glineLine.GetSourceElement();
            var targetElement = glineLine.GetTargetElement();

            // An end drawn on a lifeline maps straight to that lifeline's data item.
            if (sourceElement is Lifeline defLine)
            {
                if (TryGetDataItem(defLine, out var dataItemRet))
                {
                    sourceLifeline = dataItemRet;
                }
            }
            else if (sourceElement is Activation activation)
            {
                // An end on an activation is lifted to the activation's lifeline; an activation
                // with no lifeline leaves this side null.
                var line = activation.Lifeline;
                if (line != null && TryGetDataItem(line, out var dataItemRet))
                {
                    sourceLifeline = dataItemRet;
                }
            }
            else
            {
                // Any other element counts only if its data item's schema derives from Lifeline,
                // so an end on any other shape leaves this side null.
                if (TryGetDataItem(sourceElement, out var dataItemRet) &&
                       CustomizationExtend.IsGeneralizationFrom(dataItemRet.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                {
                    sourceLifeline = dataItemRet;
                }
            }

            // target
            if (targetElement is Lifeline defLine2)
            {
                // The target side applies the same three rules as the source side.
                if (TryGetDataItem(defLine2, out var dataItemRet))
                {
                    targetLifeline = dataItemRet;
                }
            }
            else if (targetElement is Activation activation)
            {
                var line = activation.Lifeline;
                if (line != null && TryGetDataItem(line, out var dataItemRet))
                {
                    targetLifeline = dataItemRet;
                }
            }
            else
            {
                if (TryGetDataItem(targetElement, out var dataItemRet) &&
                       CustomizationExtend.IsGeneralizationFrom(dataItemRet.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                {
                    targetLifeline = dataItemRet;
                }
            }
            return new Tuple<DataItem, DataItem>(sourceLifeline, targetLifeline);
        }

        // 获取dataItem作为source或target附加到的所有图元
        public static bool TryGetAllElementItems(this DataItem dataItem, out ElementItem[] elementItems)
        {
            // Each data relation whose source is this item's id points at a possible element item;
            // relation targets that are not element items are skipped.
            var retList = new List<ElementItem>();
            if (DataExtends.TryGetDataRelationBySource(currentService, dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if (DataExtends.TryGetElementItem(currentService, dataRelation.TargetId, out var elementItem) && elementItem != null)
                    {
                        retList.Add(elementItem);
                    }
                }
            }

            // An empty result is reported as false with a null array, not an empty one, so callers
            // must check the return value before using elementItems.
            if (retList.Count > 0)
            {
                elementItems = retList.ToArray();
                return true;
            }

            elementItems = null;
            return false;
        }

        // 获取dataItem作为source附加到的主图元
        public static bool TryGetMainElementItems(this DataItem dataItem, out ElementItem[] elementItems)
        {
            // Follows the same walk as TryGetAllElementItems, but only element items whose
            // ElementType is not the empty string are kept as main elements.
            var retList = new List<ElementItem>();
            if (DataExtends.TryGetDataRelationBySource(currentService, dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if (DataExtends.TryGetElementItem(currentService, dataRelation.TargetId, out var elementItem) && elementItem.ElementType != "" && elementItem != null)
                    {
                        retList.Add(elementItem);
                    }
                }
            }

            if (retList.Count > 0)
            {
                elementItems = retList.ToArray();
                return true;
            }

            elementItems = null;
            return false;
        }

        // 判断主图元是否存在
        public static bool IsExistMainElement(this DataItem dataItem)
        {
            // Stops at the first relation target that is an element item with a non-null
            // ElementType; unlike TryGetMainElementItems, an empty ElementType still counts here.
            if (DataExtends.TryGetDataRelationBySource(currentService, dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if (DataExtends.TryGetElementItem(currentService, dataRelation.TargetId, out var elementItem) && elementItem.ElementType != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports true only for an item whose state is Deleting; every other item gets false.
        /// </summary>
        public static bool IsNotDisplayNode(this DataItem dataItem)
        {
            // 删除
            if (dataItem.State.Equals(ModelingState.Deleting))
            {
                return true;
            }
            else
            {
                var isNotDisplay = false;
                // 获取父模型
                _ = DataExtends.TryGetDataItem(currentService, dataItem.OwnerId, out var parentDataItem);
                return isNotDisplay;
            }
        }

        // 获取DataItem的类型
        public static GARVELIO.MelveRel.CommonClass.EnumDataType GetDataType(this DataItem dataItem)
        {
            // A null item is classified as Unkown before any schema is read.
            if (dataItem == null)
            {
                return EnumDataType.Unkown;
            }
            // 视图
            if (dataItem.SchemaId == "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0")
            {
                return EnumDataType.Diagram;
            }
            // 片段块
            if (dataItem.SchemaId == "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF")
            {
                return EnumDataType.CombinedFragment;
            }
            // InstanceSpecification，特殊处理
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("InstanceSpecification"), false, false) && !string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId))
            {
                return EnumDataType.Link;
            }
            // Class，特殊处理
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"), false, false) && !string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId))
            {
                return EnumDataType.Link;
            }
            // The category comes from the schema in the current work. Within Element, Package is
            // tested before the two tagged-value kinds, and anything else there is a Node.
            var category = DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, dataItem.SchemaId);
            switch (category)
            {
                // 图元
                case DataCategory.Element:
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Package"), false, false))
                        {
                            return EnumDataType.Package;
                        }
                        else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ElementTaggedValue"), false, false) ||
                          CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("StringTaggedValue"), false, false))
                        {
                            return EnumDataType.Binding;
                        }
                        else
                        {
                            return EnumDataType.Node;
                        }
                    }
                // 关系
                case DataCategory.Relation:
                    {
                        return EnumDataType.Link;
                    }
                // 分类器
                case DataCategory.Classifier:
                    {
                        return EnumDataType.Classifier;
                    }
                // 属性
                case DataCategory.Property:
                    {
                        return EnumDataType.Attribute;
                    }
                // 端口
                case DataCategory.Port:
                    {
                        return EnumDataType.Port;
                    }
                // 操作
                case DataCategory.Operation:
                    {
                        return EnumDataType.Method;
                    }
                // 模型库
                case DataCategory.Repository:
                    {
                        return EnumDataType.Repository;
                    }
                // 图表、数据表、矩阵、关联图、甘特图
                case DataCategory.Diagram:
                    return EnumDataType.Diagram;
                case DataCategory.Table:
                    return EnumDataType.Table;
                case DataCategory.Matrix:
                    return EnumDataType.Matrix;
                case DataCategory.RelationMap:
                    return EnumDataType.RelationMap;
                case DataCategory.Gantt:
                    return EnumDataType.Gantt;

            }

            // Categories not listed in the switch end here as Unkown.
            return EnumDataType.Unkown;
        }

        // 获取模型标题
        public static string GetModelCaption(this DataItem dataItem, bool isChinese = true)
        {
            // modelCaption starts empty, so an item with neither a customization nor a custom
            // diagram yields an empty string.
            var modelCaption = string.Empty;

            // 定制
            if (CustomizationExtend.TryGetCustomizationItem(currentService, dataItem.SchemaId, out var customizationItem))
            {
                // For English the caption is the name of the schema behind the first customization
                // target, and indexing [0] needs at least one target. If that schema lookup fails
                // the method returns an empty string, not the Chinese caption.
                if (!isChinese)
                {
                    if (SchemaExtends.TryGetSchemaDataBy(currentService, customizationItem.CustomizationTarget[0], out var schemaData))
                    {
                        return schemaData.Name;
                    }
                }
                else
                {
                    modelCaption = customizationItem.Caption;
                }
            }
            // 分析视图
            else
            {
                // Without a customization item, the schema id is tried as a custom diagram whose
                // caption is used.
                if (MetaDiagramExtend.TryGetCustomDiagram(currentService, dataItem.SchemaId, out var diagram))
                {
                    modelCaption = diagram.Caption;
                }
            }

            // A null Caption from the customization or the diagram is turned into an empty string
            // here.
            if (modelCaption != null)
            {
                return modelCaption;
            }

            return string.Empty;
        }

        // 获取模型类型
        public static string GetModelKind(this DataItem dataItem, bool isChinese = true)
        {
            // The kind comes from the schema's inherent metaclass, and the stereotype output is
            // discarded. Name is returned for English, NameAs for Chinese, and an empty string
            // when no metaclass is found.
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(currentService, dataItem.SchemaId, out var metaClass, out var _) && metaClass != null)
            {
                if (!isChinese)
                {
                    return metaClass.Name;
                }
                else
                {
                    return metaClass.NameAs;
                }
            }
            return string.Empty;
        }

        ////======= Sequence ========
        // 获取组合片段类型
        public static string GetCombinedFragmentType(this DataItem dataItem)
        {
            // The result stays empty when the property access service is missing, when the item
            // has no interactionOperator property, or when its value is not one of the twelve
            // listed operators.
            var type = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propertyaccess))
            {
                var interactionOperator = propertyaccess.GetDataPropertyBy(dataItem, "interactionOperator");
                if (interactionOperator != null)
                {
                    // Values are matched exactly after ToString. Example: "alt" gives
                    // "Alternatives", while "Alt" gives an empty string.
                    switch (interactionOperator.Value.ToString())
                    {
                        case "alt":
                            {
                                type = "Alternatives";
                                break;
                            }
                        case "loop":
                            {
                                type = "Loop";
                                break;
                            }
                        case "opt":
                            {
                                type = "Option";
                                break;
                            }
                        case "par":
                            {
                                type = "parallel";
                                break;
                            }
                        case "break":
                            {
                                type = "Break";
                                break;
                            }
                        case "neg":
                            {
                                type = "Negative";
                                break;
                            }
                        case "critical":
                            {
                                type = "CriticalRegion";
                                break;
                            }
                        case "consider":
                            {
                                type = "Consider";
                                break;
                            }
                        case "ignore":
                            {
                                type = "Ignore";
                                break;
                            }
                        case "seq":
                            {
                                type = "WeakSequencing";
                                break;
                            }
                        case "strict":
                            {
                                type = "StrictSequencing";
                                break;
                            }
                        case "assert":
                            {
                                type = "Assertion";
                                break;
                            }
                    }
                }
            }
            return type;
        }

        // 获取Message类型
        public static string GetMessageType(this DataItem dataItem)
        {
            // messageKind decides the family. Complete messages are refined by messageSort, lost,
            // found and unknown map to fixed names, and a missing or other value yields an empty
            // string.
            var type = string.Empty;
            if (TryGetDataProperty(dataItem, "messageKind", out var propertyKind))
            {
                switch (propertyKind.Value)
                {
                    case "complete":
                        {
                            // Example: a complete message whose messageSort is asynchSignal
                            // returns "AsynchSignal"; a complete message with no recognised sort
                            // returns an empty string.
                            type = GetMessageSort(dataItem);
                            break;
                        }
                    case "lost":
                        {
                            type = "LostMessage";
                            break;
                        }
                    case "found":
                        {
                            type = "FoundMessage";
                            break;
                        }
                    case "unknown":
                        {
                            type = "UnknownMessage";
                            break;
                        }
                }
            }
            return type;
        }

        // 获取Message类型下方的类型
        public static string GetMessageSort(this DataItem dataItem)
        {
            // Reads messageSort through the property access service and maps its six known values.
            // A missing service, a missing property or an unknown value leaves the result empty.
            var type = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var propertyaccess))
            {
                var messageSort = propertyaccess.GetDataPropertyBy(dataItem, "messageSort");
                if (messageSort != null)
                {
                    switch (messageSort.Value.ToString())
                    {
                        case "synchCall":
                            {
                                type = "SynchCall";
                                break;
                            }
                        case "asynchCall":
                            {
                                type = "AsynchCall";
                                break;
                            }
                        case "asynchSignal":
                            {
                                type = "AsynchSignal";
                                break;
                            }
                        case "createMessage":
                            {
                                type = "CreateMessage";
                                break;
                            }
                        case "deleteMessage":
                            {
                                type = "DeleteMessage";
                                break;
                            }
                        case "reply":
                            {
                                type = "ReplyMessage";
                                break;
                            }
                    }
                }
            }
            return type;
        }

    }
}
