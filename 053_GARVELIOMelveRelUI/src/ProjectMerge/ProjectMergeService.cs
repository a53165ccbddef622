/*
 * Imports the packages, items, relations and diagrams of a project file into the open project, and
 * removes a referenced project's entries from it. The import reads a temporary copy of the file,
 * builds an old-to-new id map and rewrites every id and id reference through Renew. It then either
 * adds each package whole or merges its contents into the existing package with the same id.
 * RemoveRefProject counts what it removes from three lists and deletes the unpacked copy of each
 * non-preset reference file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using Serilog;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 工程合并服务：把另一个工程（模板）的数据导入当前工程，移除被引用的工程
/// </summary>
public class ProjectMergeService
{
    private static ProjectMergeService instance;

    public static ProjectMergeService Instance()
    {
        return instance ??= new ProjectMergeService();
    }

    /// <summary>
    /// 把工程文件（.garvelio/.modzip）中的包、数据项、关系和图导入当前工程。
    /// 原工程根下的内容挂到 projectKey 下；isNewId 为 true 时所有 Id 换成新的 Guid（同一模板可多次导入而不冲突），
    /// 归属、源/目标、属性值和图元素里引用的旧 Id 随之换成新 Id；isReferred 为 true 时导入的数据项标为被引用状态。
    /// 返回导入的工程，打不开时返回 null。
    /// </summary>
    public ProjectInstance ImportProjectWithNewIds(string filePath, string projectKey, bool isNewId, bool isReferred)
    {
        var current = SingleApp.Instance().CurrentWork;
        if (current?.ProjectMode == null || string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return null;
        }
        // The import reads its own copy of the file: for the file of an open project ExtractOnlyProjectInstance
        // hands back that project's own instance (which the import renews and moves) and unpacks into its folder.
        string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(filePath));
        File.Copy(filePath, copy);
        ProjectInstance source = DataStorageService.Instance().ExtractOnlyProjectInstance(copy);
        File.Delete(copy);
        if (source?.ProjectService == null)
        {
            Log.Warning("导入工程失败：{Path}", filePath);
            return null;
        }

        string sourceKey = source.ProjectService.Key;
        var idMap = new Dictionary<string, string>();
        // With isNewId set, every package, item, relation and diagram id gets a new Guid. NewId
        // skips empty ids and ids already mapped, so an id met twice still maps to a single new
        // value.
        if (isNewId)
        {
            foreach (var business in source.ProjectBusiness.Values)
            {
                NewId(idMap, business.Id);
                foreach (var id in business.DataModels.Keys.Concat(business.Relations.Keys).Concat(business.MapModels.Keys))
                {
                    NewId(idMap, id);
                }
            }
        }
        // The source root always maps to projectKey, replacing any Guid given to it above, so
        // anything owned by the old root ends up under projectKey even when isNewId is false.
        idMap[sourceKey] = projectKey;

        foreach (var business in source.ProjectBusiness.Values.ToList())
        {
            Renew(business, idMap, isReferred);
            // The root item is filtered out by its old id before renewal changes the ids, so the
            // source root is never imported.
            var items = business.DataModels.Values.Where(o => o.Id != sourceKey).ToList();
            var relations = business.Relations.Values.ToList();
            var maps = business.MapModels.Values.ToList();
            items.ForEach(o => Renew(o, idMap, isReferred));
            relations.ForEach(o => Renew(o, idMap, isReferred));
            maps.ForEach(o => Renew(o, idMap, isReferred));

            // The lookup uses the renewed package id, so a package whose id was the source root
            // key now carries projectKey and can match the current root package.
            if (!current.ProjectMode.ProjectBusiness.TryGetValue(business.Id, out var target))
            {
                // 新包：整体加入当前工程
                business.DataModels = items.ToDictionary(o => o.Id);
                // The relation and diagram dictionaries, like DataModels above, are rebuilt
                // because their keys are still the old ids.
                business.Relations = relations.ToDictionary(o => o.Id);
                business.MapModels = maps.ToDictionary(o => o.Id);
                current.AddNew(business);
                continue;
            }
            // 当前工程已有同 Id 的包（如工程根包）：逐项并入
            items.ForEach(o => target.DataModels[o.Id] = o);
            relations.ForEach(o => target.Relations[o.Id] = o);
            maps.ForEach(o => target.MapModels[o.Id] = o);
        }
        return source;
    }

    /// <summary>
    /// 移除当前工程对工程 projectKey 的引用（被引用工程、附属资源和引用文件记录）；
    /// 当前工程没有这项引用时返回 false。
    /// </summary>
    public bool RemoveRefProject(string projectKey)
    {
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (current?.ProjectService == null || string.IsNullOrEmpty(projectKey))
        {
            return false;
        }
        // Three lists contribute to the count: referenced projects matched by root key, the
        // auxiliary resource entry, and each refer file. Any hit makes the result true.
        int removed = current.ReferencedProject.RemoveAll(o => o?.ProjectService?.Key == projectKey);
        if (current.AuxiliaryResources.Remove(projectKey))
        {
            removed++;
        }
        // FindAll returns a separate list, so removing from ReferFiles inside the loop does not
        // disturb the iteration; a null ReferFiles counts as none.
        var files = current.ProjectService.ReferFiles?.FindAll(o => o.Key == projectKey) ?? new List<ReferenceFile>();
        foreach (var file in files)
        {
            current.ProjectService.ReferFiles.Remove(file);
            // 非预定义的引用工程在解压目录的 Reference 下有一份副本，随引用一起删除
            string unzipPath = FileOperationService.Instance().UnzipPath;
            if (!file.IsPreset && !string.IsNullOrEmpty(unzipPath) && !string.IsNullOrEmpty(file.FullPath))
            {
                string copy = Path.Combine(unzipPath, "Reference", Path.GetFileNameWithoutExtension(file.FullPath) + Global.Suffix);
                if (File.Exists(copy))
                {
                    File.Delete(copy);
                }
            }
            removed++;
        }
        return removed > 0;
    }

    private static void NewId(Dictionary<string, string> idMap, string id)
    {
        if (!string.IsNullOrEmpty(id) && !idMap.ContainsKey(id))
        {
            idMap[id] = Guid.NewGuid().ToString();
        }
    }

    private static string Map(Dictionary<string, string> idMap, string id)
    {
        // Null and any id not in the map pass through unchanged.
        return id != null && idMap.TryGetValue(id, out var newId) ? newId : id;
    }

    private static void Renew(DataProperty data, Dictionary<string, string> idMap, bool isReferred)
    {
        data.Id = Map(idMap, data.Id);
        data.OwnerId = Map(idMap, data.OwnerId);
        if (data is DataRelation relation)
        {
            relation.SourceId = Map(idMap, relation.SourceId);
            relation.TargetId = Map(idMap, relation.TargetId);
        }
        if (data is not DataItem item)
        {
            return;
        }
        item.SourceId = Map(idMap, item.SourceId);
        item.TargetId = Map(idMap, item.TargetId);
        if (isReferred)
        {
            // The referenced flag is ORed in, and other state bits are left as they are.
            item.State |= (int)DataItemState.Referenced;
        }
        foreach (var property in item.DataProperties ?? new List<DataProperty>())
        {
            property.OwnerId = Map(idMap, property.OwnerId);
            // 属性值为单个 Id 或以 ; 分隔的多个 Id 时，换成新 Id
            if (!string.IsNullOrEmpty(property.Value))
            {
                // Each ';' part is mapped on its own: with a→A and b→B, "a;b;x" becomes "A;B;x".
                // Empty parts stay empty, because empty ids are never added to the map.
                property.Value = string.Join(";", property.Value.Split(';').Select(o => Map(idMap, o)));
            }
        }
        if (item is MapSetModel map && map.ElementModels != null)
        {
            var elements = map.ElementModels.Values.ToList();
            foreach (var element in elements)
            {
                // Element ids change only if they appear in the map, while the owner, attachment,
                // dependency and business references follow their renewed targets.
                element.Id = Map(idMap, element.Id);
                element.OwnerId = Map(idMap, element.OwnerId);
                element.AttachId = Map(idMap, element.AttachId);
                element.DependId = Map(idMap, element.DependId);
                element.BusinessId = Map(idMap, element.BusinessId);
            }
            // The elements are re-keyed by their new ids, and any element left without an id is
            // dropped.
            map.ElementModels = elements.Where(o => o.Id != null).ToDictionary(o => o.Id);
        }
    }
}
