/*
 * Finds where a straight connector meets a port, intersecting the line from the port's center
 * toward the reference point with the port's outline. GetCrossPoint chooses that reference point.
 * GetTempCrossPoint computes the crossing with GeoToolkit.GetCrossPoint over the port's corner
 * points.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class PortConnStraightInfer : BaseStraightInfer
    {
        public PortConnStraightInfer(IElement ele) : base(ele)
        {
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            Point[] ps = Element.GetScenePos(false);
            GetNearestEdgePoint(dgm, ps, point, out var p1, out var p2);
            Point cp = ((IShape)Element).GetCenterPoint();
            // Element must be an IShape for this cast. The crossing is taken against the polygon
            // of corners along the segment from the center to point.
            return GeoToolkit.GetCrossPoint(ps, cp, point);
        }

        /// <summary>
        /// Element must be a Port, otherwise the cast throws. The side number from Port.GetBorderNo
        /// selects a corner pair: 0 gives ps[0]–ps[1], 1 gives ps[1]–ps[2], 2 gives ps[3]–ps[2],
        /// and 3 gives ps[0]–ps[3]. Any other number leaves both outputs as ExtendClass.EmptyPoint.
        /// </summary>
        private void GetNearestEdgePoint(IDiagram dgm, Point[] ps, Point point,out Point p1,out Point p2)
        {
            Port port = (Port)this.Element;
            int borderNo = port.GetBorderNo(point);
            p1 = ExtendClass.EmptyPoint;
            p2 = ExtendClass.EmptyPoint;
            switch (borderNo)
            {
                case 0:
                    p1 = ps[0];
                    p2 = ps[1];
                    break;
                case 1:
                    p1 = ps[1];
                    p2 = ps[2];
                    break;
                case 2:
                    p1 = ps[3];
                    p2 = ps[2];
                    break;
                case 3:
                    p1 = ps[0];
                    p2 = ps[3];
                    break;
            }

        }

        /// <summary>
        /// A missing other end returns ExtendClass.EmptyPoint. A free other end provides its own
        /// cross point. An attached one gives the first or last key point depending on IsInput, or
        /// the attached element's center directly when the line has no key points.
        /// </summary>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            Point oPoint = ExtendClass.EmptyPoint;
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp == null) return ExtendClass.EmptyPoint;
            if (otherEp.AttachElem == null)
            {
                oPoint = otherEp.GetCrossPoint(false,false);
            }
            else
            {
                Point[] ps = ep.Line.GetKeyPoints();
                if (ps.Length != 0)
                {
                    if (ep.IsInput)
                        oPoint = ps[0];
                    else oPoint = ps[ps.Length - 1];
                }
                else
                {
                    oPoint = otherEp.AttachElem.GetCenterPoint(otherEp);
                }
            }

            return GetTempCrossPoint(dgm, ep, oPoint);
        }
    }
}
