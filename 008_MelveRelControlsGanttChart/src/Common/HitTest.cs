/*
 * The result of a hit test: the point examined, the kind of area hit, the column or row involved
 * (in Tag), and the cursor to show over it.
 */
using Avalonia.Input;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 命中对象
    /// </summary>
    public class HitTest
    {
        /// <summary>
        /// For column-header hits, the Y of this point has already been converted by
        /// LogicYToCoordY.
        /// </summary>
        public Avalonia.Point Point;//逻辑坐标点
        public HitTestCode Code;//命中状态
        public object Tag;//标记物

        public Cursor HoverCursor { get; set; }//命中图标

        #region Ctor
        public HitTest(Avalonia.Point point, HitTestCode code, object tag, Cursor csHover)
        {
            Point = point;
            Code = code;
            Tag = tag;
            HoverCursor = csHover;
        }
        #endregion
    }
}
