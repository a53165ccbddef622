/*
 * For ends on a line element, the temporary point is the perpendicular foot on the element, and
 * the settled point comes from the end's stored position.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class LineConnStraightInfer : BaseStraightInfer
    {
        public LineConnStraightInfer(IElement ele) : base(ele)
        {
        }
        /// <summary>
        /// Drops a perpendicular from point onto the element's scene points and returns the foot
        /// written by the helper.
        /// </summary>
        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {

            Point[] ps=Element.GetScenePos(false);
            Point inter = ExtendClass.EmptyPoint;
            int borderNo;
            GeoToolkit.GetVerticalCrossPoint(point, ps, out borderNo, out inter);
            return inter;
        }

        /// <summary>
        /// Ignores the other end and the diagram entirely. The point comes from the end's saved
        /// BorderNo and Distance via GetDistancePoint.
        /// </summary>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            return Element.GetDistancePoint(ep.BorderNo, ep.Distance);
        }
    }
}
