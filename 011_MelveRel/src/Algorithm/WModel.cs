using System.Collections.Generic;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// A block for Layouter: its rectangle (top-left corner and size) and its ports.
    /// </summary>
    public class WModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public List<WPort> Ports { get; set; } = new List<WPort>();
    }

    /// <summary>
    /// A port of a WModel: the edge it sits on (0 top, 1 right, 2 bottom, 3 left), the distance of
    /// its centre along that edge, and the line on it. IsLayout is set once Layouter has placed it.
    /// </summary>
    public class WPort
    {
        public string Id { get; set; }
        public int BorderNo { get; set; }
        public double Distance { get; set; }
        public WLine wLine { get; set; }
        public bool IsLayout { get; set; }
    }

    /// <summary>
    /// A line between two ports of WModels.
    /// </summary>
    public class WLine
    {
        public string Id { get; set; }
        public WPort Source { get; set; }
        public WPort Target { get; set; }
    }
}
