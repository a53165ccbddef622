namespace MelveRel.Controls.Matrix.Common
{
    /// <summary>
    /// 掘进联动方向
    /// </summary>
    public enum DirectioinType
    {
        /// <summary>
        /// 行主动
        /// </summary>
        RowToCol,
        /// <summary>
        /// 列主动
        /// </summary>
        ColtoRow,
        /// <summary>
        /// 双向均可
        /// </summary>
        Both,
    }
}
