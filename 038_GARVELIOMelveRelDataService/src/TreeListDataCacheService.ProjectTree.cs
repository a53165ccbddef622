/*
 * Attaches a referenced project under a tree root. Both public entry points choose a node state
 * and call AddProjectTree. That method builds the project's nodes with BuildTree, hangs the
 * project node under root and appends it to allNodes and profileNodes. It then stores the nodes
 * and the project node in resourceTrees and resourceRoots under the project key, replacing any
 * earlier entries for that key.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataService;

public partial class TreeListDataCacheService
{
    /// <summary>
    /// 在模型树上挂出使用的本地工程：工程节点（Tag 为 Root）挂在 root 下、放入 allNodes，工程的全部数据节点放入 profileNodes。
    /// 预定义位置的工程（定型化包、模型库）节点状态为 1（Internal），其它引用工程为 Referenced；两者都加粗显示。
    /// 结构树（treeKey 为 Structure）只挂结构元素。xmlPath 为该工程保存的节点名称文件，节点名称取自数据项本身，不读取它。
    /// </summary>
    public void AddLocalProjectTree(ProjectInstance project, MTreeNodeEntity root, List<MTreeNodeEntity> allNodes,
        List<MTreeNodeEntity> profileNodes, bool isPreset, string xmlPath, string treeKey)
    {
        // isPreset true gives Internal and false gives Referenced; xmlPath is not read here.
        var state = isPreset ? DataItemState.Internal : DataItemState.Referenced;
        AddProjectTree(project, root, allNodes, profileNodes, state, treeKey);
    }

    /// <summary>
    /// 在模型树上挂出团队（协同）工程：与 AddLocalProjectTree 相同，节点状态为 Referenced；
    /// 它引用的预置定型化包（CollectUsedProjects 所挂）的节点也放入 profileNodes，供选择框取名。
    /// </summary>
    public void AddTeamProjectTree(ProjectInstance project, MTreeNodeEntity root, List<MTreeNodeEntity> allNodes,
        List<MTreeNodeEntity> profileNodes)
    {
        AddProjectTree(project, root, allNodes, profileNodes, DataItemState.Referenced, "Central");
        // The cached lists of preset ReferFiles are looked up by key through GetResourceTreeBy; a
        // project without ReferFiles adds nothing.
        profileNodes.AddRange((project?.ProjectService?.ReferFiles ?? new()).FindAll(o => o.IsPreset).SelectMany(o => GetResourceTreeBy(o.Key)));
    }

    private void AddProjectTree(ProjectInstance project, MTreeNodeEntity root, List<MTreeNodeEntity> allNodes,
        List<MTreeNodeEntity> profileNodes, DataItemState state, string treeKey)
    {
        if (project?.ProjectService == null || root == null)
        {
            return;
        }
        // Cast to a delegate so that the lambda below can replace it for the Structure tree.
        var filter = (System.Func<DataItem, bool>)IsTreeItem;
        if (treeKey == "Structure")
        {
            // The structure schema id set is built on each call; every other tree key keeps the
            // plain IsTreeItem filter.
            var structureSchemaIds = structureMetaClasses.Select(o => o.ToSchemaId()).ToHashSet();
            filter = o => IsTreeItem(o) && structureSchemaIds.Contains(o.SchemaId);
        }
        var projectNode = BuildTree(project, filter, state, out var nodes);
        // Pid and ParentId both point at root, so either parent field leads to it.
        projectNode.Pid = root.Id;
        projectNode.ParentId = root.Id;
        projectNode.OwnerId = project.ProjectService.Key;
        projectNode.State = (int)state;
        // The |= keeps existing style bits, and TempStyle is copied after bold is added so the two
        // agree.
        projectNode.Style |= TreeNodeStyle.Bold;
        projectNode.TempStyle = projectNode.Style;
        projectNode.IsExpanded = false;
        allNodes.Add(projectNode);
        profileNodes.Add(projectNode);
        profileNodes.AddRange(nodes);
        // A later call for the same project key replaces both cache entries.
        resourceTrees[project.ProjectService.Key] = nodes;
        resourceRoots[project.ProjectService.Key] = projectNode;
    }
}
