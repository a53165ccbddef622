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

        // Named by the parts that use them.
        col_to_row = 3,
        Double = 4,
        row_to_col = 5
    }
}
