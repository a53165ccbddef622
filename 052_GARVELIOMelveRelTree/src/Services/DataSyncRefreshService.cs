/*
 * Broadcasts tree changes through the shared event service. SyncRefresh sends an event named
 * TreeSync followed by the sync kind, and RevokeTreeSyncRefresh sends RevokeTreeSync after undo or
 * redo. Both pass the item, its id and its name, and both ignore null data.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Tree;

/// <summary>
/// 同步刷新的类型
/// </summary>
public enum SyncType
{
    /// <summary>树上新增或移除了节点</summary>
    AddTree,
    /// <summary>节点数据（名称等）修改</summary>
    Modify
}

/// <summary>
/// 数据同步刷新：模型树增删改节点后，经事件服务通知其它设计器（图、表、矩阵等）刷新对应数据
/// </summary>
public class DataSyncRefreshService
{
    private static DataSyncRefreshService _instance;

    private DataSyncRefreshService()
    {
    }

    public static DataSyncRefreshService Instance()
    {
        if (_instance == null)
        {
            _instance = new DataSyncRefreshService();
        }

        return _instance;
    }

    /// <summary>
    /// 通知其它设计器：数据在树上新增/删除（AddTree）或被修改（Modify）
    /// </summary>
    public void SyncRefresh(DataItem data, SyncType syncType)
    {
        if (data == null)
        {
            return;
        }
        // The event name is built from the enum member's name, so Modify gives TreeSyncModify, and
        // the sync kind is also passed as the last argument.
        EventService.Single().OnObjectChanged(data, "TreeSync" + syncType, data.Id, data.Name, syncType);
    }

    /// <summary>
    /// 撤销/重做后的树节点同步刷新
    /// </summary>
    public void RevokeTreeSyncRefresh(DataItem data)
    {
        if (data == null)
        {
            return;
        }
        // Undo/redo events pass null where SyncRefresh passes the sync kind.
        EventService.Single().OnObjectChanged(data, "RevokeTreeSync", data.Id, data.Name, null);
    }
}
