/*
 * Merges a batch of pending changes, held in dataView and grouped by business key, into a
 * ProjectInstance, and checks the pending additions for duplicate entries. DataMerge applies
 * additions to businesses that already exist, creates a new business when a batch carries its own
 * package item, and sets aside entries whose key matches neither. It then applies deletions and
 * files the set-aside entries under the package found by TryGetPackageOwner, writing them back
 * into dataView under that package key. Owners that cannot be found are replaced through
 * GetCurrentOwner. DataCheck reads the stored project instance and returns false with a caption
 * list when sibling items repeat a value.
 */
using MelveRel.Collaboration.Model;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService
{
    public partial class CooperatingServiceProxyer
    {
        /// <summary>
        /// Changes both the instance and dataView, so afterwards dataView lists the additions under
        /// the keys where they were actually stored.
        /// </summary>
        private void DataMerge(ref ProjectInstance instance)
        {
            // Holds added data items whose key is neither an existing business nor a package
            // carried in the same batch; they are placed at the end of the method.
            List<DataItem> childItems = new List<DataItem>();

            List<string> removeDatas = new List<string>();
            List<MapSetModel> addMaps = new List<MapSetModel>();
            List<DataRelation> addRelations = new List<DataRelation>();

            // Adds to an existing business, keeping each item's owner only if the instance already
            // holds that owner.
            foreach (var item in dataView.AddDataItems)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data in item.Value)
                    {
                        if (!instance.Transform().TryGetDataItem(data.OwnerId, out var owner))
                        {
                            data.OwnerId = GetCurrentOwner(data.OwnerId, ref instance);
                        }
                        instance.ProjectBusiness[item.Key].DataModels.Add(data.Id, data);
                    }
                }
                else
                {
                    // A batch makes a new package only when one of its items has the batch key as
                    // its own Id; that item becomes the new business.
                    var map = item.Value.Find(o => o.Id == item.Key);
                    if (map != null)
                    {
                        bool isFind = false;
                        if (instance.Transform().TryGetDataItem(map.OwnerId, out var owner))
                        {
                            isFind = true;
                        }
                        if (!isFind)
                        {
                            // The owner is kept when it is itself a package added in this batch,
                            // even if the loop has not created it yet, so nested new packages stay
                            // nested.
                            if (!dataView.AddDataItems.ContainsKey(map.OwnerId) || dataView.AddDataItems[map.OwnerId].Find(a => a.Id == map.OwnerId) == null)
                            {
                                map.OwnerId = GetCurrentOwner(map.OwnerId, ref instance);
                            }
                        }
                        // Must come before the child loop, which adds into
                        // ProjectBusiness[item.Key].
                        instance.ProjectBusiness.Add(item.Key, map.TransformBusinessModel());
                        foreach (var data in item.Value.FindAll(o => o.Id != item.Key))
                        {
                            // A child whose owner is found nowhere, neither in the instance nor
                            // among any added items, is attached straight to the new package; e.g.
                            // a child with an unknown owner "x" gets OwnerId = item.Key.
                            if (!dataView.AddDataItems.ContainsKey(data.OwnerId) && !instance.Transform().TryGetDataItem(data.OwnerId, out owner))
                            {
                                bool isFindDataItem = false;  
                                foreach (var addMap in dataView.AddDataItems)
                                {
                                    foreach (var addData in addMap.Value)
                                    {
                                        if (addData.Id == data.OwnerId)
                                        {
                                            isFindDataItem = true;
                                        }
                                    }
                                }

                                if (!isFindDataItem)
                                {
                                    data.OwnerId = item.Key;
                                }
                            }
                            instance.ProjectBusiness[item.Key].DataModels.Add(data.Id, data);
                        }
                    }
                    else
                    {
                        // No package item and no existing business: defer the whole batch; its key
                        // is dropped from dataView below and the items are filed again further
                        // down.
                        childItems.AddRange(item.Value);
                        removeDatas.Add(item.Key);
                    }
                }
            }

            // Keys are collected and removed after the loop so the dictionary is not changed while
            // it is being enumerated.
            foreach (var item in removeDatas)
            {
                dataView.AddDataItems.Remove(item);
            }
            removeDatas = new List<string>();
            // Map sets follow the same pattern but never create a business; batches with unknown
            // keys go to addMaps.
            foreach (var item in dataView.AddMapsetModels)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data in item.Value)
                    {
                        if (!instance.Transform().TryGetDataItem(data.OwnerId, out var owner))
                        {
                            data.OwnerId = GetCurrentOwner(data.OwnerId, ref instance);
                        }
                        instance.ProjectBusiness[item.Key].MapModels.Add(data.Id, data);
                    }
                }
                else
                {
                    addMaps.AddRange(item.Value);
                    removeDatas.Add(item.Key);
                }
            }
            foreach (var item in removeDatas)
            {
                dataView.AddMapsetModels.Remove(item);
            }

            removeDatas = new List<string>();
            // Relations keep their owners as they are; batches with unknown keys are later
            // attached under the project service key.
            foreach (var item in dataView.AddRelations)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].Relations.Add(data.Id, data);
                    }
                }
                else
                {
                    addRelations.AddRange(item.Value);
                    removeDatas.Add(item.Key);
                }
            }
            foreach (var item in removeDatas)
            {
                dataView.AddRelations.Remove(item);
            }

            // Pending modifications are discarded here without being applied to the instance.
            dataView.ModifyDataItems.Clear();
            dataView.ModifyMapsetModels.Clear();

            List<string> removeDeleteItems = new List<string>();
            foreach (var item in dataView.DeleteDataItems)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    // When the deleted items include a Package-schema item whose Version differs
                    // from the business's current Version (e.g. 3 vs 4), nothing is deleted for
                    // that key and the key is dropped from dataView.
                    var hisPackage = item.Value.Find(a => a.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package")));
                    if (hisPackage != null)
                    {
                        if (hisPackage.Version != instance.ProjectBusiness[item.Key].Version)
                        {
                            removeDeleteItems.Add(item.Key);
                            continue;
                        }
                    }
                    foreach (var dataitem in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].DataModels.Remove(dataitem.Id);
                    }
                }
            }
            foreach (var item in removeDeleteItems)
            {
                dataView.DeleteDataItems.Remove(item);
            }

            // Deletions for keys that are not in ProjectBusiness are ignored.
            foreach (var item in dataView.DeleteMapsetModels)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].MapModels.Remove(data.Id);
                    }
                }
            }

            foreach (var item in dataView.DeleteRelations)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].Relations.Remove(data.Id);
                    }
                }
            }

            // An item keeps its owner when that owner is another deferred item; otherwise the
            // owner is resolved. Items for which no package owner is found are not added anywhere.
            foreach (var item in childItems)
            {
                if (!childItems.Exists(o => o.Id == item.OwnerId))
                {
                    item.OwnerId = GetCurrentOwner(item.OwnerId, ref instance);
                }
                if (instance.Transform().TryGetPackageOwner(item.OwnerId, out var package))
                {
                    if (!dataView.AddDataItems.ContainsKey(package.Id))
                    {
                        dataView.AddDataItems[package.Id] = new List<DataItem>();
                    }
                    dataView.AddDataItems[package.Id].Add(item);

                    // Assumes package.Id is already a key in ProjectBusiness.
                    instance.ProjectBusiness[package.Id].DataModels.Add(item.Id, item);
                }
            }

            foreach (var item in addMaps)
            {
                // Looks in childItems, not in addMaps, so a map set keeps its owner only when that
                // owner is a deferred data item.
                if (!childItems.Exists(o => o.Id == item.OwnerId))
                {
                    item.OwnerId = GetCurrentOwner(item.OwnerId, ref instance);
                }
                if (instance.Transform().TryGetPackageOwner(item.OwnerId, out var package))
                {
                    if (!dataView.AddMapsetModels.ContainsKey(package.Id))
                    {
                        dataView.AddMapsetModels[package.Id] = new List<MapSetModel>();
                    }
                    dataView.AddMapsetModels[package.Id].Add(item);

                    instance.ProjectBusiness[package.Id].MapModels.Add(item.Id, item);
                }
            }
            // All deferred relations go under instance.ProjectService.Key, whose business entry
            // must exist.
            foreach (var item in addRelations)
            {
                if (!dataView.AddRelations.ContainsKey(instance.ProjectService.Key))
                {
                    dataView.AddRelations[instance.ProjectService.Key] = new List<DataRelation>();
                }
                dataView.AddRelations[instance.ProjectService.Key].Add(item);

                instance.ProjectBusiness[instance.ProjectService.Key].Relations.Add(item.Id, item);
            }
        }
        /// <summary>
        /// Returns true when no duplicates are found. It checks the instance held by
        /// DataStorageService, not a passed-in one, and messsage lists the affected items.
        /// </summary>
        private bool DataCheck(out string messsage)
        {
            messsage = string.Empty;
            bool result = false;
            var instance = DataStorageService.Instance().ProjectInstance;
            List<DataItem> hisDatas = new List<DataItem>();
            foreach (var item in dataView.AddDataItems)
            {
                // Flags a business that has two different items with the same non-empty Value,
                // SchemaId and OwnerId, e.g. two "Tank" items under one owner; the business's own
                // item is recorded for the message.
                if (instance.ProjectBusiness.ContainsKey(item.Key) && instance.ProjectBusiness[item.Key].DataModels.Values.ToList().Exists(o => instance.ProjectBusiness[item.Key].DataModels.Values.Any(a =>
                a.Id!=o.Id && a.Value == o.Value && a.SchemaId == o.SchemaId && a.OwnerId == o.OwnerId && !string.IsNullOrEmpty(o.Value))))
                {
                    if (!hisDatas.Exists(o => o.Id == item.Key) &&
                    instance.Transform().TryGetDataItem(item.Key, out var dataItem))
                    {
                        hisDatas.Add(dataItem);
                    }
                    result = true;
                }
                // The package is set only when the batch contains the item for its own key, i.e.
                // the batch adds the package itself.
                string package = string.Empty;
                foreach(var data in item.Value)
                {
                    if(item.Key == data.Id)
                    {
                        package = item.Key;
                    }
                }
                // A newly added package is also checked against its siblings under the same owner
                // in the current work, so a package that repeats an existing sibling is caught and
                // its owner is recorded.
                if (!string.IsNullOrEmpty(package) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,package,out var dataitem))
                {
                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataitem.OwnerId, out var childs))
                    {
                        if (childs.Exists(o => childs.Exists(a => a.Id != o.Id && a.Value == o.Value && a.SchemaId == o.SchemaId && a.OwnerId == o.OwnerId && !string.IsNullOrEmpty(o.Value))))
                        {
                            if (!hisDatas.Exists(o => o.Id == dataitem.OwnerId) &&
                            instance.Transform().TryGetDataItem(dataitem.OwnerId, out var dataItem))
                            {
                                hisDatas.Add(dataItem);
                            }
                            result = true;
                        }
                    }
                }
            }
            // Map sets use the same duplicate test; a newly added package is not checked here.
            foreach (var item in dataView.AddMapsetModels)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key) && instance.ProjectBusiness[item.Key].MapModels.Values.ToList().Exists(o => instance.ProjectBusiness[item.Key].MapModels.Values.ToList().Exists(a =>
                a.Id != o.Id && a.Value == o.Value && a.SchemaId == o.SchemaId && a.OwnerId == o.OwnerId && !string.IsNullOrEmpty(o.Value))))
                {
                    if (!hisDatas.Exists(o => o.Id == item.Key) &&
                    instance.Transform().TryGetDataItem(item.Key, out var dataItem))
                    {
                        hisDatas.Add(dataItem);
                    }
                    result = true;
                }
            }
            // Captions are joined with 、 inside 【】, e.g. "【P1、P2】". The result can fail with an
            // empty message when no flagged item could be looked up.
            if (hisDatas.Count > 0)
            {
                messsage = "【" + string.Join("、", hisDatas.Select(o => o.GetCaptionOfNode())) + "】";
            }
            // Inverted, so true means the check passed.
            return !result;
        }
    }
}
