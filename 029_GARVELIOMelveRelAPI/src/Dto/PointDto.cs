/*
 * Immutable integer X/Y pair that converts to and from System.Drawing.Point, copying both
 * coordinates each way.
 */
using System.Drawing;

namespace GARVELIO.MelveRel.API.Dto
{
    public record PointDto(int X, int Y)
    {
        public Point ToSystemPoint()
        {
            return new Point(X, Y);
        }

        public static PointDto FromSystemPoint(Point point)
        {
            return new PointDto(point.X, point.Y);
        }
    }
}
