/*
 * Samples a polyline smoothed into a chain of quadratic Bézier curves and returns integer points
 * spaced roughly evenly by arc length. FetchPoints builds one curve per interior vertex. For each
 * curve it calls Init, which loads the curve into the shared Bezier instance and returns its step
 * count, then asks GetAnchorPoint for every step. Init must run before GetAnchorPoint, because it
 * sets the control points, the speed coefficients, the total length and the step count that the
 * point lookup reads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// Bézier曲线模块
    /// </summary>
    public class Bezier
    {
        private Point p0;
        private Point p1;
        private Point p2;

        /// <summary>
        /// A, B and C are the coefficients of the squared derivative length |B'(t)|² = A·t² + B·t +
        /// C, filled in by Init.
        /// </summary>
        private double A;
        private double B;
        private double C;

        /// <summary>
        /// step is the number of sample intervals; total_length is the arc length from t=0 to t=1.
        /// </summary>
        private int step;
        private double total_length;

        /// <summary>
        /// Bézier运算支撑函数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private double Sqrt(double t)
        {
            // Gives the curve's speed |B'(t)|, which is the derivative of Length and so acts as
            // the Newton slope in InvertLength.
            return Math.Sqrt(A * t * t + B * t + C);
        }

        /// <summary>
        /// Bézier运算支撑函数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private double Length(double t)
        {
            // A is zero when p1 lies exactly midway between p0 and p2; then speed is constant and
            // length grows linearly with t.
            if (A == 0) return t * Math.Sqrt(C);
            // Closed-form integral of the speed from 0 to t.
            var v1 = Math.Sqrt(C + t * (B + (A * t)));
            var v2 = (2 * A * t * v1 + B * (v1 - Math.Sqrt(C)));
            var v3 = Math.Log(B + 2 * Math.Sqrt(A) * Math.Sqrt(C));
            var v4 = Math.Log(B + 2 * A * t + 2 * Math.Sqrt(A) * v1);
            var v5 = 2 * Math.Sqrt(A) * v2;
            var v6 = (B * B - 4 * A * C) * (v3 - v4);
            return (v5 + v6) / (8 * Math.Pow(A, 1.5));
        }

        /// <summary>
        /// Bézier运算支撑函数
        /// </summary>
        /// <param name="t"></param>
        /// <param name="l"></param>
        /// <returns></returns>
        private double InvertLength(double t, double l)
        {
            var t0 = t;
            double r;
            while (true)
            {
                // Newton step on Length(t) - l, starting from the proportional guess t; the loop
                // stops once two successive estimates differ by less than 1e-6.
                r = t0 - (Length(t0) - l) / Sqrt(t0);
                if (Math.Abs(t0 - r) < 0.000001)
                {
                    break;
                }
                t0 = r;
            }
            return r;
        }

        /// <summary>
        /// 初始化贝塞尔曲线
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="speed"></param>
        public double Init(Point p0, Point p1, Point p2, float speed) 
        { 
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;

            var a = this.p0.X - 2 * this.p1.X + this.p2.X;
            var b = this.p0.Y - 2 * this.p1.Y + this.p2.Y;
            var c = 2 * this.p1.X - 2 * this.p0.X;
            var d = 2 * this.p1.Y - 2 * this.p0.Y;

            this.A = 4 * (a * a + b * b);
            this.B = 4 * (a * c + b * d);
            this.C = c * c + d * d;

            this.total_length = Length(1);
            // Rounds length/speed to the nearest whole step. Length 9.5 with speed 2 gives floor 4
            // and remainder 1.5 > 1, so 5 steps; length 9 gives 4.
            this.step = (int)Math.Floor(this.total_length / speed);
            if (this.total_length % speed > speed / 2f) this.step++;
            return this.step;
        }

        /// <summary>
        /// 通过解析公式获取贝塞尔曲线上的点
        /// </summary> 
        /// <param name="nIndex">第几个点</param>
        /// <returns></returns>
        public Point GetAnchorPoint(int nIndex)
        {
            if (nIndex < 0 || nIndex > step)
            {                
                return ExtendClass.EmptyPoint;
            }

            // Takes an even fraction of the arc length and maps it back to the parameter t, so
            // neighbouring anchors are about equally far apart along the curve.
            double t = 1f * nIndex / step;
            var length = t * total_length;
            t = InvertLength(t, length);

            var x = (1 - t) * (1 - t) * p0.X + 2 * (1 - t) * t * p1.X + t * t * p2.X;
            var y = (1 - t) * (1 - t) * p0.Y + 2 * (1 - t) * t * p1.Y + t * t * p2.Y;

            // Convert.ToInt32 rounds to the nearest integer, with ties going to the even value.
            return new Point(Convert.ToInt32(x), Convert.ToInt32(y));
        }

        /// <summary>
        /// 采集Bezier线上的点
        /// </summary>
        /// <param name="bezier"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Point[] FetchPoints(Bezier bezier, Point[] points)
        {
            List<Point> PointList = new();

            // With fewer than three points the loop never runs and the result is empty.
            for (var i = 0; i < points.Length - 2; i++)
            {
                // Each curve runs from the midpoint before vertex i+1 to the midpoint after it,
                // with that vertex as control. The first curve starts at points[0], and the last,
                // where i equals Length-3, ends at the final point. For (0,0),(10,0),(10,10) the
                // single curve is exactly those three points.
                var p1 = i == 0 ? new Point(points[0].X, points[0].Y) : new Point((points[i].X + points[i + 1].X) / 2,
                    (points[i].Y + points[i + 1].Y) / 2);

                var p2 = new Point(points[i + 1].X, points[i + 1].Y);

                var p3 = i <= points.Length - 4 ? new Point((points[i + 1].X + points[i + 2].X) / 2,
                    (points[i + 1].Y + points[i + 2].Y) / 2) : new Point(points[i + 2].X, points[i + 2].Y);

                var nStepNum = bezier.Init(p1, p2, p3, 2);

                // j starts at 1, so each curve's start is skipped; that start equals the previous
                // curve's end, except for points[0].
                for (var j = 1; j <= nStepNum; j++)
                {
                    var newPoint = bezier.GetAnchorPoint(j);
                    PointList.Add(newPoint);
                }
            }

            return PointList.ToArray();
        }

        /// <summary>
        /// 判断是否水平或垂直线
        /// </summary>
        /// <param name="points"></param>
        /// <param name="isXcoord"></param>
        /// <returns></returns>
        static bool IsEqual(Point[] points, bool isXcoord)
        {
            
            // Returns true when every neighbouring pair matches in X, or in Y, under
            // GeoToolkit.ValueIsEqual with 1 as its third argument; empty or single-point arrays
            // return true.
            for (var i = 0; i < points.Length - 1; i++)
            {
                if (isXcoord == true)
                {
                    if (!GeoToolkit.ValueIsEqual(points[i].X, points[i + 1].X, 1))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!GeoToolkit.ValueIsEqual(points[i].Y, points[i + 1].Y, 1))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
