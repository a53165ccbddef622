namespace MelveRel.Algorithm
{
    /// <summary>
    /// Point with settable coordinates. It is a class, so a route's points are shared objects:
    /// moving a point held in a path moves it in every list that holds it.
    /// </summary>
    public class WPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public WPoint(double x, double y) { X = x; Y = y; }
        public override string ToString()
        {
            return $"({X}, {Y})";
        }
    }
}
