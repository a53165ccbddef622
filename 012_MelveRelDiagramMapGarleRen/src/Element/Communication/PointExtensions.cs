using Avalonia;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Communication
{
    /// <summary>
    /// Point helpers used when placing communication messages.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Straight distance between two scene points.
        /// </summary>
        public static double GetDistance(this Point p1, Point p2)
        {
            return GeoToolkit.GetDistance(p1, p2);
        }
    }
}
