/*
 * Deletes a model item together with everything tied to it, and keeps the product tree in step.
 * TryRemoveNode checks whether removal is allowed, then recursively removes the items linked to
 * it. These are items linked by createRef, equalRef, HyperlinkRef or SlotRef relations, its tree
 * children and linked sources and targets, and some represented, event or time-event items. It
 * then removes the item's tree node and refreshes validation. Two caller-owned accumulators are
 * shared by every recursive call: list gathers removed items and refItems pairs each removed item
 * with the items still targeting it. RemoveTreeNode finds a tree entity by data id, and
 * GetMapInnerEles gathers elements nested by AttachId for the ActivityPartition cascade.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.DataAccess;


namespace GARVELIO.MelveRel.Tree.ViewModels
{
    public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        /// <summary>
        /// Returns false only when data is null or cooperate mode refuses the removal; in every
        /// other case it returns true. The same list, refItems and operate values are passed to
        /// each recursive call, so one top-level call fills both accumulators for the whole
        /// cascade.
        /// </summary>
        protected bool TryRemoveNode(DataItem data, List<DataItem> list, List<Tuple<DataItem, List<DataItem>>> refItems,
                    TreeOperate operate = TreeOperate.OperateSelf)
        {
            if (data == null)
                return false;

            // In cooperate mode the permission check runs before anything is changed, so a refusal
            // leaves the model untouched.
            if (DataStorageService.Instance().ProjectMode == ProjectMode.CooperateMode)
            {
                if (!CooperatingServiceProxyer.Instance().CheckCanRemove(data))
                {
                    return false;
                }
            }

            // ret tells whether the data item access service was obtained. Every later use of
            // dataItemAccess is guarded by it, so without the service the association-based
            // cascades are skipped while the item and its children are still removed.
            bool ret = DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess);
            
            // Because operate is passed unchanged down the recursion, choosing DeleteSubNode skips
            // this element deletion for every cascaded item, not just the first.
            if (operate != TreeOperate.DeleteSubNode)
            {
                ExtendMethodService.DeleteElementItem(data);
            }

            if (ret)
            {
                // Items that data is the createRef source of are removed before data itself.
                IEnumerable<DataItem> refDataItems = dataItemAccess.GetAssociatedDataItemBySource(data.Id, "createRef", "");
                if (refDataItems != null && refDataItems.Count() > 0)
                {
                    foreach (var refDataItem in refDataItems)
                    {
                        TryRemoveNode(refDataItem, list, refItems, operate);
                    }
                }
            }

            //目标级超链接
            if (ret)
            {
                // Items linking to data by HyperlinkRef are handled by kind. String or element
                // tagged values are deleted outright, and any other linking item only has its
                // hyperlink reset, so it survives.
                IEnumerable<DataItem>? refs = dataItemAccess.GetAssociatedDataItemByTarget(data.Id, "HyperlinkRef");
                if (refs != null && refs.Count() > 0)
                {
                    foreach (var deleteItem in refs)
                    {
                        if (deleteItem.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId()) ||
                            deleteItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
                        {
                            TryRemoveNode(deleteItem, list, refItems, operate);
                        }
                        else
                        {
                            ExtendMethodService.ResetHyperlink(deleteItem);
                        }
                    }
                }
            }

            if (ret)
            {
                IEnumerable<DataItem>? equalRefDataItems = dataItemAccess.GetAssociatedDataItemBySource(data.Id, "equalRef", "");
                if (equalRefDataItems != null && equalRefDataItems.Count() > 0)
                {
                    // For an Activity the equalRef items are kept. Instead, each Parameter child
                    // loses its createRef and equalRef relations. For any other schema, the
                    // equalRef items are removed recursively.
                    if (data.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
                    {
                        IEnumerable<DataItem>? parameterDataItems = dataItemAccess.GetChildDataBySchemaId(data.Id, "Parameter".ToSchemaId());
                        if (parameterDataItems != null && parameterDataItems.Count() > 0)
                        {
                            DataRelation[]? removedRelations = null;
                            foreach (var paraItem in parameterDataItems)
                            {
                                // Only relations whose source is the parameter are inspected, and
                                // relations of other types are left in place.
                                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, paraItem.Id, out var refList))
                                {
                                    foreach (var refItem in refList)
                                    {
                                        if (refItem.RelationType == "createRef" ||
                                        refItem.RelationType == "equalRef")
                                        {
                                            DataExtends.TryRemoveDataRelations(SingleApp.Instance().CurrentWork, refItem.Id, out removedRelations);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var refDataItem in equalRefDataItems)
                        {
                            TryRemoveNode(refDataItem, list, refItems, operate);
                        }
                    }
                }
            }

            // The Slot, ActivityPartition, LegendItem, InstanceValue and Lifeline checks form one
            // else-if chain, so at most one of these extra steps runs before the general removal
            // below.
            if (data.SchemaId.IsGeneralizationFrom("Slot".ToSchemaId()))
            {
                if (ret)
                {
                    IEnumerable<DataItem>? sourceItems = dataItemAccess.GetAssociatedDataItemBySource(data.Id,
                        "SlotRef", "");

                    // The null-conditional Count yields null for a null result, and null > 0 is
                    // false, so a missing result skips the block.
                    if (sourceItems?.Count() > 0)
                    {
                        DataItem? refInstance = null;
                        List<ElementItem>? delNodeEles = null;
                        List<DataRelation>? delRelas = null;
                        DataItem? delInstance = null;
                        List<ElementItem>? delNodesChild = null;
                        List<DataRelation>? delRelasChild = null;
                        // A SlotRef source item is removed only when IsExistRelationType reports
                        // no SlotRef to this slot. Its direct child entities, found by ParentId in
                        // AllDataSource, are removed from the work data and the tree. Only one
                        // level of children is taken, and the out results are discarded.
                        foreach (var refDataItem in sourceItems)
                        {
                            //删除引用树节点
                            if (!refDataItem.IsExistRelationType("SlotRef", data.Id))
                            {
                                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, refDataItem.Id, out refInstance
                                    , out delNodeEles, out delRelas);
                                ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(refDataItem.Id);
                                //移除该Instance及其子节点树节点(DataItem)
                                var instanceSubEntitys = AllDataSource.FindAll(p => p.ParentId == refDataItem.Id);
                                foreach (var subEntity in instanceSubEntitys)
                                {
                                    DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, subEntity.DataId, out delInstance
                                        , out delNodesChild, out delRelasChild);
                                    ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(subEntity.DataId);
                                }
                            }
                        }
                    }

                    // Items that target the slot through SlotRef are removed recursively, like
                    // ordinary dependants.
                    IEnumerable<DataItem>? taggetItems = dataItemAccess.GetAssociatedDataItemByTarget(data.Id,
                       "SlotRef");

                    if (taggetItems?.Count() > 0)
                    {
                        foreach (var refDataItem in taggetItems)
                        {
                            TryRemoveNode(refDataItem, list, refItems, operate);
                        }
                    }
                }
            }
            else if (data.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
            {
                // For each element this partition relates to, the elements nested inside it on its
                // map are gathered. Items that target any of those nested elements are then
                // removed, except other ActivityPartitions.
                List<ElementItem> eles = new List<ElementItem>();
                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, data.Id, out var refs))
                {
                    ElementItem? ele = null;
                    foreach (var item in refs)
                    {
                        // Both lookups must succeed: the related id must resolve to an element,
                        // and that element's owner must resolve to a map set.
                        if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, item.TargetId, out ele)
                            && DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, ele.OwnerId, out var map))
                        {
                            GetMapInnerEles(map, ele, ref eles);
                            foreach (var innerEle in eles)
                            {
                                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, innerEle.Id, out var refsT))
                                {
                                    foreach (var refT in refsT)
                                    {
                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, refT.SourceId, out var refSource) &&
                                            !refSource.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                                        {
                                            TryRemoveNode(refSource, list, refItems, operate);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (data.SchemaId.IsGeneralizationFrom("LegendItem".ToSchemaId()))
            {
                // The legend service removes the legend entry, and the general removal below still
                // runs for the item.
                LegendService.Instance().DeleteLegendItem(data);
            }
            else if (data.SchemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId()))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var parentData)
                    && (parentData.SchemaId.IsGeneralizationFrom("Slot".ToSchemaId()))
                   )
                {
                }
            }
            else if (data.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()) &&
                ExtendMethodService.TryGetDataProperty(data, "represents", out var prop) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, prop.Value, out var represntsItem))
            {
                // The represented item is removed only when it has the same owner as the lifeline
                // and this lifeline is its only remaining referrer. For example, if only lifeline
                // L targets it, the list [L] becomes empty after L is dropped, so flag is set. If
                // lifeline L2 also targets it, [L2] remains and it is kept.
                bool flag = false;
                if (represntsItem.OwnerId == data.OwnerId)
                {
                    if (ret)
                    {
                        List<DataItem>? list1 = dataItemAccess.GetAssociatedDataItemByTarget(represntsItem.Id, "");
                        if(list1?.Count > 0)
                        {
                            list1.RemoveAll(p => p.Id == data.Id);
                            if( list1.Count == 0 )
                            {
                                flag = true;
                            }
                        }
                        else
                        {
                            // A null or empty query result also counts as no other referrer.
                            flag = true;
                        }
                    }
                }

                if(flag)
                {
                    TryRemoveNode(represntsItem, list, refItems, operate);
                }
            }

            // The empty relation type asks for items targeting data through any relation. These
            // are recorded before data and its subtree go, and only when at least one exists.
            IEnumerable<DataItem>? relaItems = null;
            if (ret)
            {
                relaItems = dataItemAccess.GetAssociatedDataItemByTarget(data.Id, "");
            }

            if (relaItems?.Count() > 0)
            {
                refItems.Add(new Tuple<DataItem, List<DataItem>>(data, relaItems.ToList()));
            }

            //删除子节点
            var subEntitys = AllDataSource.FindAll(p => p.ParentId == data.Id);

            // For Stage and Family items the children are removed first, then data is added to
            // list and removed from the work. Children therefore precede their parent in list.
            if (data.GetDataType() is EnumDataType.Stage or EnumDataType.Family)
            {
                foreach (var subEntity in subEntitys)
                {
                    // A child entity that converts to a DataItem is removed through the full
                    // cascade. One that does not is only detached from the tree entities.
                    var childDataItem = subEntity.TransfromDataItem();

                    if (childDataItem != null)
                    {
                        TryRemoveNode(childDataItem, list, refItems, operate);
                    }
                    else
                    {
                        RemoveTreeNode(subEntity.DataId, out var delEntity);
                    }
                }
                list.Add(data);
                DataItem? element = null;
                List<ElementItem>? delNodes = null;
                List<DataRelation>? delRelas = null;
                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out element, out delNodes, out delRelas);
            }
            else if (data.GetDataType() == EnumDataType.Diagram)
            {
                // A diagram's children are not walked. Its open form is closed before its map set
                // is removed.
                list.Add(data);
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(data);
                MapSetModel? xxx = null;
                ElementItem[]? yyy = null;
                DataExtends.TryRemoveMapSet(SingleApp.Instance().CurrentWork, data.Id, out xxx, out yyy, false);
            }
            else if (data.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                foreach (var subEntity in subEntitys)
                {
                    var childDataItem = subEntity.TransfromDataItem();

                    if (childDataItem != null)
                    {
                        TryRemoveNode(childDataItem, list, refItems, operate);
                    }
                    else
                    {
                        RemoveTreeNode(subEntity.DataId, out var delEntity);
                    }
                }
                // Packages also cascade to items linked by source and by target, then are removed
                // as a business model, or as a data item of their owner when made by 新建元素.
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var sourceItems))
                {
                    foreach (var item in sourceItems)
                    {
                        TryRemoveNode(item, list, refItems, operate);
                    }
                }
                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out var targetItems))
                {
                    foreach (var item in targetItems)
                    {
                        TryRemoveNode(item, list, refItems, operate);
                    }
                }
                // The package is added to list only after its children and linked items, so all of
                // them precede it.
                list.Add(data);
                BusinessModel? bsModel = null;
                ElementItem[]? delNode = null;
                DataRelation[]? delRela = null;
                if (!DataExtends.TryRemoveBusinessModel(SingleApp.Instance().CurrentWork, data.Id, out bsModel,
                    out delNode, out delRela))
                {
                    DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out _, out _, out _);
                }
            }
            else
            {
                // This is the general path for all other items. Children are removed first, and
                // data joins list before its linked sources and targets are cascaded.
                foreach (var subEntity in subEntitys)
                {
                    var childDataItem = subEntity.TransfromDataItem();

                    if (childDataItem != null)
                    {
                        TryRemoveNode(childDataItem, list, refItems, operate);
                    }
                    else
                    {
                        RemoveTreeNode(subEntity.DataId, out var delEntity);
                    }
                }
                list.Add(data);
                DataItem? e = null;
                List<ElementItem>? delNodeList = null;
                List<DataRelation>? delRelaList = null;
                DataExtends.TryRemoveDataItem(SingleApp.Instance().CurrentWork, data.Id, out e, out delNodeList
                  , out delRelaList);
                // When removing a data item yields no removed item, the same id is tried as a map
                // set, so ids that name diagrams are still cleaned up.
                if (e == null)
                {
                    MapSetModel? xxx = null;
                    ElementItem[]? yyy = null;
                    DataExtends.TryRemoveMapSet(SingleApp.Instance().CurrentWork
                        , data.Id, out xxx, out yyy, true);
                }

                //清除二进制数据文件
                FileOperationService.Instance().TryRemoveRefFile(FileType.BinaryData, data.Id);

                // Items linked to data as source or target are cascaded after data has been
                // removed from the work.
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var sourceItems))
                {
                    foreach (var item in sourceItems)
                    {
                        TryRemoveNode(item, list, refItems, operate);
                    }
                }
                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, data.Id, out var targetItems))
                {
                    foreach (var item in targetItems)
                    {
                        TryRemoveNode(item, list, refItems, operate);
                    }
                }

                // A Trigger's event item is removed only when the query returns an empty
                // collection. A null result gives null, which is not equal to 0, so the event is
                // kept in that case.
                if (data.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "event", out var eventItemRef)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventItemRef.Value, out var eventItem))
                    {
                        if (ret)
                        {
                            if (dataItemAccess.GetAssociatedDataItemByTarget(eventItem.Id)?.Count() == 0)
                            {
                                TryRemoveNode(eventItem, list, refItems, operate);
                            }
                        }
                    }
                }
                else if (data.SchemaId.IsGeneralizationFrom("Interval".ToSchemaId()))
                {
                    // The min and max properties are handled separately. Each resolves to an item,
                    // GetTimeEvent maps it to a time event, and that event is removed only when it
                    // is non-null and nothing targets it.
                    if (ExtendMethodService.TryGetDataProperty(data, "min", out var eventItemRef)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventItemRef.Value, out var eventItem))
                    {
                        DataItem lastTimeEvent = GetTimeEvent(eventItem);
                        if (ret && lastTimeEvent != null)
                        {
                            if (dataItemAccess.GetAssociatedDataItemByTarget(lastTimeEvent.Id)?.Count() == 0)
                            {
                                TryRemoveNode(lastTimeEvent, list, refItems, operate);
                            }
                        }
                    }
                    if (ExtendMethodService.TryGetDataProperty(data, "max", out var eventItemRefSecond)
                       && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventItemRefSecond.Value, out var eventItemSecond))
                    {
                        DataItem lastTimeEvent = GetTimeEvent(eventItemSecond);

                        if (ret && lastTimeEvent != null)
                        {
                            if (dataItemAccess.GetAssociatedDataItemByTarget(lastTimeEvent.Id)?.Count() == 0)
                            {
                                TryRemoveNode(lastTimeEvent, list, refItems, operate);
                            }
                        }
                    }
                }

                // Any form open for the item is closed once its data and links are gone.
                GlobalInterfaceController.Instance().MainViewOperate.CloseForm(data);
            }
            // This runs for every branch after all cascades. Nested calls have therefore already
            // removed their own tree nodes and refreshed validation before this one.
            ProductTreeServiceProxyer.Instance().RemoveTreeNodeByDataId(data.Id);
            GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(data.Id, DataOperate.Remove);
            return true;
        }

        /// <summary>
        /// Searches the roots of DataSource in order, going depth first through SubNodes, and stops
        /// at the first match. A matching root is returned without being taken out of DataSource. A
        /// matching descendant is removed from its parent's SubNodes. With no match, entity stays
        /// null and the result is false. For example, with roots [A], A having child B and B having
        /// child C, searching for C runs action(A), then action(B), which removes C from B.
        /// </summary>
        protected bool RemoveTreeNode(string dataId, out MTreeNodeEntity entity)
        {
            entity = null;
            // The delegate is declared before it is assigned so that the lambda can call itself
            // recursively.
            Func<MTreeNodeEntity, MTreeNodeEntity> action = null;
            action = (parent) =>
            {
                foreach (var subEntity in parent.SubNodes)
                {
                    if (subEntity.DataId == dataId)
                    {
                        // The return right after the removal ends the foreach, so the modified
                        // SubNodes collection is never enumerated further.
                        parent.SubNodes.Remove(subEntity);
                        return subEntity;
                    }
                    else
                    {
                        var child = action(subEntity);
                        if (child != null)
                        {
                            return child;
                        }
                    }
                }
                return null;
            };
            foreach (var item in DataSource)
            {
                if (item.DataId == dataId)
                {
                    entity = item;
                    return true;
                }
                else
                {
                    var sunEntity = action(item);
                    if (sunEntity != null)
                    {
                        entity = sunEntity;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each root is marked collapsed before CollapseNode is applied to it.
        /// </summary>
        protected void CollapseAll()
        {
            foreach (var item in DataSource)
            {
                item.IsExpanded = false;
                CollapseNode(item);
            }
        }

        /// <summary>
        /// Does nothing when there is no focused node.
        /// </summary>
        protected void CollapseFocuse()
        {
            if (FocusedNodeEntity != null)
            {
                FocusedNodeEntity.IsExpanded = false;
                CollapseNode(FocusedNodeEntity);
            }
        }

        /// <summary>
        /// 获取图中某元素内部的所有元素（按 AttachId 逐层向下），追加到 eles 中
        /// </summary>
        protected void GetMapInnerEles(MapSetModel map, ElementItem ele, ref List<ElementItem> eles)
        {
            // ToList takes a snapshot of each level's attached elements, and each one is added
            // before its own inner elements. For example, if P has Q and R attached and Q has S,
            // the order is Q, S, R.
            foreach (ElementItem inner in map.ElementModels.Values.Where(o => o.AttachId == ele.Id).ToList())
            {
                eles.Add(inner);
                GetMapInnerEles(map, inner, ref eles);
            }
        }
    }
}
