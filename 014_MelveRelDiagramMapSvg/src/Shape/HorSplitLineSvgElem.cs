/*
 * Draws a horizontal dashed line through the vertical middle of the bounds.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using System;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class HorSplitLineSvgElem : BaseShapeSvgElem
    {
        protected override void Split()
        {
            // After base splitting, the border is forced to a visible black line one unit wide,
            // dashed 10 on and 5 off, whatever the node specified.
            base.Split();
            this.IsDrawBorder = true;
            this.BorderColor = Avalonia.Media.Colors.Black;
            this.BorderDashStyle = LineDashStyle.Custom;
            this.DashPattern = new int[] { 10, 5 };
            BorderSize = 1;
        }
        protected override string GetSvgShapeString()
        {
            // At Location (0,0) with size 200x10 the line runs (0,5)-(200,5); the tag is left open
            // for style.
            Point pt1 = new Point(Location.X, Location.Y + Height / 2);
            Point pt2 = new Point(Location.X + Width, pt1.Y);

            string strRc = "<line x1=\"" + pt1.X.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + pt2.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + pt1.Y.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + pt2.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
            return strRc;
        }
    }
}
