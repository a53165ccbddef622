/*
 * Validates and applies a change to a sequence-diagram message's sort (messageSort), and updates
 * transitions or actions when their referenced data changes. MessageChange checks the new sort
 * against the message's kind, its drawn line, the elements at each end and the target lifeline.
 * When a check fails, MessageTips writes the old sort back and reloads the property panel, and
 * MessageChange returns before anything else changes. A change that passes replaces the receive
 * event when delete is entered or left, restyles the line with the values from GetMessageInfo,
 * stores the sort and renames the tree node. ChangeSignatureOrRefersTo rebuilds a message's value
 * specifications from the referenced item's parameters, and DragDropDataOnTransition replaces a
 * trigger with a new item that points at dropped data.
 */
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.DataCreation;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::MelveRel.AppFrame.Core;
    using global::MelveRel.AppFrame.Core.Extends;
    using global::MelveRel.AppFrame.Interface;
    using global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
    using global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
    using global::MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
    using global::MelveRel.DiagramMap.Core.Common;
    using global::MelveRel.DiagramMap.Core.Interface;

    using GARVELIO.MelveRel.CommonClass;
    using GARVELIO.MelveRel.DataAccess;
    using GARVELIO.MelveRel.DataCreation;
    using GARVELIO.MelveRel.DataService;
    using GARVELIO.MelveRel.Extend;
    using GARVELIO.MelveRel.Interface.DataAccess;
    using GARVELIO.MelveRel.Interface.DataCreation;
    using GARVELIO.MelveRel.UI.Models;

    public partial class ModelingDesignViewModel
    {
        /// <summary>
        /// 消息排序修改时状态变更
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="messageSort"></param>
        /// <param name="oldMessageSort"></param>
        private void MessageChange(DataItem dataItem, string messageSort, string oldMessageSort)
        {
            // Removes the suffix from the sort value for the tip text. For example,
            // "createMessage" becomes "create" and "deleteMessage" becomes "delete", while "reply"
            // and "synchCall" have no such suffix and stay unchanged.
            var refreshMessageSort = messageSort.Replace("Message", "");
            // The kind rules apply only when the item has a messageKind property. A lost message
            // rejects every sort change, and a found message rejects only a change to delete.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "messageKind", out var messageKindProperty))
            {
                if (messageKindProperty.Value== "lost")//对丢失消息的要求
                {
                    var message = "丢失消息不允许转换！";
                    MessageTips(dataItem, message, oldMessageSort);
                    return;
                }
                if (messageKindProperty.Value == "found"&& messageSort== "deleteMessage")//对发现消息的要求
                {
                    var message = $"对于发现消息，不允许将消息排序更改为《{refreshMessageSort}》。";
                    MessageTips(dataItem, message, oldMessageSort);
                    return;
                }
            }
            // When leaving reply, the change is refused if the line's target is the canvas, or if
            // its source element's data is a CombinedFragment or InteractionUse (or a
            // specialization of either). This mirrors the becoming-reply check further down, which
            // looks at the opposite ends.
            if (oldMessageSort == "reply")//回复消息到执行慨括对象对象判定
            {
                ILine parentLine = null;
                // Only the first main element item is examined, and only when its drawn form is a
                // line. Otherwise parentLine stays null and these checks are skipped.
                if (ExtendMethodService.TryGetMainElementItems(dataItem, out var elementItems))
                {
                    // Transform turns the stored element item into its drawn element. Only an
                    // ILine has the source, target and attachments that the checks below read.
                    var showELe = ExtendMethodService.Transform(elementItems[0]);
                    if (showELe is ILine)
                    {
                        parentLine = showELe as ILine;
                    }

                    if (parentLine != null)
                    {
                        var fromElement = parentLine.GetSourceElement();
                        var toElement = parentLine.GetTargetElement();
                        string returnMessage = string.Empty;
                        // An end dropped on the canvas has the ID "Canvas" instead of a model
                        // element, so there is no data item to inspect on that side.
                        if (toElement.ID == "Canvas")
                        {
                            returnMessage = $"不允许将消息排序更改为《{refreshMessageSort}》！";
                        }
                        else
                        {
                            if (ExtendMethodService.TryGetDataItem(fromElement, out var dataItemRE))
                            {
                                if (dataItemRE.SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()) ||
                                    dataItemRE.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()))
                                {
                                    returnMessage = $"不允许将消息排序更改为《{refreshMessageSort}》！";
                                }
                            }
                        }
                        // returnMessage also serves as the failure flag. It stays empty unless one
                        // of the two rejecting branches set it.
                        if (!string.IsNullOrEmpty(returnMessage))
                        {
                            MessageTips(dataItem, returnMessage, oldMessageSort);
                            return;
                        }
                    }
                }
            }
            // Create, delete and reply get extra structural checks based on the line's ends.
            // Synchronous and asynchronous sorts skip to the receive-event handling below.
            if (messageSort == "createMessage" || messageSort == "deleteMessage" || messageSort == "reply")//消息排序对元素的影响对象判定
            {
                ILine parentLine = null;
                if (ExtendMethodService.TryGetMainElementItems(dataItem, out var elementItems))
                {
                    var showELe = ExtendMethodService.Transform(elementItems[0]);
                    if (showELe is ILine)
                    {
                        parentLine = showELe as ILine;
                    }

                    if (parentLine != null)
                    {
                        //如果该消息是嵌套活动条传入的消息 /将消息排序修改为《create》，《delete》，《reply》后，不允许继续传出
                        if (((IAttach)parentLine.End).AttachElem is Activation activation)
                        {
                            // This rule applies to all three sorts. When the line's end sits on a
                            // nested Activation, the message keeps its current sort.
                            if (activation.IsNested)
                            {
                                var message = $"对于作为嵌套活动条的传入消息的消，不允许将消息排序更改为《{refreshMessageSort}》。";
                                MessageTips(dataItem, message, oldMessageSort);
                                return;
                            }
                        }
                        // Create is rejected in three cases: the target Lifeline already has a
                        // create message, the target Activation's lifeline already has one, or the
                        // message is not the uppermost on its target lifeline. All three cases use
                        // the same tip.
                        if (messageSort == "createMessage")
                        {
                            if (parentLine is Message messageElement)
                            {
                                // The target may be the lifeline itself or an activation on it.
                                // Both cases resolve to one lifeline before ExistsCreateMessage is
                                // read.
                                var lifeline = parentLine.GetTargetElement();
                                if (lifeline is Lifeline lifelineTemp)
                                {
                                    if (lifelineTemp.ExistsCreateMessage)
                                    {
                                        var message = "《create》只能是生命线的第一个传入消息!";
                                        MessageTips(dataItem, message, oldMessageSort);
                                        return;
                                    }
                                }
                                else if (lifeline is Activation activationTemp)
                                {
                                    if (activationTemp.Lifeline.ExistsCreateMessage)
                                    {
                                        var message = "《create》只能是生命线的第一个传入消息!";
                                        MessageTips(dataItem, message, oldMessageSort);
                                        return;
                                    }
                                }
                                // This check runs even when the lifeline has no create message
                                // yet, so a message lower down the lifeline is still rejected.
                                if (!messageElement.IsUppermostMessageOnTargetLifeline())//不在目标生命线上的最上端，提示
                                {
                                    var message = "《create》只能是生命线的第一个传入消息!";
                                    MessageTips(dataItem, message, oldMessageSort);
                                    return;
                                }
                            }
                        }
                        // A lifeline may hold only one delete message. The target is resolved to
                        // its lifeline the same way as for create, but there is no position check
                        // here.
                        if (messageSort == "deleteMessage")
                        {
                            var lifeline = parentLine.GetTargetElement();
                            if (lifeline is Lifeline lifelineTemp)
                            {
                                if (lifelineTemp.ExistsDeleteMessage)
                                {
                                    var message = "生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, message, oldMessageSort);
                                    return;
                                }
                            }
                            else if (lifeline is Activation activationTemp)
                            {
                                if (activationTemp.Lifeline.ExistsDeleteMessage)
                                {
                                    var message = "生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, message, oldMessageSort);
                                    return;
                                }
                            }
                        }
                        // When both ends attach to the same element, the line is a self message.
                        // Create and delete are refused for it, while reply goes on to the checks
                        // below.
                        if (((IAttach)parentLine.Start).AttachElem == ((IAttach)parentLine.End).AttachElem)
                        {
                            if (messageSort == "createMessage" || messageSort == "deleteMessage")
                            {
                                var message = $"不允许有《{refreshMessageSort}》动作的递归消息！";
                                MessageTips(dataItem, message, oldMessageSort);
                                return;
                            }
                        }
                        // Becoming a reply is refused when the line starts on the canvas or ends
                        // on a CombinedFragment or InteractionUse. These are the opposite ends
                        // from the check for leaving reply.
                        if (messageSort == "reply")
                        {
                            var fromElement = parentLine.GetSourceElement();
                            var toElement = parentLine.GetTargetElement();
                            string returnMessage = string.Empty;
                            if (fromElement.ID == "Canvas")
                            {
                                returnMessage = $"不允许将消息排序更改为《reply》！";
                            }
                            else
                            {
                                if (ExtendMethodService.TryGetDataItem(toElement, out var dataItemRE))
                                {
                                    if (dataItemRE.SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()) ||
                                        dataItemRE.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()))
                                    {
                                        returnMessage = $"不允许将消息排序更改为《reply》！";
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(returnMessage))
                            {
                                MessageTips(dataItem, returnMessage, oldMessageSort);
                                return;
                            }
                        }
                    }
                }
            }

            // Entering delete removes any existing receive event from the model tree. It then
            // creates a DestructionOccurrenceSpecification owned by the message (dataItem.Id as
            // parent) and stores its id as the new receiveEvent.
            if (messageSort == "deleteMessage")
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "receiveEvent", out DataProperty receiveEventProperty) && global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(receiveEventProperty.Value, out DataItem receiveEvent))
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEvent, TreeOperate.ModelTree);
                }
                var destructionOccurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>($"DestructionOccurrenceSpecification".ToSchemaId()).CreateNew(dataItem.Id, "");
                ExtendMethodService.TrySetDataPropertyValue( dataItem, "receiveEvent", destructionOccurrenceSpecification.Id);
            }
            // Leaving delete replaces the receive event only when it is a
            // DestructionOccurrenceSpecification. A receive event of any other schema, or a
            // missing one, is left as it is.
            if (oldMessageSort == "deleteMessage")
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "receiveEvent", out DataProperty receiveEventProperty) && global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(receiveEventProperty.Value, out DataItem receiveEvent)
                    && receiveEvent.SchemaId.IsGeneralizationFrom("DestructionOccurrenceSpecification".ToSchemaId()))
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEvent, TreeOperate.ModelTree);
                    // The MessageOccurrenceSpecification is created under the message, like the
                    // destruction one, and its id becomes the message's receiveEvent again.
                    var messageOccurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>($"MessageOccurrenceSpecification".ToSchemaId()).CreateNew(dataItem.Id, "");
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "receiveEvent", messageOccurrenceSpecification.Id);
                }

            }

            //处理其他消息动作变更带来的的变化
            GetMessageInfo(messageSort, out var type, out var typeId);
            // The modify PropertyItem carries the type id chosen by GetMessageInfo. For example,
            // "reply" selects UpdateReplyMessageStyle together with its own type id, and both go
            // to RefreshMapElement to restyle the drawn line.
            var messageIdInfo = new PropertyItem(dataItem.Id, OperType.Modify)
            {
                TypeID = typeId
            };
            ExtendMethodService.RefreshMapElement(dataItem, type,MapRefreshSecondType.Common, messageIdInfo);
            // The sort is stored only after every check has passed. A rejected change never
            // reaches this line, because each MessageTips call is followed by a return.
            ExtendMethodService.TrySetDataPropertyValue( dataItem, "messageSort", messageSort);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
        }

        /// <summary>
        /// 获取动作的刷新的基础值
        /// </summary>
        /// <param name="messageSort"></param>
        /// <param name="type"></param>
        /// <param name="typeId"></param>
        private void GetMessageInfo(string messageSort, out MapRefreshFirstType type, out string typeId)
        {
            // Maps each messageSort value to a map refresh kind and a type id. asynchCall and
            // asynchSignal share a type id but use different refresh kinds.
            switch (messageSort)
            {
                case  "synchCall":
                    type= MapRefreshFirstType.UpdateSyncCallMessageStyle;
                    typeId= "10608";
                    break;
                case "asynchCall":
                    type = MapRefreshFirstType.UpdateAsyncCallMessageStyle;
                    typeId = "10609";
                    break;
                case "asynchSignal":
                    type = MapRefreshFirstType.UpdateAsyncSignalMessageStyle;
                    typeId = "10609";
                    break;
                case "createMessage":
                    type = MapRefreshFirstType.UpdateCreateMessageStyle;
                    typeId = "10611";
                    break;
                case "deleteMessage":
                    type = MapRefreshFirstType.UpdateDeleteMessageStyle;
                    typeId = "10612";
                    break;
                case "reply":
                    type = MapRefreshFirstType.UpdateReplyMessageStyle;
                    typeId = "10610";
                    break;
                // The default branch also catches null or unknown sort strings and uses the
                // synchCall pair, so both out values are always assigned.
                default:
                    type = MapRefreshFirstType.UpdateSyncCallMessageStyle;
                    typeId = "10608";
                    break;
            }
        }

        /// <summary>
        /// 提示与还原
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="messageInfo"></param>
        /// <param name="oldMessageSort"></param>
        private void MessageTips(DataItem dataItem, string messageInfo, string oldMessageSort)
        {
            // Undoes the pending change by writing oldMessageSort back into messageSort. It then
            // reloads the property panel for the item so the panel shows the restored value.
            ExtendMethodService.TrySetDataPropertyValue( dataItem, "messageSort", oldMessageSort);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
        }

        /// <summary>
        /// 修改行为方法的行为方法的Schema或行为的Schema
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="propertyId"></param>
        private void ChangeSignatureOrRefersTo(DataItem dataItem, string propertyId)
        {
            // Without the data item access service nothing is changed, including the caption and
            // tree refresh at the end.
            if (!DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                return;
            }
            // The message's current ValueSpecification children, specializations included, are
            // collected first because both branches below act on them.
            List<DataItem> oldValueSpecifications = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, $"ValueSpecification".ToSchemaId());
            //未设置
            if (string.IsNullOrEmpty(propertyId))
            {
                // With no referenced item, the old specifications are kept, but their Sync Element
                // link is cleared.
                foreach (DataItem oldValueSpecification in oldValueSpecifications)
                {
                    ExtendMethodService.TrySetDataPropertyValue(oldValueSpecification, "Sync Element", "");
                }
                //设置后更新子集数据
            }
            else
            {
                // With a new reference, every old specification is deleted from the tree before
                // new ones are built. The message therefore does not keep value specifications
                // from the previous reference.
                foreach (DataItem oldValueSpecification in oldValueSpecifications)
                {
                    //参数数据删除
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(oldValueSpecification);
                }
                var parameterInfo = string.Empty;
                // An Operation or Interaction reference supplies its Parameter children, and a
                // Signal supplies its Property children. For any other reference, or one not found
                // in the current work, parameterInfo keeps its initial value.
                if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(propertyId, out var dataItemProperty))
                {
                    if (dataItemProperty.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId()) ||
                        dataItemProperty.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
                    {
                        parameterInfo = "Parameter".ToSchemaId();
                    }
                    else if (dataItemProperty.SchemaId.IsGeneralizationFrom("Signal".ToSchemaId()))
                    {
                        parameterInfo = "Property".ToSchemaId();
                    }
                }
                var newParameters = dataItemAccess.GetChildDataItemsByGeneralSchemaId(propertyId, parameterInfo);
                // The null-conditional check treats a null list the same as an empty one, so no
                // specifications are created in either case.
                if (newParameters?.Count > 0)
                {
                    foreach (DataItem item in newParameters)
                    {
                        // OpaqueExpression is the default. It is kept when the parameter has no
                        // type property or its metadata type is not one of the five literal kinds.
                        // For example, an Integer-typed parameter gets a LiteralInteger, and one
                        // whose type maps to any other metadata type gets an OpaqueExpression.
                        var schemaId = "OpaqueExpression".ToSchemaId();
                        if (ExtendMethodService.TryGetDataProperty(item, "type", out var dataPropertyType))
                        {
                            switch (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.GetMetaDataType(dataPropertyType.Value))
                            {
                                case MetaDataType.Integer:
                                    schemaId = "LiteralInteger".ToSchemaId();
                                    break;
                                case MetaDataType.UnlimitedNatural:
                                    schemaId = "LiteralUnlimitedNatural".ToSchemaId();
                                    break;
                                case MetaDataType.Boolean:
                                    schemaId = "LiteralBoolean".ToSchemaId();
                                    break;
                                case MetaDataType.Real:
                                    schemaId = "LiteralReal".ToSchemaId();
                                    break;
                                case MetaDataType.String:
                                    schemaId = "LiteralString".ToSchemaId();
                                    break;
                            }
                        }
                        //“参数”数据上可以挂“LiteralString”或“"OpaqueExpression”
                        DataItem newValueSpecification = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(dataItem.Id, "");
                        // Each new specification is created under the message, and Sync Element
                        // ties it to the parameter or property it was built from.
                        if (newValueSpecification != null)
                        {
                            ExtendMethodService.TrySetDataPropertyValue( newValueSpecification, "Sync Element",  item.Id);
                        }
                        // Only OpaqueExpression results get the placeholder body "-". Their tree
                        // node name is refreshed after the body is set.
                        if (newValueSpecification != null && newValueSpecification.SchemaId.IsGeneralizationFrom("OpaqueExpression".ToSchemaId()))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(newValueSpecification,  "body", "-");
                            //新增的OpaqueExpression数据增加body
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { newValueSpecification });
                        }
                    }
                }
            }
            // Both refreshes run after either branch, so the map caption and the tree label are
            // updated whether the reference was cleared or set.
            ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
        }


        /// <summary>
        /// 还原数据属性并记录
        /// </summary>
        private ModifyDataInfo SetDataProperty(DataItem dataItem, string propertyName, string newValue)
        {
            // oldValue stays null when the property is missing. In that case nothing is written,
            // and the returned ModifyDataInfo records null as the old value next to newValue.
            string oldValue = null;
            if (ExtendMethodService.TryGetDataProperty(dataItem, propertyName, out var property1))
            {
                oldValue = property1.Value;
            }
            // property1 is null after a failed lookup, so the write happens only for an existing
            // property. The write goes through the property's schema id, not its name.
            if (property1 != null)
            {
                ExtendMethodService.TrySetDataPropertyValueBy( dataItem, property1.SchemaId, newValue);
            }
            return new ModifyDataInfo(dataItem.Id, propertyName, oldValue, newValue);
        }
        /// <summary>
        /// Collects an element and everything reachable through its LeftLayer and RightLayer links,
        /// in depth-first pre-order with left before right. For example, A with LeftLayer B and
        /// RightLayer C, where B has LeftLayer D, gives [A, B, D, C].
        /// </summary>
        private List<IElement> GetElements(IElement startElement)
        {
            List<IElement> list = new List<IElement>();

            Recursion(startElement);
            return list;

            // The local function appends to the list captured from the outer method. It keeps no
            // visited set, so a layer reachable by two paths is added once per path.
            void Recursion(IElement element)
            {
                list.Add(element);

                if (element.RelationShip.LeftLayer != null) Recursion(element.RelationShip.LeftLayer);

                if (element.RelationShip.RightLayer != null) Recursion(element.RelationShip.RightLayer);
            }

        }

        /// <summary>
        /// 过渡转换
        /// </summary>
        /// <param name="transitionItem"></param>
        /// <param name="dragDropData"></param>
        /// <param name="schemaId"></param>
        /// <param name="propertyName"></param>
        private void DragDropDataOnTransition(DataItem transitionItem, DataItem dragDropData,
            string schemaId, string propertyName)
        {
            //删除上一个事件
            if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataProperty(transitionItem, "trigger", out var triggerProperty, false))
            {
                // Only a trigger that names an existing item is removed. An empty value or a
                // missing item skips the deletion and goes straight to creating the replacement.
                if (!string.IsNullOrEmpty(triggerProperty.Value) &&
                    global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(
                        triggerProperty.Value, out var triggerDataItem))
                {
                    //如果转换类型为网关配置(过渡><事件) “事件”数据只存在该赋值网关和触发器之间，其他情况下的赋值，赋值过后需要将被赋值的数据删除
                    //如果转换类型为信号接收动作(AcceptEventAction><Signal)  “信号”数据只存在该赋值网关和触发器之间，其他情况下的赋值，赋值过后需要将被赋值的数据删除
                    if (transitionItem.SchemaId
                            .IsGeneralizationFrom("Transition".ToSchemaId())
                        && triggerDataItem.SchemaId.IsGeneralizationFrom("Event".ToSchemaId()))
                    {
                        if (DataAccessService.GetProxy().GetService(out IDataItemAccess DataItemAccess))
                        {
                            // For a Transition whose trigger is an Event, the event is deleted
                            // only while at most one non-Transition item is associated with it as
                            // target. For example, zero or one such item gives a count of 0 or 1
                            // and the event is deleted, while two such items keep it.
                            if (DataItemAccess
                                    .GetAssociatedDataItemByTarget(
                                        triggerDataItem.Id).Count(o => (!o.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))) <= 1)//只能存在一个其他连线
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(triggerDataItem,
                                    TreeOperate.ModelTree
                                );
                            }
                        }
                    }
                    else
                    {
                        // Any other pairing of item and trigger deletes the old trigger
                        // unconditionally.
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(triggerDataItem,TreeOperate.ModelTree);
                    }
                }
                //创建该数据
                var newDelvliveryEventItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(transitionItem.Id, "");
                // The replacement is created under the transition item. If creation returns null,
                // none of the linking, property or style steps below run.
                if (newDelvliveryEventItem != null)
                {
                    // The creation service's special processing runs before the new item is
                    // linked. The trigger property is then pointed at the new item through its
                    // schema id.
                    DataCreationService.GetService<INonRelationalDataCreation>(schemaId).SpecialProcessingAfterGeneralCreation(newDelvliveryEventItem);
                    ExtendMethodService.TrySetDataPropertyValueBy(transitionItem, triggerProperty.SchemaId,newDelvliveryEventItem.Id);
                    // When the new item has the named property, the property is set to the dropped
                    // data's id. PropertyRefreshService is then notified of the change with an
                    // empty old value.
                    if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataProperty(newDelvliveryEventItem, propertyName, out var dragDropDataProperty, false))
                    {
                        ExtendMethodService.TrySetDataPropertyValueBy(newDelvliveryEventItem, dragDropDataProperty.SchemaId,dragDropData.Id);
                        PropertyRefreshService.Instance().PropertyValueChanged(
                            newDelvliveryEventItem, dragDropDataProperty, dragDropData.Id, "");
                    }
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(transitionItem);

                    //接收事件动作的触发器为时间事件时显示为虚线样式，否则取消虚线样式
                    var isOtherState = true;
                    // The dashed-style flag is "1" only for an AcceptEventAction whose new trigger
                    // is a TimeEvent. Every other combination, including plain transitions, sends
                    // "0", which clears a previous dashed style.
                    if (transitionItem.SchemaId.IsGeneralizationFrom("AcceptEventAction".ToSchemaId())
                        && newDelvliveryEventItem.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
                    {
                        ExtendMethodService.RefreshMapElement(transitionItem, MapRefreshFirstType.UpdateDashedStyleARSVariable, MapRefreshSecondType.Common,
                            new PropertyItem("", "", "1"));
                        isOtherState = false;
                    }
                    if (isOtherState)
                    {
                        ExtendMethodService.RefreshMapElement(transitionItem, MapRefreshFirstType.UpdateDashedStyleARSVariable, MapRefreshSecondType.Common,
                            new PropertyItem("", "", "0"));
                    }
                }
            }
            // This runs whether or not the trigger property was found, so the property panel is
            // reloaded even when nothing changed.
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(transitionItem);
        }
    }
}
