namespace GARVELIO.MelveRel.Tree.ViewModels;

/// <summary>
/// 模型树操作所用的公共定义（以 using static 引入）
/// </summary>
public static class OperationSequenceModel
{
    /// <summary>
    /// 树窗口的Key（与 BaseTree.CurrentTreeKey 的取值一致，按 nameof 比较）
    /// </summary>
    public enum WindowKey
    {
        Central,
        Diagram,
        Structure
    }
}
