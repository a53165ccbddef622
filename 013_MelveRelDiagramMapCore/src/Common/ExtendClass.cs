/*
 * Shared extension methods and empty-value constants. For points, sizes and rectangles, emptiness
 * is plain equality with the all-zero constants, and collection emptiness treats null like zero
 * items. Geometry helpers forward to GeoToolkit, element helpers filter by type with is checks,
 * and the drawing helpers build a StreamGeometry on each call and draw it on the given
 * DrawingContext; selection marks use BrushToolTik and Pens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 空值常量及点、矩形、集合、绘图的扩展方法。
    /// 空点、空尺寸、空矩形都取全零值：判断为空即与零值相等。
    /// </summary>
    public static class ExtendClass
    {
        public static readonly Point EmptyPoint = new Point(0, 0);

        public static readonly Size EmptySize = new Size(0, 0);

        public static readonly Rect EmptyRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// 选中标记（小方块）的边长
        /// </summary>
        public const int SelectedMarkSize = 6;

        #region 空值判断
        /// <summary>
        /// 与参数同类型的空尺寸
        /// </summary>
        public static Size Empty(this Size size)
        {
            // The size argument only selects the extension; its value is ignored and the shared
            // zero size is returned.
            return EmptySize;
        }

        public static bool IsEmpty(this Point point)
        {
            // Because empty means equal to (0,0), a real point at the origin also reports empty.
            return point == EmptyPoint;
        }

        public static bool IsEmpty(this Size size)
        {
            return size == EmptySize;
        }

        public static bool IsEmpty(this Rect rect)
        {
            // Rect equality compares position and size, so a zero-size rect away from the origin
            // is not empty.
            return rect == EmptyRect;
        }

        /// <summary>
        /// 集合为null或没有元素
        /// </summary>
        public static bool IsEmpty<T>(this ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }

        /// <summary>
        /// Arrays and List&lt;T&gt; get their own overloads with the same rule; overload resolution
        /// prefers them over the ICollection&lt;T&gt; version for those argument types.
        /// </summary>
        public static bool IsEmpty<T>(this T[] items)
        {
            return items == null || items.Length == 0;
        }

        public static bool IsEmpty<T>(this List<T> items)
        {
            return items == null || items.Count == 0;
        }

        public static bool IsNotEmpty<T>(this ICollection<T> items)
        {
            return !IsEmpty(items);
        }

        public static bool IsNotEmpty<T>(this T[] items)
        {
            return !IsEmpty(items);
        }

        public static bool IsNotEmpty<T>(this List<T> items)
        {
            return !IsEmpty(items);
        }
        #endregion

        #region 点与矩形
        /// <summary>
        /// 点集的外接矩形
        /// </summary>
        public static Rect GetRect(this Point[] points)
        {
            return GeoToolkit.GetRect(points);
        }

        /// <summary>
        /// 以点为中心的命中小矩形
        /// </summary>
        public static Rect GetRect(this Point point)
        {
            return GeoToolkit.GetRect(point);
        }

        /// <summary>
        /// 矩形四个角点：左上、右上、右下、左下
        /// </summary>
        public static Point[] GetPoints(this Rect rect)
        {
            return GeoToolkit.GetPoints(rect);
        }

        public static Point GetCenterPt(this Rect rect)
        {
            return rect.Center;
        }

        public static bool IsEqual(this Point[] ps1, Point[] ps2)
        {
            return GeoToolkit.IsEqual(ps1, ps2);
        }

        /// <summary>
        /// 点是否在线段上（允许宽度误差）
        /// </summary>
        public static bool PtInLine(this Point point, Point p1, Point p2, float width = GeoToolkit.DefaultHitWidth)
        {
            return GeoToolkit.PtInLine(point, p1, p2, width);
        }

        /// <summary>
        /// 点是否在折线上；closed为true时首尾相连
        /// </summary>
        public static bool PtInLine(this Point point, Point[] ps, bool closed = false, float width = GeoToolkit.DefaultHitWidth)
        {
            return GeoToolkit.PtInLine(point, ps, closed, width);
        }

        /// <summary>
        /// 由p1指向p2的线段与多边形边框的交点
        /// </summary>
        public static Point GetCrossPoint(this Point[] polygon, Point p1, Point p2)
        {
            return GeoToolkit.GetCrossPoint(polygon, p1, p2);
        }
        #endregion

        #region 元素集合
        /// <summary>
        /// 集合中属于T类型的元素
        /// </summary>
        public static List<T> GetElements<T>(this IEnumerable<IElement> items) where T : class
        {
            // Elements keep their source order; null entries and elements of other types are
            // dropped because the is test fails for them.
            var result = new List<T>();
            if (items == null) return result;
            foreach (var item in items)
            {
                if (item is T t) result.Add(t);
            }
            return result;
        }

        /// <summary>
        /// 元素的场景外接矩形：图形取其自身矩形，其他元素取场景坐标点的外接矩形
        /// </summary>
        public static Rect GetSceneRectangle(this IElement element)
        {
            // Shapes use their own GetSceneRectangle. Every other element goes through its scene
            // points, and the ?. operator passes null on when the element itself is null.
            if (element is IShape shape) return shape.GetSceneRectangle();
            return GeoToolkit.GetRect(element?.GetScenePos(false));
        }

        /// <summary>
        /// 把集合中属于TResult类型的元素取出
        /// </summary>
        public static List<TResult> Get<TResult, TSource>(this List<TSource> items) where TResult : class
        {
            // Unlike GetElements, the source element type is not fixed, so this filters any list;
            // order is kept, and nulls fail the is test.
            var result = new List<TResult>();
            if (items == null) return result;
            foreach (var item in items)
            {
                if (item is TResult r) result.Add(r);
            }
            return result;
        }

        /// <summary>
        /// 元素集合中所有元素的场景外接矩形
        /// </summary>
        public static Rect GetRect(this IElement[] elements)
        {
            return GeoToolkit.GetRect(elements);
        }

        public static Rect GetRectangle(this IShape[] shapes)
        {
            // Each shape is cast to IElement and copied into a new array so that the element
            // overload of GeoToolkit.GetRect can be reused.
            return GeoToolkit.GetRect(shapes.Cast<IElement>().ToArray());
        }
        #endregion

        #region 输入
        /// <summary>
        /// 指针事件对应的鼠标键
        /// </summary>
        public static MouseButton GetMouseButton(this PointerEventArgs e, Visual relativeTo)
        {
            // The button comes from the pointer update kind of the point taken relative to
            // relativeTo. That kind describes the button change in this event, not every button
            // held.
            return e.GetCurrentPoint(relativeTo).Properties.PointerUpdateKind.GetMouseButton();
        }
        #endregion

        #region 绘图
        /// <summary>
        /// 依次连接各点画折线
        /// </summary>
        public static void DrawLines(this DrawingContext context, IPen pen, params Point[] points)
        {
            // Fewer than two points, or a null pen, draws nothing. The figure is opened unfilled
            // and left open, so the last point is not joined back to the first.
            if (pen == null || points == null || points.Length < 2) return;
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(points[0], false);
                for (int i = 1; i < points.Length; i++)
                    ctx.LineTo(points[i]);
                ctx.EndFigure(false);
            }
            context.DrawGeometry(null, pen, geo);
        }

        public static void DrawLine(this DrawingContext context, IPen pen, double x1, double y1, double x2, double y2)
        {
            if (pen == null) return;
            // Only a null pen is guarded; the coordinates are wrapped into Points for Avalonia's
            // DrawLine.
            context.DrawLine(pen, new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>
        /// 画封闭多边形，brush或pen为null时不填充或不描边
        /// </summary>
        public static void DrawPolygon(this DrawingContext context, IBrush brush, IPen pen, Point[] points)
        {
            if (points == null || points.Length < 2) return;
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                // Filling is requested only when a brush exists, and EndFigure(true) closes the
                // outline, so the points need not end with a copy of the first point.
                ctx.BeginFigure(points[0], brush != null);
                for (int i = 1; i < points.Length; i++)
                    ctx.LineTo(points[i]);
                ctx.EndFigure(true);
            }
            context.DrawGeometry(brush, pen, geo);
        }

        /// <summary>
        /// 从p1到p2画椭圆弧
        /// </summary>
        public static void DrawArc(this DrawingContext context, IPen pen, Point p1, Point p2, Size size, bool isLargeArc, SweepDirection direction)
        {
            if (pen == null) return;
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(p1, false);
                // Rotation is fixed at 0, so size gives the x and y radii along the axes;
                // isLargeArc and direction choose which of the possible arcs joins p1 to p2.
                ctx.ArcTo(p2, size, 0, isLargeArc, direction);
                ctx.EndFigure(false);
            }
            context.DrawGeometry(null, pen, geo);
        }

        /// <summary>
        /// 以各点为控制点画平滑的贝塞尔折线
        /// </summary>
        public static void DrawBezier(this DrawingContext context, Bezier bezier, IPen pen, Point[] points)
        {
            if (points == null || points.Length < 2) return;
            // Two points are drawn as a plain straight segment without consulting the Bezier.
            if (points.Length == 2)
            {
                DrawLines(context, pen, points);
                return;
            }
            var ps = new List<Point> { points[0] };
            // The first point is added explicitly and the points from Bezier.FetchPoints follow.
            // The result is drawn with DrawLines, so the curve is made of straight segments.
            ps.AddRange(Bezier.FetchPoints(bezier, points));
            DrawLines(context, pen, ps.ToArray());
        }

        /// <summary>
        /// 在每个点上画选中标记
        /// </summary>
        public static void DrawSelectedMark(this DrawingContext context, Point[] points)
        {
            if (points == null) return;
            foreach (var p in points)
            {
                // Each mark is a 6-unit square centred on its point: (100, 50) gives a 6 by 6 rect
                // at (97, 47). Dividing by 2.0 keeps the half-size fractional for odd mark sizes.
                var rc = new Rect(p.X - SelectedMarkSize / 2.0, p.Y - SelectedMarkSize / 2.0, SelectedMarkSize, SelectedMarkSize);
                context.DrawRectangle(BrushToolTik.SelectedFillBrush, Pens.SelectedBorderPen, rc);
            }
        }
        #endregion
    }
}
