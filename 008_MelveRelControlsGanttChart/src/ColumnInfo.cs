/*
 * Width is a value copied at construction and does not follow later changes to the column's Width.
 */
using MelveRel.Controls.GanttChart.Common;

namespace MelveRel.Controls.GanttChart
{
    /// <summary>
    /// 按下列头时记录的列与当时的列宽，拖动分割线时以此为基准计算新列宽
    /// </summary>
    internal class ColumnInfo
    {
        public GanttColumn Colulmn { get; private set; }
        public double Width { get; private set; }

        public ColumnInfo(GanttColumn column, double width)
        {
            Colulmn = column;
            Width = width;
        }
    }
}
