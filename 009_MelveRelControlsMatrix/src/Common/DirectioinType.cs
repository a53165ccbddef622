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

        // Other names of the three directions above, used by the parts that use them.
        col_to_row = ColtoRow,
        Double = Both,
        row_to_col = RowToCol
    }
}
