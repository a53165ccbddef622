/*
 * Draws a solid black bar: the node's rectangle shrunk by 3 units on each side, filled black and
 * stroked with the border style.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using Avalonia.Threading;
using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class JoinSvgElem : BaseShapeSvgElem
    {
        int FILL_MARGIN = -3;
        private int Interval
        {
            get { return BorderSize + FILL_MARGIN; }
        }
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            var rc = AnalysisRect(Node);
            // Inflate with -3 removes 3 from every side, so a 10x60 rect becomes 4x54.
            rc = rc.Inflate(FILL_MARGIN);
            string str = GetRectSvgFormat(rc);
            str += GetBorderStyle() + GetFillColorString(Avalonia.Media.Colors.Black) + GetBelongIDString(ID) + "/>";
            return str;
        }
    }
}
