namespace MelveRel.Algorithm
{
    /// <summary>
    /// A rectangle that takes part in port layout and routing: a module (block) or a port on one.
    /// X and Y are the top-left corner. Side and Position are the side a port leaves by and the
    /// anchor a route starts or ends at; Parent is the module a port belongs to.
    /// </summary>
    public class WARShape
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Right => X + Width;
        public double Bottom => Y + Height;
        /// <summary>
        /// A fixed shape keeps its size and place; its ports keep the side given by BorderNo.
        /// </summary>
        public bool IsFixedPosition { get; set; }
        public SideType Side { get; set; } = SideType.None;
        public WPoint Position { get; set; }
        public WARModule Parent { get; set; }
        public override string ToString()
        {
            return $"{GetType().Name} {Name} ({X}, {Y}, {Width}, {Height})";
        }
    }
}
