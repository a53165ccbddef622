/*
 * Writes the opening of an SVG polygon for a diamond inside the shape's bounding box.
 * BaseShapeSvgElem then appends fill, stroke, extra attributes and the id, and closes it with
 * "/>".
 */
using System.Globalization;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class BaseEDiamondSvgElem : BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
            string value = "<polygon points=\"";
            // The vertices go top-middle, right-middle, bottom-middle, left-middle. For Location
            // (0,0) with size 40×20 this gives 20,0 40,10 20,20 0,10.
            Point point2 = new Point(Location.X + Width / 2, Location.Y);
            Point point3 = new Point(Location.X + Width, Location.Y + Height / 2);
            Point point4 = new Point(point2.X, Location.Y + Height);
            Point point5 = new Point(Location.X, point3.Y);

            value = value + point2.X.ToString(CultureInfo.InvariantCulture) + "," + point2.Y.ToString(CultureInfo.InvariantCulture) + " " +
                point3.X.ToString(CultureInfo.InvariantCulture) + "," + point3.Y.ToString(CultureInfo.InvariantCulture) + " " +
                point4.X.ToString(CultureInfo.InvariantCulture) + "," + point4.Y.ToString(CultureInfo.InvariantCulture) + " " +
                point5.X.ToString(CultureInfo.InvariantCulture) + "," + point5.Y.ToString(CultureInfo.InvariantCulture) + "\" ";

            return value;
        }
    }
}
