/*
 * Draws a shallow history pseudostate as the inherited small circle with a plain "H" centered on
 * it. The H is painted after the base shape, using the border pen.
 */
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1200 // Using directives should be placed correctly

using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 浅历史状态
    /// </summary>
    public class ShallowHistory : SmallCircle
    {
        protected const int DEFAULT_WIDTH = 22;
        protected const int HISTORY_HEIGHT = 10;
        protected const int HISTORY_WIDTH = 6;
        protected const int MIN_TEXT_WIDTH = 40;

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);
            DrawDeepHistory(graphics, dgm);
        }

        protected virtual void DrawDeepHistory(DrawingContext graphics, IDiagram dgm)
        {
            var diagramCenter = dgm.GetDiagramPtByScenePt(GetCenterPoint());
            var pen = BorderPattern.Pen;
            int width = HISTORY_WIDTH, height = HISTORY_HEIGHT;

            // The H is centered on the element. With center (50, 50) its bars stand at x 47 and 53
            // from y 45 to 55, joined at y 50. Sizes are in diagram units, so the letter does not
            // scale with the element.
            double x = diagramCenter.X - (width / 2f), y = diagramCenter.Y - (height / 2f);
            graphics.DrawLine(pen, x, y, x, y + height);
            graphics.DrawLine(pen, x + width, y, x + width, y + height);
            graphics.DrawLine(pen, x, diagramCenter.Y, x + width, diagramCenter.Y);
        }
    }
}
