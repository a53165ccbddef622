using System.Collections.Generic;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// A port on a module. BorderNo is the edge it sits on (0 top, 1 right, 2 bottom, 3 left) and
    /// Distance its offset along that edge. IsVisual marks a port made up for a line that is
    /// attached straight to the block.
    /// </summary>
    public class WARPort : WARShape
    {
        public int BorderNo { get; set; }
        public double Distance { get; set; }
        public bool IsVisual { get; set; }
        public List<WARLine> Lines { get; } = new List<WARLine>();
    }
}
