/*
 * Recomputes the control points of an orthogonal (rectangular) connection line while a bend point,
 * an end segment or a whole segment is being dragged. Every method reads the drag-start snapshot
 * in OrignalPoints and writes the working list NewPoints of a MovedElement, so each mouse move is
 * computed from the start of the drag rather than accumulated. When a dragged part passes beyond
 * the scene points of the attached shape and that shape allows switching to a neighbouring border,
 * an extra point is added at the midpoint between two of those shape points so the line meets the
 * shape there. The segment path resets NewPoints, shifts the segment by the mouse delta, branches
 * on how the ends are attached, then merges redundant points; the point paths finish with
 * ReviseTwoPoint and RemoveCrossSegment. Drag state is shared through m_downPoint, m_movePoint,
 * m_downHitTest and GridSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using MelveRel.DiagramMap.Core.Common;
using AvaloniaEdit.Utils;

namespace MelveRel.DiagramMap.Core.Views
{
    ///<summary>
    /// Diagram UserControl.
    ///</summary>
    public partial class Diagram : UserControl,IDiagram
    { 
        #region 修正和增加点
        /// <summary>
        /// 修正线的端点，使得移动的端点与附着图形的坐标一致
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        /// <param name="deltaPt"></param>
        private void ReviseOrAddPointWhenPortLineIsHor(Common.MovedElement movEle, ILine line, Point deltaPt)
        {
            // The first three drag-start points are read, so the line needs at least three; pt2 is
            // the bend being dragged, and ps holds the line's scene points, whose length chooses
            // between the three-point layout and the longer one below.
            var pt1 = movEle.OrignalPoints[0];
            var pt2 = movEle.OrignalPoints[1];
            var pt3 = movEle.OrignalPoints[2];
            var ps = ((IElement)line).GetScenePos(false);
            // Equal counts mean nothing has been inserted yet in this drag, so the bend pairs are
            // added only once; later calls see the longer list and only reposition them.
            if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
            {
                // Two equal points at the midpoint of the first segment form a zero-length jog
                // that the moves below open into a step; e.g. pt1 (0,0) and pt2 (100,0) give two
                // points at (50,0), and the list becomes pt1, m, m, pt2, and so on.
                var p = new Point((pt1.X + pt2.X) / 2, pt1.Y);//第一段的中间点
                var p2 = p;//第一段的中间点的复制 
                movEle.NewPoints.Insert(1, p);
                movEle.NewPoints.Insert(2, p2);
                // With exactly three points the second segment also gets a midpoint pair at
                // indices 4 and 5, giving pt1, m, m, pt2, m2, m2, pt3.
                if (ps.Length == 3)
                {
                    p = new Point(pt3.X, (pt2.Y + pt3.Y) / 2);//第二段的中间点
                    p2 = p;//第二段的中间点的复制 
                    movEle.NewPoints.Insert(4, p);
                    movEle.NewPoints.Insert(5, p2);
                }
            }
            // The bend is shifted by the delta and snapped to the grid, then each axis falls back
            // to its drag-start value when within 5 units of it; e.g. a snapped result of (112,3)
            // for an original (100,0) becomes (112,0).
            pt2 = new Point(pt2.X + deltaPt.X, pt2.Y + deltaPt.Y);
            pt2 = RevisePointByGridLine(pt2);
            double valX = Math.Abs(pt2.X - movEle.OrignalPoints[1].X) <= 5 ? movEle.OrignalPoints[1].X : pt2.X;
            double valY = Math.Abs(pt2.Y - movEle.OrignalPoints[1].Y) <= 5 ? movEle.OrignalPoints[1].Y : pt2.Y;
            pt2 = new Point(valX, valY);
            // pt3 takes the bend's new X, and NewPoints[2] takes the bend's Y, so the jog from
            // index 1 to 2 stays vertical and the run from index 2 into the bend at index 3 stays
            // horizontal.
            pt3 = new Point(pt2.X, pt3.Y);
            movEle.NewPoints[2] = new Point(movEle.NewPoints[2].X, pt2.Y);
            movEle.NewPoints[3] = pt2;
            // In the three-point layout index 4 is the first copy of the second midpoint and only
            // its X follows the bend; otherwise index 4 is the original third point, replaced by
            // pt3 aligned under the bend.
            if (ps.Length == 3)
                movEle.NewPoints[4] = new Point(pt2.X, movEle.NewPoints[4].Y);
            else
                movEle.NewPoints[4] = pt3;
            // If the adjusted bend lands back on its drag-start position, the inserted pairs are
            // dropped and the original points restored, so returning to the start leaves no extra
            // bends.
            if (pt2 == movEle.OrignalPoints[1])
            {
                movEle.NewPoints.Clear();
                movEle.NewPoints.AddRange(movEle.OrignalPoints);
            }
        }
        /// <summary>
        /// 增加连接线的第二段控制点-竖直方向的
        /// </summary>
        /// <param name="movEle">被移动的线</param>
        /// <param name="deltaPt">移动的差值</param>
        /// <param name="attachPs">附着的图形</param>
        /// <param name="p1">第一点</param>
        /// <param name="p2">第二点</param>
        /// <param name="p3">第三点</param>
        private void ModifyMovedRectangularSecordPointWhenVer(Common.MovedElement movEle, Point deltaPt, Point[] attachPs, Point p1, Point p2, Point p3)
        {
            // Works on the first three entries of NewPoints for a line whose first segment is
            // vertical; attachPs are the start shape's scene points. Nothing changes when the
            // start is unattached.
            var line = ((ILine)movEle.Element);
            if (line.Start.AttachElem == null)
                return;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            // The bend moves by the full delta; the start slides to the bend's X so the first
            // segment stays vertical, and p3 takes the bend's Y so the next segment stays
            // horizontal.
            p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            p1 = new Point(p2.X, p1.Y);
            p3 = new Point(p3.X, p2.Y);
            // When border switching is allowed, a bend left of shape point 3 or at or right of
            // shape point 2 puts a new start midway between shape points 0 and 3, or 1 and 2, and
            // the old start becomes a bend at that height.
            if (line.Start.AttachElem.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                if (p2.X < attachPs[3].X)
                {
                    p = new Point(attachPs[0].X, (attachPs[0].Y + attachPs[3].Y) / 2); p1 = new Point(p1.X, p.Y);
                }
                else if (p2.X >= attachPs[2].X)
                {
                    p = new Point(attachPs[1].X, (attachPs[1].Y + attachPs[2].Y) / 2); p1 = new Point(p1.X, p.Y);
                }
            }
            // The extra point is prepended so it becomes the start on the shape; EmptyPoint marks
            // that no border change happened.
            movEle.NewPoints[0] = p1; movEle.NewPoints[1] = p2; movEle.NewPoints[2] = p3;
            if (p != Common.ExtendClass.EmptyPoint)
                movEle.NewPoints.Insert(0, p);
        }

        /// <summary>
        /// 增加连接线的第二段控制点-水平方向的
        /// </summary>
        /// <param name="movEle">被移动的点</param>
        /// <param name="deltaPt"></param>
        /// <param name="attachPs"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        private void ModifyMovedRectangularSecordPointWhenHor(Common.MovedElement movEle, Point deltaPt, Point[] attachPs, Point p1, Point p2, Point p3)
        {
            // Mirror of the vertical case for a horizontal first segment: the start slides to the
            // bend's Y and p3 to the bend's X.
            var line = ((ILine)movEle.Element);
            if (line.Start.AttachElem == null)
                return;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            p1 = new Point(p1.X, p2.Y);
            p3 = new Point(p2.X, p3.Y);
            // With switching allowed, a bend at or above shape point 1's Y starts the line midway
            // between shape points 0 and 1, and one below shape point 2's Y midway between points
            // 3 and 2, with the old start realigned to that midpoint's X.
            if (line.Start.AttachElem.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                if (p2.Y <= attachPs[1].Y)
                {
                    p = new Point((attachPs[0].X + attachPs[1].X) / 2, attachPs[0].Y); p1 = new Point(p.X, p1.Y);
                }
                else if (p2.Y > attachPs[2].Y)
                {
                    p = new Point((attachPs[3].X + attachPs[2].X) / 2, attachPs[2].Y);
                    p1 = new Point(p.X, p1.Y);
                }
            }
            else
            {
            }
            // As in the vertical case, the three leading points are overwritten and any extra
            // point goes in front as the new start.
            movEle.NewPoints[0] = p1; movEle.NewPoints[1] = p2; movEle.NewPoints[2] = p3;
            if (p != Common.ExtendClass.EmptyPoint)
                movEle.NewPoints.Insert(0, p);
        }

        /// <summary>
        /// 修正线的最后端点，使得移动的端点与附着图形的坐标一致
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        /// <param name="deltaPt"></param>
        private void ModifyMovedRectangularLastSecordPoint(Common.MovedElement movEle, ILine line, Point deltaPt)
        {
            // Lines ending on another line are left unchanged; otherwise the last three drag-start
            // points are read, so the line needs at least three.
            if (line.End.AttachElem == null)
                return;
            if (line.GetTargetElement() is ILine)
                return;
            var p1 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 3];
            var p2 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 2];
            var p3 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 1];
            var ps = line.End.AttachElem.GetScenePos(false);
            // A last segment whose two points differ in X by at most 1 counts as vertical;
            // anything else is handled as horizontal.
            if (GeoToolkit.ValueIsEqual(p2.X, p3.X, 1))
            {
                ModifyMovedRectangularLastSecordPointWhenVer(movEle, deltaPt, ps, p1, p2, p3);
            }
            else
            {
                ModifyMovedRectangularLastSecordPointWhenHor(movEle, deltaPt, ps, p1, p2, p3);
            }
            // The border number is taken for whichever point is now last, which may be the extra
            // point just appended, and handed to ReviseTwoPoint for the end side (false) before
            // RemoveCrossSegment runs.
            int cp = line.End.AttachElem.GetBorderNo(movEle.NewPoints[movEle.NewPoints.Count - 1]);
            ReviseTwoPoint(movEle, line.End.AttachElem, cp, false);
            RemoveCrossSegment(movEle, false);
        }
        /// <summary>
        /// 修正线的最后端点，使得移动的端点与附着图形的坐标一致
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        /// <param name="deltaPt"></param>
        private void ModifyMovedRectangularLastSecordPointWhenTrgIsPort(Common.MovedElement movEle, ILine line, Point deltaPt)
        {
            if (line.End.AttachElem == null)
                return;
            // p2 is the bend being dragged and p3 the end on the target port.
            var p1 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 3];
            var p2 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 2];
            var p3 = movEle.OrignalPoints[movEle.OrignalPoints.Length - 1];
            var ps = line.End.AttachElem.GetScenePos(false);
            if (GeoToolkit.ValueIsEqual(p2.X, p3.X, 1))
            {
                // On the first call of a drag two copies of the last segment's midpoint go in
                // before the end point; inserting twice at the same index puts both ahead of it,
                // so a, b, c, d becomes a, b, c, m, m, d.
                if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
                {
                    var p = new Point(p3.X, (p2.Y + p3.Y) / 2);//第二段的中间点
                    var p4 = p;//第二段的中间点的复制 
                    movEle.NewPoints.Insert(movEle.OrignalPoints.Length - 1, p);
                    movEle.NewPoints.Insert(movEle.OrignalPoints.Length - 1, p4);
                }
                // For a vertical last segment the bend moves by the full delta, the point before
                // it takes the bend's Y, and the first midpoint copy (Count-3) takes the bend's X,
                // keeping every segment axis-aligned while the second copy stays on the end's X.
                p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                p1 = new Point(p1.X, p2.Y);
                movEle.NewPoints[movEle.NewPoints.Count - 3] = new Point(p2.X, movEle.NewPoints[movEle.NewPoints.Count - 3].Y);
            }
            else
            {
                // Mirror for a horizontal last segment: the midpoint copies sit on the end's Y and
                // the first copy follows the bend's Y.
                if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
                {
                    var p = new Point((p2.X + p3.X) / 2, p3.Y);//第二段的中间点
                    var p4 = p;//第二段的中间点的复制 
                    movEle.NewPoints.Insert(movEle.OrignalPoints.Length - 1, p);
                    movEle.NewPoints.Insert(movEle.OrignalPoints.Length - 1, p4);
                }
                p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                p1 = new Point(p2.X, p1.Y);
                movEle.NewPoints[movEle.NewPoints.Count - 3] = new Point(movEle.NewPoints[movEle.NewPoints.Count - 3].X, p2.Y);
            }
            // Indices count from the end, so they hold whether or not the copies were inserted on
            // this call: Count-4 is the moved bend and Count-5 the point before it, which for a,
            // b, c, m, m, d are c and b.
            movEle.NewPoints[movEle.NewPoints.Count - 4] = p2;
            movEle.NewPoints[movEle.NewPoints.Count - 5] = p1;
        }

        /// <summary>
        /// 增加连接线的倒二段控制点-水平方向的
        /// </summary>
        /// <param name="movEle">被移动的点</param>
        /// <param name="deltaPt"></param>
        /// <param name="attachPs"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        private void ModifyMovedRectangularLastSecordPointWhenHor(Common.MovedElement movEle, Point deltaPt, Point[] attachPs, Point p1, Point p2, Point p3)
        {
            // p1 takes the bend's X so the segment into the bend is vertical, and the end p3 takes
            // the bend's Y so the last segment stays horizontal.
            var line = ((ILine)movEle.Element);
            if (line.End.AttachElem == null)
                return;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            p1 = new Point(p2.X, p1.Y);
            p3 = new Point(p3.X, p2.Y);
            // With switching allowed, a bend at or above shape point 0's Y, or at or below shape
            // point 3's Y, appends the midpoint between shape points 0 and 1, or 3 and 2, as the
            // new end and moves the old end to that midpoint's X.
            if (line.End.AttachElem.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                if (p2.Y <= attachPs[0].Y)
                {
                    p = new Point((attachPs[0].X + attachPs[1].X) / 2, attachPs[0].Y); p3 = new Point(p.X, p3.Y);
                }
                else if (p2.Y >= attachPs[3].Y)
                {
                    p = new Point((attachPs[3].X + attachPs[2].X) / 2, attachPs[3].Y);
                    p3 = new Point(p.X, p3.Y);
                }
            }
            // The last three entries are overwritten in place and any extra point is appended, so
            // it becomes the end on the shape.
            movEle.NewPoints[movEle.NewPoints.Count - 3] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 2] = p2;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p3;
            if (p != Common.ExtendClass.EmptyPoint)
                movEle.NewPoints.Add(p);
        }
        /// <summary>
        /// 增加连接线的倒二段控制点-竖直方向的
        /// </summary>
        /// <param name="movEle">被移动的线</param>
        /// <param name="deltaPt">移动的差值</param>
        /// <param name="attachPs">附着的图形</param>
        /// <param name="p1">第一点</param>
        /// <param name="p2">第二点</param>
        /// <param name="p3">第三点</param>
        private void ModifyMovedRectangularLastSecordPointWhenVer(Common.MovedElement movEle, Point deltaPt, Point[] attachPs, Point p1, Point p2, Point p3)
        {
            // Vertical last segment: p1 takes the bend's Y, and the end p3 slides along the shape
            // to the bend's X.
            var line = ((ILine)movEle.Element);
            if (line.End.AttachElem == null)
                return;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            p2 = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            p1 = new Point(p1.X, p2.Y);
            p3 = new Point(p2.X, p3.Y);
            // A bend left of shape point 0, or at or right of shape point 1, appends the midpoint
            // between shape points 0 and 3, or 1 and 2, and the old end takes that midpoint's Y.
            if (line.End.AttachElem.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                if (p2.X < attachPs[0].X)
                {
                    p = new Point(attachPs[0].X, (attachPs[0].Y + attachPs[3].Y) / 2); p3 = new Point(p3.X, p.Y);
                }
                else if (p2.X >= attachPs[1].X)
                {
                    p = new Point(attachPs[1].X, (attachPs[1].Y + attachPs[2].Y) / 2); p3 = new Point(p3.X, p.Y);
                }
            }
            movEle.NewPoints[movEle.NewPoints.Count - 3] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 2] = p2;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p3;
            if (p != Common.ExtendClass.EmptyPoint)
                movEle.NewPoints.Add(p);
        }
        /// <summary>
        /// 修正线的中间端点，使得移动的点与附着图形的坐标一致
        /// </summary>
        /// <param name="movEle">被移动的线</param>
        /// <param name="deltaPt">移动的差值</param>
        private void ModifyMovedRectangularMiddlePoint(Common.MovedElement movEle, Point deltaPt)
        {
            //方案一：连接线的中间点与附着图形的坐标保持一致
            int idx = movEle.MovedPoints[0].Index;
            // The dragged bend needs neighbours on both sides, so its index must lie between 1 and
            // Count-2; all three points are rebuilt from drag-start values.
            Point p1 = movEle.OrignalPoints[idx - 1];
            Point p2 = movEle.OrignalPoints[idx];
            Point p3 = movEle.OrignalPoints[idx + 1];
            // If the segment before the bend is vertical, the previous point moves only in X and
            // the next only in Y; e.g. p1 (0,0), p2 (0,50), p3 (80,50) with delta (10,5) give
            // (10,0), (10,55), (80,55).
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X, 1))
            {
                movEle.NewPoints[idx - 1] = new Point(p1.X + deltaPt.X, p1.Y);
                movEle.NewPoints[idx] = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                movEle.NewPoints[idx + 1] = new Point(p3.X, p3.Y + deltaPt.Y);
            }
            else
            {
                // Otherwise the previous segment is horizontal, so the previous point moves only
                // in Y and the next only in X.
                movEle.NewPoints[idx - 1] = new Point(p1.X, p1.Y + deltaPt.Y);
                movEle.NewPoints[idx] = new Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                movEle.NewPoints[idx + 1] = new Point(p3.X + deltaPt.X, p3.Y);
            }
            RemoveCrossSegment(movEle, false);
        }
        /// <summary>
        /// 修改矩形线段的控制点坐标
        /// </summary>
        /// <param name="movEle">那一段线段</param>
        /// <param name="line">线</param>
        private void ModifyMovedRectangularSegment(Common.MovedElement movEle, ILine line)
        {
            var ps = ((IElement)line).GetScenePos(false);
            // NewPoints is reset to the drag-start points on every call so earlier moves and
            // inserted points do not pile up.
            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(movEle.OrignalPoints.ToArray());
            ModifyMovedRectangularSegmentCoordinate(movEle);
            // A line with either end unattached takes the null-connection path; only lines
            // attached at both ends go through the border handling of ModifyRectangularSegment.
            if (line.Start.AttachElem == null || line.End.AttachElem == null)
            {
                ModifyRectangularSegmentNullConn(movEle);
            }
            else
            {
                ModifyRectangularSegment(movEle, line);
            }
            //把共线的重复控制点删除掉
            var pts = movEle.NewPoints.ToArray();
            List<Point> Points = new List<Point>(pts);
            // The merge works on a separate list, which then replaces NewPoints as a whole.
            MergeRectangularLinePoint(Points);
            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(Points);
        }
        /// <summary>
        /// 修改矩形线段的控制点坐标
        /// </summary>
        /// <param name="movEle">那一段线段</param>
        /// <param name="line">线</param>
        private void ModifyMovedRectangularSegmentWhenSrcAndTrgIsPort(Common.MovedElement movEle, ILine line)
        {
            // Acts only when a mouse-down hit test exists and both ends attach to ports on a line
            // of exactly two points, a single straight segment.
            if (m_downHitTest == null)
                return;
            var src = line.GetSourceElement() as IPort;
            var trg = line.GetTargetElement() as IPort;
            var ps = ((IElement)line).GetScenePos(false);
            if (src != null && trg != null && ps.Length == 2)
            {
                // A Y difference of at most 1 counts as horizontal, and the drag then moves the
                // middle of the line up or down.
                bool isHor = GeoToolkit.ValueIsEqual(ps[0].Y, ps[1].Y, 1);
                if (isHor)
                {
                    // The offset uses the diagram-space mouse points, and p1 and pt1 are the
                    // midpoints between the pressed point and each end; e.g. ends (0,0) and
                    // (200,0) pressed at X 100 give p1 (50,0) and pt1 (150,0).
                    var deltaY = m_movePoint.Y - m_downPoint.Y;
                    var downPt = m_downHitTest.Point;
                    var p1 = new Point((downPt.X + ps[0].X) / 2, ps[0].Y);
                    var pt1 = new Point((downPt.X + ps[1].X) / 2, ps[0].Y);
                    ResiveOrAddPointWhenSrcAndTrgIsPort(movEle, p1, pt1, () =>
                    {
                        // Only the inner copies at indices 2 and 3 move, to the snapped Y, which
                        // falls back to the line's Y within 5 units; indices 1 and 4 stay on the
                        // line, so the result is a rectangular detour.
                        var pt = RevisePointByGridLine(new Point(0, movEle.NewPoints[1].Y + deltaY), ModifyDirection.Y);
                        double valY = Math.Abs(pt.Y - ps[0].Y) < 5 ? ps[0].Y : pt.Y;
                        movEle.NewPoints[2] = new Point(movEle.NewPoints[2].X, valY);
                        movEle.NewPoints[3] = new Point(movEle.NewPoints[3].X, valY);
                    });
                }
                else
                {
                    // Vertical line: the same construction mirrored, with the midpoints spread
                    // along Y and the inner copies moved in X.
                    var deltaX = m_movePoint.X - m_downPoint.X;
                    var downPt = m_downHitTest.Point;
                    var p1 = new Point(ps[0].X, (downPt.Y + ps[0].Y) / 2);
                    var pt1 = new Point(ps[0].X, (downPt.Y + ps[1].Y) / 2);
                    ResiveOrAddPointWhenSrcAndTrgIsPort(movEle, p1, pt1, () =>
                    {
                        var pt = RevisePointByGridLine(new Point(movEle.NewPoints[1].X + deltaX, 0), ModifyDirection.X);
                        double valX = Math.Abs(pt.X - ps[0].X) < 5 ? ps[0].X : pt.X;
                        movEle.NewPoints[2] = new Point(valX, movEle.NewPoints[2].Y);
                        movEle.NewPoints[3] = new Point(valX, movEle.NewPoints[3].Y);
                    });
                }
            }
        }

        private void ResiveOrAddPointWhenSrcAndTrgIsPort(Common.MovedElement movEle, Point p1, Point pt1, Action func)
        {
            // Point is a value type, so the four insertions give start, p1, p1, pt1, pt1, end;
            // they happen only while the list has its original length, and the callback then
            // repositions indices 2 and 3 on every call.
            if (movEle.NewPoints.Count == movEle.OrignalPoints.Length)//原先两个点的情况下，增加2个点
            {
                Point p1_1 = p1;
                Point pt1_1 = pt1;
                movEle.NewPoints.Insert(1, p1);
                movEle.NewPoints.Insert(2, p1_1);
                movEle.NewPoints.Insert(3, pt1);
                movEle.NewPoints.Insert(4, pt1_1);
            }
            func.Invoke();
        }
        /// <summary>
        /// 修改矩形线段的控制点坐标
        /// </summary>
        /// <param name="movEle">被移动的线</param>
        /// <param name="line">线</param>
        private void ModifyRectangularSegment(Common.MovedElement movEle, ILine line)
        {
            // Index 0 means the first segment is dragged; if the start hangs on another line the
            // shift is undone, otherwise a border change may be inserted.
            if (movEle.MovedPoints[0].Index == 0)
            {
                if (line.Start.AttachElem is ILine)
                {
                    movEle.NewPoints.Clear();
                    movEle.NewPoints.AddRange(movEle.OrignalPoints.ToArray());
                }
                else
                    InsertPointWhenFirstSegment(movEle, line);
            }
            else if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 2)
            {
                if (line.End.AttachElem is ILine)
                {
                    movEle.NewPoints.Clear();
                    movEle.NewPoints.AddRange(movEle.OrignalPoints.ToArray());
                }
                else
                    InsertPointWhenLastSegment(movEle, line);
            }
            else
            {
            }
            RemoveCrossSegment(movEle, false);
        }

        /// <summary>
        /// 在首段时，增加点
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        private void InsertPointWhenFirstSegment(Common.MovedElement movEle, ILine line)
        {
            // Only shape starts qualify; ps are the shape's scene points and oriP1 and oriP2 the
            // drag-start ends of the first segment.
            IShape diag_conn = line.Start.AttachElem as IShape;
            if (diag_conn == null)
                return;
            //需要增加的控制点==最终使用的控制点
            Point[] ps = ((IElement)diag_conn).GetScenePos(false);
            Point oriP1 = movEle.MovedPoints[0].OriPoint;
            Point oriP2 = movEle.MovedPoints[1].OriPoint;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            Point newP2 = movEle.NewPoints[1];
            if (diag_conn.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                // A vertical first segment moved left of shape point 3 or right of shape point 2
                // gets a start midway between shape points 3 and 0, or 2 and 1, and newP2, a copy
                // of the second point, takes that height.
                if (GeoToolkit.ValueIsEqual(oriP1.X, oriP2.X, 1))
                {
                    if (movEle.NewPoints[0].X < ps[3].X)
                    {
                        p = new Point(ps[3].X, (ps[0].Y + ps[3].Y) / 2); newP2 = new Point(newP2.X, p.Y);
                    }
                    else if (movEle.NewPoints[0].X > ps[2].X)
                    {
                        p = new Point(ps[2].X, (ps[1].Y + ps[2].Y) / 2); newP2 = new Point(newP2.X, p.Y);
                    }
                }
                else
                {
                    // A horizontal first segment above shape point 1 or below shape point 2 gets a
                    // start midway between shape points 0 and 1, or 3 and 2, and newP2 takes that
                    // midpoint's X.
                    if (movEle.NewPoints[0].Y < ps[1].Y)
                    {
                        p = new Point((ps[0].X + ps[1].X) / 2, ps[1].Y); newP2 = new Point(p.X, newP2.Y);
                    }
                    else if (movEle.NewPoints[0].Y > ps[2].Y)
                    {
                        p = new Point((ps[3].X + ps[2].X) / 2, ps[2].Y); newP2 = new Point(p.X, newP2.Y);
                    }
                }
            }
            // The old start is replaced by the realigned copy of the second point and the extra
            // point is prepended, so the line runs from the edge midpoint through a new bend to
            // the second point.
            if (p != Common.ExtendClass.EmptyPoint)
            {
                movEle.NewPoints[0] = newP2;
                movEle.NewPoints.Insert(0, p);
            }
            // A two-point line's only segment also reaches the end shape, so SetEndEndPoint may
            // add a matching point there.
            if (movEle.OrignalPoints.Length == 2)
            {
                SetEndEndPoint(movEle, out bool changed);
            }
            else if (movEle.OrignalPoints.Length == 3)
            {
            }

            if (line.Start.AttachElem != null)
            {
                // If the new start is one of the shape's scene points the current BorderNo is
                // kept; otherwise the shape derives the border for that point, and ReviseTwoPoint
                // then adjusts the start side (true).
                int cp = ps.Contains(movEle.NewPoints[0]) ? line.Start.BorderNo : line.Start.AttachElem.GetBorderNo(movEle.NewPoints[0]);
                ReviseTwoPoint(movEle, line.Start.AttachElem, cp, true);
            }
        }
        /// <summary>
        /// 当线的结束点也是附着节点时，也增加一个控制点
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="changed"></param>
        private void SetEndEndPoint(Common.MovedElement movEle, out bool changed)
        {
            // changed reports whether a point was inserted; the line's last point is compared with
            // the end shape's points 0 and 1 for a vertical line or 0 and 3 for a horizontal one.
            changed = false;
            ILine ele = (ILine)movEle.Element;
            if (ele.End.AttachElem == null)
                return;
            Point[] ps = ele.End.AttachElem.GetScenePos(false);
            Point oriP1 = movEle.MovedPoints[0].OriPoint;
            Point oriP2 = movEle.MovedPoints[1].OriPoint;
            Point newP1 = movEle.NewPoints[movEle.NewPoints.Count - 1];
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            if (GeoToolkit.ValueIsEqual(oriP1.X, oriP2.X, 1))
            {
                // Left of shape point 0 the extra point keeps the line's X at the height midway
                // between shape points 1 and 2, and the end moves onto point 0's X at that height;
                // right of point 1 it uses the height midway between points 0 and 3 and point 1's
                // X.
                if (newP1.X < ps[0].X)
                {
                    p = new Point(newP1.X, (ps[1].Y + ps[2].Y) / 2);
                    newP1 = new Point(ps[0].X, p.Y);
                }
                else if (newP1.X > ps[1].X)
                {
                    p = new Point(newP1.X, (ps[0].Y + ps[3].Y) / 2);
                    newP1 = new Point(ps[1].X, p.Y);
                }
            }
            else
            {
                // Above shape point 0 or below shape point 3 the extra point keeps the line's Y
                // over the midpoint between points 0 and 1, or 2 and 3, and the end moves onto
                // that point's or that edge's Y.
                if (newP1.Y < ps[0].Y)
                {
                    p = new Point((ps[0].X + ps[1].X) / 2, newP1.Y); newP1 = new Point(p.X, ps[0].Y);
                }
                else if (newP1.Y > ps[3].Y)
                {
                    p = new Point((ps[2].X + ps[3].X) / 2, newP1.Y); newP1 = new Point(p.X, ps[3].Y);
                }
            }
            if (p != Common.ExtendClass.EmptyPoint)
            {
                // The end is replaced and the extra point inserted just before it, giving the line
                // one more bend.
                movEle.NewPoints[movEle.NewPoints.Count - 1] = newP1;
                movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, p);
                changed = true;
            }
        }

        /// <summary>
        /// 在末段时，增加点
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="line"></param>
        private void InsertPointWhenLastSegment(Common.MovedElement movEle, ILine line)
        {
            IShape diag_conn = line.End.AttachElem as IShape;
            if (diag_conn == null)
                return;
            //需要增加的控制点==最终使用的控制点
            Point[] ps = ((IElement)diag_conn).GetScenePos(false);
            // idx2 is the far end of the dragged last segment, which is the line's final point; ps
            // are the end shape's scene points.
            int idx2 = movEle.MovedPoints[1].Index;
            Point oriP1 = movEle.MovedPoints[0].OriPoint;
            Point oriP2 = movEle.MovedPoints[1].OriPoint;
            Point p = Common.ExtendClass.EmptyPoint;//额外增加的点
            Point newP = movEle.NewPoints[idx2];
            if (diag_conn.EndPointPostionInfer.RectangularInfer.AllowChangeToNeighbourBorderNo())
            {
                // A vertical last segment left of shape point 0 or right of point 1 adds the
                // midpoint between points 0 and 3, or 1 and 2; a horizontal one above point 0 or
                // below point 3 adds the midpoint between points 0 and 1, or 3 and 2.
                if (GeoToolkit.ValueIsEqual(oriP1.X, oriP2.X, 1))
                {
                    if (movEle.NewPoints[idx2].X < ps[0].X)
                    {
                        p = new Point(ps[0].X, (ps[0].Y + ps[3].Y) / 2); newP = new Point(newP.X, p.Y);
                    }
                    else if (movEle.NewPoints[idx2].X > ps[1].X)
                    {
                        p = new Point(ps[1].X, (ps[1].Y + ps[2].Y) / 2); newP = new Point(newP.X, p.Y);
                    }
                }
                else
                {
                    if (movEle.NewPoints[idx2].Y < ps[0].Y)
                    {
                        p = new Point((ps[0].X + ps[1].X) / 2, ps[0].Y); newP = new Point(p.X, newP.Y);
                    }
                    else if (movEle.NewPoints[idx2].Y > ps[3].Y)
                    {
                        p = new Point((ps[3].X + ps[2].X) / 2, ps[3].Y); newP = new Point(p.X, newP.Y);
                    }
                }
            }
            // The realigned old end stays as a bend and the extra point is appended as the new end
            // on the shape.
            if (p != Common.ExtendClass.EmptyPoint)
            {
                movEle.NewPoints[idx2] = newP;
                movEle.NewPoints.Add(p);
            }

            if (line.End.AttachElem != null)
            {
                // BorderNo is kept when the final point is one of the shape's scene points,
                // otherwise derived from the shape, before ReviseTwoPoint adjusts the end side
                // (false).
                int cp = ps.Contains(movEle.NewPoints[movEle.NewPoints.Count - 1]) ? line.End.BorderNo : line.End.AttachElem.GetBorderNo(movEle.NewPoints[movEle.NewPoints.Count - 1]);
                ReviseTwoPoint(movEle, line.End.AttachElem, cp, false);
            }
        }

        /// <summary>
        /// 按鼠标的移动量修改被移动线段两端控制点的坐标
        /// </summary>
        /// <param name="movEle">被移动的线</param>
        private void ModifyMovedRectangularSegmentCoordinate(Common.MovedElement movEle)
        {
            Point oriP1 = movEle.MovedPoints[0].OriPoint;
            Point oriP2 = movEle.MovedPoints[1].OriPoint;
            // Both mouse positions are converted to scene coordinates before the delta is taken,
            // and GetValueWhenConnEPIsPort supplies the coordinate used for the move point.
            Point movePt = GetScenePtByDiagramPt(m_movePoint);
            Point downPt = GetScenePtByDiagramPt(m_downPoint);
            // A vertical segment only moves in X, so both of its points share one delta, rounded
            // to a whole number by Convert.ToInt32, which rounds halves to even.
            if (GeoToolkit.ValueIsEqual(oriP1.X, oriP2.X, 1))
            {
                double valX = GetValueWhenConnEPIsPort(movEle, movePt, false);
                double deltaX = Convert.ToInt32(valX - downPt.X);
                int idx1 = movEle.MovedPoints[0].Index;
                int idx2 = movEle.MovedPoints[1].Index;
                // On lines with more than two points the segment may not go below half a grid
                // cell; e.g. GridSize 20, X 30 and delta -25 would give 5, so the delta becomes
                // -20 and X ends at 10.
                if (movEle.OrignalPoints.Length > 2 && movEle.OrignalPoints[idx1].X + deltaX < GridSize / 2)
                    deltaX = GridSize / 2 - movEle.OrignalPoints[idx1].X;
                Point p1 = new Point(movEle.OrignalPoints[idx1].X + deltaX, movEle.OrignalPoints[idx1].Y);
                Point p2 = new Point(movEle.OrignalPoints[idx2].X + deltaX, movEle.OrignalPoints[idx2].Y);
                // Port segments keep the exact shifted position; others are snapped to the grid on
                // the moving axis only.
                if (MoveSegmentIsPort(movEle))
                {
                    movEle.NewPoints[idx1] = p1;
                    movEle.NewPoints[idx2] = p2;
                }
                else
                {
                    movEle.NewPoints[idx1] = RevisePointByGridLine(p1, ModifyDirection.X);
                    movEle.NewPoints[idx2] = RevisePointByGridLine(p2, ModifyDirection.X);
                }
            }
            else
            {
                // A horizontal segment only moves in Y, with the same rounding and the same
                // half-cell clamp applied to Y.
                double valY = GetValueWhenConnEPIsPort(movEle, movePt, true);
                double deltaY = Convert.ToInt32(valY - downPt.Y);
                int idx1 = movEle.MovedPoints[0].Index;
                int idx2 = movEle.MovedPoints[1].Index;
                if (movEle.OrignalPoints.Length > 2 && movEle.OrignalPoints[idx1].Y + deltaY < GridSize / 2)
                    deltaY = GridSize / 2 - movEle.OrignalPoints[idx1].Y;
                Point p1 = new Point(movEle.OrignalPoints[idx1].X, movEle.OrignalPoints[idx1].Y + deltaY);
                Point p2 = new Point(movEle.OrignalPoints[idx2].X, movEle.OrignalPoints[idx2].Y + deltaY);
                if (MoveSegmentIsPort(movEle))
                {
                    movEle.NewPoints[idx1] = p1;
                    movEle.NewPoints[idx2] = p2;
                }
                else
                {
                    movEle.NewPoints[idx1] = RevisePointByGridLine(p1, ModifyDirection.Y);
                    movEle.NewPoints[idx2] = RevisePointByGridLine(p2, ModifyDirection.Y);
                }
            }
        }

        #endregion
    }
}
