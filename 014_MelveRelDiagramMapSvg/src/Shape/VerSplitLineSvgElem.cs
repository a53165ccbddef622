/*
 * Vertical variant of the split-line shape. It draws one vertical line through the horizontal
 * center of its box, and when it has exactly one label it rearranges that label to read vertically
 * before the base text rendering runs.
 */
using Avalonia;
using MelveRel.DiagramMap.Svg.Common;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class VerSplitLineSvgElem : HorSplitLineSvgElem
    {
        public VerSplitLineSvgElem()
        {
            // This offset is handed to the label in GetAllTextSvgString as its rotation
            // adjustment.
            DeltePtWhenRotate = new Point(-3, 0);
        }

        protected override string GetSvgShapeString()
        {
            // For example, Location (10,0), Width 6 and Height 50 give a line from (13,0) to
            // (13,50).
            var startPt = new Point(Location.X + Width / 2d, Location.Y);
            var endPt = new Point(startPt.X, startPt.Y + Height);

            string result = "<line x1=\"" + startPt.X.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + endPt.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + startPt.Y.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + endPt.Y.ToString(CultureInfo.InvariantCulture) + "\" ";

            return result;
        }

        protected override string GetAllTextSvgString()
        {
            // The adjustments apply only when there is exactly one label; otherwise the labels
            // render unchanged. They are made on the stored text element itself, including the
            // 2-point font reduction, so they persist after this call.
            if (TextElems.Count == 1)
            {
                TextElems[0].HorAlign = StringAlignment.Near;
                TextElems[0].VerAlign = StringAlignment.Near;
                TextElems[0].IsVer = true;
                TextElems[0].Location = new Point(Location.X, TextElems[0].Location.Y);
                TextElems[0].DeltePtWhenRotate = DeltePtWhenRotate;
                TextElems[0].FontSize -= 2;
            }

            return base.GetAllTextSvgString();
        }
    }
}
