/*
 * Swimlane outline handling: reads the header height, suppresses the base border while the shape
 * body is drawn, and then draws its own border. FormOtherNode draws the border as an open polyline
 * through border points 3, 0, 1 and 2, leaving out the edge from point 2 to point 3. It then draws
 * a horizontal header separator m_headHeight below the top.
 */
using Avalonia;
using MelveRel.DiagramMap.Svg.Common;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public partial class VerSwimlaneSvgElem : BaseShapeSvgElem
    {
        protected int m_headHeight = 0;

        protected override void AnalysisMainBodyOther()
        {
            string strHeight = Node.GetAttribute("headHeight");
            // int.TryParse writes 0 on failure, so a missing header height puts the separator on
            // the top edge.
            int.TryParse(strHeight, out m_headHeight);
        }

        protected override string GetSvgShapeString()
        {
            // The flag is turned off only for the base shape output; FormOtherNode sets it back to
            // true for its own border.
            IsDrawBorder = false;

            return base.GetSvgShapeString();
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;

            var borderPoints = GetBorderPoints();

            IsDrawBorder = true;
            IsFill = false;
            string svg = GetPolylineSvgFormat(new Point[] { borderPoints[3], borderPoints[0], borderPoints[1], borderPoints[2] }) + GetBorderStyle() + "fill = \"none\" " + GetBelongIDString(ID) + "/>\n";

            var startPt = new Point(Location.X, Location.Y + m_headHeight);
            var endPt = new Point(Location.X + Width, startPt.Y);

            svg += GetLineSvgFormat(startPt, endPt) + GetBorderStyle() + GetBelongIDString(ID) + " />";
            return svg;
        }
    }
}
