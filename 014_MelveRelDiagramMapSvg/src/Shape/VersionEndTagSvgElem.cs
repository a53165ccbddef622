/*
 * Draws a triangle from the first and fourth border points plus a point at the second point's X,
 * halfway between the Y values of the second and third points.
 */
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class VersionEndTagSvgElem : BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
            var borderPointArr = GetBorderPoints();

            Point[] newPointArr = new Point[]
                {
                    borderPointArr[0],
                    new Point(borderPointArr[1].X, (borderPointArr[1].Y+borderPointArr[2].Y)/2d),
                    borderPointArr[3]
                };

            return GetPolygonSvgFormat(newPointArr);
        }
    }
}
