/*
 * Zero-valued point, size and rectangle that the SVG parsers return when an attribute is missing
 * or malformed.
 */
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Base
{
    /// <summary>
    /// 空值常量：解析失败或未设置时使用的点、尺寸和矩形
    /// </summary>
    public static class ExtendClass
    {
        public static readonly Point EmptyPoint = new Point(0, 0);

        public static readonly Size EmptySize = new Size(0, 0);

        public static readonly Rect EmptyRect = new Rect(0, 0, 0, 0);
    }
}
