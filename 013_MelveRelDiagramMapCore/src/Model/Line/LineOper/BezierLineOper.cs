/*
 * Draws a line as a Bezier curve through its screen points, using a Bezier helper created on
 * demand. Hidden lines and lines with fewer than two points are skipped. Selection marks are added
 * when the line is selected and the mouse is up.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.LineOper
{
    public class BezierLineOper : BaseTypeOper
    {
        private Bezier m_bezier = null;

        public BezierLineOper(ILine line)
            : base(line)
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public Bezier Bezier
        {
            get
            {
                if (m_bezier == null)
                    m_bezier = new Bezier();
                return m_bezier;
            }
        }

        public override void Draw(DrawingContext graphics, IDiagram dgm, Point[] screenPts)
        {
            if (!this.Line.Visible || screenPts.Length <= 1)
                return;
            graphics.DrawBezier(this.Bezier, this.Line.LinePattern.Pen, screenPts);
            if (this.Line.Selected && this.Line.MouseUpState)
            {
                graphics.DrawSelectedMark(screenPts);
            }
        }



    }
}
