/*
 * Draws an outline with the corners at border points 0 and 2 cut off by diagonals, plus a path of
 * inner edges. The outline and the inner path both take the cut size from GetIndentLen and index
 * the same border points, so the inner lines meet the outline's corners.
 */
using MelveRel.DiagramMap.Svg.Common;
using Avalonia;
using System;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class DeploymentNodeSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// 顶部楼斜槽高度
        /// </summary>
        int m_topSlopeHeight = 21;

        /// <summary>
        /// 件斜槽的角度
        /// </summary>
        double m_arcSlope = Math.PI / 4;

        /// <summary>
        /// 截断斜边长度
        /// </summary>
        /// <returns></returns>
        int GetIndentLen()
        {
            // With the defaults, 21 * sin(45°) ≈ 14.85, which Convert.ToInt32 rounds to 15, so
            // each cut spans 15 units on both axes.
            return Convert.ToInt32(m_topSlopeHeight * Math.Sin(m_arcSlope));
        }

        protected override string GetSvgShapeString()
        {
            int delta = GetIndentLen();
            // The outline visits pt1 through pt6 and returns to pt1 so the polyline closes; the
            // corners at border points 0 and 2 become diagonals of size delta.
            var pts = GetBorderPoints();

            //0-1-2-3-4
            var pt1 = new Point(Location.X + delta, Location.Y); //1
            var pt2 = pts[1]; // 2
            var pt3 = new Point(pt2.X, pts[2].Y - delta); //3
            var pt4 = new Point(pt3.X - delta, pts[2].Y); //4
            var pt5 = pts[3];
            var pt6 = new Point(pt5.X, pts[0].Y + delta); // 6

            return GetPolylineSvgFormat(new Point[] {pt1 ,pt2, pt3,pt4,pt5,pt6,pt1});
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = null;
            int delta = GetIndentLen();
            var pts = GetBorderPoints();
            var pt2 = pts[1]; // 2
            var pt4 = new Point(pts[2].X - delta, pts[2].Y); //4
            var pt6 = new Point(pts[3].X, pts[0].Y + delta); // 6
            // pt7 sits delta to the left of and delta below border point 1; the path runs pt6 to
            // pt7 to pt4, then a separate segment from pt7 to border point 1.
            var pt7 = new Point(pts[1].X - delta, pts[1].Y + delta); 
            
            string path = "<path d=\"M" + pt6.X.ToString(CultureInfo.InvariantCulture) + "," + pt6.Y.ToString(CultureInfo.InvariantCulture) + " " + pt7.X.ToString(CultureInfo.InvariantCulture) + "," + pt7.Y.ToString(CultureInfo.InvariantCulture) 
                     +" " + pt4.X.ToString(CultureInfo.InvariantCulture) + "," + pt4.Y.ToString(CultureInfo.InvariantCulture) 
                     + " M" + pt7.X.ToString(CultureInfo.InvariantCulture) + "," + pt7.Y.ToString(CultureInfo.InvariantCulture) + " " + pt2.X.ToString(CultureInfo.InvariantCulture) + "," + pt2.Y.ToString(CultureInfo.InvariantCulture) + "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";

            return path;
        }
    }
}
