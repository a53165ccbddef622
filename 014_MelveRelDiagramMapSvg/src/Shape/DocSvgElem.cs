/*
 * Draws a document outline with its top-right corner cut off, a separate fold mark over that
 * corner, and text pinned to the top-left. GetSvgShapeString and FormOtherNode both derive their
 * points from m_triangleLen, which DocGroupSvgElem inherits, so the fold lines up with the cut.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class DocSvgElem : BaseShapeSvgElem
    {
        /// <summary>
        /// Size of the folded corner along both axes.
        /// </summary>
        protected int m_triangleLen = 16;

        protected override string GetSvgShapeString()
        {
            Point pt1 = Location;
            Point pt2 = new Point(Location.X + Width - m_triangleLen, pt1.Y);
            Point pt3 = new Point(Location.X + Width, pt1.Y + m_triangleLen);
            Point pt4 = new Point(pt3.X, pt1.Y + Height);
            Point pt5 = new Point(pt1.X, pt4.Y);

            // For Location (0,0) and size 100x60 the points are (0,0), (84,0), (100,16), (100,60),
            // (0,60), back to (0,0); the string ends unclosed so style attributes can follow.
            string strRc = "<polyline points=\"" + pt1.X.ToString(CultureInfo.InvariantCulture) + "," + pt1.Y.ToString(CultureInfo.InvariantCulture) + " " + pt2.X.ToString(CultureInfo.InvariantCulture) + "," + pt2.Y.ToString(CultureInfo.InvariantCulture) + " "
                                    + pt3.X.ToString(CultureInfo.InvariantCulture) + "," + pt3.Y.ToString(CultureInfo.InvariantCulture) + " " + pt4.X.ToString(CultureInfo.InvariantCulture) + ","
                                    + pt4.Y.ToString(CultureInfo.InvariantCulture) + " " + pt5.X.ToString(CultureInfo.InvariantCulture) + "," + pt5.Y.ToString(CultureInfo.InvariantCulture) + " " + pt1.X.ToString(CultureInfo.InvariantCulture) + "," + pt1.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
            return strRc;
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;

            Point pt1 = new Point(Location.X + Width - m_triangleLen, Location.Y);
            Point pt2 = new Point(pt1.X, Location.Y + m_triangleLen);
            Point pt3 = new Point(Location.X + Width, pt2.Y);

            // In the same example the fold is an open L from (84,0) down to (84,16) and across to
            // (100,16), drawn unfilled.
            string strRc = "<path d=\"M" + pt1.X.ToString(CultureInfo.InvariantCulture) + "," + pt1.Y.ToString(CultureInfo.InvariantCulture) + " L" + pt2.X.ToString(CultureInfo.InvariantCulture)
            + "," + pt2.Y.ToString(CultureInfo.InvariantCulture) + " L" + pt3.X.ToString(CultureInfo.InvariantCulture) + "," + pt3.Y.ToString(CultureInfo.InvariantCulture)
            + "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";

            return strRc;
        }

        public override string GetTextSvgString()
        {
            // Every text element is forced to near alignment on both axes before base rendering,
            // overriding whatever alignment was parsed.
            foreach (var t in TextElems)
            {
                t.VerAlign = StringAlignment.Near;
                t.HorAlign = StringAlignment.Near;
            }
            return base.GetTextSvgString();
        }
    }
}
