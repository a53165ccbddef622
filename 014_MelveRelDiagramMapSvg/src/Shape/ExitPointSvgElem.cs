/*
 * Draws a circle with an X inside it; the X is inset 3 units from the bounds and added after
 * whatever the base class emits in FormOtherNode.
 */
using MelveRel.DiagramMap.Svg.Common;
using Avalonia;
using Avalonia.Media;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class ExitPointSvgElem : BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
          
            // Radius and centre both come from Width alone, with the radius truncated to an
            // integer; the tag is left open for style attributes.
            int r = (int)(Width / 2);


            double x = Location.X + r;
            double y = Location.Y + r;
           
            string str = "<circle ";
            str = str + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";

            return str;
        }

        protected override string FormOtherNode(out string defs)
        {
            string str = base.FormOtherNode(out defs);
            int delTa = 3;
            Point pt1 = new Point(Location.X + delTa, Location.Y + delTa);
            Point pt2 = new Point(Location.X + Width - delTa, Location.Y + Height - delTa);
            Point pt3 = new Point(pt1.X, pt2.Y);
            Point pt4 = new Point(pt2.X, pt1.Y);
            // These lines carry the border style but no owner ID.
            str += GetLineSvgFormat(pt1, pt2) + GetBorderStyle() + " />";
            str += GetLineSvgFormat(pt3, pt4) + GetBorderStyle() + " />";
            return str;
        }
    }

}
