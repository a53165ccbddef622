using Avalonia.Media;

namespace GARVELIO.MelveRel.PubControl
{
    /// <summary>
    /// A legend line style: the dash pattern and its display name (such as "实线").
    /// </summary>
    public class LineStyleInfo
    {
        public string LineStyleName { get; set; }

        public IDashStyle LineDashStyle { get; set; }
    }
}
