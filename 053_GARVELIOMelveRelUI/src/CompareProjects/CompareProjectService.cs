/*
 * Compares the current project with a baseline project by data item Id. The parameterless
 * CompareProjectsAsync lets the user pick a project file, loads it and passes it to the overload.
 * The overload runs Compare, stops with a message when nothing differs, and otherwise builds flat
 * nodes with GenerateDifferenceNodes and hands them to ShowDifference. Compare and
 * GenerateDifferenceNodes read items through GetDataItems and treat the baseline's project key as
 * the current one, so the two roots count as the same item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CompareProjects;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 工程对比服务：按数据项 Id 对比两个工程（基线工程与当前工程），得出新增、删除、变更的数据项和变更的属性，
/// 生成对比树的数据源。
/// </summary>
public partial class CompareProjectService
{
    private static CompareProjectService instance;

    public static CompareProjectService Instance()
    {
        // The instance is created on the first call and reused on every later call.
        return instance ??= new CompareProjectService();
    }

    /// <summary>
    /// 选择一个工程文件，与当前工程对比
    /// </summary>
    public async Task CompareProjectsAsync()
    {
        string path = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("选择对比工程", "工程文件(*" + Global.Suffix + ")|*" + Global.Suffix);
        // A null or empty path ends the call without any message.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        var baseProject = DataStorageService.Instance().ExtractOnlyProjectInstance(path);
        // A null result means the file could not be read as a project, so the user is told and no
        // comparison runs.
        if (baseProject == null)
        {
            await SysMessageBox.Show("无法打开工程“" + path + "”。", "提示");
            return;
        }
        await CompareProjectsAsync(baseProject, false);
    }

    /// <summary>
    /// 当前工程与 baseProject（isBranch 为 true 时是协同服务器上的分支）对比，并显示对比结果
    /// </summary>
    public async Task CompareProjectsAsync(ProjectInstance baseProject, bool isBranch)
    {
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        // The method returns silently when there is no current work, or when either project has no
        // ProjectService.
        if (current?.ProjectService == null || baseProject?.ProjectService == null)
        {
            return;
        }
        var view = Compare(baseProject, current, out var properties);
        // When all three lists are empty, only a message is shown and no window opens.
        if (view.AddItems.Count + view.DeleteItems.Count + view.ModifyItems.Count == 0)
        {
            await SysMessageBox.Show(isBranch ? "分支与当前工程没有差异。" : "两个工程没有差异。", "提示");
            return;
        }
        var dataSource = GenerateDifferenceNodes(baseProject, current, view);
        ShowDifference(baseProject, view, dataSource, properties);
    }

    /// <summary>
    /// 在对比窗口中显示对比结果（见 CompareProjectService.Viewer.cs）
    /// </summary>
    partial void ShowDifference(ProjectInstance baseProject, DifferenceView view, List<DifferentNodeEntity> dataSource, List<DataDifferenceProperty> properties);

    /// <summary>
    /// 名称属性（NamedElement.name）的固定 Id：名称（DataItem.Value）的变更记在它下面，属性对比表按它显示
    /// </summary>
    internal const string NameProperty = "230275e5-7f36-2ebe-20a2-10747643f786";

    /// <summary>
    /// 对比两个工程的数据项（包、数据项、图）：只在 current 中的为新增，只在 baseProject 中的为删除，两边都有而名称、
    /// 类型、归属、源/目标或属性值不同的为数据变更，图的内容（图元素）不同的为图变更（两者可同时成立）。两个工程的根（工程 Key）视为同一个。
    /// properties 为每个变更数据项的变更属性（基线值、当前值）。
    /// </summary>
    public DifferenceView Compare(ProjectInstance baseProject, ProjectInstance current, out List<DataDifferenceProperty> properties)
    {
        var view = new DifferenceView();
        properties = new List<DataDifferenceProperty>();
        string baseKey = baseProject.ProjectService.Key;
        string currentKey = current.ProjectService.Key;
        // ToDictionary would throw on a duplicate Id, but GetDataItems keeps one item per Id, so
        // each key is unique.
        var baseItems = GetDataItems(baseProject).ToDictionary(o => o.Id);
        var currentItems = GetDataItems(current).ToDictionary(o => o.Id);

        // Each project's own root is excluded because the two roots have different keys; otherwise
        // every comparison would report one root as added and the other as deleted.
        foreach (var item in currentItems.Values.Where(o => o.Id != currentKey && !baseItems.ContainsKey(o.Id)))
        {
            view.AddItems.Add(item);
        }
        foreach (var item in baseItems.Values.Where(o => o.Id != baseKey && !currentItems.ContainsKey(o.Id)))
        {
            view.DeleteItems.Add(item);
        }
        foreach (var item in currentItems.Values.Where(o => o.Id != currentKey))
        {
            // Items found only in the current project were already recorded as additions, so only
            // items present in both projects are checked further.
            if (!baseItems.TryGetValue(item.Id, out var baseItem))
            {
                continue;
            }
            var difference = new DataDifferenceProperty(item.Id);
            // Null and empty count as equal. For example, base null with current "" records
            // nothing, while "A" with "B" records an entry that holds both values.
            void Check(string schemaId, string baseValue, string value)
            {
                if ((baseValue ?? "") != (value ?? ""))
                {
                    difference.Properties.Add(new DifferenceProperty { SchemaId = schemaId, BaseValue = baseValue, Value = value });
                }
            }
            Check(NameProperty, baseItem.Value, item.Value);
            Check(nameof(DataItem.SchemaId), baseItem.SchemaId, item.SchemaId);
            // A baseline item owned by the baseline root gets the current root key as its owner.
            // For example, with base key "B" and current key "C", an owner of "B" is compared as
            // "C", so items directly under the root do not show up as moved.
            Check(nameof(DataItem.OwnerId), baseItem.OwnerId == baseKey ? currentKey : baseItem.OwnerId, item.OwnerId);
            Check(nameof(DataItem.SourceId), baseItem.SourceId, item.SourceId);
            Check(nameof(DataItem.TargetId), baseItem.TargetId, item.TargetId);
            var baseProps = PropertyValues(baseItem);
            var props = PropertyValues(item);
            // The union covers properties present on only one side. The missing side reads as
            // null, so a newly added property with value "x" is recorded as null to "x", while one
            // added with an empty value is not recorded.
            foreach (var schemaId in baseProps.Keys.Union(props.Keys))
            {
                baseProps.TryGetValue(schemaId, out var baseValue);
                props.TryGetValue(schemaId, out var value);
                Check(schemaId, baseValue, value);
            }

            var modify = new ModifyItem { Id = item.Id, BaseItem = baseItem, ModifiedItem = item };
            if (difference.Properties.Count > 0)
            {
                modify.ModifyState = ModifyType.DataModify;
                // The changed schema Ids follow the check order: name, SchemaId, OwnerId,
                // SourceId, TargetId, then the property values.
                modify.DifferenceId = difference.Properties.Select(o => o.SchemaId).ToList();
                properties.Add(difference);
            }
            // The map check runs only when both items are maps, and its flag is ORed in, so one
            // item can carry both DataModify and MapModify.
            if (item is MapSetModel map && baseItem is MapSetModel baseMap && !SameMap(baseMap, map))
            {
                modify.ModifyState |= ModifyType.MapModify;
            }
            // An item whose state is still Normal after both checks is left out of ModifyItems.
            if (modify.ModifyState == ModifyType.Normal)
            {
                continue;
            }
            view.ModifyItems.Add(modify);
        }
        return view;
    }

    /// <summary>
    /// 对比树的平铺数据源：两个工程全部数据项（删除的取自基线工程）各一个节点，节点 Id 即数据项 Id，
    /// Pid 为归属数据项 Id（工程根下的归到当前工程根节点），按差异标出新增、删除、变更。
    /// 根节点为当前工程，其 OwnerId 为工程类型标识。
    /// </summary>
    public List<DifferentNodeEntity> GenerateDifferenceNodes(ProjectInstance baseProject, ProjectInstance current, DifferenceView view)
    {
        string baseKey = baseProject.ProjectService.Key;
        string currentKey = current.ProjectService.Key;
        // The root node has no Pid, so GenerateTreeDataSource treats it as a root.
        var result = new List<DifferentNodeEntity>
        {
            new DifferentNodeEntity
            {
                Id = currentKey, DataId = currentKey, OwnerId = AppConsts.ProjectKind,
                Name = current.ProjectService.ProjectName, DifferentType = DifferentType.Normal
            }
        };
        var added = view.AddItems.Select(o => o.Id).ToHashSet();
        var modified = view.ModifyItems.Select(o => o.Id).ToHashSet();
        // Items owned by the baseline root are re-parented under the current root node, which lets
        // deleted top-level items appear in the tree. An item with both a source and a target set
        // is shown by its relation caption instead of its value.
        DifferentNodeEntity ToNode(DataItem item, DifferentType type) => new DifferentNodeEntity
        {
            Id = item.Id,
            Pid = item.OwnerId == baseKey ? currentKey : item.OwnerId,
            DataId = item.Id,
            OwnerId = item.OwnerId,
            Name = string.IsNullOrEmpty(item.SourceId) || string.IsNullOrEmpty(item.TargetId) ? item.Value : item.GetRelationNodeCaption(),
            KindID = item.SchemaId,
            Index = item.SortIndex,
            State = item.State,
            DifferentType = type
        };
        foreach (var item in GetDataItems(current).Where(o => o.Id != currentKey))
        {
            // Add is checked before Modify. Every other current item is marked Normal.
            result.Add(ToNode(item, added.Contains(item.Id) ? DifferentType.Add
                : modified.Contains(item.Id) ? DifferentType.Modify : DifferentType.Normal));
        }
        // Deleted items are taken from the baseline and appended last. If their owner was also
        // deleted, they hang under that deleted owner's node.
        result.AddRange(view.DeleteItems.Select(o => ToNode(o, DifferentType.Delete)));
        return result;
    }

    /// <summary>
    /// 把平铺的节点按 Pid 挂成树，返回根节点（Pid 不在列表中的节点），同级按 Index 排序。节点原有的子节点清空后重挂。
    /// </summary>
    public List<DifferentNodeEntity> GenerateTreeDataSource(List<DifferentNodeEntity> dataSource)
    {
        // A null list is treated as empty, and null entries are dropped.
        var nodes = (dataSource ?? new List<DifferentNodeEntity>()).Where(o => o != null).ToList();
        nodes.ForEach(o => o.SubNodes.Clear());
        var byId = new Dictionary<string, DifferentNodeEntity>();
        // For duplicate Ids the first node wins, and a null Id is keyed as "".
        nodes.ForEach(o => byId.TryAdd(o.Id ?? "", o));
        var roots = new List<DifferentNodeEntity>();
        // Sorting by Index before attaching leaves each SubNodes list in Index order. OrderBy is
        // stable, so ties keep their list order.
        foreach (var node in nodes.OrderBy(o => o.Index))
        {
            // A node becomes a root when its Pid is null, equals its own Id, or matches no node in
            // the list. This covers, for example, an item whose owner exists in neither project.
            if (node.Pid != null && node.Pid != node.Id && byId.TryGetValue(node.Pid, out var parent))
            {
                parent.SubNodes.Add(node);
            }
            else
            {
                roots.Add(node);
            }
        }
        return roots;
    }

    /// <summary>
    /// 工程的全部数据项：各包本身、包中的数据项和图（同 Id 只取第一个）
    /// </summary>
    private static IEnumerable<DataItem> GetDataItems(ProjectInstance project)
    {
        // Each package is listed before its data models and maps. When an Id repeats, the first
        // occurrence wins, and items with a null Id are skipped.
        return project.ProjectBusiness.Values.Where(o => o != null)
            .SelectMany(o => new DataItem[] { o }.Concat(o.DataModels.Values).Concat(o.MapModels.Values))
            .Where(o => o?.Id != null)
            .GroupBy(o => o.Id).Select(g => g.First());
    }

    private static Dictionary<string, string> PropertyValues(DataItem item)
    {
        var values = new Dictionary<string, string>();
        foreach (var property in item.DataProperties ?? new List<DataProperty>())
        {
            if (property?.SchemaId != null)
            {
                // When a SchemaId repeats, the later property's value overwrites the earlier one.
                // A null property list yields an empty dictionary.
                values[property.SchemaId] = property.Value;
            }
        }
        return values;
    }

    private static bool SameMap(MapSetModel baseMap, MapSetModel map)
    {
        // The element counts must match, so together with the lookup below, every baseline element
        // is matched by a current one.
        if (baseMap.MapSetInfo != map.MapSetInfo || baseMap.ElementModels.Count != map.ElementModels.Count)
        {
            return false;
        }
        foreach (var element in map.ElementModels.Values)
        {
            // Each current element must be found under its Id in the baseline and match it on
            // ElementInfo, OwnerId and BusinessId.
            if (!baseMap.ElementModels.TryGetValue(element.Id, out var baseElement) || baseElement.ElementInfo != element.ElementInfo
                || baseElement.OwnerId != element.OwnerId || baseElement.BusinessId != element.BusinessId)
            {
                return false;
            }
        }
        return true;
    }
}
