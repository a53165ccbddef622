using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Tree.ViewModels;

// 树节点 MTreeNodeEntity.State 是 int：节点从数据项复制来的 DataItemState 位，加上树自己的位
// （1 = 定型化/引用工程的节点，Global.EmptyNode = 4 = 待展开的空节点，32 = 协同模式下未锁定）。
// 下面几组常量给这些位起名；与 DataItemState 同义的位取 DataItemState 的值。

/// <summary>
/// 节点的引用/复制/展开等状态位（与 MTreeNodeEntity.State 比较）
/// </summary>
public static class TreeNodeState
{
    /// <summary>定型化包、专家级的内部节点（State 为 1）</summary>
    public const int Experts = (int)DataItemState.Internal;
    /// <summary>从其它工程共用/复制来的节点</summary>
    public const int Copy = (int)DataItemState.Share;
    /// <summary>被引用工程的节点</summary>
    public const int Reference = (int)DataItemState.Referenced;
    /// <summary>展开（打开）的引用工程</summary>
    public const int Expanded = (int)DataItemState.Opened;
    /// <summary>未载入完整（断开）的节点</summary>
    public const int Break = (int)DataItemState.UnLoad;
    /// <summary>高亮显示中的节点（查找、校验定位）</summary>
    public const int Highlight = 0x10000000;
}

/// <summary>
/// 模型历史模式下节点的状态位
/// </summary>
public static class ProductTreeNodeState
{
    public const int Deleted = (int)DataItemState.Delete;
    /// <summary>来自历史快照的节点</summary>
    public const int FromSnapshot = 0x20000000;
}

/// <summary>
/// 节点的保护/解锁状态
/// </summary>
public static class LockKind
{
    /// <summary>受保护：引用的工程，移除前须确认</summary>
    public const int Protect = (int)DataItemState.Referenced;
    /// <summary>协同模式下未锁定（UnlockTreeNode 置为 32）</summary>
    public const int Unlocked = (int)DataItemState.Unlocked;
}

/// <summary>
/// 协同模式下节点的锁定状态（按位与 MTreeNodeEntity.State 比较）
/// </summary>
public enum DataLockKind
{
    UnLock = (int)DataItemState.Unlocked,
    Lock = (int)DataItemState.Locked,
    /// <summary>在其他用户（其他配置）中锁定</summary>
    LockInOtherProfile = 0x8000000
}

/// <summary>
/// 节点样式的别名（与 MTreeNodeEntity.Style 比较）
/// </summary>
public static class NodeStyle
{
    /// <summary>被引用工程的节点以粗体显示（TreeListDataCacheService 为非 Normal 状态的节点加粗）</summary>
    public const TreeNodeStyle Referred = TreeNodeStyle.Bold;
}
