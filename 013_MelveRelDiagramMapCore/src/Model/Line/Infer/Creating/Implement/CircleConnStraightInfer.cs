/*
 * Finds where a straight connector meets the element, treating its outline as an ellipse sized to
 * the width and height of its bounding corners. GetCrossPoint first chooses the point the line
 * comes from. GetTempCrossPoint then intersects the segment from the shape's center to that point
 * with the ellipse.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class CircleConnStraightInfer : BaseStraightInfer
    {

        public CircleConnStraightInfer(IElement ele) : base(ele)
        {
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // Element must be an IShape, otherwise the cast throws. Exactly one intersection is
            // returned as the cross point. Zero or several intersections give
            // ExtendClass.EmptyPoint.
            Point cp = ((IShape)Element).GetCenterPoint();
            Point[] ps = Element.GetScenePos(false);
            var kps = GeoToolkit.IntersectEllipseLine(cp, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, cp, point, true);
            if (kps.Count() == 1) return kps.ElementAt(0);
            return ExtendClass.EmptyPoint;
        }

        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // The reference point depends on the other end. A free other end supplies its own
            // cross point. An attached other end gives the line's first key point when this end is
            // the input, and its last key point otherwise. With no key points, the attached
            // element's center is used.
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp == null) return ExtendClass.EmptyPoint;
            Point oPoint = ExtendClass.EmptyPoint;
            if (otherEp.AttachElem == null)
            {
                oPoint = otherEp.GetCrossPoint(false, false);
            }
            else
            {
                Point[] ps = ep.Line.GetKeyPoints();
                if (ps.Length != 0)
                {
                    if (ep.IsInput) oPoint = ps[0];
                    else oPoint = ps[ps.Length - 1];
                }
                else
                {
                    if (otherEp.AttachElem == null)
                        oPoint = otherEp.GetCrossPoint(false, false);
                    else oPoint = otherEp.AttachElem.GetCenterPoint(otherEp);
                }

            }

            return GetTempCrossPoint(dgm, ep, oPoint);
        }
    }
}
