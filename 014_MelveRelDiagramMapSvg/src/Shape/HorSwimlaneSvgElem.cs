/*
 * Lays out a swimlane whose header runs down the left side. All texts are marked vertical, and the
 * title and stereotype are repositioned for rotated drawing. FormOtherNode supplies the outline
 * and a header divider.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Text;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class HorSwimlaneSvgElem : VerSwimlaneSvgElem
    {
        protected override void SplitComplete()
        {
            foreach(var t in TextElems)
            {
                t.IsVer = true;
            }
        }

        protected override string GetAllTextSvgString()
        {
            if (TextElems.Count > 0)
            {
                // The first text is aligned to the top-left, takes the lane's rotation offset and
                // is shifted down by its own height.
                TextElems[0].HorAlign = StringAlignment.Near;
                TextElems[0].VerAlign = StringAlignment.Near;
                TextElems[0].DeltePtWhenRotate = DeltePtWhenRotate;
                TextElems[0].Location = new Point(TextElems[0].Location.X, TextElems[0].Location.Y + TextElems[0].Height);
            }

            if (StereotypeTextSvgElem != null)
            {
                StereotypeTextSvgElem.IsVer = true;
                StereotypeTextSvgElem.IsRotate = true;
                // The stereotype is turned -90 degrees about its shifted location and nudged 2
                // units along X.
                StereotypeTextSvgElem.RotateAngle = -90;
                StereotypeTextSvgElem.HorAlign = StringAlignment.Near;
                StereotypeTextSvgElem.VerAlign = StringAlignment.Near;
                StereotypeTextSvgElem.Location = new Point(StereotypeTextSvgElem.Location.X, StereotypeTextSvgElem.Location.Y + StereotypeTextSvgElem.Height);
                StereotypeTextSvgElem.RotatePoint = StereotypeTextSvgElem.Location;
                StereotypeTextSvgElem.DeltePtWhenRotate = new Point(2d, 0);
            }

            return base.GetAllTextSvgString();
        }
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            var pts = GetBorderPoints();
            // Setting these flags here changes the element's state for any later rendering, not
            // only this call.
            IsDrawBorder = true;
            IsFill = false;
            // Points 1, 0, 3, 2 form an open, unfilled outline that leaves the edge between border
            // points 2 and 1 undrawn.
            string str = GetPolylineSvgFormat(new Point[] {pts[1], pts[0], pts[3], pts[2]}) + GetBorderStyle() + "fill = \"none\" " + GetBelongIDString(ID) + "/>\n";

            // The divider sits m_headHeight units to the right of Location and spans the full
            // height.
            Point pt1 = new Point(Location.X + m_headHeight, Location.Y);
            Point pt2 = new Point(pt1.X, pt1.Y + Height);
            str = str + GetLineSvgFormat(pt1, pt2) + GetBorderStyle() + GetBelongIDString(ID) + "/>\n";
            return str;
        }
    }
}
