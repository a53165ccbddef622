/*
 * Records pending edits to a project in the shared dataView, whose dictionaries map a business or
 * package id to lists of added, modified or deleted data items, mapsets and relations, and
 * converts that view to and from a flat serializable form for an XML cache file. The recording
 * methods return early once isContinue is false, so nothing is queued after the proxy has stopped.
 * GetOpenedBusinesses combines the project's business keys with these pending lists.
 * SerializableView and DeserializeView are inverses except that empty lists do not survive the
 * round trip, and ReadCachefile chains the XML read with DeserializeView.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.CommonService;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService
{
    public partial class CooperatingServiceProxyer
    {
        /// <summary>
        /// Marks relations as deleted under business.Id. A relation still pending as an add is
        /// taken out of the add list and not queued for deletion. A null business makes the call a
        /// no-op.
        /// </summary>
        private void DeleteDataRelations(DataRelation[] rels, BusinessModel business)
        {
            // Same guard as the other recording methods: after the proxy stops, further changes
            // are dropped.
            if (!isContinue)
            {
                //已经退出
                return;
            }
            if (business == null)
            {
                return;
            }
            foreach (var rel in rels)
            {
                // IsContain and TryRemove are extensions over the whole AddRelations dictionary,
                // so the relation is looked up across every business's add list, not only under
                // business.Id.
                if (dataView.AddRelations.IsContain(rel))//新的关系
                {
                    dataView.AddRelations.TryRemove(rel);//若为新建的关系，则直接删除
                }
                else
                {
                    if (dataView.DeleteRelations.ContainsKey(business.Id))
                    {
                        // Removing by Id before adding keeps at most one entry per relation Id in
                        // the delete list, with the newest object winning. For example, deleting
                        // relation R1 twice leaves a single R1.
                        dataView.DeleteRelations[business.Id].RemoveAll(o => o.Id == rel.Id);
                        dataView.DeleteRelations[business.Id].Add(rel);
                    }
                    else
                    {
                        dataView.DeleteRelations[business.Id] = new List<DataRelation> { rel };
                    }
                }
            }
        }
        /// <summary>
        /// Moves content from oldPkg to newPkg by queuing the same items, mapsets and relations as
        /// deletes under oldPkg.Id and as adds under newPkg.Id. No duplicate check is made, so
        /// calling it twice with the same arrays queues everything twice on both sides.
        /// </summary>
        private void DataItemsTransfer(DataItem[] datas, MapSetModel[] mapsets, DataRelation[] rels, BusinessModel newPkg, BusinessModel oldPkg)
        {
            if (!isContinue)
            {
                //已经退出
                return;
            }
            if (newPkg == null)
            {
                return;
            }
            // All three delete lists and all three add lists for the two ids are created up front,
            // even when the matching array is null. The keys therefore exist afterwards with
            // possibly empty lists.
            if (!dataView.DeleteDataItems.ContainsKey(oldPkg.Id))
            {
                dataView.DeleteDataItems[oldPkg.Id] = new List<DataItem>();
            }
            if (!dataView.DeleteMapsetModels.ContainsKey(oldPkg.Id))
            {
                dataView.DeleteMapsetModels[oldPkg.Id] = new List<MapSetModel>();
            }
            if (!dataView.DeleteRelations.ContainsKey(oldPkg.Id))
            {
                dataView.DeleteRelations[oldPkg.Id] = new List<DataRelation>();
            }
            // A null array skips only its own category; the other arrays are still recorded.
            if (datas != null)
            {
                dataView.DeleteDataItems[oldPkg.Id].AddRange(datas);
            }
            if (mapsets != null)
            {
                dataView.DeleteMapsetModels[oldPkg.Id].AddRange(mapsets);
            }
            if (rels != null)
            {
                dataView.DeleteRelations[oldPkg.Id].AddRange(rels);
            }
            if (!dataView.AddDataItems.ContainsKey(newPkg.Id))
            {
                dataView.AddDataItems[newPkg.Id] = new List<DataItem>();
            }
            if (!dataView.AddMapsetModels.ContainsKey(newPkg.Id))
            {
                dataView.AddMapsetModels[newPkg.Id] = new List<MapSetModel>();
            }
            if (!dataView.AddRelations.ContainsKey(newPkg.Id))
            {
                dataView.AddRelations[newPkg.Id] = new List<DataRelation>();
            }
            if (datas != null)
            {
                dataView.AddDataItems[newPkg.Id].AddRange(datas);
            }
            if (mapsets != null)
            {
                dataView.AddMapsetModels[newPkg.Id].AddRange(mapsets);
            }
            if (rels != null)
            {
                dataView.AddRelations[newPkg.Id].AddRange(rels);
            }
        }
        /// <summary>
        /// Stores the new image bytes for id in ModifyProjectImages, overwriting any earlier
        /// pending image for that id.
        /// </summary>
        private void ImagesUpdate(string id, byte[] imgBytes, byte[] oldImgBytes)
        {
            if (!isContinue)
            {
                //已经退出
                return;
            }
            // A null image is recorded as a zero-length array rather than left out, so the id
            // still appears as modified.
            if (imgBytes == null)
            {
                dataView.ModifyProjectImages[id] = new byte[0];
                return;
            }
            try
            {
                dataView.ModifyProjectImages[id] = imgBytes;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true as soon as schemaId generalizes from any schema in productEditRange. An
        /// empty range gives false.
        /// </summary>
        private bool IsInScope(string schemaId)
        {
            foreach (var schema in productEditRange)
            {
                if (CustomizationExtend.IsGeneralizationFrom(schemaId, schema, false, false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every pending added and then modified mapset only to pace the work. After every 51
        /// mapsets it pauses one second and asks SingleApp to release memory.
        /// </summary>
        private void UpdateImages()
        {
            // The counter is shared by both loops, so the count carries over from added to
            // modified mapsets instead of restarting.
            int index = 0;
            foreach (var maps in dataView.AddMapsetModels.Values)
            {
                foreach (var map in maps)
                {
                    index++;
                    // The check runs after the increment, so the pause happens when index reaches
                    // 51 and the counter then restarts at 0. For example, 120 mapsets in total
                    // trigger pauses at the 51st and 102nd, which adds two seconds.
                    if (index > 50)
                    {
                        index = 0;
                        Thread.Sleep(1000);
                        SingleApp.ReleaseMemory();
                    }
                }
            }
            foreach (var maps in dataView.ModifyMapsetModels.Values)
            {
                foreach (var map in maps)
                {
                    index++;
                    if (index > 50)
                    {
                        index = 0;
                        Thread.Sleep(1000);
                        SingleApp.ReleaseMemory();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the business ids to treat as already opened. It starts from the project's loaded
        /// businesses and corrects them with pending changes in which a package's own item, an item
        /// whose Id equals the dictionary key, is listed. A null dataView leaves the project keys
        /// unchanged.
        /// </summary>
        private List<string> GetOpenedBusinesses(ProjectInstance prjInstance, bool excludeModify = false)
        {
            // ToList makes a separate list, so the removals and additions below do not change
            // prjInstance.ProjectBusiness.
            var ids = prjInstance.ProjectBusiness.Keys.ToList();
            if (dataView != null)
            {
                // A package whose own item is pending as an add was created locally, so it is
                // dropped from the result.
                foreach (var item in dataView.AddDataItems)
                {
                    if (item.Value.Exists(o => o.Id == item.Key))//新建包裹
                    {
                        if (ids.Contains(item.Key))
                        {
                            ids.Remove(item.Key);
                        }
                    }
                }
                // A package whose own item is pending as a delete is added back if missing, so a
                // deleted package still counts as opened.
                foreach (var item in dataView.DeleteDataItems)
                {
                    if (item.Value.Exists(o => o.Id == item.Key))//删除包裹
                    {
                        if (!ids.Contains(item.Key))
                        {
                            ids.Add(item.Key);
                        }
                    }
                }
                // This step runs last, so with excludeModify a package that is both deleted and
                // modified is removed again.
                if (excludeModify)
                {
                    foreach (var item in dataView.ModifyDataItems)
                    {
                        if (item.Value.Exists(o => o.Id == item.Key))//修改包裹
                        {
                            if (ids.Contains(item.Key))
                            {
                                ids.Remove(item.Key);
                            }
                        }
                    }
                }
            }
            return ids;
        }


        /// <summary>
        /// A null result from the XML reader becomes an empty PendingDataView through
        /// DeserializeView, not null.
        /// </summary>
        private PendingDataView ReadCachefile(string path)
        {
            var view = XmlService.Instance().DeserializeFromXml<SerializablePendingDataView>(path);
            return DeserializeView(view);
        }
        /// <summary>
        /// Flattens the view into SerializablePackage entries, one per pair of key and DataState.
        /// For example, added items, mapsets and relations under key P1 all go into a single P1
        /// "Add" package.
        /// </summary>
        private SerializablePendingDataView SerializableView(PendingDataView view)
        {
            var newView = new SerializablePendingDataView();
            newView.ProjectKey = view.ProjectId;
            foreach (var item in view.AddDataItems)
            {
                // Exists followed by Find guarantees pkg is never null, because the package is
                // created first when it is missing.
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Add"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Add" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Add");
                item.Value.ForEach(o => pkg.DataItems.Add(o.TransformSerializable()));
            }
            foreach (var item in view.AddMapsetModels)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Add"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Add" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Add");
                item.Value.ForEach(o => pkg.Mapsets.Add(o.TransformSerializable()));
            }
            foreach (var item in view.AddRelations)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Add"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Add" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Add");
                item.Value.ForEach(o => pkg.Relations.Add(o.TransformSerializable()));
            }
            // Modify packages carry only data items and mapsets; this method writes no relations
            // into them.
            foreach (var item in view.ModifyDataItems)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Modify"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Modify" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Modify");
                item.Value.ForEach(o => pkg.DataItems.Add(o.TransformSerializable()));
            }
            foreach (var item in view.ModifyMapsetModels)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Modify"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Modify" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Modify");
                item.Value.ForEach(o => pkg.Mapsets.Add(o.TransformSerializable()));
            }
            // Every delete category uses the state text "Delete", which DeserializeView reads
            // through its final else branch.
            foreach (var item in view.DeleteDataItems)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Delete"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Delete" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Delete");
                item.Value.ForEach(o => pkg.DataItems.Add(o.TransformSerializable()));
            }
            foreach (var item in view.DeleteMapsetModels)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Delete"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Delete" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Delete");
                item.Value.ForEach(o => pkg.Mapsets.Add(o.TransformSerializable()));
            }
            foreach (var item in view.DeleteRelations)
            {
                if (!newView.Packages.Exists(o => o.Key == item.Key && o.DataState == "Delete"))
                {
                    newView.Packages.Add(new SerializablePackage { Key = item.Key, DataState = "Delete" });

                }
                var pkg = newView.Packages.Find(o => o.Key == item.Key && o.DataState == "Delete");
                item.Value.ForEach(o => pkg.Relations.Add(o.TransformSerializable()));
            }
            return newView;
        }

        /// <summary>
        /// Rebuilds the view from flat packages. Dictionary entries are created only when a package
        /// holds at least one element of that kind, so a key whose list was empty when saved does
        /// not come back.
        /// </summary>
        private PendingDataView DeserializeView(SerializablePendingDataView view)
        {
            var newView = new PendingDataView();
            // A null input yields an empty view with no ProjectId, not null.
            if (view == null)
            {
                return newView;
            }
            newView.ProjectId = view.ProjectKey;
            foreach (var pkg in view.Packages)
            {
                // Only the exact strings "Add" and "Modify" are matched. Any other DataState,
                // including null, is loaded as a delete.
                if (pkg.DataState == "Add")
                {
                    foreach (var item in pkg.DataItems)
                    {
                        // Several packages with the same key and state would be merged into one
                        // list here, in file order.
                        if (!newView.AddDataItems.ContainsKey(pkg.Key))
                        {
                            newView.AddDataItems[pkg.Key] = new List<DataItem>();
                        }
                        newView.AddDataItems[pkg.Key].Add(item.Transform());
                    }
                    foreach (var item in pkg.Relations)
                    {
                        if (!newView.AddRelations.ContainsKey(pkg.Key))
                        {
                            newView.AddRelations[pkg.Key] = new List<DataRelation>();
                        }
                        newView.AddRelations[pkg.Key].Add(item.TransformRelation());
                    }
                    foreach (var item in pkg.Mapsets)
                    {
                        if (!newView.AddMapsetModels.ContainsKey(pkg.Key))
                        {
                            newView.AddMapsetModels[pkg.Key] = new List<MapSetModel>();
                        }
                        newView.AddMapsetModels[pkg.Key].Add(item.Transform());
                    }
                }
                else if (pkg.DataState == "Modify")
                {
                    foreach (var item in pkg.DataItems)
                    {
                        if (!newView.ModifyDataItems.ContainsKey(pkg.Key))
                        {
                            newView.ModifyDataItems[pkg.Key] = new List<DataItem>();
                        }
                        newView.ModifyDataItems[pkg.Key].Add(item.Transform());
                    }
                    foreach (var item in pkg.Mapsets)
                    {
                        if (!newView.ModifyMapsetModels.ContainsKey(pkg.Key))
                        {
                            newView.ModifyMapsetModels[pkg.Key] = new List<MapSetModel>();
                        }
                        newView.ModifyMapsetModels[pkg.Key].Add(item.Transform());
                    }
                }
                else
                {
                    // Delete packages restore all three kinds: data items, relations and mapsets.
                    foreach (var item in pkg.DataItems)
                    {
                        if (!newView.DeleteDataItems.ContainsKey(pkg.Key))
                        {
                            newView.DeleteDataItems[pkg.Key] = new List<DataItem>();
                        }
                        newView.DeleteDataItems[pkg.Key].Add(item.Transform());
                    }
                    foreach (var item in pkg.Relations)
                    {
                        if (!newView.DeleteRelations.ContainsKey(pkg.Key))
                        {
                            newView.DeleteRelations[pkg.Key] = new List<DataRelation>();
                        }
                        newView.DeleteRelations[pkg.Key].Add(item.TransformRelation());
                    }
                    foreach (var item in pkg.Mapsets)
                    {
                        if (!newView.DeleteMapsetModels.ContainsKey(pkg.Key))
                        {
                            newView.DeleteMapsetModels[pkg.Key] = new List<MapSetModel>();
                        }
                        newView.DeleteMapsetModels[pkg.Key].Add(item.Transform());
                    }

                }
            }
            return newView;
        }


    }
}
