/*
 * Finds where a straight connector meets an ellipse fitted to the element's bounding width and
 * height. GetCrossPoint picks the point the line arrives from. GetTempCrossPoint intersects the
 * segment from the center to that point with the ellipse.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class EllipseConnStraightInfer : BaseStraightInfer
    {

        public EllipseConnStraightInfer(IElement ele) : base(ele)
        {
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // An element that is not an IShape falls through to ExtendClass.EmptyPoint instead of
            // throwing.
            if (Element is IShape shape)
            {
                Point cp = shape.GetCenterPoint();
                Point[] ps = shape.GetScenePos(false);
                var kps = GeoToolkit.IntersectEllipseLine(cp, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, cp, point,
                    true);
                // Only a single intersection counts. No hit, or more than one, ends in
                // ExtendClass.EmptyPoint.
                if (kps.Count() == 1) return kps.ElementAt(0);
            }

            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// Returns ExtendClass.EmptyPoint when the line has no other end. A free other end provides
        /// its own cross point. For an attached one, this uses the first key point if this end is
        /// the input and the last key point otherwise, falling back to the other element's center
        /// when there are no key points.
        /// </summary>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            var otherEp = ep.GetOtherEndPoint();
            if (otherEp == null) return ExtendClass.EmptyPoint;
            var thisPt=((IShape)Element).GetCenterPoint();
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
                    if (ep.IsInput)
                        oPoint = ps[0];
                    else oPoint = ps[ps.Length - 1];
                }
                else
                {
                    if (otherEp.AttachElem == null)
                        oPoint = otherEp.GetCrossPoint(false, false);
                    else oPoint = otherEp.AttachElem.GetCenterPoint(otherEp);
                }

            }
            
            return GetTempCrossPoint(dgm, ep,  oPoint);
        }
    }
}
