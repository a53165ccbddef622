/*
 * Deletes a data item from the current work and cascades the deletion through linked items,
 * diagram elements, project tree nodes, open forms and reference files. The method deletes the
 * diagram element first, unless the operation is DeleteMap. It then follows createRef,
 * HyperlinkRef and equalRef links and applies schema-specific cleanup for Slot, ActivityPartition,
 * LegendItem, Lifeline and Interaction. Next it removes the item itself by data type, with its
 * dependent tree nodes. Last, it refreshes the items that pointed at it, handles a trigger's event
 * and refreshes validation. All lookups go through SingleApp.Instance().CurrentWork, AllDataSource
 * and the data-access service, and every recursive call passes operate and instance on unchanged.
 */
using Avalonia;
using Avalonia.Media;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using MapSetModel = MelveRel.AppFrame.Interface.MapSetModel;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Extend;
using MelveRel.DiagramMap.Core;
using System.Collections.Concurrent;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.AppFrame.UI;
using GARVELIO.MelveRel.ORM;
using MelveRel.Collaboration.Interface;

namespace GARVELIO.MelveRel.Tree.ViewModels
{
    public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        /// <summary>
        /// 尝试删除节点数据
        /// </summary>
        /// <param name="data">当前节点的数据</param>
        /// <returns></returns>
        protected bool TryRemoveNode(DataItem data, TreeOperate operate = TreeOperate.RemoveDelete, ProjectInstance instance = null)
        {
            // A null item is the only case that returns false; every other path ends in a return
            // of true.
            if (data == null)
            {
                return false;
            }
            //加载数据
            var isSuccess = DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess);

            // For a DeleteMap operation the diagram element deletion is skipped; every other
            // operation deletes the element before any linked data is touched.
            if (operate != TreeOperate.DeleteMap)
            {
                ExtendMethodService.DeleteElementItem(data);
            }

            if (isSuccess)
            {
                // Items linked from this one through createRef are removed recursively first, so
                // items created from it go before it.
                var associatedList = dataAccess.GetAssociatedDataItemBySource(data.Id, "createRef");
                if (associatedList != null && associatedList.Count > 0)
                {
                    foreach (var item in associatedList)
                    {
                        TryRemoveNode(item, operate, instance);
                    }
                }
            }

            if (isSuccess)
            {
                var hyperLink = dataAccess.GetAssociatedDataItemByTarget(data.Id, "HyperlinkRef");
                if (hyperLink != null && hyperLink.Count > 0)
                {
                    foreach (var item in hyperLink)
                    {
                        // A hyperlink that is a string or element tagged value is deleted as a
                        // whole; any other hyperlink target is kept and only has its link reset.
                        if (item.SchemaId.IsGeneralizationFrom("StringTaggedValue") || item.SchemaId.IsGeneralizationFrom("ElementTaggedValue"))
                        {
                            //当HyperLink是标记值时，删除自身
                            TryRemoveNode(item, operate, instance);
                        }
                        else
                        {
                            //当HyperLink是标注时，仅将该HyperLink进行重置
                            ExtendMethodService.ResetHyperlink(item);
                        }
                    }
                }
            }
            //删除相等关系的数据实体
            if (isSuccess)
            {
                var equalList = dataAccess.GetAssociatedDataItemBySource(data.Id, "equalRef");
                if (equalList != null && equalList.Count > 0)
                {
                    // An Activity keeps its equalRef items. Instead, the createRef and equalRef
                    // relations of its Parameter children are removed, which leaves those children
                    // and the related items in place. Any other schema has every equalRef item
                    // removed recursively.
                    if (data.SchemaId.IsGeneralizationFrom("Activity"))
                    {
                        var eventList = dataAccess.GetChildDataBySchemaId(data.Id, "Parameter".ToSchemaId());
                        if (eventList != null && eventList.Count > 0)
                        {
                            foreach (var item in eventList)
                            {
                                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, item.Id, out var relationList))
                                {
                                    foreach (var relation in relationList)
                                    {
                                        if (relation.RelationType == "createRef" || relation.RelationType == "equalRef")
                                        {
                                            DataExtends.TryRemoveDataRelations(SingleApp.Instance().CurrentWork, relation.Id, out _);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in equalList)
                        {
                            TryRemoveNode(item, operate, instance);
                        }
                    }

                }
            }

            // Slot branch: items the slot links to through SlotRef are removed unless
            // IsExistRelationType reports a SlotRef relation back to this slot. Items that link to
            // the slot are handled after that.
            if (data.SchemaId.IsGeneralizationFrom("Slot"))
            {
                if (isSuccess)
                {
                    var associatedList = dataAccess.GetAssociatedDataItemBySource(data.Id, "SlotRef");
                    if (associatedList?.Count > 0)
                    {
                        foreach (var item in associatedList)
                        {
                            if (ExtendMethodService.IsExistRelationType(item, "SlotRef", data.Id))
                            {
                                // Items that still hold this SlotRef relation are skipped and
                                // kept.
                                continue;
                            }
                            DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, item.Id, out _, out _, out _);
                            ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(item.Id);
                            // Every tree node whose DataId matches the item gets the same data and
                            // tree removal again, so each matching node is cleared.
                            var nodes = AllDataSource.FindAll(node => node.DataId == item.Id);
                            foreach (var node in nodes)
                            {
                                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, node.DataId, out _, out _, out _);
                                ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(node.DataId);
                            }

                        }

                    }
                    var associatedListTwo = dataAccess.GetAssociatedDataItemByTarget(data.Id, "SlotRef");
                    if (associatedListTwo?.Count > 0)
                    {
                        foreach (var item in associatedListTwo)
                        {
                            // Only the first item that targets the slot through SlotRef is
                            // removed, and the method then returns true at once. The tree node
                            // removal, relation refresh, trigger handling and validation refresh
                            // below do not run for this slot on that path.
                            TryRemoveNode(item, operate, instance);
                            return true;
                        }

                    }
                }
            }
            else if (data.SchemaId.IsGeneralizationFrom("ActivityPartition"))
            {
                // Collects the inner elements of each diagram element that this partition relates
                // to; GetMapInnerEles fills it by reference.
                List<ElementItem> eles = new List<ElementItem>();
                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, data.Id, out var associatedList))
                {
                    foreach (var item in associatedList)
                    {
                        // The relation target is resolved to a diagram element, and that element's
                        // OwnerId is looked up as the diagram (map set) that holds it.
                        if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, item.TargetId, out var tableNode))
                        {
                            if (DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, tableNode.OwnerId, out var diagram))
                            {
                                GetMapInnerEles(diagram, tableNode, ref eles);
                                foreach (var itemNode in eles)
                                {
                                    if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, itemNode.Id, out var allRelationList))
                                    {
                                        //停靠在图表上的DataItem
                                        foreach (var itemInfo in allRelationList)
                                        {
                                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, itemInfo.SourceId, out var itemData))
                                            {
                                                // Data items docked on those elements are removed
                                                // unless they are partitions themselves, so nested
                                                // partitions survive and recursion does not re-enter
                                                // this branch for them.
                                                if (!itemData.SchemaId.IsGeneralizationFrom("ActivityPartition"))
                                                {
                                                    TryRemoveNode(itemData, operate, instance);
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
            else if (!data.SchemaId.IsGeneralizationFrom("Legend"))
            {
                // A Legend gets no schema-specific cleanup in this chain; a LegendItem is handed
                // to the legend service before the generic removal below.
                if (data.SchemaId.IsGeneralizationFrom("LegendItem"))
                {
                    LegendService.Instance().DeleteLegendItem(data);
                }
                else if (data.SchemaId.IsGeneralizationFrom("InstanceValue"))
                {
                }
                else if (data.SchemaId.IsGeneralizationFrom("Lifeline"))
                {
                    // The item named by the lifeline's represents property is removed too, but
                    // only if it has the same OwnerId and nothing but this lifeline targets it.
                    // With targets [this lifeline] or none, the list becomes empty and it is
                    // removed. With [this lifeline, another lifeline] one target remains and it is
                    // kept. Without data access it is always kept.
                    bool isRemove = false;
                    if (ExtendMethodService.TryGetDataProperty(data, "represents", out var messageNode) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, messageNode.Value, out var messageInfo))
                    {
                        if (((DataProperty)messageInfo).OwnerId == ((DataProperty)data).OwnerId)
                        {
                            if (isSuccess)
                            {
                                var associatedList = dataAccess.GetAssociatedDataItemByTarget(((DataProperty)messageInfo).Id);
                                if (associatedList?.Count > 0)
                                {
                                    associatedList.RemoveAll(item => item.Id == data.Id);
                                    if (associatedList.Count == 0)
                                    {
                                        isRemove = true;
                                    }
                                }
                                else
                                {
                                    isRemove = true;
                                }

                            }
                        }
                        if (isRemove)
                        {
                            TryRemoveNode(messageInfo, operate, instance);
                        }
                        
                    }
                }
                //否则，对于交互而言，看相关图形是否应该存在
                else if (data.SchemaId.IsGeneralizationFrom("Interaction") && DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, data.Id, out var relationList))
                {
                    foreach (var item in relationList)
                    {
                        // Each InteractionUse that refers to this interaction gets refersTo
                        // cleared to an empty string. Its caption is refreshed, and its diagram
                        // element is refreshed within itself and in both directions with a Deleted
                        // property item.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.SourceId, out var instance1) && instance1.SchemaId.IsGeneralizationFrom("InteractionUse"))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(instance1, "refersTo", "");
                            ExtendMethodService.RefreshCaptionOfMapElement(instance1);
                            ExtendMethodService.RefreshMapElement(instance1, MapRefreshFirstType.Within | MapRefreshFirstType.SoureDirection | MapRefreshFirstType.TargetDirection, default,
                                new PropertyItem("", "", "") { OperType = OperType.Deleted });
                        }
                    }
                }

            }

            // Items that target this one are captured here, before the item is removed below, so
            // that the later property and name refresh can still see them.
            var relations = new List<DataItem>();

            if (isSuccess)
            {
                relations = dataAccess.GetAssociatedDataItemByTarget(data.Id);
            }

            //查看工程树上是否存在和该数据实例相关的一些特殊节点（节点指向该实体）
            if (ExtendMethodService.GetDataType(data) == EnumDataType.MessageType || ExtendMethodService.GetDataType(data) == EnumDataType.Chart
                )
            {
                var dataList = AllDataSource.FindAll(node => node.ReferenceDataId == data.Id);
                foreach (var item in dataList)
                {
                    var message = ExtendMethodService.TransfromDataItem(item);
                    if (message is not null)
                    {
                        TryRemoveNode(message, operate, instance);
                    }
                    else
                    {
                        RemoveTreeNode(item.DataId, out _);
                    }
                }
                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out _, out _, out _);
            }
            else if (ExtendMethodService.GetDataType(data) == EnumDataType.Instance)
            {
                // An Instance has its open form closed and its map set removed; no
                // TryRemoveDataItem call is made for it on this path.
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(data);
                DataExtends.TryRemoveMapSet(SingleApp.Instance().CurrentWork, data.Id, out _, out _);
            }
            else if (data.SchemaId.IsGeneralizationFrom("Package"))
            {
                //查看工程树上是否存在和该实体相关联的节点
                var dataList = AllDataSource.FindAll(node => node.ParentId == data.Id);
                // Child tree nodes (ParentId equals this package) are removed first. A node that
                // converts to a data item goes through the full recursion, and one that doesn't
                // only loses its tree node.
                foreach (var item in dataList)
                {
                    var message = ExtendMethodService.TransfromDataItem(item);
                    if (message is not null)
                    {
                        TryRemoveNode(message, operate, instance);
                    }
                    else
                    {
                        RemoveTreeNode(item.DataId, out _);
                    }
                }
                // Package members reached through source or target relations are removed
                // recursively before the package itself (a business model, or a data item of its
                // owner when made by 新建元素).
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var sourceRelations))
                {
                    foreach (var item in sourceRelations)
                    {
                        TryRemoveNode(item, operate, instance);
                    }
                }

                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out var targetRelations))
                {
                    foreach (var item in targetRelations)
                    {
                        TryRemoveNode(item, operate, instance);
                    }
                }
                // Removal as a business model is tried first; when that reports failure, the
                // package is removed as a plain data item.
                if (!DataExtends.TryRemoveBusinessModel(SingleApp.Instance().CurrentWork, data.Id, out _, out _, out _))
                {
                    DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out _, out _, out _);
                }
            }
            else
            {
                //查看工程树上是否存在和该实体相关联的节点
                var dataList = AllDataSource.FindAll(node => node.ParentId == data.Id);
                // Generic path: child tree nodes are removed first, as for packages, and then the
                // item itself.
                foreach (var item in dataList)
                {
                    var message = ExtendMethodService.TransfromDataItem(item);
                    if (message is not null)
                    {
                        TryRemoveNode(message, operate, instance);
                    }
                    else
                    {
                        RemoveTreeNode(item.DataId, out _);
                    }
                }
                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out var dataNode, out _, out _);
                if (dataNode == null)//为空说明该数据是图，需要关闭。
                {
                    // isRemoveALL is set to true for this map set removal.
                    DataExtends.TryRemoveMapSet(SingleApp.Instance().CurrentWork, data.Id, out _, out _, isRemoveALL: true);
                }
                // The item's JSON reference file is removed along with it.
                FileOperationService.Instance().TryRemoveRefFile(FileType.Json, data.Id);
                // Unlike the package path, source- and target-related items are removed
                // recursively only after this item has been removed, and the form is closed last.
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var sourceNodes))
                {
                    foreach (var item in sourceNodes)
                    {
                        TryRemoveNode(item, operate, instance);
                    }
                }

                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out var targetRelations))
                {
                    foreach (var item in targetRelations)
                    {
                        TryRemoveNode(item, operate, instance);
                    }
                }
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(data);
            }

            // Every path that reaches this point removes the item's tree node, whichever branch
            // handled the data.
            ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(data.Id);


            //同名类型处理

            List<DataItem> dataItemList = new List<DataItem>();//富数据列表，修改左侧文本


            // For each item captured earlier, a type, behavior or submachine property whose value
            // equals the removed id is reported through PropertyValueChanged with an empty string
            // and the current value. Every captured item is then queued for the tree name refresh,
            // whether or not any of its properties matched.
            foreach (var relation in relations)
            {
                if (ExtendMethodService.TryGetDataProperty(relation, "type", out var typeProperty) && typeProperty.Value == data.Id)
                {
                    PropertyRefreshService.Instance().PropertyValueChanged(relation, typeProperty, "", typeProperty.Value);
                }
                if (ExtendMethodService.TryGetDataProperty(relation, "behavior", out var behaviorProperty) && behaviorProperty.Value == data.Id)
                {
                    PropertyRefreshService.Instance().PropertyValueChanged(relation, behaviorProperty, "", behaviorProperty.Value);
                }
                if (ExtendMethodService.TryGetDataProperty(relation, "submachine", out var submachineProperty) && submachineProperty.Value == data.Id)
                {
                    PropertyRefreshService.Instance().PropertyValueChanged(relation, submachineProperty, "", submachineProperty.Value);
                }
                dataItemList.Add(relation);
            }

            //事件和实体的同名类型处理
            if (data.SchemaId.IsGeneralizationFrom("Event"))
            {
                // For an Event, each dependent tree node is modified one at a time; for any other
                // schema, all names are refreshed in one batch call.
                foreach (var item in dataItemList)
                {
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                }
            }
            else
            {
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItemList.ToArray());
            }
            //处理触发器的打开问题
            if (data.SchemaId.IsGeneralizationFrom("Trigger") && ExtendMethodService.TryGetDataProperty(data, "event", out var eventProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventProperty.Value, out var eventNode))
            {
                // A trigger's event is removed when no item other than this trigger targets it.
                // With targets [this trigger] the count of others is 0 and the event is removed;
                // with [this trigger, another trigger] the count is 1 and the event is kept.
                if (isSuccess)
                {
                    var associatedListEvent = dataAccess.GetAssociatedDataItemByTarget(eventNode.Id);
                    if (associatedListEvent.Count(item => item.Id != data.Id) == 0)
                    {
                        TryRemoveNode(eventNode, operate, instance);
                    }
                }
            }

            ////触发无效操作出现的Warning结果变化
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Deleted);
            // True is returned once validation has been refreshed for the deleted id; failures of
            // the individual Try… calls above are not reflected in the result.
            return true;
        }
    }
}
