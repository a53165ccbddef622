/*
 * Computes orthogonal routing geometry for connector ends attached to a shape, so that every end
 * snaps to the middle of one side of the shape's bounding corners. Each method reads the corners
 * with GetScenePos(false) and treats ps[0]–ps[1] as the top edge and ps[1]–ps[2] as the right
 * edge. It gets a side index from GeoToolkit.GetNearestIndexWithShape, using 0 for top, 1 for
 * right, 2 for bottom and 3 for left. From that index it builds a side midpoint, one outward ray,
 * or two parallel rays pushed 20 units out. GetRevisePointWhenLogMosPtInShape chains the
 * nearest-side lookup into GetRevisePoint.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class CircleConnRectangularInfer:BaseRectangularInfer
    {
        public CircleConnRectangularInfer(IElement ele) : base(ele)
        {
        }

        /// <summary>
        /// Returns an empty array, so this shape adds no edge rays to the routing.
        /// </summary>
        public override RayLine[] GetEdgeRayLine()
        {
            return [];
        }

        /// <summary>
        /// Builds a ray from the nearest side's midpoint, running perpendicular to that side and
        /// away from the shape, with its far end set to coordinate 10000 or -10000. For example,
        /// with corners (0,0), (100,0) and (100,60), midX is 50 and midY is 30, and side 1 gives a
        /// ray from (100,30) to (10000,30).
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
                // A side index outside 0–3 yields RayLine.Empty.
                default: return RayLine.Empty;
            }
        }

        /// <summary>
        /// Returns two rays that both start 20 units outside the nearest side's midpoint and run
        /// parallel to that side in opposite directions. rls[0] heads toward +10000 and rls[1]
        /// toward -10000. If the index is outside 0–3, both slots keep their default value.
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
                    // With the top edge at y=0 and midX=50, both rays start at (50,-20), then head
                    // left and right.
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
                case 3:
                    rls[1] =  new RayLine(ResizeType.L,new Point(ps[0].X - 20, midY), new Point(ps[0].X - 20, -10000));
                    rls[0] =  new RayLine(ResizeType.L,new Point(ps[0].X - 20, midY), new Point(ps[0].X - 20, 10000));
                    break;
            }

            return rls;
        }

        /// <summary>
        /// Ignores scenePt and returns the middle of the bounding corners, halfway across the width
        /// and the height.
        /// </summary>
        public override Point GetRevisePointWhenSelfConn(Point scenePt)
        {
            Point[] ps = Element.GetScenePos(false);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            return new Point(midX, midY);
        }

        public override Point GetRevisePointWhenLogMosPtInShape(Point logicMosPt)
        {
            Point[] ps = Element.GetScenePos(false);
            int idx = GeoToolkit.GetNearestIndexWithShape(ps, logicMosPt);
            return GetRevisePoint(logicMosPt, idx);
        }

        /// <summary>
        /// borderNo 0, 1, 2 and 3 map to the top, right, bottom and left side midpoints. Any other
        /// number returns scenePt unchanged.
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
