/*
 * Holds an ILine together with a color and an integer width; the constructor sets all three, and
 * the private setters make them read-only outside the class.
 */
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    public class LineInfo
    {
        public ILine Line { get; private set; }
        public Color LineColor { get; private set; }
        public int LineWidth { get; private set; }

        public LineInfo(ILine line, Color lineColor, int lineWidth)
        {
            Line = line;
            LineColor = lineColor;
            LineWidth = lineWidth;
        }
    }
}
