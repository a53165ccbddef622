using Avalonia.Media;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// Line style of a derived relation: colour, width and dash pattern (with the pattern's
    /// display name, such as "实线").
    /// </summary>
    public class DataStyleEntity
    {
        public string Id { get; set; }

        public Color LineColor { get; set; }

        public int LineWidth { get; set; }

        public string LineStyleName { get; set; }

        public IDashStyle LineDashStyle { get; set; }
    }
}
