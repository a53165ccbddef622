/*
 * Static plane-geometry helpers on Avalonia Point and Rect: distances, projections, hit tests,
 * bounding boxes, corner dragging and intersections. The methods are layered: GetDistance and the
 * clamped foot point feed PointToLineDistance, which the line hit tests and nearest-edge queries
 * build on. IntersectLineSegments feeds GetCrossPoints, which GetCrossPoint and ExistCrossPoint
 * build on, and IntersectEllipseLine feeds the circle variant. No state is shared beyond
 * constants, and only CutoffRectangularLineSegment changes its argument. Queries with no answer
 * return ExtendClass.EmptyPoint or ExtendClass.EmptyRect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 平面几何工具：距离、角度、点线关系、交点、外接矩形。
    /// 多边形的点按顺时针给出，第 i 条边由 ps[i] 到 ps[i+1]（最后一条边回到 ps[0]）；
    /// 矩形的点为左上、右上、右下、左下，边号 0 上、1 右、2 下、3 左。
    /// 求交点没有结果时返回 ExtendClass.EmptyPoint。
    /// </summary>
    public static class GeoToolkit
    {
        /// <summary>
        /// 点命中线段时默认允许的距离
        /// </summary>
        public const float DefaultHitWidth = 3f;
        /// <summary>
        /// 点命中小矩形的默认半边长
        /// </summary>
        public const int DefaultPointRadius = 4;
        /// <summary>
        /// Threshold for treating a squared length, a length or a cross product as zero, so
        /// degenerate segments and parallel lines take their special branches instead of dividing
        /// by a near-zero value.
        /// </summary>
        const double Eps = 1e-9;

        #region 距离与比较
        public static double GetDistance(Point p1, Point p2)
        {
            // Plain Euclidean distance; for example (0,0) to (3,4) gives 5.
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// 折线总长度
        /// </summary>
        public static double GetDistance(Point[] ps)
        {
            double d = 0;
            // A null array gives 0, and so does a single point, because the loop body then never
            // runs.
            if (ps == null) return d;
            for (int i = 0; i < ps.Length - 1; i++)
                d += GetDistance(ps[i], ps[i + 1]);
            return d;
        }

        /// <summary>
        /// 碰撞点到碰撞线起点的距离
        /// </summary>
        public static double GetDistance(CrossPointInfo info)
        {
            return GetDistance(info.Start, info.CrossPoint);
        }

        public static bool ValueIsEqual(double v1, double v2, double tolerance = 0.001)
        {
            // The tolerance is inclusive: at the default, 1.0 and 1.0005 are equal, while 1.0 and
            // 1.002 are not.
            return Math.Abs(v1 - v2) <= tolerance;
        }

        public static bool IsEqual(Point p1, Point p2, double tolerance = 0.001)
        {
            // Each axis is checked on its own, so the tolerance region is a small square around
            // p1, not a circle.
            return ValueIsEqual(p1.X, p2.X, tolerance) && ValueIsEqual(p1.Y, p2.Y, tolerance);
        }

        /// <summary>
        /// 两组点个数相同且逐点相等；两组都为空也算相等
        /// </summary>
        public static bool IsEqual(Point[] ps1, Point[] ps2)
        {
            bool e1 = ps1 == null || ps1.Length == 0;
            bool e2 = ps2 == null || ps2.Length == 0;
            // Null and empty count as the same; if exactly one side is empty the result is false.
            if (e1 || e2) return e1 && e2;
            if (ps1.Length != ps2.Length) return false;
            for (int i = 0; i < ps1.Length; i++)
            {
                // Points are compared in order, so the same points in a different order are
                // unequal.
                if (!IsEqual(ps1[i], ps2[i])) return false;
            }
            return true;
        }

        public static bool IsEqual(List<Point> ps1, List<Point> ps2)
        {
            // ToArray is only reached for non-null lists, so a null list arrives as null and takes
            // the empty branch above.
            return IsEqual(ps1?.ToArray(), ps2?.ToArray());
        }

        /// <summary>
        /// 点到直线段的最短距离
        /// </summary>
        public static double PointToLineDistance(Point pt, Point p1, Point p2)
        {
            // Because the foot point is clamped, a point beyond an end is measured to that
            // endpoint: pt (5,3) and segment (0,0)-(4,0) give the foot (4,0) and a distance of √10
            // ≈ 3.16.
            return GetDistance(pt, GetFootPointOnSegment(pt, p1, p2));
        }

        /// <summary>
        /// 点到多边形各边的最短距离，borderNo为最近的边号
        /// </summary>
        public static void PointToLineDistance(Point pt, Point[] ps, out int borderNo, out double distance)
        {
            // These values survive only for a null or empty array, which is how callers detect
            // that case.
            borderNo = -1;
            distance = double.MaxValue;
            if (ps == null || ps.Length == 0) return;
            if (ps.Length == 1)
            {
                borderNo = 0;
                distance = GetDistance(pt, ps[0]);
                return;
            }
            // Two points form one segment; walking both directions would only test it twice. With
            // three or more, the modulo adds the closing edge from the last point back to ps[0].
            int count = ps.Length == 2 ? 1 : ps.Length;
            for (int i = 0; i < count; i++)
            {
                double d = PointToLineDistance(pt, ps[i], ps[(i + 1) % ps.Length]);
                // Strict less-than keeps the earliest edge on a tie, so a point outside the
                // top-left corner on its diagonal is reported as edge 0, not edge 3.
                if (d < distance)
                {
                    distance = d;
                    borderNo = i;
                }
            }
        }

        /// <summary>
        /// 距离点最近的多边形边号
        /// </summary>
        public static int GetNearestIndexWithShape(Point[] ps, Point pt)
        {
            PointToLineDistance(pt, ps, out int borderNo, out _);
            // Maps the empty-input -1 to 0, so callers cannot tell an empty polygon from a hit on
            // edge 0.
            return borderNo < 0 ? 0 : borderNo;
        }

        /// <summary>
        /// 点集中离pt最近的点；距离相同时取先出现的点
        /// </summary>
        public static Point GetNearestPoint(Point[] ps, Point pt)
        {
            if (ps == null || ps.Length == 0) return ExtendClass.EmptyPoint;
            Point best = ps[0];
            double min = GetDistance(best, pt);
            for (int i = 1; i < ps.Length; i++)
            {
                double d = GetDistance(ps[i], pt);
                if (d < min)
                {
                    min = d;
                    best = ps[i];
                }
            }
            return best;
        }

        /// <summary>
        /// 点在线段上的垂足，垂足落在线段外时取最近的端点
        /// </summary>
        static Point GetFootPointOnSegment(Point pt, Point p1, Point p2)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 < Eps) return p1;
            // t is the projection parameter along p1→p2 (0 at p1, 1 at p2), clamped to the
            // segment; for p1 (0,0), p2 (10,0), pt (-3,2) t is -0.3, clamped to 0, giving (0,0).
            double t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / len2;
            t = Math.Max(0, Math.Min(1, t));
            return new Point(p1.X + t * dx, p1.Y + t * dy);
        }

        /// <summary>
        /// 点到多边形最近边的垂足（落在边外时取边的端点）
        /// </summary>
        public static void GetVerticalCrossPoint(Point pt, Point[] ps, out int borderNo, out Point crossPoint)
        {
            PointToLineDistance(pt, ps, out borderNo, out _);
            // Negative only for a null or empty array; borderNo is then reset to 0 and the cross
            // point is the empty point.
            if (borderNo < 0)
            {
                borderNo = 0;
                crossPoint = ExtendClass.EmptyPoint;
                return;
            }
            // For a one-point array the modulo makes both ends ps[0], and the degenerate segment
            // returns ps[0] itself.
            crossPoint = GetFootPointOnSegment(pt, ps[borderNo], ps[(borderNo + 1) % ps.Length]);
        }
        /// <summary>
        /// 点到直线 p1-p2 的垂足（直线两端无限延长）；p1、p2重合时为p1
        /// </summary>
        public static Point GetVerticalCrossPoint(Point pt, Point p1, Point p2)
        {
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 < Eps) return p1;
            // Unlike GetFootPointOnSegment, t is not clamped: pt (-3,2) against the line through
            // (0,0) and (10,0) gives (-3,0).
            double t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / len2;
            return new Point(p1.X + t * dx, p1.Y + t * dy);
        }
        #endregion

        #region 角度与旋转
        /// <summary>
        /// 由p1指向p2的方向角，弧度，取值(-π, π]
        /// </summary>
        public static double Angle(Point p1, Point p2)
        {
            // Atan2 takes Y first; with screen Y growing downward, (0,0)→(0,1) gives π/2, pointing
            // down.
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        public static double RadiansToDegrees(double radians)
        {
            // For example, π radians gives 180 degrees.
            return radians * 180 / Math.PI;
        }

        /// <summary>
        /// 点绕中心旋转指定角度（度，屏幕坐标下顺时针为正）
        /// </summary>
        public static Point RotatePoint(Point center, double degrees, Point pt)
        {
            double rad = degrees * Math.PI / 180;
            double cos = Math.Cos(rad), sin = Math.Sin(rad);
            double dx = pt.X - center.X, dy = pt.Y - center.Y;
            // Standard rotation matrix; center (0,0), 90 degrees and pt (1,0) give about (0,1),
            // which is clockwise on screen.
            return new Point(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
        }

        /// <summary>
        /// 矩形绕中心转90度：宽高互换，中心不变，返回左上、右上、右下、左下
        /// </summary>
        public static Point[] GetRotate(this Point[] ps)
        {
            // Only the bounding box of ps is used: a 100×40 box at (0,0) has center (50,20) and
            // becomes the box (30,-30,40,100).
            Rect rc = GetRect(ps);
            Point c = rc.Center;
            var r = new Rect(c.X - rc.Height / 2, c.Y - rc.Width / 2, rc.Height, rc.Width);
            return GetPoints(r);
        }
        #endregion

        #region 矩形与点集
        /// <summary>
        /// 点集的外接矩形。坐标为 ConstantDefine.InvaildValue 的分量不参与该方向的计算
        /// </summary>
        public static Rect GetRect(Point[] ps)
        {
            if (ps == null || ps.Length == 0) return ExtendClass.EmptyRect;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in ps)
            {
                // Each axis is filtered on its own, so a point with only an invalid X still
                // contributes its Y.
                if (p.X != ConstantDefine.InvaildValue)
                {
                    minX = Math.Min(minX, p.X);
                    maxX = Math.Max(maxX, p.X);
                }
                if (p.Y != ConstantDefine.InvaildValue)
                {
                    minY = Math.Min(minY, p.Y);
                    maxY = Math.Max(maxY, p.Y);
                }
            }
            // When no valid value was seen on an axis, min stays MaxValue and max stays MinValue,
            // so that axis collapses to 0 with zero size.
            if (minX > maxX) minX = maxX = 0;
            if (minY > maxY) minY = maxY = 0;
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        public static Rect GetRect(List<Point> ps)
        {
            return GetRect(ps?.ToArray());
        }

        /// <summary>
        /// 以点为中心、半边长为radius的小矩形（命中测试用）
        /// </summary>
        public static Rect GetRect(Point pt, int radius = DefaultPointRadius)
        {
            // With the default radius 4 and pt (10,10) the result is (6,6,8,8).
            return new Rect(pt.X - radius, pt.Y - radius, radius * 2, radius * 2);
        }

        /// <summary>
        /// 各元素场景坐标的外接矩形
        /// </summary>
        public static Rect GetRect(IEnumerable<IElement> elements)
        {
            if (elements == null) return ExtendClass.EmptyRect;
            var ps = new List<Point>();
            foreach (var e in elements)
            {
                // Null elements and null position arrays are skipped; if none remain, the empty
                // array reaches GetRect and yields the empty rect.
                var eps = e?.GetScenePos(false);
                if (eps != null) ps.AddRange(eps);
            }
            return GetRect(ps.ToArray());
        }

        /// <summary>
        /// 以点为中心、半边长为radius的矩形
        /// </summary>
        public static Rect GetRectBy(Point center, double radius)
        {
            return new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2);
        }

        /// <summary>
        /// 矩形四个角点：左上、右上、右下、左下
        /// </summary>
        public static Point[] GetPoints(Rect rc)
        {
            // This order matches the edge numbering: edge 0 TopLeft→TopRight (top), 1 right, 2
            // bottom, 3 left.
            return new Point[] { rc.TopLeft, rc.TopRight, rc.BottomRight, rc.BottomLeft };
        }

        /// <summary>
        /// 平移后的矩形四个角点
        /// </summary>
        public static Point[] GetPoints(Rect rc, Point delta)
        {
            return GetOffsetPoint(GetPoints(rc), delta);
        }

        /// <summary>
        /// 平移点集
        /// </summary>
        public static Point[] GetPoints(Point[] ps, Point delta)
        {
            return GetOffsetPoint(ps, delta);
        }

        /// <summary>
        /// 拖动矩形的一个角点后的四个角点：被拖的角移动delta，相邻两角随之对齐，对角不动
        /// </summary>
        public static Point[] GetPoints(Point[] ps, int index, Point delta)
        {
            // Passes ExtendClass.EmptySize as the minimum size for the corner drag.
            return GetDragRectanglePoints(ps, index, delta, ExtendClass.EmptySize);
        }

        /// <summary>
        /// 拖动矩形的一个角点（0左上、1右上、2右下、3左下）后的四个角点；对角不动，
        /// 宽高不小于minSize。不是四点的点集只移动被拖的点
        /// </summary>
        public static Point[] GetDragRectanglePoints(Point[] ps, int index, Point delta, Size minSize)
        {
            if (ps == null || ps.Length == 0) return Array.Empty<Point>();
            // The array is cloned, and Point is a struct, so the caller's array is left unchanged
            // on every path.
            var result = (Point[])ps.Clone();
            // An index outside the array gives an unchanged copy.
            if (index < 0 || index >= ps.Length) return result;
            if (ps.Length != 4)
            {
                // Adds delta to only the dragged point.
                result[index] = result[index] + delta;
                return result;
            }
            // Only corners 0 and 2 are read, assuming an axis-aligned top-left and bottom-right;
            // corners 1 and 3 are rebuilt from them.
            double left = ps[0].X, top = ps[0].Y, right = ps[2].X, bottom = ps[2].Y;
            switch (index)
            {
                case 0:
                    // Min against the opposite edge keeps the width at least minSize: left 0,
                    // right 100, minWidth 20 and delta.X 95 give left = min(95, 80) = 80.
                    left = Math.Min(left + delta.X, right - minSize.Width);
                    top = Math.Min(top + delta.Y, bottom - minSize.Height);
                    break;
                case 1:
                    // Right and bottom edges use Max instead, so they cannot move past the left or
                    // top edge plus the minimum size.
                    right = Math.Max(right + delta.X, left + minSize.Width);
                    top = Math.Min(top + delta.Y, bottom - minSize.Height);
                    break;
                case 2:
                    right = Math.Max(right + delta.X, left + minSize.Width);
                    bottom = Math.Max(bottom + delta.Y, top + minSize.Height);
                    break;
                case 3:
                    left = Math.Min(left + delta.X, right - minSize.Width);
                    bottom = Math.Max(bottom + delta.Y, top + minSize.Height);
                    break;
            }
            // Rebuilt in top-left, top-right, bottom-right, bottom-left order, so edge numbers
            // stay valid.
            return new Point[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) };
        }

        public static Point GetOffsetPoint(Point pt, Point delta)
        {
            return new Point(pt.X + delta.X, pt.Y + delta.Y);
        }

        public static Point[] GetOffsetPoint(Point[] ps, Point delta)
        {
            // Returns an empty array instead of null, so the List overload can call ToList
            // directly.
            if (ps == null) return Array.Empty<Point>();
            var result = new Point[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                result[i] = GetOffsetPoint(ps[i], delta);
            return result;
        }

        public static List<Point> GetOffsetPoint(List<Point> ps, Point delta)
        {
            return GetOffsetPoint(ps?.ToArray(), delta).ToList();
        }

        /// <summary>
        /// 去掉与前一点重合的点
        /// </summary>
        public static Point[] GetDistinctPoints(Point[] ps)
        {
            if (ps == null) return Array.Empty<Point>();
            var list = new List<Point>();
            foreach (var p in ps)
            {
                // Only consecutive duplicates are dropped: A,A,B,A becomes A,B,A.
                if (list.Count == 0 || !IsEqual(list[list.Count - 1], p))
                    list.Add(p);
            }
            return list.ToArray();
        }

        public static List<Point> GetDistinctPoints(List<Point> ps)
        {
            return GetDistinctPoints(ps?.ToArray()).ToList();
        }

        /// <summary>
        /// 整理直角连线：去掉重合点，以及与前后两点同在一条水平线或竖直线上的中间点。首尾点保留
        /// </summary>
        public static void CutoffRectangularLineSegment(List<Point> ps)
        {
            if (ps == null) return;
            // Walking backward keeps RemoveAt from shifting the indexes still to be visited.
            for (int i = ps.Count - 1; i > 0; i--)
            {
                if (IsEqual(ps[i], ps[i - 1]))
                    ps.RemoveAt(i);
            }
            // Count is read again on each pass, and i-- rechecks the point that slid into slot i;
            // (0,0),(5,0),(10,0),(10,5) becomes (0,0),(10,0),(10,5). A point where the line
            // doubles back along one axis is removed too.
            for (int i = 1; i < ps.Count - 1; i++)
            {
                bool ver = ValueIsEqual(ps[i - 1].X, ps[i].X) && ValueIsEqual(ps[i].X, ps[i + 1].X);
                bool hor = ValueIsEqual(ps[i - 1].Y, ps[i].Y) && ValueIsEqual(ps[i].Y, ps[i + 1].Y);
                if (ver || hor)
                {
                    ps.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// 由a、b两点组成的线段上，离一端ConstantDefine.ShrinkLength处的点：
        /// fromStart为true时从a量起，否则从b量起。线段不够长时取中点
        /// </summary>
        public static Point GetShrinkPointBy(Point a, Point b, bool fromStart)
        {
            double len = GetDistance(a, b);
            // A zero-length segment returns a.
            if (len < Eps) return a;
            // Capping at half the length keeps the start and end points from crossing; on a
            // segment of length 10, any ShrinkLength of 5 or more gives the midpoint.
            double d = Math.Min(ConstantDefine.ShrinkLength, len / 2);
            // t is the fraction of the way from a, so measuring from b uses len - d.
            double t = fromStart ? d / len : (len - d) / len;
            return new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }
        #endregion

        #region 点与线、多边形
        /// <summary>
        /// 点到线段的距离不大于width
        /// </summary>
        public static bool PtInLine(Point pt, Point p1, Point p2, float width = DefaultHitWidth)
        {
            // Inclusive test; with the default width a point 3 units from the segment still hits.
            return PointToLineDistance(pt, p1, p2) <= width;
        }

        /// <summary>
        /// 点落在折线的某条线段上；closed为true时包括末点回到首点的线段
        /// </summary>
        public static bool PtInLine(Point pt, Point[] ps, bool closed = true, float width = DefaultHitWidth)
        {
            if (ps == null || ps.Length == 0) return false;
            // A single point is tested by its distance to that point.
            if (ps.Length == 1) return GetDistance(pt, ps[0]) <= width;
            for (int i = 0; i < ps.Length - 1; i++)
            {
                if (PtInLine(pt, ps[i], ps[i + 1], width)) return true;
            }
            // The closing segment is added only for three or more points; with two it would repeat
            // the only segment.
            return closed && ps.Length > 2 && PtInLine(pt, ps[ps.Length - 1], ps[0], width);
        }

        /// <summary>
        /// 点在多边形内部（射线法，边上的点按所在一侧计）
        /// </summary>
        public static bool PtInPolygon(Point[] ps, Point pt)
        {
            if (ps == null || ps.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = ps.Length - 1; i < ps.Length; j = i++)
            {
                // Ray casting toward +X: an edge counts only when exactly one end is strictly
                // above pt.Y, so its ends have different Y values and the division never gets a
                // zero denominator. For the square (0,0)-(10,10) and pt (5,5), only the right edge
                // at x=10 lies to the right, so there is one crossing and the point is inside.
                if ((ps[i].Y > pt.Y) != (ps[j].Y > pt.Y) &&
                    pt.X < (ps[j].X - ps[i].X) * (pt.Y - ps[i].Y) / (ps[j].Y - ps[i].Y) + ps[i].X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// 多边形包含另一点集的某个点（在内部或在边上）
        /// </summary>
        public static bool ContainPt(Point[] polygon, Point[] ps)
        {
            if (polygon == null || ps == null) return false;
            foreach (var p in ps)
            {
                // The 0.5 border tolerance catches points on the outline that ray casting may put
                // on either side; the loop stops at the first match.
                if (PtInPolygon(polygon, p) || PtInLine(p, polygon, true, 0.5f)) return true;
            }
            return false;
        }
        #endregion

        #region 交点
        /// <summary>
        /// 两条线段的交点（端点相接也算）；平行或不相交时返回空点
        /// </summary>
        public static Point LineSegmentIntersectsWithLineSegment(Point p1, Point p2, Point q1, Point q2)
        {
            // Same result as IntersectLineSegments under another name.
            return IntersectLineSegments(p1, p2, q1, q2);
        }

        /// <summary>
        /// 两条线段的交点（端点相接也算）；平行或不相交时返回空点
        /// </summary>
        public static Point IntersectLineSegments(Point p1, Point p2, Point q1, Point q2)
        {
            double rX = p2.X - p1.X, rY = p2.Y - p1.Y;
            double sX = q2.X - q1.X, sY = q2.Y - q1.Y;
            // The cross product of the two directions; near zero means parallel or collinear, so
            // overlapping collinear segments also give the empty point.
            double denom = rX * sY - rY * sX;
            if (Math.Abs(denom) < Eps) return ExtendClass.EmptyPoint;
            double qpX = q1.X - p1.X, qpY = q1.Y - p1.Y;
            // t runs along p and u along q: for p (0,0)-(10,0) and q (5,-5)-(5,5), denom is 100, t
            // = 0.5 and u = 0.5, giving (5,0).
            double t = (qpX * sY - qpY * sX) / denom;
            double u = (qpX * rY - qpY * rX) / denom;
            const double tol = 1e-7;
            // The small tolerance lets segments that meet exactly at an endpoint still count
            // despite rounding.
            if (t < -tol || t > 1 + tol || u < -tol || u > 1 + tol) return ExtendClass.EmptyPoint;
            return new Point(p1.X + t * rX, p1.Y + t * rY);
        }

        /// <summary>
        /// 两条线段 (x1,y1)-(x2,y2) 与 (x3,y3)-(x4,y4) 的交点
        /// </summary>
        public static Point IntersectLineSegments(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            return IntersectLineSegments(new Point(x1, y1), new Point(x2, y2), new Point(x3, y3), new Point(x4, y4));
        }

        /// <summary>
        /// 线段p1-p2与多边形各边的全部交点，按离p1由近到远排列，重合的交点只留一个
        /// </summary>
        public static Point[] GetCrossPoints(Point[] polygon, Point p1, Point p2)
        {
            var list = new List<Point>();
            if (polygon == null || polygon.Length < 2) return list.ToArray();
            // A two-point polygon is one segment, as in PointToLineDistance.
            int count = polygon.Length == 2 ? 1 : polygon.Length;
            for (int i = 0; i < count; i++)
            {
                Point c = IntersectLineSegments(p1, p2, polygon[i], polygon[(i + 1) % polygon.Length]);
                // A line through a vertex hits both adjacent edges at the same place; the 0.001
                // comparison keeps that point once.
                if (c != ExtendClass.EmptyPoint && !list.Any(s => IsEqual(s, c)))
                    list.Add(c);
            }
            // Sorting by distance from p1 puts the first border crossing met along p1→p2 first.
            return list.OrderBy(s => GetDistance(p1, s)).ToArray();
        }

        /// <summary>
        /// 多边形与折线的全部交点
        /// </summary>
        public static Point[] GetCrossPoints(Point[] polygon, Point[] polyline)
        {
            var list = new List<Point>();
            if (polyline == null) return list.ToArray();
            // Points are deduplicated across segments as well, and listed segment by segment; a
            // null polygon is handled by the per-segment call.
            for (int i = 0; i < polyline.Length - 1; i++)
            {
                foreach (var c in GetCrossPoints(polygon, polyline[i], polyline[i + 1]))
                {
                    if (!list.Any(s => IsEqual(s, c))) list.Add(c);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 多边形与折线是否相交
        /// </summary>
        public static bool ExistCrossPoint(Point[] polygon, Point[] polyline)
        {
            return GetCrossPoints(polygon, polyline).Length != 0;
        }

        public static bool ExistCrossPoint(Point[] polygon, List<Point> polyline)
        {
            return ExistCrossPoint(polygon, polyline?.ToArray());
        }

        /// <summary>
        /// 由p1指向p2的线段与多边形边框的交点，有多个时取离p2最近的一个；
        /// isSegment为false时把p1-p2当作从p1出发经过p2的射线
        /// </summary>
        public static Point GetCrossPoint(Point[] polygon, Point p1, Point p2, bool isSegment = true)
        {
            if (polygon == null || polygon.Length < 2) return ExtendClass.EmptyPoint;
            Point end = p2;
            if (!isSegment)
            {
                // For a ray, p2 is pushed out to distance far along the same direction. The
                // distance from p1 to the center of the polygon's box plus width plus height
                // exceeds the distance to every vertex, so the segment reaches past the whole
                // polygon.
                double len = GetDistance(p1, p2);
                if (len < Eps) return ExtendClass.EmptyPoint;
                Rect rc = GetRect(polygon);
                double far = GetDistance(p1, rc.Center) + rc.Width + rc.Height + len;
                end = new Point(p1.X + (p2.X - p1.X) / len * far, p1.Y + (p2.Y - p1.Y) / len * far);
            }
            var cs = GetCrossPoints(polygon, p1, end);
            if (cs.Length == 0) return ExtendClass.EmptyPoint;
            // In segment mode the crossing nearest p2 wins; for a ray the list is already sorted
            // from p1, so the first crossing met is taken.
            return isSegment ? cs.OrderBy(s => GetDistance(p2, s)).First() : cs[0];
        }

        public static Point GetCrossPoint(List<Point> polygon, Point p1, Point p2, bool isSegment = true)
        {
            return GetCrossPoint(polygon?.ToArray(), p1, p2, isSegment);
        }

        /// <summary>
        /// 椭圆与直线的交点。椭圆以 center 为中心，width、height 为两轴的直径；直线过 p1、p2。
        /// onSegment 为 true 时只返回位于 p1、p2 之间的交点。交点按从 p1 到 p2 的方向排列
        /// </summary>
        public static IEnumerable<Point> IntersectEllipseLine(Point center, double width, double height, Point p1, Point p2, bool onSegment)
        {
            var result = new List<Point>();
            // Width and height are diameters, so these are the semi-axes; a zero or negative axis
            // returns no points.
            double a = width / 2;
            double b = height / 2;
            if (a <= 0 || b <= 0) return result;

            double x0 = p1.X - center.X;
            double y0 = p1.Y - center.Y;
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;

            // Substituting p1 + t·(dx,dy) into (x/a)² + (y/b)² = 1 gives qa·t² + qb·t + qc = 0.
            double qa = dx * dx / (a * a) + dy * dy / (b * b);
            double qb = 2 * (x0 * dx / (a * a) + y0 * dy / (b * b));
            double qc = x0 * x0 / (a * a) + y0 * y0 / (b * b) - 1;
            // With positive semi-axes, qa is zero only when p1 equals p2, which gives no direction
            // to follow.
            if (qa == 0) return result;

            double disc = qb * qb - 4 * qa * qc;
            if (disc < 0) return result;

            var ts = new List<double>();
            // An exactly zero discriminant is a tangent line and gives a single point.
            if (disc == 0)
            {
                ts.Add(-qb / (2 * qa));
            }
            else
            {
                double sq = Math.Sqrt(disc);
                // qa is positive, so the smaller root comes first and points are listed from p1
                // toward p2. For center (0,0), width 4, height 2 and the line (-4,0)→(4,0), qa=16,
                // qb=-16, qc=3, disc=64, so t is 0.25 and 0.75, giving (-2,0) and (2,0).
                ts.Add((-qb - sq) / (2 * qa));
                ts.Add((-qb + sq) / (2 * qa));
            }
            foreach (double t in ts)
            {
                // Without onSegment the line is infinite, so points behind p1 (t < 0) or past p2
                // (t > 1) are kept.
                if (onSegment && (t < 0 || t > 1)) continue;
                result.Add(new Point(p1.X + t * dx, p1.Y + t * dy));
            }
            return result;
        }

        /// <summary>
        /// 以center为圆心、radius为半径的圆与直线p1-p2的交点，有两个时取靠p2一侧的一个；
        /// onSegment为true时只取线段上的交点。没有交点时返回空点
        /// </summary>
        public static Point IntersectCircleWithLine(Point center, double radius, Point p1, Point p2, bool onSegment)
        {
            var ps = IntersectEllipseLine(center, radius * 2, radius * 2, p1, p2, onSegment).ToList();
            if (ps.Count == 0) return ExtendClass.EmptyPoint;
            // Taking the point nearest p2 gives the crossing toward p2: center (0,0), radius 5, p1
            // (0,0), p2 (10,0) with onSegment give roots t = -0.5 (dropped) and 0.5, so the result
            // is (5,0).
            return ps.OrderBy(s => GetDistance(s, p2)).First();
        }
        #endregion
    }
}
