using Avalonia;
using Avalonia.Input;
using Avalonia.Media;

namespace MelveRel.Controls.Matrix.Common
{
    /// <summary>
    /// 空值常量与绘图、鼠标的辅助方法
    /// </summary>
    public static class ExtendClass
    {
        public static readonly Point EmptyPoint = new Point(0, 0);

        public static readonly Rect EmptyRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// 依次连接各点绘制折线
        /// </summary>
        public static void DrawLines(this DrawingContext graphics, IPen pen, params Point[] points)
        {
            if (pen == null || points == null || points.Length < 2)
                return;

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(points[0], false);
                for (int i = 1; i < points.Length; i++)
                    ctx.LineTo(points[i]);
                ctx.EndFigure(false);
            }
            graphics.DrawGeometry(null, pen, geometry);
        }

        /// <summary>
        /// 鼠标在控件上的位置，按缩放级别换算成未缩放的坐标
        /// </summary>
        public static Point GetMousePos(PointerEventArgs e, Visual relativeTo, double zoomLevel = 1)
        {
            var pt = e.GetPosition(relativeTo);
            if (zoomLevel > 0 && zoomLevel != 1)
                pt = new Point(pt.X / zoomLevel, pt.Y / zoomLevel);
            return pt;
        }

        /// <summary>
        /// 本次指针事件按下（或释放）的鼠标键
        /// </summary>
        public static MouseButton GetMouseButton(PointerEventArgs e, Visual relativeTo)
        {
            return e.GetCurrentPoint(relativeTo).Properties.PointerUpdateKind.GetMouseButton();
        }
    }
}
