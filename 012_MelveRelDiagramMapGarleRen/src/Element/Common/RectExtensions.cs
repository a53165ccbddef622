using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class RectExtensions
    {
        /// <summary>
        /// The rectangle shifted by delta; its size stays the same.
        /// </summary>
        public static Rect Move(this Rect rect, Point delta)
        {
            return rect.Translate(new Vector(delta.X, delta.Y));
        }
    }
}
