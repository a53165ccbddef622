namespace MelveRel.Controls.GanttChart
{
    /// <summary>
    /// 甘特图显示方式
    /// </summary>
    public enum GanttPliotType
    {
        /// <summary>
        /// 只显示表格
        /// </summary>
        Table,
        /// <summary>
        /// 只显示甘特图
        /// </summary>
        Map,
        /// <summary>
        /// 表格与甘特图同时显示
        /// </summary>
        Both,
    }
}
