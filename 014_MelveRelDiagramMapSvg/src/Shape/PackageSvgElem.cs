/*
 * Draws a package shape as a six-point polygon with a tab on top, using tab width and height read
 * from the node's hw and hh attributes. AnalysisMainBodyOther parses the tab size,
 * GetSvgShapeString builds the outline, and FormOtherNode adds the line that closes the tab's
 * bottom.
 */
using MelveRel.DiagramMap.Svg.Base;
using Avalonia;
using System.Collections.Generic;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 包的单元
    /// </summary>
    public class PackageSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// Tab width and height; int.TryParse leaves 0 when an attribute is missing or not an
        /// integer.
        /// </summary>
        private int m_headWidth;
        private int m_headHeight;

        /// <summary>
        /// 分析形状单元的主体部分其他的子节点
        /// </summary>
        protected override void AnalysisMainBodyOther()
        {
            string hwStr = Node.GetAttribute("hw");
            int.TryParse(hwStr, out m_headWidth);

            string hhStr = Node.GetAttribute("hh");
            int.TryParse(hhStr, out m_headHeight);
        }

        protected override string GetSvgShapeString()
        {
            string str = "<polygon points=\"";
            // If the border points are (0,0), (100,0), (100,60) and (0,60), with hw 40 and hh 15,
            // the outline is (0,0) (40,0) (40,15) (100,15) (100,60) (0,60).
            Point[] points = GetBorderPoints();
            List<Point> plist = new List<Point>();
            plist.Add(points[0]);
            plist.Add(new Point(points[0].X + m_headWidth, points[0].Y));
            plist.Add(new Point(points[0].X + m_headWidth, points[0].Y + m_headHeight));
            plist.Add(new Point(points[1].X, points[1].Y + m_headHeight));
            plist.Add(points[2]);
            plist.Add(points[3]);
            for (int i = 0; i < plist.Count; i++)
            {
                // Each pair is followed by a space, and TrimEnd then strips the final one before
                // the closing quote.
                str += (plist[i].X.ToString(CultureInfo.InvariantCulture) + "," + plist[i].Y.ToString(CultureInfo.InvariantCulture)) + (i == plist.Count ? null : " ");
            }
            // The polygon tag is left open after the points attribute, for the caller to add style
            // and close it.
            str = str.TrimEnd() + "\" ";
            return str;
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            // The line runs from (X, Y+hh) to (X+hw, Y+hh), across the bottom of the tab.
            Point sPt = new Point(Location.X, Location.Y + m_headHeight);
            Point ePt = new Point(Location.X + m_headWidth, sPt.Y);
            return GetLineSvgFormat(sPt, ePt) + GetBorderStyle() + GetBelongIDString(ID) + "/>";
        }
    }
}
