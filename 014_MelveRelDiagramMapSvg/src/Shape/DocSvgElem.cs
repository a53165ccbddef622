using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// A document shape is a rectangle with its top-right corner folded over by m_triangleLen.
    /// </summary>
    public class DocSvgElem : BaseShapeSvgElem
    {
        protected int m_triangleLen = 16;

        protected override string GetSvgShapeString()
        {
            Point pt1 = Location;
            Point pt2 = new Point(Location.X + Width - m_triangleLen, pt1.Y);
            Point pt3 = new Point(Location.X + Width, pt1.Y + m_triangleLen);
            Point pt4 = new Point(pt3.X, pt1.Y + Height);
            Point pt5 = new Point(pt1.X, pt4.Y);

            // The tag is left open so that the base can append the style and close it.
            string strRc = "<polyline points=\"" + pt1.X.ToString() + "," + pt1.Y.ToString() + " " + pt2.X.ToString() + "," + pt2.Y.ToString() + " "
                                    + pt3.X.ToString() + "," + pt3.Y.ToString() + " " + pt4.X.ToString() + ","
                                    + pt4.Y.ToString() + " " + pt5.X.ToString() + "," + pt5.Y.ToString() + " " + pt1.X.ToString() + "," + pt1.Y.ToString() + "\" ";
            return strRc;
        }

        /// <summary>
        /// Draws the fold's inner crease as an unfilled L from the cut down to the right edge.
        /// </summary>
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;

            Point pt1 = new Point(Location.X + Width - m_triangleLen, Location.Y);
            Point pt2 = new Point(pt1.X, Location.Y + m_triangleLen);
            Point pt3 = new Point(Location.X + Width, pt2.Y);

            string strRc = "<path d=\"M" + pt1.X.ToString() + "," + pt1.Y.ToString() + " L" + pt2.X.ToString()
            + "," + pt2.Y.ToString() + " L" + pt3.X.ToString() + "," + pt3.Y.ToString()
            + "\" fill=\"none\" " + GetBorderStyle() + GetBelongIDString(ID) + "/>";

            return strRc;
        }

        public override string GetTextSvgString()
        {
            // Every label is forced to top-left alignment, whatever was stored.
            foreach (var t in TextElems)
            {
                t.VerAlign = StringAlignment.Near;
                t.HorAlign = StringAlignment.Near;
            }
            return base.GetTextSvgString();
        }
    }
}
