/*
 * Records what a pointer position hit: the point, a HitTestCode for the kind of target, the target
 * object in Tag, and cursors for hovering and dragging. MatrixHorTree and MatrixVerTree each
 * create one per successful hit, passing the tree node as Tag and Cursor.Default for both cursors.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 命令点实体类,一般为鼠标移动的点
    /// </summary>
    public class HitTest
    {
        /// <summary>
        /// 当前鼠标的坐标
        /// </summary>
        public Point Point;

        /// <summary>
        /// 命中代号
        /// </summary>
        public HitTestCode Code;

        public object Tag;
        /// <summary>
        /// 经过Cursor 
        /// </summary>
        public HitTest(Point point, HitTestCode code, object tag, Cursor csHover, Cursor csDrag)
        {
            Point = point;
            Code = code;
            HoverCursor = csHover;
            DragCursor = csDrag;
            Tag = tag;
        }

        public Cursor HoverCursor {  set; get; }

        public Cursor DragCursor { set; get; }
    }
}
