/*
 * Refreshes the diagram display of a model element after its data changes. ModifyElementItem, an
 * extension on DataItem, tests the item's schema against a chain of base schemas in a fixed order.
 * It runs only the first branch that matches. That branch reads related items and properties
 * through currentService, SingleApp's current work or the IDataItemAccess and IDataPropertyAccess
 * services, then pushes display text to diagram shapes through RefreshMapElement,
 * RefreshCompartmentElement or RefreshCaptionOfMapElement. After the chain, items that have a main
 * diagram element also get their caption and header tagged values refreshed; lifelines return
 * early after the caption.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// 修改图元数据
        /// </summary>
        /// <param name="dataItem"></param>
        public static void ModifyElementItem(this DataItem dataItem)
        {
            // 业务过程/事件/任务/活动任务/外部任务/内部任务/响应任务/子业务过程更新
            if (TryGetAttachMapDataByUML(dataItem, out DataItem RefMapElement))
            {
                // The attached map element found by TryGetAttachMapDataByUML is the shape
                // refreshed, not dataItem itself. The changed item is passed as the only
                // compartment entry with an Update operation, and the secondary refresh type is
                // derived from the item's schema.
                RefreshCompartmentElement(RefMapElement, dataItem.SchemaId.ToMapRefreshSecondType(), OperType.Update, new DataItem[] { dataItem });

                // A call operation action that has an attached map element lands in this first
                // branch, so the later CallOperationAction branch never runs for it. Its action
                // text is therefore refreshed here as well.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction"), false, false))
                {
                    // The operation property holds the id of the called operation; the text is
                    // refreshed only when that id resolves to an existing item.
                    if (dataItem.TryGetDataProperty("operation", out DataProperty operRef) && currentService.TryGetDataItem(operRef.Value, out DataItem operation))
                    {
                        DataItem act = dataItem;
                        // The action's text becomes the caption of the operation, sent as an Add
                        // on ACT_Text.
                        RefreshMapElement(act, MapRefreshFirstType.ACT_Text, MapRefreshSecondType.None,
                            new PropertyItem("", "", GetCaptionOfMapElement(operation), OperType.Add));
                    }
                }
            }
            // 活动信息流修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InformationFlow"), false, false))
            {
                // If the data item access service can't be obtained, nothing is refreshed for the
                // flow.
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItemAccess))
                {
                    // 根据内部引用查找对应连线
                    List<DataItem> refList = iDataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "internalRef");

                    // Each relation that points at the flow through internalRef is a connecting
                    // line. Both of its labels, one per direction, are rebuilt from scratch.
                    foreach (var relation in refList)
                    {
                        // Messages are items sourced from the relation through internalRef. Each
                        // message's conveyed list supplies the values that make up the label text.
                        List<DataItem> messageList = iDataItemAccess.GetAssociatedDataItemBySource(relation.Id, "internalRef", "");
                        // These per-relation accumulators hold the label text and whether any
                        // message was seen in each direction. They are reset for every relation so
                        // text doesn't carry over between lines.
                        string flowSrcContent = string.Empty;
                        string flowTargetContent = string.Empty;
                        bool isExistSrcToTarget = false;
                        bool isExistTargetToSrc = false;
                        foreach (var message in messageList)
                        {
                            if (message.TryGetDataProperty("conveyed", out DataProperty conveyed))
                            {
                                // conveyed is a semicolon-separated list of item ids; ids that
                                // don't resolve in the current work are skipped.
                                foreach (string messageId in conveyed.Value.ToListBySplit(';'))
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(messageId, out DataItem messageItem))
                                    {
                                        // The relation's flow ends give the reference direction. A
                                        // message whose source and target equal them exactly feeds
                                        // the source-to-target label, and any other message feeds
                                        // the reverse label.
                                        relation.GetItemFlowEndsBy(out var sourceMessageId, out var targetMessageId);
                                        if (message.SourceId == sourceMessageId && message.TargetId == targetMessageId)
                                        {
                                            // Each value is followed by a comma and a line break.
                                            // For example, conveyed values A and B build "A," and
                                            // "B," on separate lines, and the last separator is
                                            // trimmed afterwards.
                                            flowSrcContent = flowSrcContent + messageItem.Value + ",\r\n";
                                            isExistSrcToTarget = true;
                                        }
                                        else
                                        {
                                            // 存在反向的消息
                                            flowTargetContent = flowTargetContent + messageItem.Value + ",\r\n";
                                            isExistTargetToSrc = true;
                                        }
                                    }
                                }
                            }
                        }
                        // Removing the final separator stops each label from ending with a comma
                        // and an empty line.
                        flowSrcContent = flowSrcContent.TrimEndString(",\r\n");
                        flowTargetContent = flowTargetContent.TrimEndString(",\r\n");
                        // A direction that had no messages gets a Delete on its label instead of
                        // an update with text.
                        if (isExistSrcToTarget)
                        {
                            RefreshMapElement(relation, MapRefreshFirstType.FlowFromSrcToTrg, MapRefreshSecondType.None,
                                new PropertyItem("", "", flowSrcContent));
                        }
                        else
                        {
                            RefreshMapElement(relation, MapRefreshFirstType.FlowFromSrcToTrg, MapRefreshSecondType.None,
                                new PropertyItem("", "", flowSrcContent, OperType.Delete));
                        }
                        if (isExistTargetToSrc)
                        {
                            RefreshMapElement(relation, MapRefreshFirstType.FlowFromTrgToSrc, MapRefreshSecondType.None,
                                new PropertyItem("", "", flowTargetContent));
                        }
                        else
                        {
                            RefreshMapElement(relation, MapRefreshFirstType.FlowFromTrgToSrc, MapRefreshSecondType.None,
                                new PropertyItem("", "", flowTargetContent, OperType.Delete));
                        }
                    }
                }
            }
            //状态图相关
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State"), false, false))
            {
                // Entry, exit and doActivity behaviours are each passed to ChangeBehaviorData with
                // their own refresh type and display label. A missing property passes null as the
                // value.
                if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess iDataPropertyAccess))
                {
                    DataProperty entryRef = iDataPropertyAccess.GetDataPropertyBy(dataItem, "entry");
                    ChangeBehaviorData(dataItem, entryRef?.Value, MapRefreshFirstType.ST_EntryBehavior, "入口行为");

                    DataProperty exitRef = iDataPropertyAccess.GetDataPropertyBy(dataItem, "exit");
                    ChangeBehaviorData(dataItem, exitRef?.Value, MapRefreshFirstType.ST_ExitBehavior, "出口行为");

                    DataProperty doActivityRef = iDataPropertyAccess.GetDataPropertyBy(dataItem, "doActivity");
                    ChangeBehaviorData(dataItem, doActivityRef?.Value, MapRefreshFirstType.ST_DoBehavior, "运行行为");

                    // deferrableTrigger holds a semicolon-separated id list. RemoveEmptyEntries
                    // drops empty pieces such as one left by a trailing separator, and ids that
                    // don't resolve are skipped. Each resolved trigger is sent as its own
                    // ST_DelayTrigger entry keyed by its id.
                    string deferrableTrigger = iDataPropertyAccess.GetRealValueOfProperty(dataItem, "deferrableTrigger");
                    if (!string.IsNullOrEmpty(deferrableTrigger))
                    {
                        foreach (var id in deferrableTrigger.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (currentService.TryGetDataItem(id, out DataItem DataItem))
                            {
                                RefreshMapElement(dataItem, MapRefreshFirstType.ST_DelayTrigger, MapRefreshSecondType.None,
                                    new PropertyItem(DataItem.Id, DataItem.Value, GetCaptionOfAttachText(DataItem)));

                            }
                        }
                    }
                }
                // The invariant is shown only when the stateInvariant id resolves and its
                // specification yields display text. The text is wrapped in brackets, so x > 0
                // becomes [x > 0]. This check runs even when the property access service was not
                // obtained.
                if (dataItem.TryGetDataProperty("stateInvariant", out DataProperty invariantRef) && currentService.TryGetDataItem(invariantRef.Value, out DataItem DataItem1) && DataItem1.TryGetDisplayValueOfValueSpecification("specification", out string data, out ValueCategory category))
                {
                    string readonlyText = "[" + data + "]";
                    RefreshMapElement(dataItem, MapRefreshFirstType.ST_ReadonlyText, MapRefreshSecondType.None,
                        new PropertyItem("", readonlyText, readonlyText));
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition"), false, false))
            {
                // Refreshing a transition's text is delegated to ModifyTransition, which the
                // Trigger branch below also uses.
                ModifyTransition(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger"), false, false))
            {
                // A trigger is displayed on its owner, so the owner is looked up and refreshed
                // according to its schema. A trigger whose owner can't be found changes nothing.
                if (currentService.TryGetDataItem(dataItem.OwnerId, out DataItem DataItemItem1))
                {
                    // 修改转移/动作/状态的线上文本
                    if (DataItemItem1.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition"), false, false))
                    {
                        ModifyTransition(DataItemItem1);
                    }
                    else if (DataItemItem1.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction"), false, false))
                    {
                        // For an accept event action, the trigger is part of the action's caption,
                        // so the whole caption is rebuilt.
                        RefreshCaptionOfMapElement(DataItemItem1);
                    }
                    else if (DataItemItem1.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State"), false, false))
                    {
                        // For a state, the trigger is shown as a deferrable trigger and sent as
                        // one ST_DelayTrigger entry keyed by the trigger's id.
                        RefreshMapElement(DataItemItem1, MapRefreshFirstType.ST_DelayTrigger, MapRefreshSecondType.None,
                            new PropertyItem(dataItem.Id, dataItem.Value, dataItem.GetCaptionOfAttachText()));
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association"), false, false) ||
                DataExtends.IsGeneralizedFromAssociationClass(SingleApp.Instance().CurrentWork, dataItem))
            {
                // Association ends are found through createRef relations tagged lineStart and
                // lineEnd; only the first item of each list is used.
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItemAccess))
                {
                    // IsNegative chooses between two handlings of the lineStart end. The lineEnd
                    // handling after this if/else runs in both cases.
                    if (!dataItem.IsNegative())
                    {
                        List<DataItem> linksourceList = iDataItemAccess.GetAssociatedDataItemBySource(dataItem.Id, "createRef", "lineStart");
                        if (linksourceList != null && linksourceList.Count > 0)
                        {
                            DataItem associationStart = linksourceList[0];
                            // Extensions skip the name, multiplicity and attribute labels of the
                            // end, but still get the fixed text below.
                            if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension"), false, false))
                            {
                                string textName = string.Empty;
                                // The visibility sign is prefixed only when the end has a name. It
                                // is cleared for ends whose schema does not come from the UML
                                // domain.
                                string serviceSign = string.IsNullOrEmpty(associationStart.Value) ? string.Empty : GetVisibilitySign(associationStart);
                                if (SingleApp.Instance().CurrentWork.GetDomainCategoryBy(associationStart.SchemaId) != SchemaOrigin.UML) { serviceSign = string.Empty; }

                                // A derived end gets a slash between the sign and the name. For
                                // example, a derived end named items is shown as the visibility
                                // sign followed by /items.
                                if (associationStart.TryGetDataProperty("isDerived", out DataProperty isDerivedRef) && bool.TryParse(isDerivedRef.Value, out bool isDerived) && isDerived)
                                {
                                    textName = "/";
                                }
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_Start, MapRefreshSecondType.Caption,
                                    new PropertyItem("", associationStart.Value, serviceSign + textName + associationStart.Value));

                                // The literal Unspecified multiplicity is shown as empty text, and
                                // any other value is shown as stored. Without a multiplicity
                                // property the label is not touched.
                                if (associationStart.TryGetDataProperty("multiplicity", out DataProperty multiplicityRef))
                                {
                                    string multiStart = string.Empty;
                                    if (multiplicityRef.Value != "Unspecified")
                                    {
                                        multiStart = multiplicityRef.Value;
                                    }
                                    RefreshMapElement(dataItem, MapRefreshFirstType.Line_Start, MapRefreshSecondType.Multiplicity,
                                        new PropertyItem("", multiStart, multiStart));
                                }
                                // Attribute text has its trailing commas removed and is wrapped in
                                // braces, so ordered,unique, becomes {ordered,unique}. An empty
                                // result still sends an empty label, which overwrites any earlier
                                // attribute text.
                                string attrStart = GetAttributesOfText(associationStart);
                                if (!string.IsNullOrEmpty(attrStart))
                                {
                                    RefreshMapElement(dataItem, MapRefreshFirstType.Line_Start, MapRefreshSecondType.Attributes,
                                        new PropertyItem("", "", "{" + attrStart.TrimEnd(',') + "}"));
                                }
                                else
                                {
                                    RefreshMapElement(dataItem, MapRefreshFirstType.Line_Start, MapRefreshSecondType.Attributes,
                                        new PropertyItem("", "", ""));
                                }
                            }
                            //保留线上
                            List<DataItem> associationStartList = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(associationStart.Id, CustomizationExtend.ToSchemaId("Property"));
                            // Property children of the start end are joined one per line and sent
                            // to Line_EndFixText, while the end side's properties go to
                            // Line_StartFixText below. With no children, nothing is sent here.
                            if (associationStartList?.Count > 0)
                            {
                                string _line = string.Join("\r\n", associationStartList.Select(o => o.Value));
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_EndFixText, MapRefreshSecondType.None,
                                    new PropertyItem("", "", _line));
                            }
                        }
                    }
                    else
                    {
                        // In the IsNegative case the lineStart end contributes only its
                        // multiplicity and fixed text. The multiplicity still goes to the
                        // Line_Start slot, with Unspecified shown as empty.
                        List<DataItem> linksourceList = iDataItemAccess.GetAssociatedDataItemBySource(dataItem.Id, "createRef", "lineStart");
                        if (linksourceList != null && linksourceList.Count > 0)
                        {
                            DataItem createItem = linksourceList[0];
                            if (createItem.TryGetDataProperty("multiplicity", out DataProperty multiplicityRef))
                            {
                                string multiEnd = string.Empty;
                                if (multiplicityRef.Value != "Unspecified")
                                {
                                    multiEnd = multiplicityRef.Value;
                                }
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_Start, MapRefreshSecondType.Multiplicity,
                                    new PropertyItem("", multiEnd, multiEnd));
                            }
                            List<DataItem> associationEndList = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(createItem.Id, CustomizationExtend.ToSchemaId("Property"));
                            if (associationEndList?.Count > 0)
                            {
                                string _line = string.Join("\r\n", associationEndList.Select(o => o.Value));
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_EndFixText, MapRefreshSecondType.None,
                                    new PropertyItem("", "", _line));
                            }
                            else
                            {
                                // In this case, an empty property list sends a Delete on the fixed
                                // text, unlike the other case, which sends nothing.
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_EndFixText, MapRefreshSecondType.None,
                                    new PropertyItem("", "", "", OperType.Delete));
                            }
                        }
                    }
                    // The lineEnd end is handled like the start end, using the Line_End refresh
                    // types.
                    List<DataItem> linkTargetList = iDataItemAccess.GetAssociatedDataItemBySource(dataItem.Id, "createRef", "lineEnd");
                    if (linkTargetList != null && linkTargetList.Count > 0)
                    {
                        DataItem associationEnd = linkTargetList[0];
                        if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension"), false, false))
                        {
                            string textName = string.Empty;
                            string serviceSign = string.IsNullOrEmpty(associationEnd.Value) ? string.Empty : GetVisibilitySign(associationEnd);
                            if (SingleApp.Instance().CurrentWork.GetDomainCategoryBy(associationEnd.SchemaId) != SchemaOrigin.UML) { serviceSign = string.Empty; }
                            if (associationEnd.TryGetDataProperty("isDerived", out DataProperty isDerivedRef) && bool.TryParse(isDerivedRef.Value, out bool isDerived) && isDerived)
                            {
                                textName = "/";
                            }
                            RefreshMapElement(dataItem, MapRefreshFirstType.Line_End, MapRefreshSecondType.Caption,
                                new PropertyItem("", associationEnd.Value, serviceSign + textName + associationEnd.Value));

                            if (associationEnd.TryGetDataProperty("multiplicity", out DataProperty multiplicityRef))
                            {
                                string multiEnd = string.Empty;
                                if (multiplicityRef.Value != "Unspecified")
                                {
                                    multiEnd = multiplicityRef.Value;
                                }
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_End, MapRefreshSecondType.Multiplicity,
                                    new PropertyItem("", multiEnd, multiEnd));
                            }
                            string attrEnd = GetAttributesOfText(associationEnd);
                            if (!string.IsNullOrEmpty(attrEnd))
                            {
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_End, MapRefreshSecondType.Attributes,
                                    new PropertyItem("", "", "{" + attrEnd.TrimEnd(',') + "}"));
                            }
                            else
                            {
                                RefreshMapElement(dataItem, MapRefreshFirstType.Line_End, MapRefreshSecondType.Attributes,
                                    new PropertyItem("", "", ""));
                            }
                        }
                        //保留线上
                        List<DataItem> associationEndList = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(associationEnd.Id, CustomizationExtend.ToSchemaId("Property"));
                        if (associationEndList?.Count > 0)
                        {
                            string _line = string.Join("\r\n", associationEndList.Select(o => o.Value));
                            RefreshMapElement(dataItem, MapRefreshFirstType.Line_StartFixText, MapRefreshSecondType.None,
                                new PropertyItem("", "", _line));
                        }
                    }
                }
            }
            // 约束信息修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false, false))
            {
                // constrainedElement is read as a single id. The constrained item's constraint
                // display is updated, then each item that is the source of a relation targeting it
                // is updated too.
                if (dataItem.TryGetDataProperty("constrainedElement", out DataProperty constrain) && currentService.TryGetDataItem(constrain.Value, out DataItem constrainItem))
                {
                    RefreshConstraint(constrainItem, OperType.Update);

                    //修改连线依赖该约束的对象显示
                    if (currentService.TryGetDataRelationByTarget(constrainItem.Id, out List<DataRelation> relList))
                    {
                        List<DataItem> refList = new List<DataItem>();
                        foreach (var rel in relList)
                        {
                            // The refList check is there to skip sources already handled; sources
                            // not found in the current work are skipped.
                            if (!refList.Exists(o => o.Id == rel.SourceId) && SingleApp.Instance().CurrentWork.TryGetDataItem(rel.SourceId, out DataItem srcItem))
                            {
                                RefreshConstraint(srcItem, OperType.Update);
                            }
                        }
                    }
                }
                // A constraint owned by an Extend also shows its specification text as the
                // condition on the owning extend line.
                if (currentService.TryGetDataItem(dataItem.OwnerId, out DataItem ownerItem) &&
                    ownerItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extend"), false, false) &&
                    dataItem.TryGetDisplayValueOfValueSpecification("specification", out string conditionData, out ValueCategory category))
                {
                    RefreshMapElement(ownerItem, MapRefreshFirstType.Line_Condition, MapRefreshSecondType.None,
                        new PropertyItem("", conditionData, conditionData));
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extend"), false, false))
            {
                // extensionLocation holds semicolon-separated ids, and the values of those that
                // resolve are joined with commas, so points P1 and P2 give P1,P2. When none
                // resolve, an empty label is still sent and replaces the old text.
                if (dataItem.TryGetDataProperty("extensionLocation", out DataProperty rangeRef))
                {
                    List<string> Rangelist = new List<string>();
                    string[] arryRng = rangeRef.Value.ToListBySplit(";");
                    if (arryRng != null && arryRng.Count() > 0)
                    {
                        foreach (string range in arryRng)
                        {
                            if (currentService.TryGetDataItem(range, out DataItem valueRng))
                            {
                                Rangelist.Add(valueRng.Value);
                            }
                        }
                    }
                    string theRange = string.Join(",", Rangelist);
                    RefreshMapElement(dataItem, MapRefreshFirstType.ExtendLocation, MapRefreshSecondType.None,
                        new PropertyItem("", theRange, theRange));
                }
                // The condition id must resolve and its specification must produce display text;
                // otherwise the condition label is left as it was.
                if (dataItem.TryGetDataProperty("condition", out DataProperty conditionRef) && currentService.TryGetDataItem(conditionRef.Value, out DataItem conditionItem) && conditionItem.TryGetDisplayValueOfValueSpecification("specification", out string conditionData, out ValueCategory category))
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.Line_Condition, MapRefreshSecondType.None,
                        new PropertyItem("", "", conditionData));
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExtensionPoint"), false, false))
            {
                // An extension point is shown inside its owning use case, so the use case is
                // refreshed with an Update keyed by the point's id. Points not owned by a use case
                // are ignored.
                if ((currentService.TryGetDataItem(dataItem.OwnerId, out DataItem ownerItem) &&
                ownerItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase"), false, false)))
                {
                    RefreshMapElement(ownerItem, MapRefreshFirstType.Uc_ExtendPoint, MapRefreshSecondType.None,
                        new PropertyItem(dataItem.Id, dataItem.Value, dataItem.Value, OperType.Update));
                }
            }
            // 调用操作动作
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction"), false, false))
            {
                // This branch is reached only by call operation actions without an attached map
                // element, because the first branch takes those that have one.
                if (dataItem.TryGetDataProperty("operation", out DataProperty operation) && currentService.TryGetDataItem(operation.Value, out DataItem operationItem))
                {
                    DataItem act = dataItem;
                    RefreshMapElement(act, MapRefreshFirstType.ACT_Text, MapRefreshSecondType.None,
                        new PropertyItem("", "", GetCaptionOfMapElement(operationItem), OperType.Add));
                }
            }
            // 模板绑定
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TemplateBinding"), false, false))
            {
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItemAccess))
                {
                    // Each TemplateParameterSubstitution child contributes its node caption, and
                    // the captions are joined inside angle brackets. For example, captions T and
                    // int give <T,int>, which is shown in the line's condition slot. With no
                    // substitutions, nothing is refreshed.
                    List<DataItem> argumentRefList = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("TemplateParameterSubstitution"));
                    if (argumentRefList?.Count > 0)
                    {
                        string params_ = "<" + string.Join(",", argumentRefList.Select(o => o.GetCaptionOfNode())) + ">";
                        RefreshMapElement(dataItem, MapRefreshFirstType.Line_Condition, MapRefreshSecondType.None,
                            new PropertyItem("", params_, params_));
                    }
                }
            }
            // 参数化元素的默认值修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ClassifierTemplateParameter"), false, false))
            {
                // Two owner steps up from the parameter is the element whose TempParams display is
                // rebuilt. The rebuild uses every ClassifierTemplateParameter under that element's
                // first TemplateSignature child.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out DataItem OwnerItem) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(OwnerItem.OwnerId, out DataItem ownerofOwner))
                {
                    List<DataItem> ownerParamsList = new List<DataItem>();
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItemAccess))
                    {
                        List<DataItem> templateList = iDataItemAccess.
                            GetChildDataItemsByGeneralSchemaId(ownerofOwner.Id, CustomizationExtend.ToSchemaId("TemplateSignature"));
                        if (templateList?.Count > 0)
                        {
                            ownerParamsList = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(templateList[0].Id, CustomizationExtend.ToSchemaId("ClassifierTemplateParameter"));
                        }
                    }
                    // If the list is empty, including when the access service was not obtained,
                    // the parameter display is deleted instead.
                    if (ownerParamsList?.Count > 0)
                    {
                        List<PropertyItem> propertyItems = new List<PropertyItem>();
                        ownerParamsList.ForEach(o => propertyItems.Add(new PropertyItem("", "", GetCaptionOfNode(o))));
                        // All parameters are sent in one call, with one PropertyItem per parameter
                        // in child order.
                        RefreshMapElement(ownerofOwner, MapRefreshFirstType.TempParams, MapRefreshSecondType.None, propertyItems.ToArray());
                    }
                    else
                    {
                        RefreshMapElement(ownerofOwner, MapRefreshFirstType.TempParams, MapRefreshSecondType.None,
                                new PropertyItem("", "", "", OperType.Delete));
                    }
                }
            }
            // 默认连线修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization"), false, false))
            {
                if (dataItem.TryGetDataProperty("generalizationSet", out DataProperty set))
                {
                    // Each generalization set id that resolves sends its own Line_GenSetName
                    // entry, keyed by the set's id.
                    foreach (string setId in set.Value.ToListBySplit(";"))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(setId, out DataItem setItem))
                        {
                            RefreshMapElement(dataItem, MapRefreshFirstType.Line_GenSetName, MapRefreshSecondType.None,
                                new PropertyItem(setItem.Id, setItem.Value, setItem.Value));
                        }
                    }
                }
            }
            // 需求，需求组，自定义需求修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AbstractRequirement"), false, false))
            {
                // The requirement's id property is shown as a tagged value in the compartment,
                // with its text built by GetTextOfTaggedValue.
                dataItem.TryGetDataProperty("id", out DataProperty idRef);
                RefreshMapElement(dataItem, MapRefreshFirstType.Compartment, MapRefreshSecondType.TaggedValue,
                    new PropertyItem(idRef.Id, idRef.Value, GetTextOfTaggedValue(idRef)));
            }
            // 版型元素修改
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Stereotype"), false, false))
            {
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess iDataItemAccess))
                {
                    // For each Customization item associated with the stereotype, a tag property
                    // is refreshed in that item's compartment only if it has a value, a known
                    // schema property and a display name from TryGetTaggedValue.
                    foreach (DataItem signItem in iDataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, ""))
                    {
                        if (signItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Customization"), false, false))
                        {
                            List<DataProperty> taggedValuePropList = null;
                            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess iDataPropertyAccess))
                            {
                                taggedValuePropList = iDataPropertyAccess.GetValidDataPropertyOfTags(signItem);
                            }
                            foreach (DataProperty tvPropItem in taggedValuePropList)
                            {
                                if (!string.IsNullOrEmpty(tvPropItem.Value) && SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(tvPropItem.SchemaId, out SchemaPropertyItem tvSchemaProp) && TryGetTaggedValue(tvPropItem.Value, tvSchemaProp, out string showName))
                                {
                                    RefreshMapElement(signItem, MapRefreshFirstType.Compartment, MapRefreshSecondType.TaggedValue,
                                        new PropertyItem(tvPropItem.Id, tvPropItem.Value, showName));
                                }
                            }
                        }
                    }
                    // Then every item in the current project with this stereotype applied has its
                    // stereotype label rebuilt, provided TryGetDisplayStereotypes yields a display
                    // set.
                    var linkevents = iDataItemAccess.GetAllDataItemByAppliedStereotype(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, new string[] { dataItem.Id });
                    foreach (var link in linkevents)
                    {
                        if (TryGetDisplayStereotypes(link, out List<PropertyItem> showSetList))
                        {
                            RefreshMapElement(link, MapRefreshFirstType.Stereotype, MapRefreshSecondType.None, showSetList.ToArray());
                        }
                    }
                }
            }
            // This tail runs after whichever branch matched, or when none did, but only for items
            // that have a main diagram element.
            if (dataItem.IsExistMainElement())
            {
                // A lifeline only gets its caption refreshed. It returns before the caption check
                // and the header tagged values.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                {
                    string data = string.Empty;
                    if (dataItem.TryGetDataProperty("represents", out DataProperty represents) && SingleApp.Instance().CurrentWork.TryGetDataItem(represents.Value, out DataItem represent))
                    {
                        data = represent.Value;
                    }
                    RefreshCaptionOfMapElement(dataItem);
                    return;
                }
                // For all other items, IsNeedRefreshCaption decides whether the caption is
                // rebuilt.
                if (IsNeedRefreshCaption(dataItem))
                {
                    RefreshCaptionOfMapElement(dataItem);
                }
                //带注释的源文件、约束不展示型的构造型标签
                if (GetTaggedValueStyle(dataItem) == TaggedValueStyle.Comment && !dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LegendItem"), false, false) && !dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Frame"), false, false) && !dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Allocate"), false, false))
                {
                    // Header tagged values are refreshed only in the Comment tagged-value style,
                    // and never for legend items, frames or allocations. Passing a null property
                    // with Update names no single property to change.
                    RefreshTaggedValueInHeader(dataItem, (DataProperty)null, OperType.Update);
                }
            }
        }
    }
}
