/*
 * Works on the shared pending-change set held in the dataView field. That set is split into add,
 * modify and delete buckets for data items, mapset models and relations, each bucket keyed by a
 * string. GetChangedDatas copies out the entries that sit below a given item in the ownership tree
 * into a new PendingDataView. RemoveView takes a view's entries back out of dataView. CoverView
 * rolls a view back locally by reloading modified and deleted entries from service into
 * DataStorageService's ProjectBusiness cache and then updating the product tree. UpdateCacheData
 * copies newer version numbers from service into that same cache for keys with pending adds or
 * modifications.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.CommonService;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.DataService
{
    public partial class CooperatingServiceProxyer
    {
        /// <summary>
        /// Builds a new PendingDataView holding only the pending entries of dataView that lie in
        /// the subtree below dataItem, and leaves dataView itself unchanged. Each selected entry
        /// lands under the same key it had in dataView, and keys with no selected entry are left
        /// out of the result.
        /// </summary>
        private PendingDataView GetChangedDatas(DataItem dataItem)
        {
            // Declared as null first so the lambda can call itself through this variable while
            // walking up the owner chain.
            Func<DataItem, bool> IsIncluded = null;
            IsIncluded = (DataItem data) =>
            {
                // An entry matches when its owner is dataItem. Otherwise, if it has an owner that
                // differs from dataItem's own owner, that owner is looked up in the current work
                // and tested the same way. An empty owner, an owner equal to dataItem's owner, or
                // an owner that cannot be found ends the walk with false. Example: with dataItem A
                // owned by P, an entry owned by B, where B is owned by A, matches after one
                // lookup, while a sibling owned by P does not.
                return data.OwnerId == dataItem.Id ? true :
                (
                    !String.IsNullOrEmpty(data.OwnerId) && data.OwnerId != dataItem.OwnerId ?
                    (
                        SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out DataItem ownerItem) && IsIncluded.Invoke(ownerItem)
                    ) : false
                );
            };
            PendingDataView view = new PendingDataView();

            // Only the project id is copied over; the buckets are filled by the loops below.
            view.ProjectId = dataView.ProjectId;
            // Each add, modify and delete loop follows the same pattern: test the entry with
            // IsIncluded and append it to the list under the same key, creating that list on first
            // use.
            foreach (var addDatas in dataView.AddDataItems)
            {
                foreach (var data in addDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.AddDataItems.ContainsKey(addDatas.Key))
                        {
                            view.AddDataItems[addDatas.Key].Add(data);
                        }
                        else
                        {
                            view.AddDataItems[addDatas.Key] = new List<DataItem>
                            {
                                data
                            };
                        }
                    }
                }
            }
            foreach (var addDatas in dataView.AddMapsetModels)
            {
                foreach (var data in addDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.AddMapsetModels.ContainsKey(addDatas.Key))
                        {
                            view.AddMapsetModels[addDatas.Key].Add(data);
                        }
                        else
                        {
                            view.AddMapsetModels[addDatas.Key] = new List<MapSetModel>
                            {
                                data
                            };
                        }
                    }
                }
            }
            // Added relations are not tested by owner. A relation is taken when its source or
            // target id is found among the data items already selected into view.AddDataItems, so
            // this loop must run after that bucket is filled. Selected mapset models are not
            // consulted for this check.
            foreach (var addDatas in dataView.AddRelations)
            {
                foreach (var data in addDatas.Value)
                {
                    if (view.AddDataItems.IsContain(data.SourceId) || view.AddDataItems.IsContain(data.TargetId))
                    {
                        if (view.AddRelations.ContainsKey(addDatas.Key))
                        {
                            view.AddRelations[addDatas.Key].Add(data);
                        }
                        else
                        {
                            view.AddRelations[addDatas.Key] = new List<DataRelation>
                            {
                                data
                            };
                        }
                    }
                }
            }
            foreach (var modDatas in dataView.ModifyDataItems)
            {
                foreach (var data in modDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.ModifyDataItems.ContainsKey(modDatas.Key))
                        {
                            view.ModifyDataItems[modDatas.Key].Add(data);
                        }
                        else
                        {
                            view.ModifyDataItems[modDatas.Key] = new List<DataItem>
                            {
                                data
                            };
                        }
                    }
                }
            }
            foreach (var modDatas in dataView.ModifyMapsetModels)
            {
                foreach (var data in modDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.ModifyMapsetModels.ContainsKey(modDatas.Key))
                        {
                            view.ModifyMapsetModels[modDatas.Key].Add(data);
                        }
                        else
                        {
                            view.ModifyMapsetModels[modDatas.Key] = new List<MapSetModel>
                            {
                                data
                            };
                        }
                    }
                }
            }
            // Deleted data items and mapset models are filtered by the same owner rule as the adds
            // and modifications.
            foreach (var modDatas in dataView.DeleteDataItems)
            {
                foreach (var data in modDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.DeleteDataItems.ContainsKey(modDatas.Key))
                        {
                            view.DeleteDataItems[modDatas.Key].Add(data);
                        }
                        else
                        {
                            view.DeleteDataItems[modDatas.Key] = new List<DataItem>
                            {
                                data
                            };
                        }
                    }
                }
            }
            foreach (var modDatas in dataView.DeleteMapsetModels)
            {
                foreach (var data in modDatas.Value)
                {
                    if (IsIncluded.Invoke(data))
                    {
                        if (view.DeleteMapsetModels.ContainsKey(modDatas.Key))
                        {
                            view.DeleteMapsetModels[modDatas.Key].Add(data);
                        }
                        else
                        {
                            view.DeleteMapsetModels[modDatas.Key] = new List<MapSetModel>
                            {
                                data
                            };
                        }
                    }
                }
            }
            foreach (var modDatas in dataView.DeleteRelations)
            {
                foreach (var data in modDatas.Value)
                {
                    // Deleted relations follow the same rule, checked against
                    // view.DeleteDataItems, which the loop above has already filled.
                    if (view.DeleteDataItems.IsContain(data.SourceId) || view.DeleteDataItems.IsContain(data.TargetId))
                    {
                        if (view.DeleteRelations.ContainsKey(modDatas.Key))
                        {
                            view.DeleteRelations[modDatas.Key].Add(data);
                        }
                        else
                        {
                            view.DeleteRelations[modDatas.Key] = new List<DataRelation>
                            {
                                data
                            };
                        }
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Takes every entry of view out of the matching bucket family of dataView, so the shared
        /// pending set no longer carries it. Only the items are passed to TryRemove; the view's
        /// keys are not used to pick a list.
        /// </summary>
        private void RemoveView(PendingDataView view)
        {
            foreach (var addList in view.AddDataItems.Values)
            {
                foreach (var item in addList)
                {
                    dataView.AddDataItems.TryRemove(item);
                }
            }
            foreach (var addList in view.AddMapsetModels.Values)
            {
                foreach (var item in addList)
                {
                    dataView.AddMapsetModels.TryRemove(item);
                }
            }
            foreach (var addList in view.AddRelations.Values)
            {
                foreach (var item in addList)
                {
                    dataView.AddRelations.TryRemove(item);
                }
            }
            foreach (var modList in view.ModifyDataItems.Values)
            {
                foreach (var item in modList)
                {
                    dataView.ModifyDataItems.TryRemove(item);
                }
            }
            foreach (var modList in view.ModifyMapsetModels.Values)
            {
                foreach (var item in modList)
                {
                    dataView.ModifyMapsetModels.TryRemove(item);
                }
            }
            foreach (var delList in view.DeleteDataItems.Values)
            {
                foreach (var item in delList)
                {
                    dataView.DeleteDataItems.TryRemove(item);
                }
            }
            foreach (var delList in view.DeleteMapsetModels.Values)
            {
                foreach (var item in delList)
                {
                    dataView.DeleteMapsetModels.TryRemove(item);
                }
            }
            foreach (var delList in view.DeleteRelations.Values)
            {
                foreach (var item in delList)
                {
                    dataView.DeleteRelations.TryRemove(item);
                }
            }
        }

        /// <summary>
        /// Rolls the view's changes back on the local side. Modified and deleted entries are
        /// reloaded from service and written back into the cached ProjectBusiness. The product tree
        /// then drops the nodes of added items, refreshes the names of modified ones and re-adds
        /// deleted ones. Because the method is async void, the caller gets control back at the
        /// first await and can neither wait for the tree updates nor observe exceptions thrown
        /// after that point.
        /// </summary>
        private async void CoverView(PendingDataView view)
        {
            // addList gathers added data items and mapset models, whose tree nodes are removed at
            // the end. modList and delList gather modified and deleted entries, which are renamed
            // and re-added.
            List<DataItem> addList = new List<DataItem>();
            List<DataItem> modList = new List<DataItem>();
            List<DataItem> delList = new List<DataItem>();

            foreach (var addDatas in view.AddDataItems)
            {
                addList.AddRange(addDatas.Value);
            }
            foreach (var addDatas in view.AddMapsetModels)
            {
                addList.AddRange(addDatas.Value);
            }

            // The key of each modified data item is mapped to its owning business model through
            // TryGetPackageOwner. Items under a key without an owner still go into modList, but
            // nothing is reloaded for them.
            foreach (var modDatas in view.ModifyDataItems)
            {
                var itemDic = modDatas;
                modList.AddRange(itemDic.Value);
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(modDatas.Key, out BusinessModel businessModel))
                {
                    // There is one service call per key. The fetched model is searched by item id,
                    // and an item missing from it keeps its local copy.
                    BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, businessModel.Id);
                    if (findModel != null)
                    {
                        foreach (var item in modDatas.Value)
                        {
                            var data = findModel.DataModels.Values.FirstOrDefault(o => o.Id == item.Id);
                            if (data != null)
                            {
                                // Overwrites the locally cached model with the service copy,
                                // discarding the pending modification.
                                DataStorageService.Instance().ProjectInstance.ProjectBusiness[findModel.Id].DataModels[item.Id] = data;
                            }
                        }
                    }
                }
            }
            // Modified mapset models are looked up in MapModels, like the deleted ones below.
            foreach (var modDatas in view.ModifyMapsetModels)
            {
                // Mapset models go into the same modList as data items, so their tree nodes are
                // renamed too.
                modList.AddRange(modDatas.Value);
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(modDatas.Key, out BusinessModel businessModel))
                {
                    BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, businessModel.Id);
                    if (findModel != null)
                    {
                        foreach (var item in modDatas.Value)
                        {
                            var data = findModel.MapModels.Values.FirstOrDefault(o => o.Id == item.Id);
                            if (data != null)
                            {
                                DataStorageService.Instance().ProjectInstance.ProjectBusiness[findModel.Id].MapModels[item.Id] = data;
                            }
                        }
                    }
                }
            }

            // Deleted data items are restored the same way, putting the service copy back into
            // DataModels before their tree nodes are re-added below.
            foreach (var modDatas in view.DeleteDataItems)
            {
                var itemDic = modDatas;
                delList.AddRange(itemDic.Value);
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(modDatas.Key, out BusinessModel businessModel))
                {
                    BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, businessModel.Id);
                    if (findModel != null)
                    {
                        foreach (var item in modDatas.Value)
                        {
                            var data = findModel.DataModels.Values.FirstOrDefault(o => o.Id == item.Id);
                            if (data != null)
                            {
                                DataStorageService.Instance().ProjectInstance.ProjectBusiness[findModel.Id].DataModels[item.Id] = data;
                            }
                        }
                    }
                }
            }
            foreach (var modDatas in view.DeleteMapsetModels)
            {
                delList.AddRange(modDatas.Value);
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(modDatas.Key, out BusinessModel businessModel))
                {
                    BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, businessModel.Id);
                    if (findModel != null)
                    {
                        foreach (var item in modDatas.Value)
                        {
                            var data = findModel.MapModels.Values.FirstOrDefault(o => o.Id == item.Id);
                            if (data != null)
                            {
                                DataStorageService.Instance().ProjectInstance.ProjectBusiness[findModel.Id].MapModels[item.Id] = data;
                            }
                        }
                    }
                }
            }
            // Deleted relations are reloaded into Relations but go into no tree list. Added
            // relations are not touched anywhere in this method.
            foreach (var modDatas in view.DeleteRelations)
            {
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(modDatas.Key, out BusinessModel businessModel))
                {
                    BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, businessModel.Id);
                    if (findModel != null)
                    {
                        foreach (var item in modDatas.Value)
                        {
                            var data = findModel.Relations.Values.FirstOrDefault(o => o.Id == item.Id);
                            if (data != null)
                            {
                                DataStorageService.Instance().ProjectInstance.ProjectBusiness[findModel.Id].Relations[item.Id] = data;
                            }
                        }
                    }
                }
            }

            // The tree updates run only after every reload above has finished. They are given the
            // view's own item objects, not the reloaded copies.
            foreach (var item in addList)
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(item);
            }
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(modList.ToArray());
            ProductTreeServiceProxyer.Instance().AddTreeNodes(delList);
        }

        /// <summary>
        /// Refreshes the version numbers of cached business models for every key that has pending
        /// added or modified data items. Mapset models and deletions are not considered. Here the
        /// key itself is passed to FindBusinessBy as the business id, whereas CoverView first maps
        /// a key through TryGetPackageOwner.
        /// </summary>
        private async Task UpdateCacheData()
        {
            // Keys are gathered without duplicates, so a key that has both adds and modifications
            // is fetched only once. For example, adds under K1 and K2 plus modifications under K2
            // give [K1, K2].
            List<string> ownerIds = new List<string>();
            foreach (var addDatas in dataView.AddDataItems)
            {
                if (!ownerIds.Exists(o => o == addDatas.Key))
                {
                    ownerIds.Add(addDatas.Key);
                }
            }
            foreach (var modDatas in dataView.ModifyDataItems)
            {
                if (!ownerIds.Exists(o => o == modDatas.Key))
                {
                    ownerIds.Add(modDatas.Key);
                }
            }
            foreach (var item in ownerIds)
            {
                // Keys are fetched one after another, each awaited before the next; a null result
                // skips that key.
                BusinessModel findModel = await service.FindBusinessBy(dataView.ProjectId, item);
                if (findModel != null)
                {
                    var exitModel = DataStorageService.Instance().ProjectInstance.ProjectBusiness[item];
                    // Only the version number is copied, and the cached model's data is left as it
                    // is. A null local entry is skipped.
                    if (exitModel != null && exitModel.Version != findModel.Version)
                    {
                        exitModel.Version = findModel.Version;
                    }
                }
            }
        }
    }
}
