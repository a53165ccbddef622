/*
 * Computes new point positions for right-angle connector lines while one of their points or
 * segments is dragged, in the cases where one or both ends are not attached to an element. Each
 * handler reads the drag delta and the line's drag-start points from a MovedElement. Where an end
 * touches a shape, it may first clamp the delta so that end stays within that shape's scene
 * bounds, and it then writes the results into movEle.NewPoints. Point drags enter through
 * ModifyRectangularPointNullConn and segment drags through the one-argument
 * ModifyRectangularSegmentNullConn, and both branch on the first moved point's index to first,
 * last or interior handlers. Neighbouring points move with the dragged one so segments stay
 * horizontal or vertical, with orientation judged by GeoToolkit.ValueIsEqual at tolerance 1. A
 * comparer that orders shapes by centre and a holder for split-line data sit alongside.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Shapes;
using Avalonia;
using System.Collections;
using System.IO.Compression;
using MelveRel.DiagramMap.Core.Model.Shape;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.Templates;
using Avalonia.Styling;
using Avalonia.Media.Imaging;
using System;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Collections;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// UserControl界面UI
    /// </summary>
    public partial class Diagram :UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        #region 界面布局

        /// <summary>
        /// 初始化界面，内容为名为canvas的画布
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                canvas = new Avalonia.Controls.Canvas { Name = "canvas" };
                Content = canvas;
            }
        }
        #endregion

        #region public property

        /// <summary>
        /// 修改矩形的index=0的连接，说明矩形和矩形内的线都是不相连的
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="deltaPt"></param>
        private void ModifyLastPointWhenHavePointWhenTrgIsLine(MovedElement movEle, Point deltaPt)
        {
            // Needs at least two original points. The end and its neighbour are read from
            // OrignalPoints, not NewPoints, so each call recomputes from the drag-start geometry
            // rather than building on earlier results.
            var oriPt = movEle.OrignalPoints[movEle.OrignalPoints.Length - 1];
            var lastOriPt = movEle.OrignalPoints[movEle.OrignalPoints.Length - 2];

            // The end point takes the full delta in both axes; e.g. end (100,40) with delta (10,5)
            // becomes (110,45).
            oriPt = new Point(oriPt.X + deltaPt.X, oriPt.Y + deltaPt.Y);
            // Orientation is judged from the original end point. The neighbour takes the end's X
            // when the last segment was vertical, and its Y otherwise.
            if (GeoToolkit.ValueIsEqual(movEle.OrignalPoints[movEle.OrignalPoints.Length - 1].X, lastOriPt.X,1))
            {
                // Vertical last segment: a neighbour at (100,0), against the original end
                // (100,40), becomes (110,0), so the segment stays vertical at the new X.
                lastOriPt = new Point(oriPt.X, lastOriPt.Y);
            }
            else
            {
                // Horizontal last segment: the neighbour keeps its X and takes the end's new Y.
                lastOriPt = new Point(lastOriPt.X, oriPt.Y);
            }
            // Both writes index from the end of NewPoints, which assumes NewPoints has the same
            // count as OrignalPoints.
            movEle.NewPoints[movEle.NewPoints.Count-1] = oriPt;
            movEle.NewPoints[movEle.NewPoints.Count-2] = lastOriPt;
        }

        /// <summary>
        /// 矩形折线移动一个点
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="deltaPt"></param>
        private void ModifyRectangularPointNullConn(MovedElement movEle, ILine line, Point deltaPt)
        {
            // Only the first moved point decides the case: index 0 and the last index are the
            // line's two ends, and anything else is an interior bend point.
            int mpIdx = movEle.MovedPoints[0].Index;
            if (mpIdx == 0)
            {
                ModifyFirstPointNullConn(movEle, line, deltaPt);
            }
            else if (mpIdx == movEle.OrignalPoints.Length - 1) //最后一个 
            {
                ModifyLastPointNullConn(movEle, line, deltaPt);
            }
            else
            {
                // Interior points are handled the same way whatever the end attachments are.
                ModifyMiddleNullConn(movEle, line, deltaPt);
            }

        }

        /// <summary>
        /// 移动第一个点时的处理
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyFirstPointNullConn(MovedElement movEle,ILine line, Point deltaPt)
        {
            // The current scene points are fetched only to count them. A two-point line is a
            // single segment and needs the attachment-specific rules below, while longer lines
            // only reshape their first segment.
            Point[] two_ptArr = ((IElement)line).GetScenePos(false);

            //判断整条线是否只有两个折点
            if (two_ptArr.Length == 2)
            {
                // With exactly one end free, a separate handler works against the attached side.
                // When both ends are attached, none of these branches run and NewPoints is left
                // unchanged.
                if(line.Start.AttachElem == null && line.End.AttachElem != null)
                {
                    ModifyFirstPointNullConnWhenSrcIsNull(movEle, line, deltaPt);
                }
                else if(line.Start.AttachElem != null && line.End.AttachElem == null)
                {
                    ModifyFirstPointNullConnWhenTrgIsNull(movEle, line, deltaPt);
                }
                else if (line.Start.AttachElem == null && line.End.AttachElem == null)
                {
                    // Both ends free: the start point may only slide along its own segment.
                    ModifyFirstPointNullConnWhenSrcAndTrgIsNull(movEle, line, deltaPt);
                }
            }
            else
            {
                //不止两个折点，移动第一个点就同时移动第二个
                var first = movEle.OrignalPoints[0];
                var firAnother = movEle.OrignalPoints[1];

                // Example: first (0,0) and second (0,50) with delta (20,10) give first (20,10).
                // Because the two share an X, the second becomes (20,50), keeping the first
                // segment vertical.
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y + deltaPt.Y);
                if (GeoToolkit.ValueIsEqual(first.X, firAnother.X,1))
                {
                    movEle.NewPoints[1] = new Point(movEle.NewPoints[0].X, firAnother.Y);
                }
                else
                {
                    // Horizontal first segment: the second point keeps its X and follows the new
                    // Y.
                    movEle.NewPoints[1] = new Point(firAnother.X, movEle.NewPoints[0].Y);
                }
                
            }

        }

        /// <summary>
        /// 移动第一个点时的处理，Src为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyFirstPointNullConnWhenSrcIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            var first = movEle.OrignalPoints[0];
            var firAnother = movEle.OrignalPoints[1];

            // The segment counts as vertical when the two X values match within ValueIsEqual's
            // tolerance of 1.
            bool isLineY = GeoToolkit.ValueIsEqual(first.X, firAnother.X,1);
            // The target shape's scene points give the clamping range: X between conPt[0].X and
            // conPt[1].X, and Y between conPt[0].Y and conPt[3].Y.
            var trgContainer = line.GetTargetElement() as IShape;
            if (trgContainer != null)
            {
                var conPt = ((IElement)trgContainer).GetScenePos(false);

                if (isLineY)
                {
                    // Clamping replaces only the delta component across the segment. Example:
                    // first (100,50), bounds X 80..150, delta (70,10): 170 exceeds 150, so the
                    // delta becomes (50,10).
                    if (first.X + deltaPt.X < conPt[0].X)
                        deltaPt = new Point(conPt[0].X - first.X, deltaPt.Y);
                    else if (first.X + deltaPt.X > conPt[1].X)
                        deltaPt = new Point(conPt[1].X - first.X, deltaPt.Y);
                }
                else
                {
                    if (first.Y + deltaPt.Y < conPt[0].Y)
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - first.Y);
                    else if (first.Y + deltaPt.Y > conPt[3].Y)
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - first.Y);
                }
            }
            else
            {
                // Without a target shape the cross-axis component is dropped, so the start can
                // only slide along its segment.
                if (isLineY)
                    deltaPt = new Point(0, deltaPt.Y);
                else
                    deltaPt = new Point(deltaPt.X, 0);
            }
            if (isLineY)
            {
                // Continuing the example, first becomes (150,60) and the second point (150,200).
                // The whole vertical segment shifts sideways, and only the free start also moves
                // lengthwise.
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y + deltaPt.Y);
                movEle.NewPoints[1] = new Point(firAnother.X + deltaPt.X, firAnother.Y);
            }
            else
            {
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y + deltaPt.Y);
                // The horizontal case mirrors this: the second point follows only the Y shift, so
                // the segment stays horizontal.
                movEle.NewPoints[1] = new Point(firAnother.X, firAnother.Y + deltaPt.Y);
            }
        }

        /// <summary>
        /// 移动第一个点时的处理，Trg为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyFirstPointNullConnWhenTrgIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
           
        }

        /// <summary>
        /// 移动第一个点时的处理，Src和Tar为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyFirstPointNullConnWhenSrcAndTrgIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            var first = movEle.OrignalPoints[0];
            var firAnother = movEle.OrignalPoints[1];

            bool isLineY = GeoToolkit.ValueIsEqual(first.X, firAnother.X,1);
            //直线不能移动
            if (isLineY)
                deltaPt = new Point(0, deltaPt.Y);
            else
                deltaPt = new Point(deltaPt.X, 0);

            // Only point 0 is written, so the free start slides along the segment's axis and the
            // line grows or shrinks. Both branches compute the same point.
            if (isLineY)
            {
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y + deltaPt.Y);
            }
            else
            {
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y + deltaPt.Y);
            }
        }

        /// <summary>
        /// 移动最后一个点时的处理
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyLastPointNullConn(MovedElement movEle, ILine line, Point deltaPt)
        {
            // As for the first point, the point count alone selects between the single-segment
            // rules and the general neighbour update.
            Point[] two_ptArr = ((IElement)line).GetScenePos(false);

            // last and lastAnother are used only by the multi-segment branch below.
            var last = movEle.OrignalPoints[movEle.OrignalPoints.Length - 1];
            var lastAnother = movEle.OrignalPoints[movEle.OrignalPoints.Length - 2];
            //判断整条线是否只有两个折点
            if (two_ptArr.Length == 2)
            {
                if (line.Start.AttachElem == null && line.End.AttachElem != null)
                {
                    ModifyLastPointNullConnWhenSrcIsNull(movEle, line, deltaPt);
                }
                else if (line.Start.AttachElem != null && line.End.AttachElem == null)
                {
                    ModifyLastPointNullConnWhenTrgIsNull(movEle, line, deltaPt);
                }
                else if (line.Start.AttachElem == null && line.End.AttachElem == null)
                {
                    ModifyLastPointNullConnWhenSrcAndTrgIsNull(movEle, line, deltaPt);
                }
            }
            else
            {
                //不止两个折点，移动最后一个点就同时移动前一个
                movEle.NewPoints[movEle.NewPoints.Count - 1] = new Point(last.X + deltaPt.X, last.Y + deltaPt.Y);
                // Multi-segment case: the neighbour takes the new end's X if the last segment was
                // vertical, otherwise its Y. E.g. last (200,100), neighbour (200,0) and delta
                // (15,5) give end (215,105) and neighbour (215,0).
                if (GeoToolkit.ValueIsEqual(last.X, lastAnother.X,1))
                {
                    movEle.NewPoints[movEle.NewPoints.Count-2] = new Point(movEle.NewPoints[movEle.NewPoints.Count - 1].X, lastAnother.Y);
                }
                else
                {
                    movEle.NewPoints[movEle.NewPoints.Count-2] = new Point(lastAnother.X, movEle.NewPoints[movEle.NewPoints.Count - 1].Y);
                }

            }

        }


        /// <summary>
        /// 移动最后一个点时的处理，Src为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyLastPointNullConnWhenSrcIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            
        }

        /// <summary>
        /// 移动最后一个点时的处理，Trg为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyLastPointNullConnWhenTrgIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            // Reached only for two-point lines, so Length-2 and Length-1 are indices 0 and 1, and
            // the writes to NewPoints[0] and [1] below address the same points. Here "last" is the
            // start and "lastAnother" the end.
            var last = movEle.OrignalPoints[movEle.OrignalPoints.Length - 2];
            var lastAnother = movEle.OrignalPoints[movEle.OrignalPoints.Length - 1];
            bool isLineY = GeoToolkit.ValueIsEqual(last.X, lastAnother.X,1);
            // The attached start shape bounds the free end's cross-axis movement, using the same
            // bound indices as the target-shape case.
            if (line.Start.AttachElem is IShape)
            {
                var conPt = line.Start.AttachElem.GetScenePos(false);

                if (isLineY)
                {
                    // Example: vertical line at X 100, source bounds X 80..150, delta (-40,10): 60
                    // falls below 80, so the delta becomes (-20,10).
                    if (lastAnother.X + deltaPt.X < conPt[0].X)
                        deltaPt = new Point(conPt[0].X - lastAnother.X, deltaPt.Y);
                    else if (lastAnother.X + deltaPt.X > conPt[1].X)
                        deltaPt = new Point(conPt[1].X - lastAnother.X, deltaPt.Y);
                }
                else
                {
                    if (lastAnother.Y + deltaPt.Y < conPt[0].Y)
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - lastAnother.Y);
                    else if (lastAnother.Y + deltaPt.Y > conPt[3].Y)
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - lastAnother.Y);
                }
            }
            else
            {
                // Without a shape at the start, the free end may only slide along the segment.
                if (isLineY)
                    deltaPt = new Point(0, deltaPt.Y);
                else
                    deltaPt = new Point(deltaPt.X, 0);
            }

            if (isLineY)
            {
                // The attached start shifts only across the segment while the free end takes both
                // components. With the example, start (100,0) and end (100,200) become (80,0) and
                // (80,210).
                movEle.NewPoints[0] = new Point(last.X + deltaPt.X, last.Y);
                movEle.NewPoints[1] = new Point(lastAnother.X + deltaPt.X, lastAnother.Y + deltaPt.Y);
            }
            else
            {
                movEle.NewPoints[0] = new Point(last.X , last.Y + deltaPt.Y);
                movEle.NewPoints[1] = new Point(lastAnother.X + deltaPt.X, lastAnother.Y + deltaPt.Y);
            }

        }

        /// <summary>
        /// 移动最后一个点时的处理，Src和Tar为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyLastPointNullConnWhenSrcAndTrgIsNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            
        }

        /// <summary>
        /// 移动中间点时的处理，Src和Tar都是null
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="deltaPt"></param>
        private void ModifyMiddleNullConn(MovedElement movEle,ILine line, Point deltaPt)
        {
            // Unlike the end handlers, this reads the line's current scene points, not
            // OrignalPoints. The dispatcher sends only indices other than the first and last, so
            // movIdx-1 and movIdx+1 are in range when the scene points match OrignalPoints in
            // count.
            Point[] two_ptArr = ((IElement)line).GetScenePos(false);

            var movIdx = movEle.MovedPoints[0].Index;
            var movOriPt = two_ptArr[movIdx];  //被移动的点
            var movOriFir = two_ptArr[movIdx-1];  //被移动的点的前一个点
            var movOriSec = two_ptArr[movIdx+1];  //被移动的点的后一个点

            movOriPt = new Point(movOriPt.X + deltaPt.X, movOriPt.Y + deltaPt.Y);
 
            // Orientation is judged against the point before it moved. If the previous neighbour
            // shared its X, it takes the new X and the next neighbour takes the new Y;
            // otherwise it is the other way round. Either way both adjoining segments stay
            // horizontal or vertical.
            if(GeoToolkit.ValueIsEqual(movOriFir.X, two_ptArr[movIdx].X,1))
            {
                // Example: previous (0,0), moved (0,100), next (200,100), delta (30,20). The moved
                // point becomes (30,120), the previous (30,0) and the next (200,120).
                movOriFir = new Point(movOriPt.X, movOriFir.Y);
                movOriSec = new Point(movOriSec.X, movOriPt.Y);
            }
            else
            {
                movOriFir = new Point(movOriFir.X, movOriPt.Y);
                movOriSec = new Point(movOriPt.X, movOriSec.Y);
            }

            // All three points are written, replacing any earlier values for them in NewPoints.
            movEle.NewPoints[movIdx-1] = movOriFir;
            movEle.NewPoints[movIdx] = movOriPt;
            movEle.NewPoints[movIdx + 1] = movOriSec;

        }

        #endregion

        #region event handler
        /// <summary>
        /// 矩形折线移动一个线段
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyRectangularSegmentNullConn(MovedElement movEle)
        {
            // Elements that are not lines are ignored.
            var ln = movEle.Element as ILine;
            if (ln == null)
                return;

            // The delta is the pointer offset from the press position, so each call works from the
            // drag start rather than from the previous move.
            var delAreaX = (m_movePoint.X - m_downPoint.X);
            var delAreaY = (m_movePoint.Y - m_downPoint.Y);

            Point deltaPt = new Point(delAreaX, delAreaY);

            // Segment i joins points i and i+1, so mpIdx identifies the dragged segment.
            int mpIdx = movEle.MovedPoints[0].Index; //移动线段的起始绘图点

            // For a two-point line, index 0 is also the last segment, and this branch wins.
            if (mpIdx == 0)  //第一段是要移动起点，也可能是要移动整条线
            {
                ModifyNullConnMoveFirstSegment(movEle, ln, deltaPt);
            }
            else if (mpIdx == movEle.OrignalPoints.Length - 2) //最后一段
            {
                // The last-segment handler acts only when the end is attached to a shape;
                // otherwise no points change.
                ModifyNullConnMoveLastSegmentWhenFirstIsNotNull(movEle, ln, deltaPt);
            }
            else
            {
                // Interior segments move across their own axis without clamping.
                ModifyRectangularSegmentNullConn(movEle, mpIdx, deltaPt);
            }
        }

        /// <summary>
        /// 第一段线段移动
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        /// <param name="deltaPt"></param>
        private void ModifyNullConnMoveFirstSegment(MovedElement movEle,ILine line, Point deltaPt)
        {
            // The count of current scene points separates a single-segment line from a
            // multi-segment one.
            Point[] two_ptArr = ((IElement)line).GetScenePos(false);

            //判断整条线是否只有两个折点
            if (two_ptArr.Length == 2)
            {
                if (line.Start.AttachElem == null && line.End.AttachElem != null)
                {
                    ModifyNullConnMoveFirstPtWhenSrcIsNull(movEle, line, deltaPt);
                }
                else if (line.Start.AttachElem != null && line.End.AttachElem == null)
                {
                    ModifyNullConnMoveFirstPtWhenTrgIsNull(movEle, line, deltaPt);
                }
                else
                {
                    // Both ends free or both attached: the segment moves as an interior one would.
                    ModifyRectangularSegmentNullConn(movEle, 0, deltaPt);
                }
            }
            else
            {
                // With more bends, only a line whose start is attached and whose end is free is
                // clamped to the start shape. Every other combination moves the segment without
                // clamping.
                if (line.Start.AttachElem != null && line.End.AttachElem == null)
                    ModifyNullConnMoveFirstSegmentWhenFirstIsNotNull(movEle, line, deltaPt);
                else
                    ModifyRectangularSegmentNullConn(movEle, 0, deltaPt);

            }

        }

        /// <summary>
        /// 第一段是线段移动，且Src是图形，线段点超过两个
        /// </summary>
        private void ModifyNullConnMoveFirstSegmentWhenFirstIsNotNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            // Nothing is written if the start is not attached to a shape.
            if(line.Start.AttachElem is IShape srcConn)
            {
                var conPt = ((IElement)srcConn).GetScenePos(false);
                var two_ptArr = ((IElement)line).GetScenePos(false);

                var two_pt_start = two_ptArr[0];
                // Orientation here uses exact equality of X, not the tolerance used elsewhere.
                var firstconnIsY = two_ptArr[0].X == two_ptArr[1].X;


                // The first point is kept at least 1 inside the shape's X range. Example: bounds X
                // 80..150, start X 100, delta +60: 160 exceeds 149, so delta X becomes 49.
                if (firstconnIsY)
                {
                    if (two_pt_start.X + deltaPt.X > (conPt[1].X - 1))
                        deltaPt = new Point(conPt[1].X - 1 - two_pt_start.X, deltaPt.Y);
                    else if(two_pt_start.X + deltaPt.X < (conPt[0].X + 1))
                        deltaPt = new Point(conPt[0].X - two_pt_start.X + 1, deltaPt.Y);
                }
                else
                {
                    // The horizontal case limits the Y shift against conPt[3].Y and conPt[0].Y in
                    // the same way.
                    if (two_pt_start.Y + deltaPt.Y > (conPt[3].Y - 1))
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - two_pt_start.Y - 1); 
                    else if(two_pt_start.Y + deltaPt.Y < (conPt[0].Y - 1))
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - two_pt_start.Y - 1);
                }

                // The clamped delta is then applied to the segment at mpIdx; the second point
                // copies the moved coordinate, so the segment keeps its orientation.
                int mpIdx = movEle.MovedPoints[0].Index; //移动线段的起始绘图点
                Point pt1 = movEle.OrignalPoints[mpIdx];
                Point pt2 = movEle.OrignalPoints[mpIdx + 1];
                if (firstconnIsY)
                {
                    pt1 = new Point(pt1.X + deltaPt.X, pt1.Y);
                    pt2 = new Point(pt1.X, pt2.Y);
                }
                else
                {
                    var xx = deltaPt.Y;
                    pt1 = new Point(pt1.X, pt1.Y + deltaPt.Y);
                    pt2 = new Point(pt2.X, pt1.Y);
                }

                movEle.NewPoints[mpIdx] = pt1;
                movEle.NewPoints[mpIdx + 1] = pt2;
            }

        }

        /// <summary>
        /// 移动第一段线段的第一个点，且Src为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyNullConnMoveFirstPtWhenSrcIsNull(MovedElement movEle,ILine line, Point deltaPt)
        {
            Point first = movEle.OrignalPoints[0];
            Point firstAner = movEle.OrignalPoints[1];

            // Orientation of the single segment decides which delta component survives below.
            bool isLineY = GeoToolkit.ValueIsEqual(first.X, firstAner.X,1);
            //第一段起始点已经没有链接点，则起点可以自由移动
            var conShape = (line.GetTargetElement() as IShape);
            // When the target is a shape, the lengthwise component is dropped after clamping, so
            // the segment only shifts sideways within the shape's range. E.g. a vertical segment
            // at X 100, bounds 80..150 and delta (70,10) give a delta of (50,0).
            if (conShape != null)
            {
                var conPt = ((IElement)conShape).GetScenePos(false);

                if (isLineY)
                {
                    if (first.X + deltaPt.X < conPt[0].X)
                        deltaPt = new Point(conPt[0].X - first.X, deltaPt.Y);
                    else if (first.X + deltaPt.X > conPt[1].X)
                        deltaPt = new Point(conPt[1].X - first.X, deltaPt.Y);

                    deltaPt = new Point(deltaPt.X, 0);
                }
                else
                {
                    if (first.Y + deltaPt.Y < conPt[0].Y)
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - first.Y);
                    else if (first.Y + deltaPt.Y > conPt[3].Y)
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - first.Y);

                    deltaPt = new Point(0, deltaPt.Y);
                }
                
            }
            else
            {
                // Without a target shape, the delta is replaced by ExtendClass.EmptyPoint before
                // it is applied.
                deltaPt = ExtendClass.EmptyPoint;
            }

            // Both points shift by the same cross-axis amount, so the segment moves parallel to
            // itself.
            if (isLineY)
            {
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y);
                movEle.NewPoints[1] = new Point(firstAner.X + deltaPt.X, firstAner.Y);
            }
            else
            {
                movEle.NewPoints[0] = new Point(first.X, first.Y + deltaPt.Y);
                movEle.NewPoints[1] = new Point(firstAner.X, firstAner.Y + deltaPt.Y);
            }

        }
        /// <summary>
        /// 移动第一段线段的第一个点，且Trg为null
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyNullConnMoveFirstPtWhenTrgIsNull(MovedElement movEle,ILine line, Point deltaPt)
        {
            Point first = movEle.OrignalPoints[0];
            Point firstAner = movEle.OrignalPoints[1];

            bool isLineY = GeoToolkit.ValueIsEqual(first.X, firstAner.X,1);
            //第一段起始点已经没有链接点，则起点可以自由移动
            var conShape = (line.GetSourceElement() as IShape);
            // Same rules as the source-free case, but clamped to the source shape, which is the
            // attached end of this line.
            if (conShape != null)
            {
                var conPt = ((IElement)conShape).GetScenePos(false);
                
                if (isLineY)
                {
                    if(first.X + deltaPt.X < conPt[0].X)
                        deltaPt = new Point(conPt[0].X - first.X, deltaPt.Y);
                    else if(first.X + deltaPt.X > conPt[1].X)
                        deltaPt = new Point(conPt[1].X - first.X, deltaPt.Y);

                    deltaPt = new Point(deltaPt.X, 0);
                }
                else
                {
                    if (first.Y + deltaPt.Y < conPt[0].Y)
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - first.Y);
                    else if (first.Y + deltaPt.Y > conPt[3].Y)
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - first.Y);

                    deltaPt = new Point(0, deltaPt.Y);
                }
            }
            else
            {
                deltaPt = ExtendClass.EmptyPoint;
            }

            if (isLineY)
            {
                movEle.NewPoints[0] = new Point(first.X + deltaPt.X, first.Y);
                movEle.NewPoints[1] = new Point(firstAner.X + deltaPt.X, firstAner.Y);
            }
            else
            {
                movEle.NewPoints[0] = new Point(first.X, first.Y + deltaPt.Y);
                movEle.NewPoints[1] = new Point(firstAner.X, firstAner.Y + deltaPt.Y);
            }

        }


        /// <summary>
        /// 直角连接线线段移动
        /// </summary>
        /// <param name="movEle"></param>
        private void ModifyRectangularSegmentNullConn(MovedElement movEle, int idx, Point deltaPt)
        {
            // Reads the moved points' own OriPoint values instead of OrignalPoints, and needs at
            // least two moved points.
            Point pt1 = movEle.MovedPoints[0].OriPoint;
            Point pt2 = movEle.MovedPoints[1].OriPoint;

            // Example: horizontal segment (10,40)-(90,40) with delta (5,25) gives pt1 (10,65) and
            // pt2 (90,65); the X part of the delta is ignored.
            bool isLineY = GeoToolkit.ValueIsEqual(pt1.X, pt2.X,1);
            if (isLineY)
            {
                pt1 = new Point(pt1.X + deltaPt.X, pt1.Y);
                pt2 = new Point(pt1.X, pt2.Y);
            }
            else
            {
                pt1 = new Point(pt1.X, pt1.Y + deltaPt.Y);
                pt2 = new Point(pt2.X, pt1.Y);
            }

            // idx decides which NewPoints slots receive the result; the segment dispatchers pass 0
            // or the segment's start index.
            movEle.NewPoints[idx] = pt1;
            movEle.NewPoints[idx + 1] = pt2;
        }


        /// <summary>
        /// 最后一段是线段移动，且Trg是图形
        /// </summary>
        private void ModifyNullConnMoveLastSegmentWhenFirstIsNotNull(MovedElement movEle, ILine line, Point deltaPt)
        {
            // Counterpart of the first-segment handler for the end: the clamp is measured against
            // the line's final point and the end shape.
            if (line.End.AttachElem is IShape srcConn)
            {
                var conPt = ((IElement)srcConn).GetScenePos(false);
                var two_ptArr = ((IElement)line).GetScenePos(false);

                var two_pt_start = two_ptArr[two_ptArr.Length-1];
                var firstconnIsY = two_ptArr[two_ptArr.Length - 1].X == two_ptArr[two_ptArr.Length - 2].X;


                if (firstconnIsY)
                {
                    // Example: end shape X 80..150, end X 100, delta -40: 60 is below 81, so delta
                    // X becomes -19, keeping the end 1 inside the shape.
                    if (two_pt_start.X + deltaPt.X > (conPt[1].X - 1))
                        deltaPt = new Point(conPt[1].X - 1 - two_pt_start.X, deltaPt.Y);
                    else if (two_pt_start.X + deltaPt.X < (conPt[0].X + 1))
                        deltaPt = new Point(conPt[0].X - two_pt_start.X + 1, deltaPt.Y);
                }
                else
                {
                    if (two_pt_start.Y + deltaPt.Y > (conPt[3].Y - 1))
                        deltaPt = new Point(deltaPt.X, conPt[3].Y - two_pt_start.Y - 1);
                    else if(two_pt_start.Y + deltaPt.Y < (conPt[0].Y - 1))
                        deltaPt = new Point(deltaPt.X, conPt[0].Y - two_pt_start.Y - 1);
                }

                // The clamped delta shifts the last segment across its own axis, with the second
                // point copying the moved coordinate.
                int mpIdx = movEle.MovedPoints[0].Index; //移动线段的起始绘图点
                Point pt1 = movEle.OrignalPoints[mpIdx];
                Point pt2 = movEle.OrignalPoints[mpIdx + 1];
                if (firstconnIsY)
                {
                    pt1 = new Point(pt1.X + deltaPt.X, pt1.Y);
                    pt2 = new Point(pt1.X, pt2.Y);
                }
                else
                {
                    pt1 = new Point(pt1.X, pt1.Y + deltaPt.Y);
                    pt2 = new Point(pt2.X, pt1.Y);
                }

                movEle.NewPoints[mpIdx] = pt1;
                movEle.NewPoints[mpIdx + 1] = pt2;
            }

        }

        #endregion

        #region check shape and line in rect
        /// <summary>
        /// Orders shapes by centre X when constructed with true and by centre Y otherwise, e.g. for
        /// sorting along a row or a column.
        /// </summary>
        public class IShapeElementDistanceComparer : Comparer<IShape>
        {
            private bool m_hor = false;
            public IShapeElementDistanceComparer(bool hor)
            {
                m_hor = hor;
            }
            /// <summary>
            /// Compares the centre coordinates with double.CompareTo, so shapes with equal centre
            /// coordinates compare as 0.
            /// </summary>
            public override int Compare(IShape x, IShape y)
            {
                var xCentPt = x.GetCenterPoint();
                var yCentPt = y.GetCenterPoint();
                if (m_hor)
                {
                    return xCentPt.X.CompareTo(yCentPt.X);
                }
                else
                {
                    return xCentPt.Y.CompareTo(yCentPt.Y);
                }
            }
        }

        /// <summary>
        /// Holds the parts of a line that lie inside a container before and after a split, together
        /// with the container's points; the constructor does not set Index.
        /// </summary>
        private class SplitLineInfo
        {
            public Point[] BeforeLinePts { get; set; }
            public Point[] AfterLinePts { get; set; }
            public Point[] ContainerPts { get; set; }
            public int Index { get; set; }

            public SplitLineInfo(Point[] beforeLinePts, Point[] afterLinePts,Point[] containerPts)
            {
                BeforeLinePts = beforeLinePts;  //切割前线段在容器内的部分线段
                AfterLinePts = afterLinePts;    //切割后线段在容器内的部分线段
                ContainerPts = containerPts;    //容器点
            }
        }

        #endregion

    }


}
