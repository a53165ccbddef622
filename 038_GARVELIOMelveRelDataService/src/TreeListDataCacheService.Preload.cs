/*
 * At startup, builds the node list of each loaded auxiliary resource project and caches it in
 * resourceTrees under the project key.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 启动时预先生成辅助资源（模型库、定型化包等）的节点列表
/// </summary>
public partial class TreeListDataCacheService
{
    /// <summary>
    /// 为每个已载入的辅助资源工程生成节点列表，按工程Key存放；工程引用资源时 AddRefer 再按引用重建
    /// </summary>
    public void PreloadAuxiliaryResource()
    {
        // Preloading is skipped if any link here is missing: a resource manager of another type,
        // no service, or no project list.
        var auxiliaryProjects = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.AuxiliaryResourcesService?.AuxiliaryProjects;
        if (auxiliaryProjects == null)
        {
            return;
        }
        foreach (var project in auxiliaryProjects)
        {
            var key = project?.ProjectService?.Key;
            if (string.IsNullOrEmpty(key))
            {
                continue;
            }
            // Nodes are marked Referenced; the returned project node is dropped and only the node
            // list is cached.
            BuildTree(project, IsTreeItem, DataItemState.Referenced, out var allNodes);
            resourceTrees[key] = allNodes;
        }
    }
}
