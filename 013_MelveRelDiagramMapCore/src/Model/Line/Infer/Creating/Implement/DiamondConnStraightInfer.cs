/*
 * Finds where a straight connector meets a diamond-attached element, computing the crossing
 * against an ellipse sized to the element's bounding width and height. GetCrossPoint works out
 * where the line comes from. GetTempCrossPoint intersects the segment from the element's center to
 * that point with the ellipse.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class DiamondConnStraightInfer : BaseStraightInfer
    {

        public DiamondConnStraightInfer(IElement ele) : base(ele)
        {
        }

        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // This cast to IShape throws for elements that are not shapes. A result is given only
            // when the intersection yields exactly one point; otherwise ExtendClass.EmptyPoint is
            // returned.
            Point cp = ((IShape)Element).GetCenterPoint();
            Point[] ps = Element.GetScenePos(false);
            var kps = GeoToolkit.IntersectEllipseLine(cp, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, cp, point, true);
            if (kps.Count() == 1) return kps.ElementAt(0);
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// With no other end the result is ExtendClass.EmptyPoint. A free other end contributes its
        /// own cross point. An attached other end gives the first key point for an input end and
        /// the last key point otherwise, or the attached element's center when the line has no key
        /// points.
        /// </summary>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            var otherEp = ep.GetOtherEndPoint();
            if( otherEp == null ) return ExtendClass.EmptyPoint;
            Point oPoint = ExtendClass.EmptyPoint;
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
                    if( otherEp.AttachElem==null)
                        oPoint = otherEp.GetCrossPoint(false,false);
                    else oPoint = otherEp.AttachElem.GetCenterPoint(otherEp);
                }

            }

            return GetTempCrossPoint(dgm, ep, oPoint);
        }
    }
}
