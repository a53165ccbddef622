namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 槽标签位置
    /// </summary>
    public enum LabelPositionType
    {
        /// <summary>
        /// 不绘制标签
        /// </summary>
        None = 0,
        /// <summary>
        /// 槽的起始端（无进度线时在槽内左侧，有进度线时在槽外左侧）
        /// </summary>
        BarStart,
        /// <summary>
        /// 槽的结束端（无进度线时在槽内右侧，有进度线时在槽外右侧）
        /// </summary>
        BarEnd,
        /// <summary>
        /// 槽内居中；GanttMap draws no label for this position.
        /// </summary>
        Middle,
        /// <summary>
        /// 槽的左侧，即起始端
        /// </summary>
        Left = BarStart,
    }
}
