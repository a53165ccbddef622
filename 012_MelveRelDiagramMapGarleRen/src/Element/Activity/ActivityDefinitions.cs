/*
 * Enums for activity diagram elements: the kinds of clause region, which are saved by name, and
 * business update codes that must equal their refresh instruction values.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    /// <summary>
    /// 条件节点、循环节点中子句区域的类型，按名称保存
    /// </summary>
    public enum ClauseRegionType
    {
        None = 0,
        Setup,
        Test,
        Body,
        Else,
    }

    /// <summary>
    /// 活动图元素的业务更新类型（与图形刷新指令的取值一致，基数 0x80000）
    /// </summary>
    public enum ActivityUpdateType
    {
        ACT_Clause = 524297,
        ACT_ElseClause = 524305,
    }
}
