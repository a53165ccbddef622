using System.Collections.Generic;

namespace MelveRel.Algorithm
{
    /// <summary>
    /// A connection with its route: Path runs from the source port's anchor to the target port's.
    /// </summary>
    public class RoutedLine
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public WARShape Source { get; set; }
        public WARShape Target { get; set; }
        public List<WPoint> Path { get; set; } = new List<WPoint>();
    }
}
