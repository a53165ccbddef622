/*
 * Draws an X across the shape's bounds as two separate lines, each with the border style and the
 * shape's owner ID; no defs are produced.
 */
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class DeleteActivationSvgElem : BaseShapeSvgElem
    {
        protected override string FormOtherNode(out string defs)
        {
            defs = string.Empty;
            // p is top-left, p1 top-right, p2 bottom-right and p3 bottom-left; at (10,20) with
            // size 30x40 the lines run (10,20)-(40,60) and (40,20)-(10,60).
            var p = Location;
            var p1 = new Point(Location.X + Width, Location.Y);
            var p2 = new Point(p1.X, p.Y + Height);
            var p3 = new Point(p.X, p2.Y);
            string firstDiagonal = GetLineSvgFormat(p, p2) + GetBorderStyle() + GetBelongIDString(ID) + "/>\n";
            string secondDiagonal = GetLineSvgFormat(p1, p3) + GetBorderStyle() + GetBelongIDString(ID) + "/>\n";
            return firstDiagonal + secondDiagonal;
        }
    }
}
