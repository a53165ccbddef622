/*
 * Records the app's live edits to data items, diagram sets (MapSetModel) and relations into
 * dataView's pending add, modify and delete collections. DataCollectorBinding subscribes one
 * handler to each SingleApp refresh event, and DataCollectorRelease unsubscribes them all. Each
 * handler returns at once while isContinue is false. Otherwise it merges the new edit with what is
 * already pending: re-adding something queued for delete cancels the delete, editing something
 * queued for add refreshes the add entry, and deleting something queued for add drops it without
 * recording a delete. Deletes and added relations are kept in per-business-id lists.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.CommonService;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using Avalonia.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using MelveRel.DiagramMap.Core;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 云协同管理引擎 上传、下载，不依赖UI关系
    /// </summary>
    public partial class CooperatingServiceProxyer
    {
        #region 实时数据采集
        /// <summary>
        /// 绑定数据采集
        /// </summary>
        private void DataCollectorBinding()
        {
            // Removing each handler before adding it keeps exactly one subscription per event, so
            // calling this binding twice does not record every edit twice.
            SingleApp.RefreshAddDataItemAction -= AddDataItem;
            SingleApp.RefreshAddDataItemAction += AddDataItem;

            SingleApp.RefreshModifyDataItemAction -= ModifyDataItem;
            SingleApp.RefreshModifyDataItemAction += ModifyDataItem;

            SingleApp.RefreshPropertyDataAction -= ModifyProperty;
            SingleApp.RefreshPropertyDataAction += ModifyProperty;

            SingleApp.RefreshRemoveDataItemAction -= DeleteDataItem;
            SingleApp.RefreshRemoveDataItemAction += DeleteDataItem;

            SingleApp.RefreshAddElementAction -= AddElementItem;
            SingleApp.RefreshAddElementAction += AddElementItem;

            SingleApp.RefreshModifyElementAction -= ModifyElementItem;
            SingleApp.RefreshModifyElementAction += ModifyElementItem;

            SingleApp.RefreshRemoveElementAction -= DeleteElementItem;
            SingleApp.RefreshRemoveElementAction += DeleteElementItem;

            SingleApp.RefreshAddRelationAction -= AddDataRelation;
            SingleApp.RefreshAddRelationAction += AddDataRelation;

            SingleApp.RefreshRemoveRelationAction -= DeleteDataRelations;
            SingleApp.RefreshRemoveRelationAction += DeleteDataRelations;

            SingleApp.RefreshDataTransferAction -= DataItemsTransfer;
            SingleApp.RefreshDataTransferAction += DataItemsTransfer;

            SingleApp.RefreshUpdateImageAction -= ImagesUpdate;
            SingleApp.RefreshUpdateImageAction += ImagesUpdate;
        }

        /// <summary>
        /// Undoes every subscription made in DataCollectorBinding, so SingleApp refresh events stop
        /// reaching these handlers.
        /// </summary>
        private void DataCollectorRelease()
        {
            SingleApp.RefreshAddDataItemAction -= AddDataItem;
            SingleApp.RefreshModifyDataItemAction -= ModifyDataItem;
            SingleApp.RefreshPropertyDataAction -= ModifyProperty;
            SingleApp.RefreshRemoveDataItemAction -= DeleteDataItem;
            SingleApp.RefreshAddElementAction -= AddElementItem;
            SingleApp.RefreshModifyElementAction -= ModifyElementItem;
            SingleApp.RefreshRemoveElementAction -= DeleteElementItem;
            SingleApp.RefreshAddRelationAction -= AddDataRelation;
            SingleApp.RefreshRemoveRelationAction -= DeleteDataRelations;
            SingleApp.RefreshDataTransferAction -= DataItemsTransfer;
            SingleApp.RefreshUpdateImageAction -= ImagesUpdate;
        }

        private void AddDataItem(DataItem data)
        {
            //停机禁止去收集数据
            if (!isContinue) return;

            // Diagram sets use their own queues. If the set is pending delete, adding it back only
            // cancels that delete; otherwise it is queued as a new diagram set.
            if (data is MapSetModel mapsetModel)
            {
                //恢复删除的图
                if (dataView.DeleteMapsetModels.IsContain(mapsetModel))
                {
                    dataView.DeleteMapsetModels.TryRemove(mapsetModel);
                    return;
                }
                //恢复删除后直接无操作，先移除删除数据
                dataView.AddMapsetModels.TryAddUpdate(data as MapSetModel);
                return;
            }
            //恢复删除的数据
            if (dataView.DeleteDataItems.IsContain(data.Id))
            {
                // Adding back an item that is still waiting to be deleted only cancels the
                // pending delete, as for diagrams.
                dataView.DeleteDataItems.TryRemove(data);
                return;
            }
            dataView.AddDataItems.TryAddUpdate(data);
            //修改了包内实体，直接修改包活动
            if(CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Package", default(SchemaOrigin)), false, false) &&       
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,data.OwnerId, out DataItem pkg) &&
                DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, pkg.Id, out BusinessModel business))
            {
                // Reached only when the added item's schema generalizes from "Package", its
                // OwnerId resolves to a data item in the current work, and a package owner
                // business is found for that item. That owner is then queued as modified.
                dataView.ModifyDataItems.TryAddUpdate(pkg);
            }
        }

        private void ModifyDataItem(DataItem data)
        {
            //停机禁止去收集数据
            if (!isContinue) return;

            // A diagram set still queued as new has never been persisted, so the edit only
            // refreshes its add entry instead of also queuing a modify.
            if (data is MapSetModel mapsetModel)
            {
                //新图未持久化，直接修改新图就行
                if (dataView.AddMapsetModels.IsContain(mapsetModel))
                {
                    dataView.AddMapsetModels.TryAddUpdate(mapsetModel);
                    return;
                }
                dataView.ModifyMapsetModels.TryAddUpdate(mapsetModel);
                return;
            }
            //新增的DataItem未持久化，直接修改DataItem就行了
            if (dataView.AddDataItems.IsContain(data.Id))
            {
                // The same rule applies to plain items: one pending add entry carries the latest
                // state, and no separate modify is queued.
                dataView.AddDataItems.TryAddUpdate(data);
                return;
            }

            dataView.ModifyDataItems.TryAddUpdate(data);
        }

        /// <summary>
        /// A single property change queues the whole item with the same add-or-modify choice as
        /// ModifyDataItem.
        /// </summary>
        private void ModifyProperty(DataItem data, DataProperty property, string oldValue)
        {
            //停机禁止去收集数据
            if (!isContinue) return;

            if (data is MapSetModel mapsetModel)
            {
                //新图未持久化，直接修改新图就行
                if (dataView.AddMapsetModels.IsContain(mapsetModel))
                {
                    dataView.AddMapsetModels.TryAddUpdate(mapsetModel);
                    return;
                }
                dataView.ModifyMapsetModels.TryAddUpdate(mapsetModel);
                return;
            }
            //新增的DataItem未持久化，直接修改DataItem就行了
            if (dataView.AddDataItems.IsContain(data.Id))
            {
                dataView.AddDataItems.TryAddUpdate(data);
                return;
            }

            dataView.ModifyDataItems.TryAddUpdate(data);
        }

        private void DeleteDataItem(DataItem data, ElementItem[] eles, DataRelation[] rels, BusinessModel business)
        {
            //停机禁止去收集数据
            if (!isContinue) return;
            // The delete lists are keyed by business id, so without a business model the delete is
            // not recorded at all.
            if (business == null) return;

            if (data is MapSetModel mapset)
            {
                //新增的mapset需删除操作,并清空修改操作
                if (dataView.AddMapsetModels.IsContain(mapset))
                {
                    // A diagram set added and then deleted before persisting never reaches
                    // storage, so its add entry and any modify entry are dropped and no delete is
                    // queued.
                    dataView.AddMapsetModels.TryRemove(mapset);
                    dataView.ModifyMapsetModels.TryRemove(mapset);
                    return;
                }
                //修改的mapset需要剔除修改操作
                if (dataView.ModifyMapsetModels.IsContain(mapset))
                {
                    dataView.ModifyMapsetModels.TryRemove(mapset);
                }
                //操作队列中去除老删除操作，便于还原后移动顺序
                if (dataView.DeleteMapsetModels.ContainsKey(business.Id))
                {
                    // RemoveAll followed by Add moves an existing entry to the end of this
                    // business's list, so its position follows the latest delete. Example: with
                    // the list [A, B], deleting A again gives [B, A].
                    dataView.DeleteMapsetModels[business.Id].RemoveAll(o => o.Id == mapset.Id);
                    dataView.DeleteMapsetModels[business.Id].Add(mapset);
                }
                else
                {
                    // The first delete under this business id starts a new list.
                    dataView.DeleteMapsetModels[business.Id] = new List<MapSetModel>() { mapset };
                }
                return;
            }


            //新增的DataItem未持久化，取消修改、删除操作
            if (dataView.AddDataItems.IsContain(data.Id))
            {
                // As with diagram sets, an item added and deleted before persisting is removed
                // from the add and modify queues and gets no delete entry.
                dataView.AddDataItems.TryRemove(data);
                dataView.ModifyDataItems.TryRemove(data);
                return;
            }
            //取消修改操作
            if (dataView.ModifyDataItems.IsContain(data.Id))
            {
                // A pending modify serves no purpose once the item is to be deleted, so it is
                // removed before the delete is queued.
                dataView.ModifyDataItems.TryRemove(data);
            }

            if (dataView.DeleteDataItems.ContainsKey(business.Id))
            {
                // The same move-to-end rule as for diagram sets applies here, keyed by
                // business.Id.
                dataView.DeleteDataItems[business.Id].RemoveAll(o => o.Id == data.Id);
                dataView.DeleteDataItems[business.Id].Add(data);
            }
            else
            {
                dataView.DeleteDataItems[business.Id] = new List<DataItem>() { data };
            }
        }

        /// <summary>
        /// Element edits are recorded at diagram-set level: the owning MapSetModel is queued for
        /// add or modify, not the element itself.
        /// </summary>
        private void AddElementItem(ElementItem ele, MapSetModel mapset)
        {
            //停机禁止去收集数据
            if (!isContinue) return;
            //非常态的图，不管编辑
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(mapset.Id) != default(DataItemState))
            {
                // Any tree node state other than the default leaves this diagram set's element
                // additions unrecorded.
                return;
            }

            if (dataView.AddMapsetModels.IsContain(mapset))
            {
                dataView.AddMapsetModels.TryAddUpdate(mapset);
                return;
            }
            dataView.ModifyMapsetModels.TryAddUpdate(mapset);
        }

        /// <summary>
        /// Follows the same state check and add-or-modify choice as AddElementItem, queuing the
        /// diagram set rather than the changed element.
        /// </summary>
        private void ModifyElementItem(MapSetModel mapset, ElementItem ele, ElementItem oldEle)
        {
            //停机禁止去收集数据
            if (!isContinue) return;
            //非常态的图，不管编辑
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(mapset.Id) != default(DataItemState))
            {
                return;
            }

            if (dataView.AddMapsetModels.IsContain(mapset))
            {
                dataView.AddMapsetModels.TryAddUpdate(mapset);
                return;
            }
            dataView.ModifyMapsetModels.TryAddUpdate(mapset);
        }

        /// <summary>
        /// Element deletes also mark only the diagram set, using the same choice between the add
        /// and modify queues.
        /// </summary>
        private void DeleteElementItem(ElementItem[] eles, MapSetModel mapset)
        {
            //停机禁止去收集数据
            if (!isContinue) return;

            if (dataView.AddMapsetModels.IsContain(mapset))
            {
                dataView.AddMapsetModels.TryAddUpdate(mapset);
                return;
            }
            dataView.ModifyMapsetModels.TryAddUpdate(mapset);
        }

        private void AddDataRelation(DataRelation rel, BusinessModel business)
        {
            //停机禁止去收集数据
            if (!isContinue) return;

            // Re-adding a relation that is pending delete only cancels the delete, so nothing is
            // sent for it.
            if (dataView.DeleteRelations.IsContain(rel))
            {
                dataView.DeleteRelations.TryRemove(rel);
                return;
            }

            if (dataView.AddRelations.ContainsKey(business.Id))
            {
                // Relations are grouped per business id. RemoveAll by Id followed by Add keeps one
                // entry per relation, holding the latest object at the end of the list.
                dataView.AddRelations[business.Id].RemoveAll(o => o.Id == rel.Id);
                dataView.AddRelations[business.Id].Add(rel);
            }
            else
            {
                dataView.AddRelations[business.Id] = new List<DataRelation>() { rel };
            }
        }
        #endregion
    }
}
