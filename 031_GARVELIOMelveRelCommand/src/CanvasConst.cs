/*
 * Holds string constants that name canvas display settings: table, border, grid and owner
 * visibility, zoom level, legend, depth and diagram size.
 */
namespace GARVELIO.MelveRel.Command
{
    public class CanvasConst
    {
        public const string TableVisible = "TableIsVisbile";
        public const string BorderVisible = "BorderIsVisible";
        public const string ZoomLevel = "ZoomLevel";
        public const string GridVisible = "ShowGrid";
        public const string OwnerVisible = "OwnerIsVisible";
        public const string Legend = "Legend";
        public const string Depth = "Depth";
        public const string DiagramSize = "DiagramSize";

    }
}
