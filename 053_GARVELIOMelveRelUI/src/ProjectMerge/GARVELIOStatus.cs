namespace GARVELIO.MelveRel.UI.ProjectMerge;

/// <summary>
/// 合并树节点的状态值（DifferentNodeEntity.State）
/// </summary>
public static class GARVELIOStatus
{
    /// <summary>
    /// 禁用：不参与合并的节点
    /// </summary>
    public const int Forbidded = 1;
}
