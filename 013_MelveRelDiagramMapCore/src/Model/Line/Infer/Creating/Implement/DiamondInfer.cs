/*
 * DiamondInfer plugs the diamond's straight and rectangular inferers into the base position
 * inferer. DiamondPointInfer adds a helper that snaps a point to one of the four side midpoints of
 * the diamond's bounding corners.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class DiamondInfer:BaseEndPointPositionInfer
    {
        /// <summary>
        /// Both inferers share the same element, so their geometry follows it as it moves.
        /// </summary>
        public DiamondInfer(IElement ele) : base(ele)
        {
            StraightInfer = new DiamondConnStraightInfer(ele);
            RectangularInfer=new DiamondConnRectangularInfer(ele);
        }
    }

    /// <summary>
    /// 在原有菱形推导的基础上增加了吸附在上下左右中点上，不再吸附在端点上
    /// </summary>
    public class DiamondPointInfer : EndPointPositionInfer
    {
        public DiamondPointInfer(Shape.Diamond ele) : base(ele)
        {
        }
        /// <summary>
        /// Builds the top, right, bottom and left midpoints and hands them to
        /// GeoToolkit.GetNearestPoint. For example, corners (0,0), (80,0) and (80,40) give the
        /// candidates (40,0), (80,20), (40,40) and (0,20).
        /// </summary>
        protected Point GetNearestPoint(Point point)
        {
            Point[] ps = Element.GetScenePos(false);
            var midX = (ps[0].X + ps[1].X) / 2;
            var midY = (ps[1].Y + ps[2].Y) / 2;
            Point p1 = new Point(midX, ps[0].Y);
            Point p2 = new Point(ps[1].X, midY);
            Point p3 = new Point(midX, ps[2].Y);
            Point p4 = new Point(ps[0].X, midY);
            return GeoToolkit.GetNearestPoint(new Point[] { p1, p2, p3, p4 }, point);
        }

    }
}
