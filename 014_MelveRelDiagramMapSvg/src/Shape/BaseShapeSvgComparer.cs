/*
 * Orders shapes by the product of AreaSize width and height, smallest first. A null shape sorts
 * before any other, and the same reference compares as equal.
 */
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 图形面积比较器：按可视面积（AreaSize）从小到大；为空的一方排在前面
    /// </summary>
    public class BaseShapeSvgComparer : Comparer<BaseShapeSvgElem>
    {
        public override int Compare(BaseShapeSvgElem x, BaseShapeSvgElem y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // For example, a 10 by 20 shape (200) sorts before a 15 by 15 shape (225).
            double area1 = x.AreaSize.Width * x.AreaSize.Height;
            double area2 = y.AreaSize.Width * y.AreaSize.Height;
            return area1.CompareTo(area2);
        }
    }
}
