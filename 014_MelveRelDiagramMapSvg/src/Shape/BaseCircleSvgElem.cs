/*
 * Writes the opening of an SVG circle that fits a shape's box, using its width as the diameter;
 * the base class adds the rest.
 */
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class BaseCircleSvgElem : BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
            // The radius is cut to a whole number and Height is ignored. With Width 25 at X 10, r
            // is 12 and cx is 22.
            int r = (int)(Width / 2);
            double x = Location.X + r;
            double y = Location.Y + r;

            string value = "<circle ";
            value = value + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\" r=\"" + r.ToString(CultureInfo.InvariantCulture) + "\" ";

            return value;
        }
    }
}
