/*
 * Gives ellipse-attached connector ends rectangular routing support that adds no edge rays. It
 * also maps a side number to the midpoint of that side of the bounding corners.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class EllipseConnRectangularInfer : BaseRectangularInfer
    {
        public EllipseConnRectangularInfer(IElement ele) : base(ele)
        {
        }

        public override RayLine[] GetEdgeRayLine()
        {
            return [];
        }

        /// <summary>
        /// Numbers 0–3 give the top, right, bottom and left midpoints. Any other number returns
        /// scenePt unchanged.
        /// </summary>
        public override Point GetRevisePoint(Point scenePt, int borderNo)
        {
            Point[] ps = Element.GetScenePos(false);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            switch (borderNo)
            {
                case 0: return new Point(midX, ps[0].Y);
                case 1: return new Point(ps[1].X, midY);
                case 2: return new Point(midX, ps[2].Y);
                case 3: return new Point(ps[0].X, midY);
                default: return scenePt;
            }
        }
    }
}
