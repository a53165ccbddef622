namespace MelveRel.Algorithm
{
    /// <summary>
    /// A connection between two ports; either end may be missing.
    /// </summary>
    public class WARLine
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public WARPort Source { get; set; }
        public WARPort Target { get; set; }
    }
}
