/*
 * Finds where a straight connection line meets a rectangle shape's border. GetCrossPoint picks a
 * reference point for the other end: that end's own crossing point when it is free, the key point
 * next to this end, or the other element's centre. GetTempCrossPoint then intersects the segment
 * from this shape's centre to that point with the shape's outline. Shapes shown as an image go to
 * GetCrossPointWhenShowImage, while nested shapes skip the reference point and use the larger
 * shape's nearest corner.
 */
using Avalonia;
using System;
using System.Linq;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class RectangleConnStraightInfer : BaseStraightInfer
    {
        public RectangleConnStraightInfer(IElement ele) : base(ele)
        {

        }

        // 已考虑 ShowImage 的图形
        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // point 为按住鼠标的点，
            if (Element is IShape currShape)
            {
                // 当前图形的重心点
                Point center = currShape.GetCenterPoint();
                // 当前图形坐标
                Point[] currPoints = currShape.GetScenePos(false);

                // Only a Rectangle whose stereotype shows an image, alone or with text, takes the
                // image path; every other shape uses the outline intersection.
                if (Element is Model.Shape.Rectangle rect && (rect.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage || rect.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText))
                {
                    return GetCrossPointWhenShowImage(dgm, rect, point);
                }

                // 当前图形与其他图形的交点 
                Point crossPoint = GeoToolkit.GetCrossPoint(currPoints, center, point);
                if (crossPoint != ExtendClass.EmptyPoint) return crossPoint;
            }

            // Reached when Element is not an IShape or the segment does not cross the outline.
            return ExtendClass.EmptyPoint;

        }



        /// <summary>
        /// Returns the midpoint of the given side of this element's scene box, and the box centre
        /// for any number outside 0 to 3. With corners (0,0), (100,0), (100,50), (0,50) it gives
        /// (100, 25) for side 1 and (50, 25) for side 7.
        /// </summary>
        public Point GetElementEdgeMiddlePoint(int borderNo)
        {
            Point[] pts = Element.GetScenePos(false);
            switch (borderNo)
            {
                case 0:
                    return new Point((pts[0].X + pts[1].X) / 2, pts[0].Y);
                case 1:
                    return new Point(pts[1].X, (pts[1].Y + pts[2].Y) / 2);
                case 2:
                    return new Point((pts[3].X + pts[2].X) / 2, pts[2].Y);
                case 3:
                    return new Point(pts[0].X, (pts[0].Y + pts[3].Y) / 2);
                default:
                    return new Point((pts[0].X + pts[1].X) / 2, (pts[1].Y + pts[2].Y) / 2);
            }
        }

        // 已考虑 ShowIamge 的图形
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // ep 为待连线端点
            IEndPoint otherEndPoint = ep.GetOtherEndPoint()!;
            if(otherEndPoint == null) return ExtendClass.EmptyPoint;

            // 两个端点所依附的图形
            IShape src = ep.AttachElem as IShape;
            IShape trg = otherEndPoint.AttachElem as IShape;
            // The nested test needs two distinct shapes; when their rectangles are equal both
            // Contains calls hold.
            if (src != null && trg != null && src != trg && (src.GetSceneRectangle().Contains(trg.GetSceneRectangle()) || trg.GetSceneRectangle().Contains(src.GetSceneRectangle())))
            {
                return GetCrossPointWhenContain(dgm, ep, src, trg);
            }

            // 未依附端点图形时
            Point tempPoint = ExtendClass.EmptyPoint;
            if (otherEndPoint.AttachElem == null)
            {
                tempPoint = otherEndPoint.GetCrossPoint(false, false);
            }
            else
            {
                // 当线上不只一个关键点的时候，如果两个端点依附在一个图形上
                Point[] otherPts = ep.Line.GetKeyPoints();
                if (otherPts.Length != 0)
                {
                    // With several key points and both ends on the same element, the end is placed
                    // on that element at the same side and distance as the neighbouring key point
                    // (the first for an input end, the last otherwise), with no intersection.
                    if (otherPts.Length > 1 && ep.AttachElem != null && ep.GetOtherEndPoint() != null && ep.AttachElem == otherEndPoint.AttachElem)
                    {
                        var pt = ep.IsInput ? otherPts[0] : otherPts[otherPts.Length - 1];
                        int borderNo1 = ep.AttachElem.GetBorderNo(pt);
                        int distance1 = ep.AttachElem.GetPointDistance(borderNo1, pt);
                        return ep.AttachElem.GetDistancePoint(borderNo1, distance1);
                    }
                    else if (ep.IsInput)
                        tempPoint = otherPts[0];
                    else
                        tempPoint = otherPts[otherPts.Length - 1];
                }
                else
                {
                    tempPoint = otherEndPoint.AttachElem.GetCenterPoint(otherEndPoint);
                }
            }

            return GetTempCrossPoint(dgm, ep, tempPoint);
        }


        /// <summary>
        /// 获取包含状态下的交点
        /// </summary>
        private Point GetCrossPointWhenContain(IDiagram dgm, IEndPoint ep, IShape src, IShape trg)
        {
            // 全部在内
            var srcRect = src.GetSceneRectangle();
            var trgRect = trg.GetSceneRectangle();
            // When ep sits on src, the result belongs to src: its corner if src is the larger
            // shape, otherwise a crossing on its outline; the else branch does the same for trg,
            // and equal rectangles take the src-contains-trg branch.
            if (ep.AttachElem == src)
            {
                if (srcRect.Contains(trgRect))
                {
                    return GetCrossPointNearestPoint(src, trg, true);
                }
                else
                {
                    return GetCrossPointNearestPoint(trg, src, false);
                }
            }
            else
            {
                if (srcRect.Contains(trgRect))
                {
                    return GetCrossPointNearestPoint(src, trg, false);
                }
                else
                {
                    return GetCrossPointNearestPoint(trg, src, true);
                }
            }
        }

        /// <summary>
        /// Finds the corner of bigShape nearest smallShape's centre, keeping the first corner on
        /// ties, and returns it when getBigShape is set. Otherwise it returns where the segment
        /// from smallShape's centre to that corner crosses smallShape's outline. Corners (0,0),
        /// (200,0), (200,100), (0,100) and centre (170,30) pick (200,0), about 42.4 away.
        /// </summary>
        private Point GetCrossPointNearestPoint(IShape bigShape, IShape smallShape, bool getBigShape)
        {
            var pts = bigShape.GetScenePos(false);
            var trgPt = smallShape.GetCenterPoint();
            int idx = 0;
            double minValue = int.MaxValue;
            for (int i = 0; i < pts.Length; i++)
            {
                // 当前图形与其他图形的交点 
                var tmpValue = GeoToolkit.GetDistance(pts[i], trgPt);
                if (minValue > tmpValue)
                {
                    idx = i;
                    minValue = tmpValue;
                }
            }

            if (getBigShape)
            {
                // 这里修改是为了修正空值，而导致的表现上的差异
                if (idx == 0 && pts[idx] == ExtendClass.EmptyPoint)
                {
                    return new Point(1, 1);
                }
                return pts[idx];
            }
            else
            {
                // 当前图形与传进来的EndPoint的端点图形的相交的坐标点
                var points = smallShape.GetScenePos(false);
                var crossPoint = GeoToolkit.GetCrossPoint(points, trgPt, pts[idx]);
                return crossPoint;
            }
        }



    }
}
