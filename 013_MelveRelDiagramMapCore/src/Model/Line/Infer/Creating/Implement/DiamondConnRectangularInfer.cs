/*
 * Computes orthogonal routing geometry for connector ends on a diamond, snapping each end to the
 * middle of a side of its bounding corners rather than to a tip. Every method reads the corners
 * with GetScenePos(false), with ps[0]–ps[1] as the top edge and ps[1]–ps[2] as the right edge. A
 * side index from 0 to 3 (top, right, bottom, left) comes from
 * GeoToolkit.GetNearestIndexWithShape. That index selects a midpoint, an outward ray, or a pair of
 * rays offset 20 units outward. GetRevisePointWhenLogMosPtInShape reuses GetRevisePoint after the
 * nearest-side lookup.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class DiamondConnRectangularInfer:BaseRectangularInfer
    {
        public DiamondConnRectangularInfer(IElement ele) : base(ele)
        {
        }

        /// <summary>
        /// Supplies no edge rays, as an empty array.
        /// </summary>
        public override RayLine[] GetEdgeRayLine()
        {
            return [];
        }

        /// <summary>
        /// Produces one ray from the nearest side's midpoint, pointing straight out from the shape,
        /// with its far end at coordinate ±10000. For example, with corners (10,10), (50,10) and
        /// (50,30), side 2 starts at (30,30) and ends at (30,10000).
        /// </summary>
        public override RayLine GetRayLine(IShape srcShape, Point scenePt)
        {
            Point[] ps = Element.GetScenePos(false);
            int idx = GeoToolkit.GetNearestIndexWithShape(ps, scenePt);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            switch (idx)
            {
                case 0:return new RayLine(ResizeType.T,new Point(midX, ps[0].Y), new Point(midX, -10000)); 
                case 1:return new RayLine(ResizeType.R,new Point(ps[1].X, midY), new Point(10000, midY));
                case 2:return new RayLine(ResizeType.S,new Point(midX, ps[2].Y), new Point(midX, 10000));
                case 3:return new RayLine(ResizeType.L,new Point(ps[0].X, midY), new Point(-10000, midY));
                // Indices other than 0–3 return RayLine.Empty.
                default: return RayLine.Empty;
            }
        }

        /// <summary>
        /// Both rays begin 20 units beyond the nearest side's midpoint and run along that side,
        /// rls[0] toward +10000 and rls[1] toward -10000. An unmatched index leaves both array
        /// slots at their default.
        /// </summary>
        public override RayLine[] GetOutOfLine(IShape otherShape, Point scenePt, bool isTrg = true)
        {
            Point[] ps = Element.GetScenePos(false);
            RayLine[] rls = new RayLine[2];
            int idx = GeoToolkit.GetNearestIndexWithShape(ps, scenePt);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            switch (idx)
            {
                case 0:
                    rls[1] = new RayLine(ResizeType.T,new Point(midX, ps[0].Y - 20), new Point(-10000, ps[0].Y - 20));
                    rls[0] = new RayLine(ResizeType.T,new Point(midX, ps[0].Y - 20), new Point(10000, ps[0].Y - 20));
                    break;
                case 1:
                    rls[1] =  new RayLine(ResizeType.R,new Point(ps[1].X + 20, midY), new Point(ps[1].X + 20, -10000));
                    rls[0] =  new RayLine(ResizeType.R,new Point(ps[1].X + 20, midY), new Point(ps[1].X + 20, 10000));
                    break;
                case 2:
                    rls[1] =  new RayLine(ResizeType.S,new Point(midX, ps[2].Y + 20), new Point(-10000, ps[2].Y + 20));
                    rls[0] =  new RayLine(ResizeType.S,new Point(midX, ps[2].Y + 20), new Point(10000, ps[2].Y + 20));
                    break;
                // On the left side with ps[0].X=10, both rays start at x=-10 and run down and up
                // respectively.
                case 3:
                    rls[1] =  new RayLine(ResizeType.L,new Point(ps[0].X - 20, midY), new Point(ps[0].X - 20, -10000));
                    rls[0] =  new RayLine(ResizeType.L,new Point(ps[0].X - 20, midY), new Point(ps[0].X - 20, 10000));
                    break;
            }

            return rls;
        }

        public override Point GetRevisePointWhenLogMosPtInShape(Point logicMosPt)
        {
            Point[] ps = Element.GetScenePos(false);
            int idx = GeoToolkit.GetNearestIndexWithShape(ps, logicMosPt);
            return GetRevisePoint(logicMosPt, idx);
        }

        /// <summary>
        /// scenePt plays no part in the result, which is always the center of the bounding corners.
        /// </summary>
        public override Point GetRevisePointWhenSelfConn( Point scenePt)
        {
            Point[] ps = Element.GetScenePos(false);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            return new Point(midX, midY);
        }

        /// <summary>
        /// Maps 0–3 to the top, right, bottom and left midpoints. Any other borderNo passes scenePt
        /// back as is.
        /// </summary>
        public override Point GetRevisePoint(Point scenePt, int borderNo)
        {
            Point[] ps = Element.GetScenePos(false);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            switch (borderNo)
            {
                case 0: return new Point(midX, ps[0].Y );
                case 1: return new Point(ps[1].X, midY);
                case 2: return new Point(midX, ps[2].Y);
                case 3: return new Point(ps[0].X, midY) ;
                default: return scenePt;
            }
        }
    }
}
