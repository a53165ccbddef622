/*
 * Draws an X inset 3 units from each edge of the bounds as a single path with two subpaths;
 * GetSvgShapeString returns the complete, self-closed element with the border style.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    class EndConnectorSvgElem: BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
            int intervel = 3;
            var pt1 = new Point(Location.X + intervel, Location.Y + intervel);
            var pt2 = new Point(Location.X + Width - intervel, Location.Y + Height - intervel);
            var pt3 = new Point(pt1.X, pt2.Y);
            var pt4 = new Point(pt2.X, pt1.Y);

            // At Location (0,0) with size 20x20 the strokes run (3,3)-(17,17) and (3,17)-(17,3);
            // the M before the second pair starts a separate stroke instead of joining them.
            string str = "<path d=\"M" + pt1.X.ToString(CultureInfo.InvariantCulture) + "," + pt1.Y.ToString(CultureInfo.InvariantCulture) + " L" + pt2.X.ToString(CultureInfo.InvariantCulture)
           + "," + pt2.Y.ToString(CultureInfo.InvariantCulture) + " M" + pt3.X.ToString(CultureInfo.InvariantCulture) + "," + pt3.Y.ToString(CultureInfo.InvariantCulture) + " L" + pt4.X.ToString(CultureInfo.InvariantCulture)
           + "," + pt4.Y.ToString(CultureInfo.InvariantCulture) + "\" " + GetBorderStyle() + " />";
           
            return str;
        }
    }
}
