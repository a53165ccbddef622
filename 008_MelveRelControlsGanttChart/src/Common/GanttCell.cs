/*
 * Pairs a row with a column to name one table cell.
 */
namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 表格的一个单元格：行与列的交点
    /// </summary>
    public class GanttCell
    {
        public GanttRow Row { get; private set; }
        public GanttColumn Column { get; private set; }

        /// <summary>
        /// 单元格的当前值
        /// </summary>
        public object Value
        {
            // The value is read through the row indexer on each access, so it reflects the row's
            // current data rather than a stored copy.
            get { return Row[Column]; }
        }

        public GanttCell(GanttRow row, GanttColumn column)
        {
            Row = row;
            Column = column;
        }
    }
}
