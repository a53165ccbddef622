/*
 * Draws the dashed vertical line of a lifeline between two points taken from the node's border
 * points.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class LifelineSvgElem : BaseShapeSvgElem
    {
        Point m_topPt;
        Point m_botTp;
        protected override void AnalysisMainBodyOther()
        {
            base.AnalysisMainBodyOther();
            var pts = GetBorderPoints(Node);
            // Only a six-point border supplies the line ends, as points 4 and 5; otherwise both
            // stay at (0,0).
            if (pts.Length == 6)
            {
                m_topPt = pts[4];
                m_botTp = pts[5];
            }
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            // The dash pattern "10 5" is written explicitly after the dash-style string.
            string str = GetLineSvgFormat(m_topPt ,m_botTp) + GetBorderSizeString() + GetBorderColorString(BorderColor)
                + GetBorderDashStyleString() + "stroke-dasharray=\"10 5\" " + GetBelongIDString(ID) + "/>";
            return str;
        }
    }
}
