using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Serilog;

namespace MelveRel.AppFrame.Core.Extends
{
    /// <summary>
    /// Creating, saving, opening and backing up a project instance, and turning plain data items
    /// into business or map-set models.
    /// </summary>
    public static class ProjectExtends
    {
        /// <summary>
        /// A new empty project; its key is newPrjId, or a new Guid when none is given.
        /// </summary>
        public static ProjectInstance CreateProject(this ICurrentService currentWork, string name, ProjectPerspective perspective, string newPrjId = "")
        {
            var key = string.IsNullOrEmpty(newPrjId) ? Guid.NewGuid().ToString() : newPrjId;
            var instance = new ProjectInstance { Key = key };
            instance.ProjectService = new ProjectServiceNode
            {
                Key = key,
                ProjectName = name,
                ProjectCaption = name,
                ProjectPerspective = perspective,
                SchemaVersion = currentWork?.SchemaMode?.Version,
            };
            // The project's root model element: a business whose Id is the project key, of the
            // Model kind (Package when the data has no Model kind), owned by the project.
            var rootKind = currentWork == null ? "" : "Model".ToSchemaId();
            var root = currentWork?.CreateInstance(string.IsNullOrEmpty(rootKind) ? "Package".ToSchemaId() : rootKind, AppConsts.ProjectKind, key);
            if (root != null)
            {
                root.Value = name;
                instance.ProjectBusiness[key] = root.TransformBusinessModel();
            }
            return instance;
        }

        /// <summary>
        /// Writes the project to prjPath and waits for the write; false when it failed.
        /// </summary>
        public static bool SaveBinProject(ProjectInstance instance, string prjPath)
        {
            if (instance?.ProjectService == null || string.IsNullOrEmpty(prjPath))
            {
                return false;
            }
            try
            {
                var dir = new FileInfo(prjPath).DirectoryName;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                instance.StoreBin(prjPath, true);
                return File.Exists(prjPath);
            }
            catch (Exception ex)
            {
                Log.Error("保存工程异常", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads a project written by SaveBinProject; null when the file is not such a project.
        /// FilePath is the archive the project came from, when there is one.
        /// </summary>
        public static ProjectInstance OpenBinProject(ICurrentService currentWork, string prjPath, string modzipPath)
        {
            try
            {
                var instance = StoreFactory.OpenOrCreateBin("").OpenBin(prjPath);
                if (instance?.ProjectService == null)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(modzipPath))
                {
                    instance.ProjectService.FilePath = modzipPath;
                }
                return instance;
            }
            catch (Exception ex)
            {
                Log.Error("打开工程异常", ex);
                return null;
            }
        }

        /// <summary>
        /// Puts every data item, relation and map whose owner is another business of the project
        /// back into that business.
        /// </summary>
        public static void DataHoming(ProjectInstance instance)
        {
            if (instance?.ProjectBusiness == null)
            {
                return;
            }
            var business = instance.ProjectBusiness;
            foreach (var bm in business.Values.ToList())
            {
                foreach (var item in (bm.DataModels?.Values ?? Enumerable.Empty<DataItem>()).ToList())
                {
                    if (item.OwnerId != bm.Id && item.OwnerId != null && business.TryGetValue(item.OwnerId, out var home) && home != bm)
                    {
                        bm.DataModels.Remove(item.Id);
                        home.SetDataItem(item);
                    }
                }
                foreach (var relation in (bm.Relations?.Values ?? Enumerable.Empty<DataRelation>()).ToList())
                {
                    if (relation.OwnerId != bm.Id && relation.OwnerId != null && business.TryGetValue(relation.OwnerId, out var home) && home != bm)
                    {
                        bm.Relations.Remove(relation.Id);
                        home.SetDataRelation(relation);
                    }
                }
                foreach (var map in (bm.MapModels?.Values ?? Enumerable.Empty<MapSetModel>()).ToList())
                {
                    if (map.OwnerId != bm.Id && map.OwnerId != null && business.TryGetValue(map.OwnerId, out var home) && home != bm)
                    {
                        bm.MapModels.Remove(map.Id);
                        home.SetMapModel(map);
                    }
                }
            }
        }

        /// <summary>
        /// Backs the project up to prjPath on a worker thread; callBack runs when it is done.
        /// </summary>
        public static void Backup(this ProjectInstance instance, string prjPath, Action callBack)
        {
            instance.BackUp(prjPath, callBack);
        }

        /// <summary>
        /// Rebuilds the auxiliary resource list from the resources the project holds, dropping
        /// entries that no longer carry any business model.
        /// </summary>
        public static void ReSetAuxiliaryResources(this ProjectInstance instance)
        {
            if (instance?.AuxiliaryResources == null)
            {
                return;
            }
            foreach (var key in instance.AuxiliaryResources.Keys.ToList())
            {
                var resource = instance.AuxiliaryResources[key];
                if (resource?.BusinessModels == null || resource.BusinessModels.Count == 0)
                {
                    instance.AuxiliaryResources.Remove(key);
                }
            }
        }

        /// <summary>
        /// Removes from the schema cache the elements that the current project (ChangeProject) and its
        /// referenced projects brought in.
        /// </summary>
        public static void ClearExtraElments(this ICurrentService currentWork)
        {
            if (currentWork is CurrentService current && currentWork.ProjectMode?.ReferencedProject != null)
            {
                var businessModels = currentWork.ProjectMode.ReferencedProject
                    .Where(p => p?.ProjectBusiness != null)
                    .SelectMany(p => p.ProjectBusiness.Values)
                    .Concat(currentWork.ProjectMode.ProjectBusiness.Values)
                    .ToList();
                current.RemoveExtraElements(businessModels);
            }
        }

        /// <summary>
        /// A business model carrying the item's fields and properties.
        /// </summary>
        public static BusinessModel TransformBusinessModel(this DataItem dataItem)
        {
            if (dataItem is BusinessModel bm)
            {
                return bm;
            }
            var model = new BusinessModel();
            CopyFields(dataItem, model);
            return model;
        }

        /// <summary>
        /// A detached map-set model carrying the item's fields and its own property objects (and,
        /// for a map set, its elements and marks), built without raising change events; also used
        /// for the old and new states recorded for undo.
        /// </summary>
        public static MapSetModel Transform(this DataItem dataItem)
        {
            IEventService events = EventService.Single();
            bool wasTriggering = events.IsTrigger;
            events.TriggerPause();
            try
            {
                var map = new MapSetModel();
                CopyFields(dataItem, map);
                if (dataItem is MapSetModel source)
                {
                    map.MapSetInfo = source.MapSetInfo;
                    if (source.ElementModels != null)
                    {
                        map.ElementModels = new Dictionary<string, ElementItem>(source.ElementModels);
                    }
                    if (source.Mark != null)
                    {
                        map.Mark = new Dictionary<string, string>(source.Mark);
                    }
                }
                return map;
            }
            finally
            {
                if (wasTriggering)
                {
                    events.TriggerContinue();
                }
            }
        }

        private static void CopyFields(DataItem from, DataItem to)
        {
            to.Id = from.Id;
            to.OwnerId = from.OwnerId;
            to.SchemaId = from.SchemaId;
            to.Version = from.Version;
            to.Value = from.Value;
            to.SortIndex = from.SortIndex;
            to.State = from.State;
            to.SourceId = from.SourceId;
            to.TargetId = from.TargetId;
            to.DataProperties = new List<DataProperty>();
            if (from.DataProperties != null)
            {
                foreach (var p in from.DataProperties)
                {
                    to.DataProperties.Add(new DataProperty()
                    {
                        Id = p.Id,
                        OwnerId = p.OwnerId,
                        SchemaId = p.SchemaId,
                        Version = p.Version,
                        Value = p.Value,
                        SortIndex = p.SortIndex,
                        State = p.State
                    });
                }
            }
        }
    }
}
