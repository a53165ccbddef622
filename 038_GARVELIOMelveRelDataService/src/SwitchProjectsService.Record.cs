/*
 * Before another project is loaded, RecordProject snapshots the current entry's trees and instance
 * into DictionaryProjects. After the current project has been closed, FindNextProject chooses
 * another open project, and the caller then loads it.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using System.Linq;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 工程切换：离开当前工程前记录它的树数据，关闭当前工程后转到下一个打开的工程
/// </summary>
public partial class SwitchProjectsService
{
    /// <summary>
    /// 记录当前工程的树数据（模型树、图表树、结构树）的副本（载入另一工程的树会清空树自己的列表），切换回来时 SwitchProjectLoadTreeData 按它重建树
    /// </summary>
    public void RecordProject()
    {
        var entity = CurrentProject;
        if (entity == null)
        {
            return;
        }
        var tree = ProductTreeServiceProxyer.Instance();
        // Each tree key is stored twice, as its visible list and as its full node list, and the
        // full list is copied with ToList. A missing list becomes an empty one, so rebuilding the
        // tree never meets null.
        entity.FullTreeDataSource = tree.GetTreeListDataSource("Central") ?? new List<MTreeNodeEntity>();
        entity.AllDataSource = tree.GetTreeListAllDataSource("Central")?.ToList() ?? new List<MTreeNodeEntity>();
        entity.DiagramTreeDataSource = tree.GetTreeListDataSource("Diagram") ?? new List<MTreeNodeEntity>();
        entity.DiagramAllTreeDataSource = tree.GetTreeListAllDataSource("Diagram")?.ToList() ?? new List<MTreeNodeEntity>();
        entity.StructureTreeDataSource = tree.GetTreeListDataSource("Structure") ?? new List<MTreeNodeEntity>();
        entity.StructureAllTreeDataSource = tree.GetTreeListAllDataSource("Structure")?.ToList() ?? new List<MTreeNodeEntity>();
        // Keeps the instance recorded earlier when DataStorageService holds none.
        entity.ProjectInstance = DataStorageService.Instance().ProjectInstance ?? entity.ProjectInstance;
    }

    /// <summary>
    /// 另一个打开的工程成为当前工程（由调用方 ChangeProject 载入）；没有则返回 false。A current project still
    /// listed (the save prompt asks before closing it) stays current, so that closing it drops its own entry.
    /// </summary>
    public bool FindNextProject()
    {
        // Skips the current key and any entry without a loaded instance; the choice follows the
        // dictionary's enumeration order.
        var next = DictionaryProjects.FirstOrDefault(o => o.Key != ProjectKey && o.Value.ProjectInstance != null).Key;
        if (next == null)
        {
            return false;
        }
        if (!DictionaryProjects.ContainsKey(ProjectKey))
        {
            ProjectKey = next;
        }
        return true;
    }
}
