using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Shape;
using System;
using Avalonia.LogicalTree;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating
{
    /// <summary>
    /// 正交变换实现类基类;
    /// </summary>
    public class BaseRectangularInfer : EndPointPositionInfer, IRectangularPointInfer
    {
        /// <summary>
        /// 创建一个新的正交变换实现类;
        /// </summary>
        /// <param name="ele"></param>
        public BaseRectangularInfer(IElement ele) : base(ele)
        { }

        /// <summary>
        /// 获取端点相对于当前元素的交叉位置;（Ep必须和Elem绑定）
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="ep">端点;</param>
        /// <param name="realValue"></param>
        /// <returns></returns>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // Starts from the element's own point for the endpoint's border number and distance;
            // with realValue true this point is returned unchanged.
            Point ret = Element.GetDistancePoint(ep.BorderNo, ep.Distance);
            if (!realValue)
            {
                // Only a Rectangle whose stereotype draws an image (with or without text) is
                // adjusted, since the visible outline is then the image rather than the shape
                // bounds; every other element keeps the raw point.
                if(Element is Rectangle rcElem && (rcElem.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage 
                    || rcElem.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText))
                    ret = GetCrossPointWhenShowImage(dgm, rcElem, ep.BorderNo, ret);
            }
            return ret;
        }

        /// <summary>
        /// 获取评估交叉点;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="rcElem">矩形对象;</param>
        /// <param name="pt">直线的位置坐标系；</param>
        /// <returns></returns>
        protected Point GetCrossPointWhenShowImage(IDiagram dgm, Rectangle rcElem, int borderNo, Point pt)
        {
            // Moves the point off the image box. The top and bottom cases snap Y to the image
            // edge, and the side cases put X 10 units beyond it. The right, bottom and left cases
            // then push past the text box when the point falls within its span. Example: border 1
            // with pt (100,50) and image Right 80 gives (90,50); a visible text box spanning Y
            // 40..60 with Right 120 turns that into (120,50).
            Point ret = ExtendClass.EmptyPoint;
            Rect rcTxt = ExtendClass.EmptyRect;
            // rcTxt stays the empty rect when text is hidden, which makes every IsEmpty test below
            // skip the text adjustment.
            if (rcElem.TextMeta.Visible) rcTxt = rcElem.TextMeta.GetSceneRectangle();
            Rect imgRc = rcElem.GetImageRectangle(dgm, rcElem.GetScenePos(false));
            switch (borderNo)
            {
                case 0://上边框;
                    // Top border: only the image's top Y is applied, with no text check.
                    ret = new Point(pt.X, imgRc.Y);
                    break;
                case 1://右边边框;
                    ret = new Point(imgRc.Right + 10, pt.Y);
                    if(!rcTxt.IsEmpty() && ret.Y>=rcTxt.Top && ret.Y <= rcTxt.Bottom) ret=new Point(rcTxt.Right,ret.Y);
                    break;
                case 2:
                    ret = new Point(pt.X, imgRc.Bottom);
                    if (!rcTxt.IsEmpty() && ret.X >= rcTxt.Left && ret.X <= rcTxt.Right) ret = new Point(ret.X, rcTxt.Bottom);
                    break;
                case 3:
                    ret = new Point(imgRc.X - 10, pt.Y);
                    if (!rcTxt.IsEmpty() && ret.Y >= rcTxt.Top && ret.Y <= rcTxt.Bottom) ret = new Point(rcTxt.Left, ret.Y);
                    break;
                // Any border number outside 0..3 returns the input point unchanged.
                default://-1；
                    ret = pt;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 获取注视点发出的四条注视线;（传入的点是场景点）
        /// </summary>
        /// <param name="otherShape">另外一个与连线关联的矩形;</param>
        /// <param name="scenePt">场景点;</param>
        public virtual RayLine[] GetRayLines(IShape otherShape, Point scenePt)
        {
            // Chooses between the two ray builders by whether the point lies inside the element's
            // scene rectangle.
            if(((IShape) Element).GetSceneRectangle().Contains(scenePt)) {
                return GetRayLinesWhenInShape(scenePt);
            }
            else {
                return GetRayLinesWhenOutShape(scenePt);
            }
        }

        /// <summary>
        /// 注视点在图形里；
        /// </summary>
        /// <param name="inShapePt">场景中图形内的点；</param>
        /// <returns></returns>
        protected virtual RayLine[] GetRayLinesWhenInShape(Point inShapePt)
        {
            // Builds four rays, one from the midpoint of each border, pointing straight away from
            // the shape to a far coordinate; array index i equals border number i. Example:
            // corners (0,0),(100,0),(100,50),(0,50) give ray 0 from (50,0) to (50,-10000) and ray
            // 1 from (100,25) to (10000,25).
            RayLine[] ret = new RayLine[4];
            Point[] pts = Element.GetScenePos(false);
            //设置上边与下边；
            double centerX = (pts[0].X + pts[1].X) / 2;
            // centerY is taken from the left side, pts[0] to pts[3]; for an axis-aligned rectangle
            // the right side gives the same value.
            double centerY = (pts[0].Y + pts[3].Y) / 2;
            Point beginPt = new Point(centerX, pts[0].Y);
            Point endPt = new Point(beginPt.X, -10000);
            ret[0] = new RayLine(0, beginPt, endPt);
            //右
            beginPt = new Point(pts[1].X, centerY);
            endPt = new Point(10000, beginPt.Y);
            ret[1] = new RayLine(1, beginPt, endPt);
            beginPt = new Point(centerX, pts[2].Y);
            endPt = new Point(beginPt.X, 10000);
            ret[2] = new RayLine(2, beginPt, endPt);
            beginPt = new Point(pts[0].X, centerY);
            endPt = new Point(-10000, beginPt.Y);
            ret[3] = new RayLine(3, beginPt, endPt);
            return ret;
        }

        /// <summary>
        /// 注视点在图形之外；
        /// </summary>
        /// <param name="outShapePt"></param>
        /// <returns></returns>
        protected virtual RayLine[] GetRayLinesWhenOutShape(Point outShapePt)
        {
            //传入的点是场景坐标点,
            RayLine[] ret = new RayLine[4];
            // Produces the same four outward midpoint rays as the inside case, ordered by border
            // number.
            Point[] pts = Element.GetScenePos(false);
            //设置上边与下边；
            double centerX = (pts[0].X + pts[1].X) / 2;
            double centerY = (pts[0].Y + pts[3].Y) / 2;
            Point beginPt = new Point(centerX, pts[0].Y);
            Point endPt = new Point(beginPt.X, -10000);
            ret[0]=new RayLine(0, beginPt, endPt) ;
            //右
            beginPt = new Point(pts[1].X, centerY);
            endPt = new Point(10000, beginPt.Y);
            ret[1] = new RayLine(1, beginPt, endPt);
            beginPt = new Point(centerX, pts[2].Y);
            endPt = new Point(beginPt.X, 10000);
            ret[2] = new RayLine(2, beginPt, endPt);
            beginPt = new Point(pts[0].X, centerY);
            endPt = new Point(-10000, beginPt.Y);
            ret[3] = new RayLine(3, beginPt, endPt);
            return ret;
        }

        /// <summary>
        /// 获取物体的边框所在的直线;
        /// </summary>
        /// <returns></returns>
        public virtual RayLine[] GetEdgeRayLine()
        {
            // Each edge becomes a RayLine between two corners, tagged with its border number; the
            // bottom and left edges start at pts[3] and pts[0], so with the corner order used here
            // every edge runs left-to-right or top-to-bottom.
            Point[] pts = Element.GetScenePos(false);
            // With no corner points an empty array is returned instead of indexing into pts.
            if (pts.Length == 0) return Array.Empty<RayLine>();
            //求得上边界线;
            RayLine[] ret = new RayLine[]
            {
                new RayLine(0,pts[0],pts[1]),
                new RayLine(1,pts[1],pts[2]),
                new RayLine(2,pts[3],pts[2]),
                new RayLine(3,pts[0],pts[3])
            };
            return ret;
        }

        /// <summary>
        /// 获取点所在的边界线或者；（传入的点是物体坐标点）
        /// </summary>
        /// <param name="srcShape"></param>
        /// <param name="scenePt">是场景点;</param>
        /// <returns></returns>
        public virtual RayLine GetRayLine(IShape srcShape, Point scenePt)
        {
            Point[] pts = Element.GetScenePos(false);
            // edgeIndex is the border that GeoToolkit reports as nearest to scenePt; the ray
            // starts on that border, lined up with scenePt.
            int edgeIndex = GeoToolkit.GetNearestIndexWithShape(pts, scenePt);
            // When the other shape is attached to this element or lies fully inside it, the ray
            // points inward across the shape (the top border heads to +10000 Y, the right border
            // to -10000 X, and so on); otherwise it points outward.
            if (srcShape.AttachID == Element.ID ||((IShape) Element).GetSceneRectangle().Contains(srcShape.GetSceneRectangle()))
            {
                switch (edgeIndex)
                {
                    case 0:
                        return new RayLine(0, new Point(scenePt.X, pts[0].Y), new Point(scenePt.X, 10000));
                    case 1:
                        return new RayLine(1, new Point(pts[1].X, scenePt.Y), new Point(-10000, scenePt.Y));
                    case 2:
                        return new RayLine(2, new Point(scenePt.X, pts[2].Y), new Point(scenePt.X,-10000));
                    case 3:
                        return new RayLine(3, new Point(pts[0].X, scenePt.Y), new Point(10000, scenePt.Y));
                }
            }
            else {
                switch (edgeIndex)
                {
                    case 0:
                        return new RayLine(0, new Point(scenePt.X, pts[0].Y), new Point(scenePt.X, -10000));
                    case 1:
                        return new RayLine(1, new Point(pts[1].X, scenePt.Y), new Point(10000, scenePt.Y));
                    case 2:
                        return new RayLine(2, new Point(scenePt.X, pts[2].Y), new Point(scenePt.X, 10000));
                    case 3:
                        return new RayLine(3, new Point(pts[0].X, scenePt.Y), new Point(-10000, scenePt.Y));
                }
            }

            // Reached when the nearest-edge index is not 0..3.
            return RayLine.Empty;
        }

        /// <summary>
        /// 获取指定边界的端射线对象;（端点应该大致重合）
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        public virtual RayLine GetRayLine(int borderNo,Point scenePt)
        {
            Point[] pts = Element.GetScenePos(false);
            if (pts.Length == 0) return RayLine.Empty;
            // The ray starts at the midpoint of the chosen border whatever scenePt is. Example:
            // corners (0,0),(100,0),(100,50) give scenecX 50 and scenecY 25, so border 1 yields a
            // ray from (100,25) to (10000,25).
            double scenecX = (pts[0].X + pts[1].X) / 2;
            double scenecY = (pts[1].Y + pts[2].Y) / 2;
            switch (borderNo)
            {
                case 0:
                    return new RayLine(0, new Point(scenecX, pts[0].Y), new Point(scenecX, -10000));
                case 1:
                    return new RayLine(1, new Point(pts[1].X, scenecY), new Point(10000, scenecY));
                case 2:
                    return new RayLine(2, new Point(scenecX, pts[2].Y), new Point(scenecX, 10000));
                case 3:
                    return new RayLine(3, new Point(pts[0].X, scenecY), new Point(-10000, scenecY));
            }
            // Border numbers outside 0..3 give RayLine.Empty.
            return RayLine.Empty;
        }

        /// <summary>
        /// 获取线段的端点与连线端点相点的无穷直线；
        /// </summary>
        /// <param name="rayline">获取的射线;</param>
        /// <returns></returns>
        public virtual RayLine[] GetOutOfLine(RayLine rayline)
        {
            Point[] pts = Element.GetScenePos(false);
            if (pts.Length == 0) return Array.Empty<RayLine>();
            Point fivePt = rayline.StartPoint;
            switch (rayline.BorderNo)
            {
                case 0:
                    // Top border example: start (40,0) with top Y 0 gives base (40,-20) and two
                    // horizontal rays, to (10000,-20) and (-10000,-20), one each way.
                    Point ptt = new Point(fivePt.X, pts[0].Y-20);
                    Point ept = new Point(10000, ptt.Y);
                    Point ept2 = new Point(-10000, ptt.Y);

                    return new RayLine[] { new RayLine(0, ptt, ept),new RayLine(0,ptt,ept2) };
                case 1:
                    // Right and left borders give a vertical pair instead, one ray to +10000 Y and
                    // one to -10000 Y.
                    Point ptr = new Point(pts[1].X + 20,fivePt.Y);
                
                    Point eptr = new Point(ptr.X, 10000);
                    Point eptr2 = new Point(ptr.X, -10000);
                    return new RayLine[] { new RayLine(1, ptr, eptr),new RayLine(1, ptr, eptr2) };
                case 2:
                    Point ptd = new Point(fivePt.X, pts[2].Y + 20);
                    Point eptd = new Point(10000, ptd.Y);
                    Point eptd2 = new Point(-10000, ptd.Y);
                    return new RayLine[] { new RayLine(2, ptd, eptd),new RayLine(2,ptd,eptd2) };
                case 3:

                    Point ptl = new Point(pts[0].X - 20,fivePt.Y);
                    
                    Point eptl = new Point(ptl.X, 10000);
                    Point eptl2 = new Point(ptl.X, -10000);
                    return new RayLine[] { new RayLine(3, ptl, eptl),new RayLine(3,ptl,eptl2) };
            }
            return Array.Empty<RayLine>();
        }

        /// <summary>
        /// 获取外射线;（传入的点在场景中）
        /// </summary>
        /// <param name="otherShape">关联的他方对象;</param>
        /// <param name="logPt">场景中的当前边界与线段的交汇点;</param>
        /// <param name="isTrg">是场景点;</param>
        public virtual RayLine[] GetOutOfLine(IShape otherShape, Point logPt, bool isTrg = true)
        {
            Point[] pts = Element.GetScenePos(false);
            if (pts.Length == 0) return Array.Empty<RayLine>();
            // The border is chosen from the original logPt, before the substitution below, so a
            // non-target end keeps the border of its real point but is placed at the centre.
            int edgeIndex = GetEdgeIndexWhenLogMosPtInShape(logPt);
            //如果传入的不是矩形的端点，那么将其坐标修正为矩形的中心点；
            if (!isTrg && pts.Length >= 4) logPt = new Point((pts[0].X + pts[1].X) / 2, (pts[1].Y + pts[2].Y) / 2);
            switch (edgeIndex)
            {
                case 0:
                    Point ept = new Point(logPt.X, pts[0].Y-20);
                    Point ep = new Point(10000, ept.Y);
                    Point ep2 = new Point(-10000, ept.Y);

                    return new RayLine[] { new RayLine(0, ept, ep),new RayLine(0,ept,ep2) };
                case 1:
                    Point eptr = new Point(pts[1].X + 20, logPt.Y);
                    Point epr = new Point(eptr.X, 10000);
                    Point epr2 = new Point(eptr.X, -10000);
                    return new RayLine[] { new RayLine(1, eptr, epr),new RayLine(1, eptr, epr2) };
                case 2:
                    Point eptd = new Point(logPt.X, pts[2].Y + 20);
                    Point epr3 = new Point(10000, eptd.Y);
                    Point epr4 = new Point(-10000, eptd.Y);
                    return new RayLine[] { new RayLine(2, eptd, epr3),new RayLine(2,eptd,epr4) };
                case 3:
                    Point eptl = new Point(pts[0].X - 20, logPt.Y);
                    Point epl = new Point(eptl.X, 10000);
                    Point epl2 = new Point(eptl.X, -10000);
                    return new RayLine[] { new RayLine(3, eptl, epl),new RayLine(3,eptl,epl2) };
            }
            return Array.Empty<RayLine>();
        }

        /// <summary>
        /// 获取外线段的平行线段;
        /// </summary>
        /// <param name="outLine">平行的线段;</param>
        /// <returns></returns>
        public virtual RayLine GetParallelLine(RayLine outLine)
        {
            // Turns a guide line outside one border into a ray 20 units outside a neighbouring
            // border; the sign of the line's far end chooses which neighbour. Example: a top guide
            // line ending at (10000,-20) has EndPoint.X > 0, so the result is border 1, starting
            // 20 right of the right edge at the line's Y and running to Y 10000.
            if (outLine == null) return RayLine.Empty;
            Point[] pts = Element.GetScenePos(false);
            switch (outLine.BorderNo)
            {
                case 0:
                    if (outLine.EndPoint.X > 0)
                    {
                        Point ptr = new Point(pts[1].X + 20,outLine.StartPoint.Y);
                        
                        Point eptr = new Point(ptr.X, 10000);
                        return new RayLine(1, ptr, eptr);
                    }
                    // Top line running toward -X: the result is on the left border, starting 20
                    // above the top edge and running downward.
                    Point ptl = new Point(pts[0].X - 20,pts[1].Y-20);
                    
                    Point eptl = new Point(ptl.X, 10000);
                    return new RayLine(3, ptl, eptl);
                    
                case 1:
                    // Right-border line: a downward end selects the bottom border, an upward end
                    // the top border; both results run toward -10000 X.
                    if (outLine.EndPoint.Y > 0)
                    {
                        Point ptd = new Point(outLine.StartPoint.X, pts[2].Y + 20);
                        Point eptd = new Point(-10000, ptd.Y);
                        return new RayLine(2, ptd, eptd);
                    }
                    Point ptu = new Point(outLine.StartPoint.X, pts[1].Y - 20);
                    Point eptu = new Point(-10000, ptu.Y);
                    return new RayLine(0, ptu, eptu);
                case 2:
                    // Bottom-border line: the results run upward to -10000 Y on the right or left
                    // side.
                    if (outLine.EndPoint.X > 0)
                    {
                        Point ptr = new Point(pts[2].X + 20, outLine.StartPoint.Y);
                        
                        Point eptr = new Point(ptr.X, -10000);
                        return new RayLine(1, ptr, eptr);
                    }
                    Point ptl2 = new Point(pts[3].X - 20, outLine.StartPoint.Y);
                    Point eptlt = new Point(ptl2.X, -10000);
                    
                    return new RayLine(3, ptl2, eptlt);
                case 3:
                    // Left-border line: the results run toward +10000 X along the bottom or top
                    // border.
                    if (outLine.EndPoint.Y > 0)
                    {
                        Point ptd = new Point(outLine.StartPoint.X, pts[3].Y + 20);
                        
                        Point eptd = new Point(10000, ptd.Y);
                        return new RayLine(2, ptd, eptd);
                    }
                    Point ptu2 = new Point(outLine.StartPoint.X, pts[0].Y - 20);
                    Point eptu2 = new Point(10000, ptu2.Y);
                    return new RayLine(0, ptu2, eptu2);
            }
            // Unknown border numbers give RayLine.Empty.
            return RayLine.Empty;
        }

        /// <summary>
        /// 获取外射线的另一个对称射线;
        /// </summary>
        /// <param name="parallelLine">另一个外射线;</param>
        /// <returns></returns>
        public virtual RayLine GetOutLineOtherLine(RayLine parallelLine)
        {
            // Returns RayLine.Empty when the element is not an IShape.
            if (!(Element is IShape shape)) return RayLine.Empty;
            Point[] pts = Element.GetScenePos(false);
            // Same neighbour mapping as GetParallelLine, but the side is chosen only when the end
            // coordinate equals exactly 10000, which matches lines from GetOutOfLine with ends at
            // ±10000; any other value takes the second branch. The coordinate along the new line
            // comes from the given line's EndPoint, not its StartPoint.
            switch (parallelLine.BorderNo)
            {
                case 0:
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        Point ptr = new Point(pts[1].X + 20,parallelLine.EndPoint.Y);
                       
                        Point eptr = new Point(ptr.X, 10000);
                        return new RayLine(1, ptr, eptr);
                    }
                    Point ptl = new Point(pts[0].X - 20,parallelLine.EndPoint.Y);
                    
                    Point eptl = new Point(ptl.X, 10000);
                    return new RayLine(3, ptl, eptl);

                case 1:
                    if (parallelLine.EndPoint.Y == 10000)
                    {
                        Point ptd = new Point(parallelLine.EndPoint.X, pts[2].Y + 20);
                        Point eptd = new Point(-10000, ptd.Y);
                        return new RayLine(2, ptd, eptd);
                    }
                    Point ptu = new Point(parallelLine.EndPoint.X, pts[1].Y - 20);
                    Point eptu = new Point(-10000, ptu.Y);
                    return new RayLine(0, ptu, eptu);
                case 2:
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        Point ptr = new Point(pts[2].X + 20,parallelLine.EndPoint.Y);
                        
                        Point eptr = new Point(ptr.X, -10000);
                        return new RayLine(1, ptr, eptr);
                    }
                    Point ptl2 = new Point(pts[3].X - 20, parallelLine.EndPoint.Y);
                    Point eptlt = new Point(ptl2.X, -10000);
                    
                    return new RayLine(3, ptl2, eptlt);
                case 3:
                    if (parallelLine.EndPoint.Y == 10000)
                    {
                        Point ptd = new Point(parallelLine.EndPoint.X, pts[3].Y + 20);
                        
                        Point eptd = new Point(10000, ptd.Y);
                        return new RayLine(2, ptd, eptd);
                    }
                    Point ptu2 = new Point(parallelLine.EndPoint.X, pts[0].Y - 20);
                    Point eptu2 = new Point(10000, ptu2.Y);
                    return new RayLine(0, ptu2, eptu2);
            }
            return RayLine.Empty;
        }

        /// <summary>
        /// 场景点所在的边的修正坐标;
        /// </summary>
        /// <param name="logicMosPt">鼠标点的逻辑位置;</param>
        /// <returns></returns>
        public virtual Point GetRevisePointWhenLogMosPtInShape(Point logicMosPt)
        {
            // Projects the point onto its nearest border by replacing one coordinate with that
            // border's position. Example: corners (0,0),(100,0),(100,50),(0,50) and point (30,45)
            // reported on border 2 give (30,50); an index outside 0..3 returns the point
            // unchanged.
            int edgeIndex = GetEdgeIndexWhenLogMosPtInShape(logicMosPt);
            Point[] pts = Element.GetScenePos(false);
            switch (edgeIndex)
            {
                case 0:
                    return new Point(logicMosPt.X, pts[0].Y);
                case 1:
                    return new Point(pts[1].X, logicMosPt.Y);
                case 2:
                    return new Point(logicMosPt.X, pts[2].Y);
                case 3:
                    return new Point(pts[0].X, logicMosPt.Y);
            }
            return logicMosPt;
        }

        /// <summary>
        /// 获取指定场景点所在的边界索引;
        /// </summary>
        /// <param name="logicMosPt">鼠标点的逻辑位置;</param>
        /// <returns></returns>
        public virtual int GetEdgeIndexWhenLogMosPtInShape(Point logicMosPt)
        {
            // Passes GeoToolkit the current scene corners, so the result follows the element's
            // latest position.
            return GeoToolkit.GetNearestIndexWithShape(Element.GetScenePos(false), logicMosPt);
        }

        /// <summary>
        /// 获取自链接的修正坐标点;
        /// </summary>
        /// <param name="scenePt">场景坐标点;</param>
        /// <returns></returns>
        public virtual Point GetRevisePointWhenSelfConn(Point scenePt)
        {
            // Default hook: self connections get no adjustment unless a derived class overrides
            // this.
            return scenePt;
        }

        /// <summary>
        /// 获取不在当前形状中的点的边界号;
        /// </summary>
        /// <param name="scenePt">场景点;</param>
        public virtual int GetBorderNoWhenPointOutOfShape(Point scenePt)
        {
            Point[] pts = Element.GetScenePos(false);
            // With no corners the bottom border (2) is returned as a fallback.
            if (pts.Length == 0) return 2;
            var rc = ((IShape) Element).GetSceneRectangle();
            // These four tests cover points in the bands straight above, below, left of and right
            // of the rectangle; the vertical bands use inclusive X bounds, the horizontal bands
            // strict Y bounds.
            if (scenePt.X >= rc.Left && scenePt.X <= rc.Right && scenePt.Y < rc.Top) return 0;
            if (scenePt.X >= rc.Left && scenePt.X <= rc.Right && scenePt.Y > rc.Bottom) return 2;
            if (scenePt.Y > rc.Top && scenePt.Y < rc.Bottom && scenePt.X < rc.Left) return 3;
            if (scenePt.Y > rc.Top && scenePt.Y < rc.Bottom && scenePt.X > rc.Right) return 1;
            // Points outside all four bands (corner regions, or exactly on a band edge) are
            // classified by comparing their X with the points GeoToolkit.GetVerticalCrossPoint
            // returns for the diagonals pts[0]-pts[2] and pts[1]-pts[3].
            Point p1 = GeoToolkit.GetVerticalCrossPoint(scenePt, pts[0], pts[2]);
            Point p2 = GeoToolkit.GetVerticalCrossPoint(scenePt, pts[1], pts[3]);

            if (scenePt.X >= p1.X && scenePt.X <= p2.X)
            {
                return 0;
            }
            else if (scenePt.X >= p2.X && scenePt.X <= p1.X)
            {
                return 2;
            }
            else if (scenePt.X <= p1.X && scenePt.X <= p2.X)
            {
                return 3;
            }
            else if (scenePt.X >= p1.X && scenePt.X >= p2.X)
            {
                return 1;
            }
            //边界号设置的不正确，首尾射线无法成型，默认放在上边；
            return 0;
        }

        /// <summary>
        /// 修正除源点之外的其他点;
        /// </summary>
        /// <param name="borderNo">当前的边界号;</param>
        /// <param name="standardPt">可变换的点;</param>
        /// <param name="secPt">标准点;</param>
        /// <returns></returns>
        public Point ReviseSecordPoint(int borderNo, Point secPt, Point standardPt)
        {
            // For top and bottom borders X comes from standardPt and Y stays secPt's; for left and
            // right borders Y comes from standardPt. Example: border 0, secPt (10,80), standardPt
            // (40,5) gives (40,80). Other numbers return secPt.
            switch (borderNo)
            {
                case 0:
                case 2:
                    return new Point(standardPt.X, secPt.Y);
                case 1:
                case 3:
                    return new Point(secPt.X, standardPt.Y);
            }
            return secPt;
        }

        /// <summary>
        /// 修正点到边界之上0，右1，底2，左3；
        /// </summary>
        /// <param name="scenePt">要修正的场景点;</param>
        /// <param name="borderNo">所在边界号;</param>
        public virtual Point GetRevisePoint(Point scenePt, int borderNo)
        {
            // Default hook: returns the point unchanged; derived shapes may override it.
            return scenePt;
        }

        /// <summary>
        /// 标识是否允许变换边界号;（如果在编辑n步的时候此标识为False,那么作图过程将更靠近传统的话）
        /// </summary>
        public virtual bool AllowChangeToNeighbourBorderNo()
        {
            // The base class always allows switching to a neighbouring border.
            return true;
        }
    }
}
