/*
 * Handles what happens when a drag on the diagram ends and when outside data is dragged over it.
 * On mouse-up after a move it settles the moved elements: point, segment and edge drags write
 * their new coordinates, and lines attached to moved shapes are reshaped or inferred again. The
 * move handlers read the shared drag state in m_movElems (moved elements plus a common DeltaPoint)
 * and the press-time hit test in m_downHitTest. OnDragOver tracks the hovered target in
 * m_mainDragElem, OnDrop reads it, and SetDragElementIsNull resets it. RecordAttachShape fills
 * m_recordAttachShape, which RestoreAttachShape must consume afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Line.Infer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Moving;
using Avalonia.Media.Immutable;
using MelveRel.DiagramMap.Core.Model;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram
    {
        #region Revise Line when Move Shape
        /// <summary>
        /// 记录当图形移动时，需要跟随移动的线的信息
        /// </summary>
        /// <param name="allMovedElems"></param>
        /// <returns></returns>
        private List<ElementCoordsRec> RecordReviseLineInfo(List<IElement> allMovedElems)
        {
            // Pairs each rectangular line that must be reshaped with the end element that actually
            // moved, so later inference knows which side of the line to adjust.
            List<ElementCoordsRec> result = new List<ElementCoordsRec>();
            var shouldRevLines = GeShouldReviseLineWhenMoveElement(allMovedElems);
            foreach (var line in shouldRevLines)
            {
                // The helper only returns lines with exactly one end in the moved set and both
                // ends non-null, so exactly one of the source and target checks matches.
                var shape = line.GetSourceElement();
                if (shape != null && allMovedElems.Contains(shape))
                {
                    result.Add(new ElementCoordsRec(shape, line));
                }
                else
                {
                    shape = line.GetTargetElement();
                    if (shape != null && allMovedElems.Contains(shape))
                    {
                        result.Add(new ElementCoordsRec(shape, line));
                    }
                }
            }
            return result;
        }

       
        /// <summary>
        /// 获取当移动图元时，需要移动的线集合。
        /// </summary>
        /// <param name="allMovedElems">选择范围内的图元集合</param>
        /// <returns></returns>
        private ILine[] GetShouldMovedLineWhenMoveElement(List<IElement> allMovedElems)
        {
            // Finds lines that are not themselves selected but whose source and target were both
            // moved; such lines can be shifted whole instead of being reshaped.
            List<ILine> lines = new List<ILine>();
            foreach (var elem in allMovedElems)
            {
                // Lines already in the moved list are skipped because they are moved as elements
                // in their own right.
                foreach (var line in elem.GetLines().Where(s => !allMovedElems.Contains(s)))
                {
                    var shape1 = line.GetSourceElement();
                    var shape2 = line.GetTargetElement();
                    if (shape1 != null && shape2 != null)
                    {
                        if (allMovedElems.Contains(shape1) && allMovedElems.Contains(shape2))
                        {
                            // A line joining two moved elements is reached once from each end, so
                            // this check stops it from being added twice.
                            if (!lines.Contains(line))
                            {
                                lines.Add(line);
                            }
                        }
                    }
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// 获取当前选择的有连接移动的图形
        /// </summary>
        /// <param name="allMovedElems">当图形进行移动时选择的图元</param>
        /// <returns>当鼠标落下移动选择的图元中有需要变形的线则返回，否则不需要跟随变形</returns>
        private ILine[] GeShouldReviseLineWhenMoveElement(List<IElement> allMovedElems)
        {
            // Only rectangular lines count here, and only those with exactly one end inside the
            // moved set. With A moved and B fixed, A–B is returned; with both moved it is not.
            List<ILine> lines = new List<ILine>();
            foreach (var elem in allMovedElems)
            {
                foreach (var line in elem.GetLines().Where(s => s.LineType == LineType.Rectangular))
                {
                    var shape1 = line.GetSourceElement();
                    var shape2 = line.GetTargetElement();
                    if (shape1 != null && shape2 != null)
                    {
                        // && binds tighter than ||, so this reads as an exclusive-or of the two
                        // membership tests.
                        if (allMovedElems.Contains(shape1) && !allMovedElems.Contains(shape2) ||
                            !allMovedElems.Contains(shape1) && allMovedElems.Contains(shape2))
                        {
                            if (!lines.Contains(line)) lines.Add(line);

                        }
                    }
                }
            }
            return lines.ToArray();
        }

        #endregion

        #region Revise Line When Shape Moving
        /// <summary>
        /// 获取图形的Polyline中的Line类型
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        private List<ILine> GetConnPolyline(IShape shape)
        {
            // Straight lines are included with polylines, so both kinds are trimmed when a shape
            // is dropped across them.
            return shape.GetLines().Where(s => s.LineType == LineType.Polyline || s.LineType == LineType.Straight).ToList();
        }

        /// <summary>
        /// 如果图形压线时，需要修改线上连接的点
        /// </summary>
        /// <param name="shape"></param>
        private void RevisePolylineWhenCross(IShape shape)
        {
            // Any connected line whose source is not this shape is treated as ending on it.
            List<ILine> lines = GetConnPolyline(shape);
            foreach (var line in lines)
            {
                if (line.GetSourceElement() == shape) RevisePolylineWhenConnShapeIsSrc(shape, line);
                else RevisePolylineWhenConnShapeIsTrg(shape, line);
            }
        }

        /// <summary>
        /// 线是图形的源起点时
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="line"></param>
        private void RevisePolylineWhenConnShapeIsSrc(IShape shape, ILine line)
        {
            var shapePt = shape.GetScenePos();
            var linePt = line.GetScenePos();
            List<Point> points = new List<Point>();
            // Walks the segments backwards from the last one; the first segment (point 0 to point
            // 1) is never tested. With points P0..P4, if P3–P4 does not cross and P2–P3 does,
            // points holds [P3] and that becomes the new point list.
            for (int i = linePt.Length - 2; i > 0; i--)
            {
                Point p1 = linePt[i];
                Point p2 = linePt[i + 1];
                var result = GeoToolkit.GetCrossPoints(shapePt, p1, p2);
                if (result.Length != 0)
                {
                    // Points were gathered back to front, so they are reversed to restore the
                    // line's own order before they are stored.
                    points.Reverse();
                    UpdateBorderPoints(line, points.ToArray());
                    // The start is set to the empty point so that it is worked out again against
                    // the shape border. If no segment crosses the shape, the line is left
                    // unchanged.
                    line.Start.SetPoint(ExtendClass.EmptyPoint);
                    return;
                   
                }
                else points.Add(p1);
            }

        }

        /// <summary>
        /// 线是图形的源终点时
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="line"></param>
        private void RevisePolylineWhenConnShapeIsTrg(IShape shape, ILine line)
        {
            var shapePt = shape.GetScenePos();
            var linePt = line.GetScenePos();
            List<Point> points = new List<Point>();
            // Walks forwards from the first segment; the last segment is never tested. With
            // P0..P4, if P0–P1 does not cross and P1–P2 does, the line is stored with [P1] and its
            // end is set to the empty point.
            for (int i = 1; i < linePt.Length - 1; i++)
            {
                Point p1 = linePt[i - 1];
                Point p2 = linePt[i];
                var result = GeoToolkit.GetCrossPoints(shapePt, p1, p2);
                if (result.Length != 0)
                {
                    UpdateBorderPoints(line, points.ToArray());
                    line.End.SetPoint(ExtendClass.EmptyPoint);
                    return;
                }
                else points.Add(p2);
            }
        }
        #endregion

        #region Drag Up Modify properties
        /// <summary>
        /// Runs only for a single element with a single dragged point. A hit shape gets its border
        /// rewritten; anything else is treated as a line endpoint or bend.
        /// </summary>
        private void DragUpElementWhenDragPoint()
        {
            if (m_downHitTest == null) return;
            if (m_movElems.Count != 1 || m_movElems[0].MovedPoints.Count != 1) return;
            if (m_downHitTest.Element is IShape) ModifyShapePoint(m_movElems[0]);
            else ModifyLinePoint(m_movElems[0]);
        }

        /// <summary>
        /// 拖动图形的拖动点时，鼠标抬起修改图形属性，Line跟随图形进行变形
        /// </summary>
        /// <param name="mov">拖动信息</param>
        private void ModifyShapePoint(MovedElement mov)
        {
            IShape shape = (IShape)mov.Element;
            // The order matters: the new border is written first and cached end positions are
            // cleared, so that each attached line re-resolves its end point against the updated
            // border.
            UpdateBorderPoints(shape, mov.NewPoints.ToArray());
            shape.ClearEndPointPosition();
            //修改图形端点引用记录的值
            foreach (var pt in shape.EndPoints)
            {
                (pt).Line.RevisePoint(pt);
            }
        }

        /// <summary>
        /// 恢复连接在图形的图形的坐标，当移动图形的拖拽点时
        /// </summary>
        /// <param name="mov"></param>
        /// <param name="dragShape"></param>
        private void RecoverChildShapePosition(MovedElement mov, IShape dragShape)
        {
            // Undoes the drag offset on elements attached to the dragged shape. Handle 0 moves
            // both axes, 1 only Y and 3 only X; any other index gives a zero delta and nothing
            // moves. With DeltaPoint (10,5) and index 1 the offset is (0,-5).
            int index = mov.MovedPoints[0].Index;
            double deltaX = 0;
            double deltaY = 0;

            if (index == 0)
            {
                deltaX = -m_movElems.DeltaPoint.X;
                deltaY = -m_movElems.DeltaPoint.Y;
            }
            else if (index == 1)
            {
                deltaY = -m_movElems.DeltaPoint.Y;
            }
            else if (index == 3)
            {
                deltaX = -m_movElems.DeltaPoint.X;
            }
            if (deltaX != 0 || deltaY != 0)
            {
                var allCanMovedShapes = dragShape.GetAttachElement();
                foreach (var shape in allCanMovedShapes)
                {
                    if (shape != null)
                    {
                        var pt = shape.GetScenePos();
                        pt = GeoToolkit.GetOffsetPoint(pt, new Point(deltaX, deltaY));
                        UpdateBorderPoints(shape, pt);
                    }
                }
            }
        }

        /// <summary>
        /// 想线拖拽后，弹起后修改相关属性。包括矩形线的修改和折线的修改
        /// </summary>
        /// <param name="mov"></param>
        private void ModifyLinePoint(MovedElement mov)
        {
            // When the hit was on a point, an end that is locked through AllowMove stops the
            // update. Index 0 is the start and the last index is the end. Rectangular lines and
            // other lines then take separate paths.
            ILine line;
            if (m_downHitTest != null && (line = m_downHitTest.Element as ILine) != null)
            {
                if (m_downHitTest.Code == HitTestCode.Point)
                {
                    if (mov.MovedPoints[0].Index == 0 && !line.Start.AllowMove) return;
                    var pt = line.GetScenePos();
                    if (mov.MovedPoints[0].Index == pt.Length - 1 && !line.End.AllowMove) return;
                }
                if (line.LineType == LineType.Rectangular)
                {
                    ModifyRectangularElementPoint(mov, line);
                }
                else
                {
                    ModifyPolylineElementPoint(mov, line);
                }

            }
        }

        private void ClearEndPoint()
        {
        }


        /// <summary>
        /// Two moved points mean a whole segment was dragged. After the segment is written,
        /// ExpandDiagram runs.
        /// </summary>
        private void DragUpElementWhenDragLine()
        {
            if (m_movElems.Count != 1 || m_movElems[0].MovedPoints.Count != 2) return;
            ModifyLineSegment(m_movElems[0]);
            ExpandDiagram();
        }


        private void ModifyLineSegment(MovedElement mov)
        {
            ILine line;
            if (m_downHitTest != null && (line = m_downHitTest.Element as ILine) != null)
            {
                // On a rectangular line a segment accepted by IsSelectedMergeLine goes to the
                // general-segment handler, and any other segment to the rectangular handler.
                if (line.LineType == LineType.Rectangular)
                {
                    if (IsSelectedMergeLine(line, mov.MovedPoints[0].Index))
                    {
                        ModifyMovedGeneralSegmentMouseUp(mov, line, mov.MovedPoints[0].Index);
                    }
                    else
                    {
                        ModifyRectangularSegmentMouseUp(mov, line);
                    }
                }
                else
                {
                    ModifyPolylineSegment(mov, line);
                }
            }
        }

        /// <summary>
        /// Edge drags only write the single shape's new border points; connected lines are not
        /// touched here.
        /// </summary>
        private void DragUpElementWhenDragShapeEdge()
        {
            IShape shape;
            if (m_movElems.Count == 1 && (shape = m_movElems[0].Element as IShape) != null)
            {
                UpdateBorderPoints(shape, m_movElems[0].NewPoints.ToArray());
            }
        }
        #endregion

        /// <summary>
        /// Reshapes rectangular lines after shapes were moved. Generated lines attached to a moved
        /// shape are shifted with the X delta only and skipped. The rest are grouped by their
        /// connected shape and passed to MovingInfer.
        /// </summary>
        void ReviseLineWhenShapeMoving(IElement[] oriMoveElems, ElementCoordsRec[] oldLines)
        {
            //修改线的图元数据
            List<ElementCoordsRec> l = new List<ElementCoordsRec>();
            foreach (var rec in oldLines.Where(s => s.Line.LineType == LineType.Rectangular && s.ConnElem is IShape))
            {
                var line = rec.Line;
                if (line.IsGenLine)
                {
                    var move = m_movElems.FirstOrDefault(s => s.Element is IShape && (s.Element == line.Start.AttachElem || s.Element == line.End.AttachElem));
                    if (move != null && move.Element is IShape shape)
                    {
                        ModifyGeneralLineWhenMoveShapeMouseUp(shape, line, m_movElems.DeltaPoint.X);
                        continue;
                    }
                }
                l.Add(rec);
            }
            // Every recorded line has its cached end positions cleared, including the generated
            // lines handled above, so the ends are recomputed from the new geometry.
            foreach (var rec in oldLines)
            {
                rec.Line.ClearEndPointPosition();
            }
            // The inferer is created on first use and reused for later moves.
            if (m_infer == null) m_infer = new MovingInfer(this);

            // 修改图形配合线进行变化
            foreach (IShape shape in l.Select(s => s.ConnElem).Distinct())
            {
                Point[] pts = [];
                var mov = m_movElems.FirstOrDefault(s => s.Element == shape);
                // A shape that is not in the move list gets its pre-move points back by
                // subtracting the delta from its current position: at (110,55) with delta (10,5)
                // it gives (100,50). Moved shapes use their recorded OrignalPoints.
                if (mov == null)
                {
                    var pt = shape.GetScenePos();
                    pts = GeoToolkit.GetOffsetPoint(pt, new Point(-m_movElems.DeltaPoint.X, -m_movElems.DeltaPoint.Y));
                }
                else if (mov != null)
                {
                    pts = mov.OrignalPoints;
                }

                if (pts != null)
                {
                    // isMove tells the inferer whether this shape was part of the original
                    // selection rather than pulled in through its lines.
                    bool isMove = oriMoveElems.FirstOrDefault(s => s == shape) != null;
                    // Lines that opt out through AllowInferWhenMoveShape are left out of inference
                    // for this shape.
                    var ep = l.Where(s => s.ConnElem == shape && s.Line.AllowInferWhenMoveShape).ToList();
                    m_infer.PointInfer(shape, pts, ep, isMove);
                }
            }
        }

        /// <summary>
        /// 线的Restore后在鼠标抬起后对套集的图元重新记录值
        /// </summary>
        /// <param name="shapeRecs"></param>
        /// <param name="polylineRecs"></param>
        private void ResetSaveCascadeElement(RecElemPoint[] shapeRecs, RecElemPoint[] polylineRecs)
        {
            // Passes each record's saved points together with the element's current points. For
            // lines the key points are used instead of the full scene point list.
            foreach (var rec in shapeRecs)
            {
                UpdateBorderPoints(rec.Elem, rec.OldPoints, rec.Elem.GetScenePos());
            }
            foreach (var rec in polylineRecs)
            {
                UpdateBorderPoints(rec.Elem, rec.OldPoints, rec.Elem is ILine line ? line.GetKeyPoints() : rec.Elem.GetScenePos());
            }
        }

        /// <summary>
        /// Collects records for lines that change as a side effect of the move. Non-rectangular
        /// lines in the selection are taken directly; for every other element its attached lines
        /// are taken. Duplicates and lines that move whole are then removed, and each remaining
        /// line's texts are added once.
        /// </summary>
        private RecElemPoint[] GetAllReqMovedline(List<IElement> allMovedElems, ILine[] movLines)
        {
            List<ILine> lines = new List<ILine>();
            foreach (var ele in allMovedElems.ToArray())
            {
                if (ele is ILine line && !(line.LineType == LineType.Rectangular)) lines.Add(line);
                else
                {
                    List<ILine> ls = ele.GetLines();
                    if (ls.Count > 0) lines.AddRange(ls);
                }
            }
            //所有可记录实体集合

            List<RecElemPoint> recs = new List<RecElemPoint>();
            foreach (var line in lines.Distinct().Except(movLines))
            {
                recs.Add(new RecElemPoint(line));
                if (line is ITextOper textOper)
                {
                    foreach (var text in textOper.GetAllTextMeta())
                    {
                        if (recs.FirstOrDefault(s => s.Elem == text) == null) recs.Add(new RecElemPoint(text));
                    }
                }
            }
            return recs.ToArray();
        }

        /// <summary>
        /// Records each element and every text it owns. Unlike the line version, texts are not
        /// checked for duplicates here.
        /// </summary>
        private RecElemPoint[] GetAllReqMovedAttachShape(IElement[] eles)
        {
            List<RecElemPoint> recs = new List<RecElemPoint>();
            foreach (var shape in eles)
            {
                recs.Add(new RecElemPoint(shape));
                //记录图形的文本
                if (shape is ITextOper textOper)
                {
                    foreach (var text in textOper.GetAllTextMeta())
                    {
                        recs.Add(new RecElemPoint(text));
                    }
                }
            }
            return recs.ToArray();
        }

        #region Drag form to diagram
        /// <summary>
        /// The enter event is marked handled only when a DragEnterData subscriber exists.
        /// </summary>
        public void OnDragEnter(object? sender, DragEventArgs drgevent)
        {
            this.Focus();
            IsDraggingToElement = true;// 鼠标进入编辑区事件 

            if (this.DragEnterData != null)
            {
                DragEnterData(drgevent);
                drgevent.Handled = true;
            }
        }

        /// <summary>
        /// Both callbacks must be set; otherwise the drop is refused. The pointer is divided by the
        /// zoom, so (200,100) at zoom 2 becomes (100,50).
        /// </summary>
        public void OnDragOver(object? sender, DragEventArgs drgevent)
        {
            if (DragDropData != null && AllowDragDropData != null)
            {
                this.Focus();
                m_trgMovElem = null;
                Point screenPt = drgevent.GetPosition(this);
                screenPt = screenPt / ZoomLevel;
                IElement element = GetMoveHitTestMainElement(screenPt);

                // When the hovered target changes, the previous element loses its highlight flag
                // and compartment before the new one is stored.
                if (m_mainDragElem != element && m_mainDragElem != null)
                {
                    SetDragElementIsNull();
                }
                m_mainDragElem = element;

                // The element may be null over empty canvas; AllowDragDropData decides whether a
                // drop there is accepted.
                if (AllowDragDropData(m_mainDragElem, drgevent.Data) == true)
                {
                    drgevent.DragEffects = DragDropEffects.Move;
                    if (m_mainDragElem != null)
                    {
                        m_mainDragElem.IsDragingDataToAttachCurrent = true;
                        m_trgMovElem = new MovedElement(m_mainDragElem);
                        if (m_mainDragElem is Model.Shape.BaseMetaClass shape)
                        {
                            // The compartment under the pointer is remembered so that OnDrop can
                            // report its TypeID.
                            shape.CurrCompartment = shape.GetCompartment(screenPt);
                        }
                    }
                }
                else
                {
                    drgevent.DragEffects = DragDropEffects.None;
                }
                Invalidate();
            }
            else
            {
                drgevent.DragEffects = DragDropEffects.None;
            }
            drgevent.Handled = true;
        }

        /// <summary>
        /// Without a DragDropData handler nothing is delivered, but the dragging flags are still
        /// reset below.
        /// </summary>
        public void OnDrop(object? sender, DragEventArgs drgevent)
        {
            if (this.DragDropData != null)
            {
                var pos = drgevent.GetPosition(this);
                if (m_mainDragElem != null) m_mainDragElem.IsDragingDataToAttachCurrent = false;
                var scenePos = pos / ZoomLevel;//屏幕点在图层中的位置
                // The message carries the position divided by the zoom, the current target, which
                // may be null, and the raw drag data.
                var dragDrop = new DragDragMsg(this, m_mainDragElem, drgevent.Data, scenePos);
                if (m_mainDragElem is Model.Shape.BaseMetaClass shape && shape.CurrCompartment != null) dragDrop.CompartmentId = shape.CurrCompartment.TypeID;
                DragDropData(dragDrop);
                m_moveHitTest = null;
                m_trgMovElem = null;
                drgevent.Handled = true;
            }
            IsDraggingToElement = false;
            AddKeyValue("isDraging", false);
        }
        public void OnDragLeave(object? sender, DragEventArgs drgevent)
        {
            IsDraggingToElement = false;
            SetDragElementIsNull();
        }
        /// <summary>
        /// Clears the hover highlight and compartment before dropping the reference, so no element
        /// stays marked after the pointer leaves.
        /// </summary>
        private void SetDragElementIsNull()
        {
            if (m_mainDragElem != null)
            {
                m_mainDragElem.IsDragingDataToAttachCurrent = false;
                if (m_mainDragElem is Model.Shape.BaseMetaClass shape) shape.CurrCompartment = null;
                m_mainDragElem = null;
            }
        }
        /// <summary>
        /// Elements that own text and standalone texts are returned as they are. A main text
        /// resolves to its parent, so dropping on a title targets its element.
        /// </summary>
        private IElement GetMoveHitTestMainElement(Point screenPt)
        {
            Point pt = screenPt;
            pt = GetScenePtByDiagramPt(pt);
            m_moveHitTest = OnHitTest(pt, MouseState.MouseDownMove);
            if (m_moveHitTest != null && m_moveHitTest.Element != null)
            {
                if (m_moveHitTest.Element is ITextOper || m_moveHitTest.Element is Model.Text.AloneText) return m_moveHitTest.Element;
                else if (m_moveHitTest.Element is ITextMeta meta && meta.IsMainText) return meta.Parent;
                else return m_moveHitTest.Element;
            }
            else return null;
        }
        #endregion


        #region 记录连接在图形上的线的坐标
        /// <summary>
        /// 记录端口连接图形上的线的坐标
        /// </summary>
        /// <param name="shape"></param>
        private void RecordAttachShape(IShape shape)
        {
            // Earlier records are cleared first. Ports are stored with PortElemPoint so their
            // position can be restored later as a border distance, not as raw points.
            m_recordAttachShape.Clear();
            foreach (var shp in shape.GetDragPointControlRangeElements())
            {
                if (shp is IPort) m_recordAttachShape.Add(new Common.PortElemPoint(shp));
                else m_recordAttachShape.Add(new RecElemPoint(shp));
            }
        }
        /// <summary>
        /// 端口连接图形上的线恢复坐标
        /// </summary>
        /// <param name="shape"></param>
        private void RestoreAttachShape(IShape shape)
        {
            // A port is restored by computing its distance along border BorderNo from the recorded
            // centre and writing that value to Distance. Other elements get their old points back.
            // The records are cleared afterwards so that a later restore cannot reuse stale data.
            foreach (var rec in m_recordAttachShape)
            {
                if (rec is PortElemPoint portRec && portRec.Elem is IPort port)
                {
                    double distance = shape.GetPointDistance(port.BorderNo, portRec.CenterPt);
                    UpdateValue(port, "Distance", distance, false);

                }
                else
                {
                    UpdateBorderPoints(rec.Elem, rec.OldPoints);
                }
            }
            m_recordAttachShape.Clear();
        }
        #endregion
    }
}
