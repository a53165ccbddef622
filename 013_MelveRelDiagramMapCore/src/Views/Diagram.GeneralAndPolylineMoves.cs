/*
 * Works out where the points of a line being dragged in a diagram go, for both straight polylines
 * and grouped "general" (orthogonal) lines. During a drag, the Modify…/Calcu… methods rebuild
 * MovedElement.NewPoints from OrignalPoints, the mouse positions m_downPoint and m_movePoint, and
 * any shapes attached to the line's ends. The …MouseUp methods and the ModifyPolyline… methods
 * then write the result back through UpdateBorderPoints and UpdateValue. General lines that end on
 * the same target shape and share GenGroupID and GenSetID are adjusted as a group. The merge
 * helpers tidy a dragged polyline by dropping nearly collinear vertices and loops.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Views;

public partial class Diagram
{
    /// <summary>
    /// 增加按界限大小调整纬度支持
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="deltaPt"></param>
    /// <param name="shape"></param>
    /// <returns></returns>
    private Point GetDeltaPointByAttachElems(MovedElement movEle, IShape shape, Point deltaPt)
    {
        // With nothing recorded as attached, the drag is not limited. Otherwise
        // MovedPoints[0].Index picks the corner being dragged: 0 top-left, 1 top-right, 2
        // bottom-right, 3 bottom-left, as the comparisons show. Each coordinate of the delta is
        // cut back so that corner cannot cross into the bounding rectangle of the attached
        // elements. For example, with pt0 = (100,100), movedRect.X = 120 and a delta X of 30, 130
        // > 120, so the delta X becomes 20.
        if (m_recordAttachShape.Count == 0) return deltaPt; //没有依附关系
        int index = movEle.MovedPoints[0].Index;
        Rect movedRect = GetRectFromAttachShape();
        switch (index)
        {
            case 0:
                Point pt0 = movEle.OrignalPoints[0];
                if (pt0.X + deltaPt.X > movedRect.X) deltaPt = deltaPt.WithX(movedRect.X - pt0.X);
                if (pt0.Y + deltaPt.Y > movedRect.Y) deltaPt = deltaPt.WithY(movedRect.Y - pt0.Y);
                return deltaPt;
            case 1:
                Point pt1 = movEle.OrignalPoints[1];
                if (pt1.X + deltaPt.X < movedRect.Right) deltaPt = deltaPt.WithX(movedRect.Right - pt1.X);
                if (pt1.Y + deltaPt.Y > movedRect.Y) deltaPt = deltaPt.WithY(movedRect.Y - pt1.Y);
                return deltaPt;
            case 2:
                Point pt2 = movEle.OrignalPoints[2];
                if (pt2.X + deltaPt.X < movedRect.Right) deltaPt = deltaPt.WithX(movedRect.Right - pt2.X);
                if (pt2.Y + deltaPt.Y < movedRect.Bottom) deltaPt = deltaPt.WithY(movedRect.Bottom - pt2.Y);
                return deltaPt;
            case 3:
                Point pt3 = movEle.OrignalPoints[3];
                if (pt3.X + deltaPt.X > movedRect.X) deltaPt = deltaPt.WithX(movedRect.X - pt3.X);
                if (pt3.Y + deltaPt.Y < movedRect.Bottom) deltaPt = deltaPt.WithY(movedRect.Bottom - pt3.Y);
                return deltaPt;
        }
        return deltaPt;
    }


    /// <summary>
    /// 连接线条TAB调整依附图形size
    /// </summary>
    /// <returns></returns>
    public Rect GetRectFromAttachShape()
    {
        // Collects points covering every element in m_recordAttachShape and returns their bounding
        // rectangle. For a port on border 0 or 2, only the X of its first two scene points is
        // taken. For any other port, only the Y of its second and third scene points is taken. In
        // both cases the other coordinate is set to ConstantDefine.InvaildValue, and
        // GeoToolkit.GetRect decides how that value counts. Elements that are not ports add all
        // their scene points.
        List<Point> pts = new List<Point>();
        foreach (var elem in m_recordAttachShape.Select(s => s.Elem))
        {
            if (elem is IPort port)
            {
                var rect = port.GetScenePos();
                if (port.BorderNo == 0 || port.BorderNo == 2)
                {
                    pts.Add(new Point(rect[0].X, ConstantDefine.InvaildValue));
                    pts.Add(new Point(rect[1].X, ConstantDefine.InvaildValue));
                }
                else
                {
                    pts.Add(new Point(ConstantDefine.InvaildValue, rect[1].Y));
                    pts.Add(new Point(ConstantDefine.InvaildValue, rect[2].Y));
                }
            }
            else
            {
                pts.AddRange(elem.GetScenePos());
            }
        }
        Rect rectMoved = GeoToolkit.GetRect(pts.ToArray());
        return rectMoved;
    }

    /// <summary>
    /// 判断选中的线段是否为通用线条的最后两段
    /// </summary>
    /// <param name="line">连接线</param>
    /// <param name="index">线段索引</param>
    /// <returns>是否存在</returns>
    private bool IsSelectedMergeLine(ILine line, int index)
    {
        // Only general lines qualify. For a line with 5 scene points, segment indexes 3 and 2
        // return true.
        if (line.IsGenLine)
        {
            var pts = line.GetScenePos();
            return index == pts.Length - 2 || index == pts.Length - 3;
        }
        return false;
    }

    /// <summary>
    /// 获取与某条线左右节点
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    private Point[] GetLeftAndRightGeneralPoint(ILine line)
    {
        // Takes the second-to-last and third-to-last scene points of every line in the same
        // general group. The result is a horizontal span from the smallest to the largest X of
        // those points, at the Y of the first point collected. With no grouped lines it returns an
        // empty array.
        List<Point> pts = new List<Point>();
        var lines = GetGeneralLines(line);
        foreach (var item in lines)
        {
            var t1 = item.GetScenePos();
            pts.Add(t1[t1.Length - 2]);
            pts.Add(t1[t1.Length - 3]);
        }
        if (pts.Count > 0)
        {
            double xl = pts.Min(s => s.X);
            double xr = pts.Max(s => s.X);
            var p1 = new Point(xl, pts[0].Y);
            var p2 = new Point(xr, pts[0].Y);
            return [p1, p2];
        }
        else
        {
            return [];
        }
    }

    /// <summary>
    /// 获取于某条线绑定统一目标的所有通用连接线
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    private ILine[] GetGeneralLines(ILine line)
    {
        // 选中一条通用线，拖拽向通用线方向移动
        // 获取相同终点的所有线，形成线组，对每条线呢偶的最后两点Y坐标进行同一化
        var trgShap = line.GetTargetElement() as IShape;
        if (trgShap != null)
        {
            // Returns every general line whose target is this line's target shape and that shares
            // both GenGroupID and GenSetID with it. The passed line is included whenever the
            // target reports it. If the target is not an IShape, the result is empty.
            return trgShap.GetLineWhenIsTrgElement()
                .Where(s => s.IsGenLine && s.GenGroupID == line.GenGroupID && s.GenSetID == line.GenSetID)
                .ToArray();
        }
        else
        {
            return [];
        }
    }

    /// <summary>
    /// 直角线段调整：
    ///  1、分别判断如果最后两段，同时调整共终点所有的连接线
    ///  2、如果不是最后两段，则仅调整当前连接线
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralRectangularSegment(MovedElement movEle, ILine line, int index)
    {
        // A segment index equal to the scene point count minus two slides sideways. Any other
        // index is moved vertically.
        if (index == line.GetScenePos().Length - 2) //最后两段
            ModifyMovedGeneralLastFirstSeg(movEle, line);
        else ModifyMovedGeneralLastSecSeg(movEle, line);
    }


    /// <summary>
    /// 修改最后两段为直角线段
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralLastFirstSeg(MovedElement movEle, ILine line)
    {
        var pts = line.GetScenePos();
        // Only the X offset of the mouse since button-down is applied; Y stays fixed. Both new X
        // values are then clamped between the X of the target's first and second scene points. For
        // example, with a target spanning 100 to 200, an original X of 190 and an offset of 30,
        // the result is 200 rather than 220.
        var offsetX = m_movePoint.X - m_downPoint.X;
        movEle.NewPoints[0] = new Point(movEle.OrignalPoints[0].X + offsetX, movEle.OrignalPoints[0].Y);
        movEle.NewPoints[1] = new Point(movEle.OrignalPoints[1].X + offsetX, movEle.OrignalPoints[1].Y);
        var trgElem = line.GetTargetElement();
        if (trgElem != null)
        {
            var rect1 = trgElem.GetScenePos();
            if (movEle.NewPoints[0].X < rect1[0].X) movEle.NewPoints[0] = new Point(rect1[0].X, movEle.NewPoints[0].Y);
            if (movEle.NewPoints[0].X > rect1[1].X) movEle.NewPoints[0] = new Point(rect1[1].X, movEle.NewPoints[0].Y);
            if (movEle.NewPoints[1].X < rect1[0].X) movEle.NewPoints[1] = new Point(rect1[0].X, movEle.NewPoints[1].Y);
            if (movEle.NewPoints[1].X > rect1[1].X) movEle.NewPoints[1] = new Point(rect1[1].X, movEle.NewPoints[1].Y);
        }
    }

    /// <summary>
    /// 修改非后两段为直角线段
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralLastSecSeg(MovedElement movEle, ILine line)
    {
        // Does nothing unless exactly two original points are being moved, i.e. a single segment.
        if (movEle.OrignalPoints.Length == 2)
        {
            var pts = line.GetScenePos();

            // Convert.ToInt32 rounds the Y offset to the nearest whole number, with ties going to
            // the even value, so 2.5 becomes 2.
            var offsetY = Convert.ToInt32(m_movePoint.Y - m_downPoint.Y);
            movEle.NewPoints[0] = new Point(movEle.OrignalPoints[0].X, movEle.OrignalPoints[0].Y + offsetY);
            movEle.NewPoints[1] = new Point(movEle.OrignalPoints[1].X, movEle.OrignalPoints[1].Y + offsetY);
        }
    }

    /// <summary>
    /// 拖拽通用线条的某段
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralSegmentMouseUp(MovedElement movEle, ILine line, int index)
    {
        if (index == line.GetScenePos().Length - 2) //后两段
            ModifyMovedGeneralLastFirstSegMouseUp(movEle, line);
        else ModifyMovedGeneralLastSecSegMouseUp(movEle, line);
    }

    /// <summary>
    /// 拖拽通用线条的后两段
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralLastFirstSegMouseUp(MovedElement movEle, ILine line)
    {
        var trgElem = line.GetTargetElement();
        // Does nothing when the line has no target element.
        if (trgElem == null) return;
        var rect = trgElem.GetScenePos();
        var dstPts = movEle.NewPoints.ToArray();
        var lines = GetGeneralLines(line);
        foreach (var item in lines) //与之相关所有连接线条
        {
            var srcPts = item.GetKeyPoints();
            // Every grouped line gets the new X for its last key point and keeps its own Y. Its
            // End.Distance is then stored relative to the left edge of the target. For example, a
            // target whose first scene point is at X 100 and a new X of 140 give a Distance of 40.
            srcPts[srcPts.Length - 1] = new Point(dstPts[0].X, srcPts[srcPts.Length - 1].Y);
            UpdateBorderPoints(item, srcPts);
            UpdateValue(item, item.End, nameof(EndPoint.Distance), (srcPts[srcPts.Length - 1].X - rect[0].X), false);
        }
    }

    /// <summary>
    /// 除后两段之外的所有关键线段拖放时尾部两段重定义逻辑
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="line"></param>
    private void ModifyMovedGeneralLastSecSegMouseUp(MovedElement movEle, ILine line)
    {
        var lines = GetGeneralLines(line);
        foreach (var item in lines) //与之相关所有连接线条
        {
            var srcPts = item.GetKeyPoints();
            // Lines with fewer than two key points cannot form the final segment and are skipped.
            if (srcPts.Length < 2) continue;

            // 形成直角，最后一段需要重新按直角线段调整
            srcPts[srcPts.Length - 1] = new Point(srcPts[srcPts.Length - 1].X, movEle.NewPoints[0].Y);
            // Giving the last two key points the same Y makes the final segment horizontal at the
            // dragged segment's new height. This happens for every line in the group.
            srcPts[srcPts.Length - 2] = new Point(srcPts[srcPts.Length - 2].X, srcPts[srcPts.Length - 1].Y);
            UpdateBorderPoints(item, srcPts);

        }
    }

    /// <summary>
    /// 拖拽图形导致通用线条重新按照直角重新调整
    /// </summary>
    /// <param name="shape"></param>
    private void ModifyGeneralLineWhenMoveShapeMouseUp(IShape shape, ILine line, double deltaX)
    {
        var pts = line.GetKeyPoints();
        // Only lines with exactly two key points are shifted.
        if (pts.Length != 2) return;
        // The key point on the moved shape's side is shifted by deltaX. When the shape is not the
        // source, the second key point is assumed to be the target side.
        if (line.GetSourceElement() == shape)
        {
            pts[0] = new Point(pts[0].X + deltaX, pts[0].Y);
        }
        else
        {
            pts[1] = new Point(pts[1].X + deltaX, pts[1].Y);
        }
        UpdateBorderPoints(line, pts);
    }

    /// <summary>
    /// 修改MoveElement顶点信息
    /// </summary>
    /// <param name="movEle"></param>
    private void ModifyMovedPolylinePoint(MovedElement movEle, ILine line, Point deltaPt)
    {
        // Starts again from the original points each call, so deltas from repeated mouse moves do
        // not add up.
        movEle.NewPoints.Clear();
        movEle.NewPoints.AddRange(movEle.OrignalPoints.ToArray());
        int movePointIndex = movEle.MovedPoints[0].Index;
        var oriPt = movEle.MovedPoints[0].OriPoint;
        Point newPt = new Point(oriPt.X + deltaPt.X, oriPt.Y + deltaPt.Y);
        // Dragging the first or last point goes through AddTargetElementTooltip, which checks the
        // element under the cursor. Dragging vertex 1 or the second-to-last vertex recomputes
        // where the neighbouring end meets its attached shape, aimed at the current mouse
        // position.
        if (movEle.MovedPoints[0].Index == 0)  //拖动的为起始端点，显示端点图形高亮
        {
            AddTargetElementTooltip(movEle, line, true);
        }
        else if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 1) //拖动为终点端点，显示终点图形高亮
        {
            AddTargetElementTooltip(movEle, line, false);
        }
        else if (movEle.MovedPoints[0].Index == 1) //计算顶点1的变化
        {
            CalcuTempCrossPoint(movEle, line.Start, 0);
            // With only three vertices, vertex 1 is also the second-to-last, so both ends are
            // recomputed.
            if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 2) //说明只有三个顶点
                CalcuTempCrossPoint(movEle, line.End, movEle.NewPoints.Count - 1);
        }
        else if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 2) //计算顶点Length-2的变化
        {
            CalcuTempCrossPoint(movEle, line.End, movEle.NewPoints.Count - 1);
        }
        // The dragged vertex is written after the end recomputation, so it is never overwritten by
        // it.
        movEle.NewPoints[movEle.MovedPoints[0].Index] = newPt;
        //处理拖动的不是中间顶点，未连接任何界面中的图形的情况
        if (movEle.NewPoints.Count == 2)
        {
            var srcShape = line.GetSourceElement() as IShape;
            var trgShape = line.GetTargetElement() as IShape;
            // A two-point line with exactly one end attached to a shape is handled separately.
            // Here the attached end is re-projected onto the shape's outline, using the line
            // toward the shape's centre.
            if ((movePointIndex == 1 && srcShape != null && trgShape == null)
                || (movePointIndex == 0 && srcShape == null && trgShape != null))
            {
                DoProcessPointWhenSrcOrTrgIsNULL(movEle.NewPoints, line, movEle.MovedPoints[0].Index);
            }
        }
        // If an end touching the dragged vertex has collapsed inside its shape, the original
        // points are restored before merging.
        if (movEle.MovedPoints[0].Index == 1) DeletedMovedPointWhenInShape(movEle, line.Start);
        if (movEle.MovedPoints[0].Index == movEle.OrignalPoints.Length - 2) DeletedMovedPointWhenInShape(movEle, line.End);
        // Merging may remove vertices, so NewPoints is replaced by the merged list.
        var pts = MergePolyPoint(movEle.NewPoints.ToArray(), movEle.MovedPoints[0].Index);
        movEle.NewPoints.Clear();
        movEle.NewPoints.AddRange(pts);
    }

    /// <summary>
    /// 当线条起点或者终点空白情况处理
    /// </summary>
    /// <param name="newPs"></param>
    /// <param name="line"></param>
    /// <param name="index"></param>
    private void DoProcessPointWhenSrcOrTrgIsNULL(List<Point> newPs, ILine line, int index)
    {

        // Only two-point lines are handled.
        if (newPs.Count != 2) return; //关联2个点
        // Moving the free start while the end sits on a shape replaces the end with the crossing
        // of the shape outline and the segment from the new start to the shape centre. The
        // mirrored case replaces the start instead. When no crossing is found, the points are left
        // as they are.
        if (index == 0 && line.Start.AttachElem == null && line.End.AttachElem is IShape)
        {
            var shape = line.End.AttachElem as IShape;
            var ptCenter = shape.GetCenterPoint();
            var newPt = GeoToolkit.GetCrossPoint(shape.GetScenePos(), newPs[0], ptCenter);

            ///如果移动的第一个点，而终点为图形，计算终点和图形中心点的交叉点
            if (newPt != ExtendClass.EmptyPoint)
            {
                var pts = newPs.ToArray();
                newPs.Clear();
                newPs.Add(pts[0]);
                newPs.Add(newPt);
            }
        }
        else if (index == 1 && line.End.AttachElem == null && line.Start.AttachElem is IShape)
        {
            var shape = line.Start.AttachElem as IShape;
            var ptCenter = shape.GetCenterPoint();
            var newPt = GeoToolkit.GetCrossPoint(shape.GetScenePos(), ptCenter, newPs[1]);
            ///如果移动的第二个点，而起点为图形，计算起点和图形中心点的交叉点
            if (newPt != ExtendClass.EmptyPoint)
            {
                var pts = newPs.ToArray();
                newPs.Clear();
                newPs.Add(newPt);
                newPs.Add(pts[1]);
            }
        }
    }

    /// <summary>
    /// 按照位置是否移动终端点
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="ep"></param>
    private void DeletedMovedPointWhenInShape(MovedElement movEle, IEndPoint ep)
    {
        var newPts = movEle.NewPoints.ToArray();
        // Needs at least three points, so that the end has a neighbouring vertex.
        if (newPts.Length < 3) return;
        // An input end point is checked at the front of the list; any other end point is checked
        // at the back.
        Point srcPt = ep.IsInput ? newPts[0] : newPts[newPts.Length - 1];
        Point dstPt = ep.IsInput ? newPts[1] : newPts[newPts.Length - 2];
        if (ep.AttachElem is IShape shape)
        {
            // When the end point is ExtendClass.EmptyPoint and its neighbour lies inside the
            // attached shape's rectangle, NewPoints falls back to the original points.
            if (srcPt == ExtendClass.EmptyPoint && shape.GetSceneRectangle().Contains(dstPt))
            {
                movEle.NewPoints.Clear();
                movEle.NewPoints.AddRange(movEle.OrignalPoints);
            }
        }
    }

    /// <summary>
    /// 搜索关联线条形状
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    /// <param name="isStart"></param>
    private void AddTargetElementTooltip(MovedElement mov, ILine line, bool isStart)
    {
        // The element under the cursor becomes the source when the start is dragged and the target
        // when the end is dragged. The line's other end stays as it is.
        var srcElem = m_moveHitTest == null ? null : m_moveHitTest.Element;
        IElement src = null;
        IElement dst = null;
        if (isStart)
        {
            src = srcElem;
            dst = line.GetTargetElement();
        }
        else
        {
            src = line.GetSourceElement();
            dst = srcElem;
        }
        // Only when OnAllowConnLine accepts the pair and an element is under the cursor is
        // m_trgMovElem set to a MovedElement wrapping that element.
        if (OnAllowConnLine(src, dst, line, ExtendClass.EmptyPoint, isStart))
        {

            if (srcElem != null)
            {
                var rect1 = srcElem.GetScenePos();
                m_trgMovElem = new MovedElement(srcElem);
            }
        }

    }

    /// <summary>
    /// When the line allows adding points, dragging a segment inserts a new bend at the mouse
    /// position, just before the segment's second vertex. For example, A,B,C dragged on segment B–C
    /// (MovedPoints[1].Index 2) becomes A,B,M,C. Ends touching the segment are first re-aimed at
    /// the mouse. Otherwise, if the line may move, the whole line is translated by the whole-number
    /// mouse offset, after the element's CorrectMovedDeltaPoint has adjusted it.
    /// </summary>
    private void ModifyMovedPolylineSegment(MovedElement movEle, ILine line)
    {
        if (line.AllowAddPointWhenDrag)
        {
            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(movEle.OrignalPoints.ToArray());
            if (movEle.MovedPoints[0].Index == 0)
                CalcuTempCrossPoint(movEle, line.Start, 0);
            if (movEle.MovedPoints[1].Index == movEle.OrignalPoints.Length - 1)
                CalcuTempCrossPoint(movEle, line.End, movEle.NewPoints.Count - 1);

            int i = movEle.MovedPoints[1].Index;
            movEle.NewPoints.Insert(i, GetScenePtByDiagramPt(m_movePoint));
            if (movEle.MovedPoints[0].Index == 0)
            {
                DeletedMovedPointWhenInShape(movEle, line.Start);
            }
            if (movEle.MovedPoints[1].Index == movEle.OrignalPoints.Length - 1)
            {
                DeletedMovedPointWhenInShape(movEle, line.End);
            }
        }
        else
        {
            if (line.AllowMove)
            {
                int offsetX = Convert.ToInt32(m_movePoint.X - m_downPoint.X);
                int offsetY = Convert.ToInt32(m_movePoint.Y - m_downPoint.Y);

                var deltaPt = movEle.Element.CorrectMovedDeltaPoint(this, movEle, new Point(offsetX, offsetY));
                List<Point> newPt = new List<Point>();
                foreach (var item in movEle.OrignalPoints)
                {
                    newPt.Add(new Point(item.X + deltaPt.X, item.Y + deltaPt.Y));
                }
                movEle.NewPoints.Clear();
                movEle.NewPoints.AddRange(newPt);
            }
        }
    }

    /// <summary>
    /// 计算起点在移动点直线上的临时交叉点
    /// </summary>
    /// <param name="movEle"></param>
    /// <param name="endPoint"></param>
    /// <param name="i"></param>
    private void CalcuTempCrossPoint(MovedElement movEle, IEndPoint endPoint, int i)
    {
        // Ends not attached to a shape keep their current point.
        if (endPoint.AttachElem is IShape)
        {
            // m_movePoint is in diagram coordinates and is converted to scene coordinates before
            // the straight-line inference computes the temporary crossing.
            var movedPt = GetScenePtByDiagramPt(m_movePoint);
            var pt = endPoint.AttachElem.EndPointPostionInfer.StraightInfer.GetTempCrossPoint(this, endPoint, movedPt);
            movEle.NewPoints[i] = pt;
        }
    }

    /// <summary>
    /// 拖拽图形连接顶点Mouse释放
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    private bool ModifyPolylineElementPoint(MovedElement mov, ILine line)
    {
        // Dropping the first or last point rebinds that end. Dropping a middle vertex stores only
        // the interior points, leaving out the two ends. For example, 5 new points are stored as 3
        // border points. Cached end positions are then cleared.
        var index = mov.MovedPoints[0].Index;
        if (index == 0)
        {
            return DragMouseUpEndPoint(line, line.Start);
        }
        else if (index == mov.OrignalPoints.Length - 1)
        {
            return DragMouseUpEndPoint(line, line.End);
        }
        else
        {
            var pts = new Point[mov.NewPoints.Count - 2];
            mov.NewPoints.CopyTo(1, pts, 0, mov.NewPoints.Count - 2);
            UpdateBorderPoints(line, pts);
            line.ClearEndPointPosition();
            return true;
        }
    }

    /// <summary>
    /// 拖入到图形上
    /// </summary>
    /// <param name="line"></param>
    /// <param name="ep"></param>
    private bool DragMouseUpEndPoint(ILine line, IEndPoint ep)
    {
        // Same source/target pairing as AddTargetElementTooltip, decided by whether the end is an
        // input.
        var src = m_moveHitTest == null ? null : m_moveHitTest.Element;
        IElement s, d;

        if (ep.IsInput)
        {
            s = src;
            d = line.GetTargetElement();
        }
        else
        {
            s = line.GetSourceElement();
            d = src;
        }
        // If the connection is refused, false is returned and the end point is left untouched.
        if (OnAllowConnLine(s, d, line, ExtendClass.EmptyPoint, ep.IsInput))
        {
            m_operType = TriggerBusinessOperType.UdateEndPont;
            if (src != null)
            {
                // AttachID is only written when it changes.
                if (ep.AttachID != src.ID) UpdateValue(line, ep, nameof(EndPoint.AttachID), src.ID, false);
            }
            else
            {
                // Dropping on empty space detaches the end and pins it at the mouse position in
                // scene coordinates.
                if (!string.IsNullOrEmpty(ep.AttachID)) UpdateValue(line, ep, nameof(EndPoint.AttachID), null, false);
                var newPt = GetScenePtByDiagramPt(m_movePoint);
                UpdateValue(line, ep, nameof(EndPoint.Point), newPt, false);
            }
            line.ClearEndPointPosition();
            return true;
        }
        return false;
    }

    /// <summary>
    /// 拖拽修改关键顶点
    /// </summary>
    /// <param name="mov"></param>
    /// <param name="line"></param>
    private void ModifyPolylineSegment(MovedElement mov, ILine line)
    {
        // Only a segment drag, with two moved points, is stored. The key points come from
        // GetLineKeyPoints on the new point list.
        if (mov.MovedPoints.Count == 2)
        {
            var pts = GetLineKeyPoints(mov.NewPoints.ToArray());
            UpdateBorderPoints(line, pts);
        }
    }

    /// <summary>
    /// 整理折线点：删除和选中节点在一条直线，删除图形内节点位置
    /// </summary>
    /// <param name="ps"></param>
    /// <returns></returns>
    private Point[] MergePolyPoint(Point[] ps, int ptIndex)
    {
        // Works on a copy, so the array passed in is not modified.
        List<Point> oldPs = new List<Point>(ps);
        //删除坐标、与垂直或水平线上的坐标相同的点
        bool exitLoop = CutoffPolylinePoint(oldPs, ptIndex);
        // Segment cutting is only tried when the dragged vertex was not already removed as nearly
        // collinear.
        if (!exitLoop) CutoffPolylineSegment(oldPs, ptIndex);
        //删除同一条直线上的偏离点和删除与前一条线的交叉点
        MergePolyPointCross(oldPs, ptIndex);
        return
            oldPs.ToArray();
    }

    /// <summary>
    /// 如果和水平值直线上的偏离点在图形内部，则删除
    /// </summary>
    /// <param name="ps"></param>
    private bool CutoffPolylinePoint(List<Point> ps, int ptIndex)
    {
        // End points are never removed, and at least three points are needed.
        if (ptIndex == 0 || ptIndex == ps.Count - 1) return false;
        if (ps.Count < 3) return false;
        var ps1 = ps[ptIndex - 1];
        var ps2 = ps[ptIndex];
        var ps3 = ps[ptIndex + 1];
        int a = 0;
        double dist = 0;
        GeoToolkit.PointToLineDistance(ps2, [ps1, ps3], out a, out dist);
        // Drops the dragged vertex when the distance GeoToolkit.PointToLineDistance reports from
        // it to its two neighbours is under 10. For example, neighbours (0,0) and (100,0) with the
        // vertex at (50,6) give a distance of 6, so the vertex goes.
        if (dist < 10)
        {
            ps.RemoveAt(ptIndex);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 如果移动点在其和其他线段在线段内，则删除当前线段
    /// </summary>
    /// <param name="ps"></param>
    /// <param name="ptIdx"></param>
    private void CutoffPolylineSegment(List<Point> ps, int ptIdx)
    {
        if (ptIdx == 0 || ptIdx == ps.Count - 1)
            return;
        if (ps.Count < 3) return;
        // Only segments not touching the dragged vertex are tested, with a tolerance of 0.2. The
        // first match removes the vertices that form the loop between that segment and the dragged
        // vertex.
        for (int i = 0; i < ps.Count - 1; i++)
        {
            if (i != ptIdx - 1 && i != ptIdx)
            {
                var pt1 = ps[i];
                var pt2 = ps[i + 1];
                bool r = GeoToolkit.PtInLine(ps[ptIdx], pt1, pt2, 0.2f);
                if (r)  //点在线段内
                {
                    var idxs = new List<int>();
                    // For example, with six points P0..P5, a dragged vertex at 4 lying on segment
                    // 1 removes indexes 2 and 3, leaving P0,P1,P4,P5. A dragged vertex at 1 lying
                    // on segment 3 also removes indexes 2 and 3.
                    if (i < ptIdx)
                    {
                        while (i + 1 < ptIdx)
                        {
                            idxs.Add(i + 1);
                            i++;
                        }
                    }
                    else
                    {
                        while (ptIdx + 1 < i + 1)
                        {
                            idxs.Add(ptIdx + 1);
                            ptIdx++;
                        }
                    }
                    // Indexes are removed from highest to lowest, so earlier removals do not shift
                    // the later ones.
                    idxs.Reverse();
                    foreach (var item in idxs)
                    {
                        ps.RemoveAt(item);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 合并线条交叉点
    /// </summary>
    /// <param name="ps"></param>
    /// <param name="ptIndex"></param>
    private void MergePolyPointCross(List<Point> ps, int ptIndex)
    {
        // End points are skipped. Each search returns an index of -1 when it found no crossing.
        if (ptIndex == 0 || ptIndex == ps.Count - 1) return;
        int forwadeIndex;
        List<Point> forwardPts = new List<Point>();
        var pts1 = GetForwardPolylineCrossPt(ps, ptIndex, out forwadeIndex);
        forwardPts.AddRange(pts1);       //minus=-1表示没有计算出来

        int reverseIndex;
        var pts2 = GetReversePolylineCrossPt(ps, ptIndex, out reverseIndex);
        List<Point> reversePts = new List<Point>();
        reversePts.AddRange(pts2);

        List<Point> finalPts = new List<Point>();
        // The two point lists are joined only when exactly one of the searches found a crossing.
        if ((forwadeIndex != -1 && reverseIndex == -1) || (forwadeIndex == -1 && reverseIndex != -1))   //一共有一个交点
        {
            finalPts.AddRange(forwardPts);
            finalPts.AddRange(reversePts);
        }
    }

    private Point[] GetForwardPolylineCrossPt(List<Point> ps, int ptIndex, out int index)
    {
        index = -1;
        if (ptIndex - 1 >= ps.Count) return [];
        var p0 = ps[ptIndex - 1];
        var oriPt = ps[ptIndex];
        var movedPt = ps[ptIndex + 1];
        Point newPt = ExtendClass.EmptyPoint;
        List<Point> newPts = new List<Point>();
        // Walks the segments before the dragged vertex's own, from the start, copying each start
        // point as it goes. The first segment crossed by the outgoing segment, or failing that by
        // the incoming segment, ends the walk. The crossing and the following points are then
        // appended, and index is set to that segment.
        for (int i = 0; i < ptIndex - 1; i++)
        {
            newPts.Add(ps[i]);
            newPt = GeoToolkit.IntersectLineSegments(oriPt, movedPt, ps[i], ps[i + 1]);
            // Crossings that land exactly on a segment's end point are ignored.
            if (newPt != ExtendClass.EmptyPoint &&
                 newPt != ps[i] && newPt != ps[i + 1])
            {
                index = i;
                newPts.Add(newPt);
                newPts.Add(movedPt);
                break;
            }
            newPt = GeoToolkit.IntersectLineSegments(p0, oriPt, ps[i], ps[i + 1]);
            if (newPt != ExtendClass.EmptyPoint &&
                  newPt != ps[i] && newPt != ps[i + 1])
            {
                index = i;
                newPts.Add(newPt);
                newPts.Add(oriPt);
                newPts.Add(movedPt);
                break;
            }
        }
        return newPts.ToArray();
    }

    private Point[] GetReversePolylineCrossPt(List<Point> ps, int ptIndex, out int index)
    {
        index = -1;
        var p0 = ps[ptIndex - 1];
        var oriPt = ps[ptIndex];
        var movedPt = ps[ptIndex + 1];
        Point newPt = ExtendClass.EmptyPoint;
        List<Point> newPts = new List<Point>();
        // Walks backwards from the last point over segments after the dragged vertex, testing the
        // incoming segment first and then the outgoing one. A crossing found by the first test
        // stops the walk.
        for (int i = ps.Count - 1; i > ptIndex + 1; i--)
        {
            newPts.Add(ps[i]);
            newPt = GeoToolkit.IntersectLineSegments(p0, oriPt, ps[i], ps[i - 1]);
            if (newPt != ExtendClass.EmptyPoint &&
                  newPt != ps[i] && newPt != ps[i - 1])
            {
                index = i;
                newPts.Add(newPt);
                newPts.Add(p0);
                break;
            }
            newPt = GeoToolkit.IntersectLineSegments(oriPt, movedPt, ps[i], ps[i - 1]);
            if (newPt != ExtendClass.EmptyPoint &&
                  newPt != ps[i] && newPt != ps[i - 1])
            {
                index = i;
                newPts.Add(newPt);
                newPts.Add(oriPt);
                newPts.Add(p0);
            }
        }
        // Points were gathered from the end backwards, so they are reversed to run from start to
        // end.
        newPts.Reverse();
        return newPts.ToArray();
    }

}
