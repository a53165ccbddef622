/*
 * Computes the round arc that replaces the corner where two segments meet at an intersection
 * point. The three public Get methods reject coincident points, collinear points and a radius or
 * distance of 0.5 or less by returning false with an empty TangentData. Otherwise a Resolve method
 * walks along each line with GetPointAwayFrom to find the tangent points and places the center
 * between the lines on the side of their midpoint. It then turns both tangent points into
 * clockwise angles around the center, and SetArcProperties picks the arc's start and sweep.
 * GetTangent fixes the radius, GetTangentFixedDistance fixes how far the tangent points lie from
 * the corner, and GetTangentOrIntersection tries the right-angle construction before the general
 * one.
 */
using System;
using System.Drawing;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Algorithm
{
    /// <summary>
    /// 圆弧算法类
    /// </summary>
    public class CircleTangent
    {
        /// <summary>
        /// Every public method rejects a radius or distance at or below this value.
        /// </summary>
        private const float MIN_THRESHOLD = 0.5f;

        /// <summary>
        /// 计算与线段上一点给定距离的点
        /// </summary>
        /// <param name="source"></param>
        /// <param name="linePoint"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Avalonia.Point GetPointAwayFrom(Avalonia.Point source, Avalonia.Point linePoint, float distance)
        {
            // Returns the point that lies distance away from source toward linePoint, and it may
            // land beyond linePoint. Vertical and horizontal directions are handled without
            // division, and coinciding points give a point distance above source.
            if (linePoint.X - source.X == 0)
            {
                return linePoint.Y > source.Y ? new Avalonia.Point(linePoint.X, source.Y + distance) : new Avalonia.Point(linePoint.X, source.Y - distance);
            }
            else if (linePoint.Y - source.Y == 0)
            {
                return linePoint.X > source.X ? new Avalonia.Point(source.X + distance, linePoint.Y) : new Avalonia.Point(source.X - distance, linePoint.Y);
            }
            else
            {
                double vY = linePoint.Y - source.Y;
                double vX = linePoint.X - source.X;

                double abs = Math.Sqrt(Math.Pow(vY, 2) + Math.Pow(vX, 2));
                // Both formulas reduce to distance times the unit direction. For source (0,0),
                // linePoint (3,4) and distance 10, the length is 5, newY is 8 and newX is
                // √(100−64)=6; the result is rounded to float precision.
                double newY = (vY / Math.Abs(vY)) * distance * (Math.Abs(vY) / abs) + source.Y;
                double newX = (vX / Math.Abs(vX)) * Math.Sqrt(Math.Pow(distance, 2) - Math.Pow(newY - source.Y, 2)) + source.X;
                return new Avalonia.Point(Convert.ToSingle(newX), Convert.ToSingle(newY));
            }
        }

        /// <summary>
        /// 计算圆弧相关数据：线的交点，圆弧的起始点终点，圆心，半径，起始和终点角度
        /// </summary>
        /// <param name="intersection"></param>
        /// <param name="linePoint1"></param>
        /// <param name="linePoint2"></param>
        /// <param name="radius"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool GetTangent(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float radius, out TangentData data)
        {
            // data is assigned first, so the out parameter is also set on the false path.
            data = new TangentData();

            if (intersection == linePoint1 || intersection == linePoint2 || linePoint1 == linePoint2 || IsStraightLine(intersection, linePoint1, linePoint2) || radius <= MIN_THRESHOLD)
                return false;

            data = ResolveObtuseAngle(intersection, linePoint1, linePoint2, radius);
            return true;
        }

        public static bool GetTangentFixedDistance(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float distance, out TangentData data)
        {
            if (intersection == linePoint1 || intersection == linePoint2 || linePoint1 == linePoint2 || IsStraightLine(intersection, linePoint1, linePoint2) || distance <= MIN_THRESHOLD)
            {
                data = new TangentData();
                return false;
            }

            data = ResolveTangentFixedDistance(intersection, linePoint1, linePoint2, distance);
            return true;
        }

        public static bool GetTangentOrIntersection(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float radius, out TangentData data)
        {
            if (intersection == linePoint1 || intersection == linePoint2 || linePoint1 == linePoint2 || IsStraightLine(intersection, linePoint1, linePoint2) || radius <= MIN_THRESHOLD)
            {
                data = new TangentData();
                return false;
            }

            data = ResolveAcuteAngle(intersection, linePoint1, linePoint2, radius);
            // The right-angle construction is kept only if both tangent points lie on its circle
            // to within 0.0001; otherwise the general construction is used.
            if (Math.Abs(GetDistance(data.P1, data.Center) - radius) > 0.0001f || Math.Abs(GetDistance(data.P2, data.Center) - radius) > 0.0001f)
                data = ResolveObtuseAngle(intersection, linePoint1, linePoint2, radius);
            return true;
        }

        /// <summary>
        /// Returns the angle of p around center in degrees, counterclockwise as seen on screen,
        /// where Y grows downward. Straight up is 90, and an offset of (10,-10) gives 45;
        /// axis-aligned offsets return fixed values, so no division by zero occurs.
        /// </summary>
        private static float CalculateDegree(Avalonia.Point center, Avalonia.Point p)
        {
            p = new Avalonia.Point(p.X - center.X, p.Y - center.Y);

            if (0 == p.X)
            {
                if (p.Y < 0) return 90;
                return 270;
            }
            else if (0 == p.Y)
            {
                if (p.X > 0) return 0;
                return 180;
            }

            double k = p.Y / p.X;
            float offset = Math.Abs(Convert.ToSingle(Math.Atan(k) * 180 / Math.PI));

            if (p.X > 0 && p.Y > 0)//第一象限
            {
                return 360 - offset;
            }
            else if (p.X > 0 && p.Y < 0)//第四象限
            {
                return offset;
            }
            else if (p.X < 0 && p.Y < 0)//第三象限
            {
                return 180 - offset;
            }
            return 180 + offset;//第二象限
        }

        /// <summary>
        /// Flips the angle to clockwise, so 45 becomes 315; a point straight to the right gives 360
        /// rather than 0.
        /// </summary>
        private static float CalculateDegreeClockwise(Avalonia.Point center, Avalonia.Point p)
        {
            return 360 - CalculateDegree(center, p);
        }

        private static double GetDistance(Avalonia.Point p1, Avalonia.Point p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        private static Avalonia.Point GetMiddlePoint(Avalonia.Point p1, Avalonia.Point p2)
        {
            return new Avalonia.Point(p1.X - p2.X == 0 ? p1.X : (p1.X + p2.X) / 2, p1.Y - p2.Y == 0 ? p1.Y : (p1.Y + p2.Y) / 2);
        }

        private static Avalonia.Point GetTangentOrIntersection(Avalonia.Point intersection, Avalonia.Point p, Avalonia.Point center, double radius)
        {
            // For an axis-aligned line the center is not used, and the point is taken radius away
            // from intersection toward p.
            if ((intersection.X - p.X) == 0)
            {
                return intersection.Y > p.Y ? new Avalonia.Point(p.X, Convert.ToSingle(intersection.Y - radius)) : new Avalonia.Point(p.X, Convert.ToSingle(intersection.Y + radius));
            }
            else if ((intersection.Y - p.Y) == 0)
            {
                return intersection.X > p.X ? new Avalonia.Point(Convert.ToSingle(intersection.X - radius), p.Y) : new Avalonia.Point(Convert.ToSingle(intersection.X + radius), p.Y);
            }

            // Otherwise the line y = k2·x + b2 through intersection and p is put into (x − cx)² +
            // (y − cy)² = r², which gives a2·x² + b22·x + c2 = 0.
            double k2 = (p.Y - intersection.Y) / (p.X - intersection.X);
            double b2 = intersection.Y - k2 * intersection.X;
            double a2 = Math.Pow(k2, 2) + 1;
            double b22 = 2 * k2 * (b2 - center.Y) - 2 * center.X;
            double c2 = Math.Pow(center.X, 2) + Math.Pow(b2 - center.Y, 2) - Math.Pow(radius, 2);
            // The discriminant is taken as an absolute value, so a line that misses the circle
            // still yields an x; for a tangent line it is zero and both roots agree.
            double v2 = Math.Abs(Math.Pow(b22, 2) - 4 * a2 * c2);
            double x = (-1 * b22 + Math.Sqrt(v2)) / (2 * a2);
            // The + root is kept when its x lies between p and intersection; otherwise the − root
            // is used.
            double min = Math.Min(p.X, intersection.X);
            double max = Math.Max(p.X, intersection.X);
            if (x < min || x > max)
                x = (-1 * b22 - Math.Sqrt(v2)) / (2 * a2);
            double y = k2 * x + b2;
            return new Avalonia.Point(Convert.ToSingle(x), Convert.ToSingle(y));
        }

        private static bool IsStraightLine(Avalonia.Point intersection, Avalonia.Point p1, Avalonia.Point p2)
        {
            // Points count as collinear only when both offsets from intersection share a zero axis
            // or have exactly equal slopes; the comparison is exact.
            double x1 = intersection.X - p1.X;
            double y1 = intersection.Y - p1.Y;
            double x2 = intersection.X - p2.X;
            double y2 = intersection.Y - p2.Y;
            if ((x1 == 0 && x2 == 0) || (y1 == 0 && y2 == 0))
                return true;
            if ((x1 != 0 && x2 == 0) || (x1 == 0 && x2 != 0) || (y1 != 0 && y2 == 0) || (y1 == 0 && y2 != 0))
                return false;

            double k1 = y1 / x1;
            double b1 = intersection.Y - k1 * intersection.X;

            double k2 = y2 / x2;
            double b2 = intersection.Y - k2 * intersection.X;
            return k1 == k2 && b1 == b2;
        }

        private static TangentData ResolveAcuteAngle(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float radius)
        {
            linePoint1 = GetPointAwayFrom(intersection, linePoint1, radius);
            linePoint2 = GetPointAwayFrom(intersection, linePoint2, radius);

            Avalonia.Point middlePoint = GetMiddlePoint(linePoint1, linePoint2);
            // The center is placed r·√2 from the corner toward the midpoint, which fits a
            // right-angle corner. With corner (0,0), lines along +X and +Y and r 10, this gives
            // points (10,0) and (0,10), midpoint (5,5) and center (10,10).
            Avalonia.Point newCenter = GetPointAwayFrom(intersection, middlePoint, Convert.ToSingle(Math.Sqrt(Math.Pow(radius, 2) * 2)));
            Avalonia.Point p1 = GetTangentOrIntersection(intersection, linePoint1, newCenter, radius);
            Avalonia.Point p2 = GetTangentOrIntersection(intersection, linePoint2, newCenter, radius);
            var result = new TangentData
            {
                Intersection = intersection,
                P1 = p1,
                P2 = p2,
                Center = newCenter,
                Radius = radius,
                DegreeP1 = CalculateDegreeClockwise(newCenter, p1),
                DegreeP2 = CalculateDegreeClockwise(newCenter, p2)
            };
            SetArcProperties(result);
            return result;
        }

        private static TangentData ResolveObtuseAngle(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float radius)
        {
            linePoint1 = GetPointAwayFrom(intersection, linePoint1, radius);
            linePoint2 = GetPointAwayFrom(intersection, linePoint2, radius);

            Avalonia.Point middlePoint = GetMiddlePoint(linePoint1, linePoint2);
            // Both points lie r from the corner, so d = r·cos(a), where a is half the corner
            // angle. The center of a radius-r circle touching both lines is r / sin(a) from the
            // corner, and each tangent point is cos(a) times that. A right angle with r 10 gives d
            // 7.07, a 45°, center distance 14.14 and tangent distance 10.
            double d = GetDistance(intersection, middlePoint);
            double cosDa = d / radius;
            double a = Math.Acos(cosDa);
            double inRadius = radius / Math.Sin(a);
            Avalonia.Point newCenter = GetPointAwayFrom(intersection, middlePoint, Convert.ToSingle(inRadius));

            double l = cosDa * inRadius;
            Avalonia.Point p1 = GetPointAwayFrom(intersection, linePoint1, Convert.ToSingle(l));
            Avalonia.Point p2 = GetPointAwayFrom(intersection, linePoint2, Convert.ToSingle(l));

            var result = new TangentData
            {
                Intersection = intersection,
                P1 = p1,
                P2 = p2,
                Center = newCenter,
                Radius = radius,
                DegreeP1 = CalculateDegreeClockwise(newCenter, p1),
                DegreeP2 = CalculateDegreeClockwise(newCenter, p2)
            };
            SetArcProperties(result);
            return result;
        }

        private static TangentData ResolveTangentFixedDistance(Avalonia.Point intersection, Avalonia.Point linePoint1, Avalonia.Point linePoint2, float distance)
        {
            Avalonia.Point p1 = GetPointAwayFrom(intersection, linePoint1, distance);
            Avalonia.Point p2 = GetPointAwayFrom(intersection, linePoint2, distance);

            Avalonia.Point middlePoint = GetMiddlePoint(p1, p2);
            // The tangent points lie distance from the corner, so d = distance·cos(a) and
            // distance² / d is the center's distance from the corner. The radius is then measured
            // from the center to P1; distance 10 at a right angle gives a center distance of 14.14
            // and a radius of 10.
            double d = GetDistance(middlePoint, intersection);
            var newRadius = Convert.ToSingle(Math.Pow(distance, 2) / d);
            Avalonia.Point newCenter = GetPointAwayFrom(intersection, middlePoint, newRadius);
            var realRadius = Convert.ToSingle(GetDistance(newCenter, p1));
            var result = new TangentData
            {
                Intersection = intersection,
                P1 = p1,
                P2 = p2,
                Center = newCenter,
                Radius = realRadius,
                DegreeP1 = CalculateDegreeClockwise(newCenter, p1),
                DegreeP2 = CalculateDegreeClockwise(newCenter, p2)
            };
            SetArcProperties(result);
            return result;
        }

        /// <summary>
        /// Clockwise arcs start at P1 and sweep to DegreeP2; other arcs start at P2 and sweep to
        /// DegreeP1, adding 360 when the end angle is smaller, so going from 350 to 20 sweeps 30.
        /// For P1 (10,0), P2 (0,10) and center (10,10), the angles are 270 and 180, IsClockwise is
        /// false, and the arc starts at P2 at 180 with a sweep of 90.
        /// </summary>
        private static void SetArcProperties(TangentData data)
        {
            Avalonia.Point middlePoint = GetMiddlePoint(data.P1, data.P2);
            // The direction depends only on where P1 and the center lie relative to the midpoint.
            // It is clockwise when P1 is at or right of the midpoint with the center at or above
            // it, or when P1 is at or left of it with the center at or below it.
            data.IsClockwise = (data.P1.X >= middlePoint.X && data.Center.Y <= middlePoint.Y) || (data.P1.X <= middlePoint.X && data.Center.Y >= middlePoint.Y);
            if (data.IsClockwise)
            {
                data.StartPoint = data.P1;
                data.StartAngle = data.DegreeP1;
                if (data.DegreeP1 <= data.DegreeP2)
                    data.SweepAngle = data.DegreeP2 - data.DegreeP1;
                else
                    data.SweepAngle = 360 - data.DegreeP1 + data.DegreeP2;
            }
            else
            {
                data.StartPoint = data.P2;
                data.StartAngle = data.DegreeP2;
                if (data.DegreeP1 >= data.DegreeP2)
                    data.SweepAngle = data.DegreeP1 - data.DegreeP2;
                else
                    data.SweepAngle = 360 - data.DegreeP2 + data.DegreeP1;
            }
        }
    }

    /// <summary>
    /// Holds the result of a tangent calculation; it is a class, so SetArcProperties fills the arc
    /// fields in place on the object a Resolve method returns.
    /// </summary>
    public class TangentData
    {
        /// <summary>
        /// 两条线的交点
        /// </summary>
        public Avalonia.Point Intersection { get; set; }

        /// <summary>
        /// 线1上的切线点
        /// </summary>
        public Avalonia.Point P1 { get; set; }

        /// <summary>
        /// 线2上的切线点
        /// </summary>
        public Avalonia.Point P2 { get; set; }

        /// <summary>
        /// 圆心
        /// </summary>
        public Avalonia.Point Center { get; set; }

        /// <summary>
        /// 圆弧半径
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// P1切线点与圆心的夹角
        /// </summary>
        public double DegreeP1 { get; set; }

        /// <summary>
        /// P2切线点与圆心的夹角
        /// </summary>
        public double DegreeP2 { get; set; }

        /// <summary>
        /// 是否顺时钟方向
        /// </summary>
        public bool IsClockwise { get; set; }

        /// <summary>
        /// 圆弧起点
        /// </summary>
        public Avalonia.Point StartPoint { get; set; }

        /// <summary>
        /// 圆弧起点角度
        /// </summary>
        public double StartAngle { get; set; }

        /// <summary>
        /// 圆弧结束角度
        /// </summary>
        public double SweepAngle { get; set; }
    }
}
