/*
 * Draws an exit point port as its base shape crossed by an X clipped to the ellipse inscribed in
 * its bounds. Each diagonal of the bounding corners is intersected with that ellipse, and the
 * chord between the two hits is drawn with the border pen.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using System.Linq;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 结束点
    /// </summary>
    public class ExitPoint : Port
    {
        protected const int WIDTH = 16;

        public ExitPoint()
        {
            // Turns off moving of the element's individual points.
            AllowPointMove = false;
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            base.DrawShape(graphics, diagram, screenPoints);
            var scenePt = GetScenePos(false);
            // Width comes from corner 0 to 1 and height from corner 1 to 2. A diagonal that yields
            // fewer than two intersections draws nothing.
            var width = scenePt[1].X - scenePt[0].X;
            var height = scenePt[2].Y - scenePt[1].Y;
            var center = diagram.GetDiagramPtByScenePt(GetCenterPoint());
            var dgmPt = diagram.GetDiagramPtsByScenePts(GetScenePos(false));
            var rst1 = GeoToolkit.IntersectEllipseLine(center, width, height, dgmPt[0], dgmPt[2], true)?.ToArray();
            if (rst1 != null && rst1.Length >= 2)
                graphics.DrawLine(BorderPattern.Pen, rst1[0], rst1[1]);
            var rst2 = GeoToolkit.IntersectEllipseLine(center, width, height, dgmPt[3], dgmPt[1], true)?.ToArray();
            if (rst2 != null && rst2.Length >= 2)
                graphics.DrawLine(BorderPattern.Pen, rst2[0], rst2[1]);
        }
    }
}
