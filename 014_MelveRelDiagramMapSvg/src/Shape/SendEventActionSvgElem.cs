/*
 * Draws a send-event activity as a five-vertex arrow-shaped polygon. The tip points right unless a
 * parseable facingRight attribute says otherwise. GetPoints derives the vertices from Location,
 * Width, Height and a fixed arrow depth. GetSvgShapeString writes them into a polygon tag that it
 * leaves open after the points attribute.
 */
using Avalonia;
using Avalonia.Media;
using System.Collections.Generic;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 发送事件活动类
    /// </summary>
    public class SendEventActionSvgElem : BaseShapeSvgElem
    {
        protected bool m_facingRight = true;

        /// <summary>
        /// Horizontal depth of the arrow head, from the tip back to where its slanted edges meet
        /// the straight top and bottom.
        /// </summary>
        protected int m_arrowWidth = 24;

        protected override void AnalysisMainBodyOther()
        {
            string strFacingRight = Node.GetAttribute("facingRight");
            // On a missing or unparsable attribute the shape keeps the default and faces right.
            if (bool.TryParse(strFacingRight, out bool facingRight))
                m_facingRight = facingRight;
        }

        protected override string GetSvgShapeString()
        {
            string svgShape = "<polygon points=\"";
            string svgPoints = null;

            var pts = GetPoints();
            for (int index = 0; index < pts.Length; index++)
            {
                // Only the last point closes the points attribute with a quote; the earlier points
                // are separated by spaces.
                if (index == pts.Length - 1)
                {
                    svgPoints += pts[index].X.ToString(CultureInfo.InvariantCulture) + "," + pts[index].Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }
                else
                {
                    svgPoints += pts[index].X.ToString(CultureInfo.InvariantCulture) + "," + pts[index].Y.ToString(CultureInfo.InvariantCulture) + " ";
                }
            }
            return svgShape + svgPoints;
        }


        /// <summary>
        /// For Location (0,0), Width 100 and Height 40, facing right gives (0,0) (76,0) (100,20)
        /// (76,40) (0,40). Facing left gives (24,0) (100,0) (100,40) (24,40) (0,20).
        /// </summary>
        protected virtual Point[] GetPoints()
        {
            var pList = new List<Point>();

            Point p1;
            Point p2;
            Point p3;
            Point p4;
            Point p5;
            if (m_facingRight)
            {
                p1 = Location;
                p2 = new Point(p1.X + Width - m_arrowWidth, p1.Y);
                p3 = new Point(p1.X + Width, p1.Y + Height / 2d);
                p4 = new Point(p2.X, p1.Y + Height);
                p5 = new Point(p1.X, p4.Y);
            }
            else
            {
                p1 = new Point(Location.X + m_arrowWidth, Location.Y);
                p2 = new Point(Location.X + Width, p1.Y);
                p3 = new Point(p2.X, p1.Y + Height);
                p4 = new Point(p1.X, p3.Y);
                p5 = new Point(Location.X, p1.Y + Height / 2d);
            }

            pList.AddRange(new Point[] { p1, p2, p3, p4, p5 });
            return pList.ToArray();
        }
    }
}
