namespace MelveRel.Algorithm
{
    /// <summary>
    /// Axis-aligned rectangle given by its top-left corner and its size.
    /// </summary>
    public class WRect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WRect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public override string ToString()
        {
            return $"({X}, {Y}, {Width}, {Height})";
        }
    }
}
