/*
 * A mutable pair of doubles holding a width and a height, with a copy constructor and a "(w, h)"
 * text form.
 */
namespace MelveRel.Algorithm
{
    public class WSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public WSize(double width, double height) { Width = width; Height = height; }
        public WSize(WSize size) { Width = size.Width; Height = size.Height; }
        public override string ToString()
        {
            return $"({Width}, {Height})";
        }
    }
}
