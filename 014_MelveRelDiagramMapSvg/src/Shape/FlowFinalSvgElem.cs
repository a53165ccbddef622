/*
 * Draws an X inside the circle by clipping each diagonal of the bounds to the ellipse that fills
 * them.
 */
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class FlowFinalSvgElem : BaseCircleSvgElem
    {
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            string str = string.Empty;
            Point center = new Point(Location.X + Width / 2, Location.Y + Height / 2);
            Point[] pts = GetBorderPoints();

            // Each line is emitted only when the intersection yields at least two points, and only
            // the first two are used; a null or short result leaves that stroke out.
            var pts1 = Common.CommonFun.IntersectEllipseLine(center, Width, Height, pts[0], pts[2], true);
            if (pts1 != null && pts1.Count() >= 2)
                str = GetLineSvgFormat(pts1.ElementAt(0), pts1.ElementAt(1)) + GetBorderStyle() + "/>\n";

            var pts2 = Common.CommonFun.IntersectEllipseLine(center, Width, Height, pts[3], pts[1], true)?.ToArray();
            if (pts2 != null && pts2.Length >= 2)
                str = str + GetLineSvgFormat(pts2[0], pts2[1]) + GetBorderStyle() + "/>";
          
            return str;
        }
    }
}
