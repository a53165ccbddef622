namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    /// <summary>
    /// A border of a rectangular shape, named by its middle point. The value is the border index
    /// that ElementExtensions.MoveBorder takes.
    /// </summary>
    public enum PtLocation
    {
        /// <summary>
        /// Bottom middle: the bottom border.
        /// </summary>
        BM = 3,
    }
}
