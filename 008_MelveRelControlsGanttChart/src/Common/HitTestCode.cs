namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 命中状态：鼠标位置下的表格或甘特图元素
    /// </summary>
    public enum HitTestCode
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 列头
        /// </summary>
        ColumnHeader,
        /// <summary>
        /// 列头右侧的分割线（拖动改变列宽）
        /// </summary>
        ColumnSplitLine,
        /// <summary>
        /// 行
        /// </summary>
        Row,
        /// <summary>
        /// 行的折叠图标
        /// </summary>
        RowFold,
        /// <summary>
        /// 槽体（拖动整体移动）
        /// </summary>
        Bar,
        /// <summary>
        /// 槽的起始边（拖动改变开始时间）
        /// </summary>
        BarStart,
        /// <summary>
        /// 槽的结束边（拖动改变结束时间）
        /// </summary>
        BarEnd,
        /// <summary>
        /// 槽的进度线
        /// </summary>
        BarMiddleLine,
    }
}
