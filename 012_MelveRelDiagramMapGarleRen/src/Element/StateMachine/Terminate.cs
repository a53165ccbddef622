/*
 * Draws a state-machine terminate node as the base small circle with an X across it. Each stroke
 * of the X is a diagonal of the shape's box, clipped to the ellipse.
 */
using Avalonia;
using Avalonia.Media;

using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    public class Terminate : SmallCircle
    {
        private const int DEFAULT_WIDTH = 16;

        public Terminate()
        {
            VisibleOptimalSize = false;
            AllowGotoMark = false;
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);

            // The ellipse axes come from the scene corners: a is the X span from corner 0 to
            // corner 1, and b is the Y span from corner 1 to corner 2; the centre and corners are
            // converted to diagram coordinates before intersecting.
            Point[] scenePs = GetScenePos(false);
            double a = scenePs[1].X - scenePs[0].X;
            double b = scenePs[2].Y - scenePs[1].Y;
            Point diagPt = Diagram.GetDiagramPtByScenePt(GetCenterPoint());
            Point[] diagPs = Diagram.GetDiagramPtsByScenePts(GetScenePos(false));

            // The diagonal from corner 0 to corner 2 gives one stroke of the X, and each stroke is
            // drawn only when the intersection yields at least two points.
            Point[] points1 = GeoToolkit.IntersectEllipseLine(diagPt, a, b, diagPs[0], diagPs[2], true)?.ToArray();
            if (points1 != null && 2 <= points1.Length)
            {
                graphics.DrawLine(BorderPattern.Pen, points1[0], points1[1]);
            }

            // The other diagonal, from corner 1 to corner 3, completes the X.
            Point[] points2 = GeoToolkit.IntersectEllipseLine(diagPt, a, b, diagPs[1], diagPs[3], true)?.ToArray();
            if (points2 != null && 2 <= points2.Length)
            {
                graphics.DrawLine(BorderPattern.Pen, points2[0], points2[1]);
            }
        }

        /// <summary>
        /// Only forwards to the base; a terminate node adds nothing when its stereotype names
        /// change.
        /// </summary>
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
        }
    }
}
