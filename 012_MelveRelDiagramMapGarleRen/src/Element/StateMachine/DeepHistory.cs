/*
 * Draws a deep history pseudostate as the inherited small circle with an "H" and a six-armed star
 * beside it. DrawShape lets the base draw the circle first, then DrawDeepHistory paints the mark
 * on top with the border pen, so the mark uses the element's line settings.
 */
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1200 // Using directives should be placed correctly

using System;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Point = Avalonia.Point;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 深度历史状态
    /// </summary>
    public class DeepHistory : SmallCircle
    {
        protected const int DEFAULT_WIDTH = 22;
        protected const int HISTORY_HEIGHT = 10;
        protected const int HISTORY_WIDTH = 6;
        protected const int MARGIN = 2;
        protected const int MIN_TEXT_WIDTH = 40;
        protected const int START_WIDTH = 7;

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);
            DrawDeepHistory(graphics, dgm);
        }

        protected virtual void DrawDeepHistory(DrawingContext graphics, IDiagram dgm)
        {
            // Offsets are added after the center is converted to diagram coordinates, so the mark
            // keeps a fixed size there and does not grow with the element.
            var center = dgm.GetDiagramPtByScenePt(GetCenterPoint());
            int width = HISTORY_WIDTH, height = HISTORY_HEIGHT;
            // The H spans 6 units left of the center and 5 above and below it. For example, center
            // (50, 50) gives bars at x 44 and 50 from y 45 to 55, joined at y 50.
            double x = center.X - width, y = center.Y - (height / 2);
            var pen = BorderPattern.Pen;
            graphics.DrawLine(
                pen,
                x,
                y,
                x,
                y + height);
            graphics.DrawLine(
                pen,
                x + width,
                y,
                x + width,
                y + height);
            graphics.DrawLine(
                pen,
                x,
                center.Y,
                x + width,
                center.Y);
            const int Unit = MARGIN;
            float radius = 3.5f;
            // The star's middle sits 5.5 units right of the center and 3.5 below the H's top. Each
            // of its three strokes runs 3.5 units either side of that point: one horizontal, two
            // slanted 60 degrees from it.
            var p1 = new Point(center.X + Unit + radius, y + radius);
            float angle30Hdis = (float)Math.Sin(Math.PI / 6) * radius,
                angle60Hdis = (float)Math.Sin(Math.PI / 3) * radius;

            graphics.DrawLine(pen, new Point(p1.X - radius, p1.Y), new Point(p1.X + radius, p1.Y));
            graphics.DrawLine(
                pen,
                new Point(p1.X + angle30Hdis, p1.Y - angle60Hdis),
                new Point(p1.X - angle30Hdis, p1.Y + angle60Hdis));
            graphics.DrawLine(
                pen,
                new Point(p1.X - angle30Hdis, p1.Y - angle60Hdis),
                new Point(p1.X + angle30Hdis, p1.Y + angle60Hdis));
        }
    }
}
