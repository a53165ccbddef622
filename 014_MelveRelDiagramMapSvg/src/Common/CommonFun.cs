/*
 * Static helpers for SVG output: process-wide image path settings, parsing of colour text, fixed
 * tips-frame colours, and ellipse–line intersection.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// SVG生成的公共函数和设置
    /// </summary>
    public static class CommonFun
    {
        /// <summary>
        /// 图片保存的根目录；为空时使用程序目录下的 ImageFolder
        /// </summary>
        public static string ImageSavePath { get; set; }

        /// <summary>
        /// 图片的访问地址（替换图片路径中 Images 之前的部分）
        /// </summary>
        public static string ImagicURL { get; set; }

        /// <summary>
        /// 颜色文本转换为颜色。支持 "r,g,b"、"a,r,g,b"、32位ARGB整数（有符号或无符号）以及
        /// "#rrggbb" 或颜色名；无法识别时返回 defaultColor
        /// </summary>
        public static Color ColorConverter(string value, Color defaultColor)
        {
            if (string.IsNullOrWhiteSpace(value)) return defaultColor;
            string str = value.Trim();
            // Any comma selects the component form. Every part must be a byte from 0 to 255, and
            // only three parts (opaque RGB) or four (alpha first) are accepted. "255,0,0" gives
            // red; "300,0,0" or "1,2" return defaultColor.
            if (str.Contains(','))
            {
                string[] parts = str.Split(',');
                byte[] bytes = new byte[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!byte.TryParse(parts[i].Trim(), out bytes[i])) return defaultColor;
                }
                if (bytes.Length == 3) return Color.FromRgb(bytes[0], bytes[1], bytes[2]);
                if (bytes.Length == 4) return Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
                return defaultColor;
            }
            // Without commas, a number is read as packed 0xAARRGGBB. A negative signed value is
            // reinterpreted bit for bit, so "-16777216" becomes 0xFF000000, opaque black.
            if (uint.TryParse(str, out uint argb)) return Color.FromUInt32(argb);
            if (int.TryParse(str, out int signedArgb)) return Color.FromUInt32(unchecked((uint)signedArgb));
            if (Color.TryParse(str, out Color color)) return color;
            return defaultColor;
        }

        /// <summary>
        /// 提示框的颜色：调试灰、提示蓝、警告橙黄、错误红
        /// </summary>
        public static Color GetTipsFrameColor(TipsFrameType type)
        {
            switch (type)
            {
                case TipsFrameType.Debug:
                    return Color.FromRgb(127, 127, 127);
                case TipsFrameType.Infor:
                    return Colors.Blue;
                case TipsFrameType.Warning:
                    return Color.FromRgb(255, 200, 0);
                case TipsFrameType.Error:
                    return Colors.Red;
                default:
                    return Colors.Black;
            }
        }

        /// <summary>
        /// 椭圆与直线的交点。椭圆以 center 为中心，width、height 为两轴的直径；直线过 p1、p2。
        /// onSegment 为 true 时只返回位于 p1、p2 之间的交点。交点按从 p1 到 p2 的方向排列
        /// </summary>
        public static IEnumerable<Point> IntersectEllipseLine(Point center, double width, double height, Point p1, Point p2, bool onSegment)
        {
            var result = new List<Point>();
            double a = width / 2;
            double b = height / 2;
            if (a <= 0 || b <= 0) return result;

            // 以椭圆中心为原点，直线参数式 P = p1 + t * (p2 - p1)
            double x0 = p1.X - center.X;
            double y0 = p1.Y - center.Y;
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;

            // Substituting the line into x²/a² + y²/b² = 1 gives qa·t² + qb·t + qc = 0. qa is zero
            // only when p1 equals p2. Example: center (0,0), width 4, height 2, p1 (-4,0), p2
            // (4,0) give qa 16, qb -16, qc 3.
            double qa = dx * dx / (a * a) + dy * dy / (b * b);
            double qb = 2 * (x0 * dx / (a * a) + y0 * dy / (b * b));
            double qc = x0 * x0 / (a * a) + y0 * y0 / (b * b) - 1;
            if (qa == 0) return result;

            double disc = qb * qb - 4 * qa * qc;
            if (disc < 0) return result;

            var ts = new List<double>();
            // A zero discriminant is a tangent with one point. In the example the discriminant is
            // 64, giving t 0.25 and 0.75, so the points are (-2,0) and (2,0).
            if (disc == 0)
            {
                ts.Add(-qb / (2 * qa));
            }
            else
            {
                double sq = Math.Sqrt(disc);
                // qa is positive, so the minus root is the smaller t and the points come out
                // ordered from p1 towards p2.
                ts.Add((-qb - sq) / (2 * qa));
                ts.Add((-qb + sq) / (2 * qa));
            }
            foreach (double t in ts)
            {
                // When onSegment is false, points with t below 0 or above 1, beyond either end,
                // are kept too.
                if (onSegment && (t < 0 || t > 1)) continue;
                result.Add(new Point(p1.X + t * dx, p1.Y + t * dy));
            }
            return result;
        }
    }
}
