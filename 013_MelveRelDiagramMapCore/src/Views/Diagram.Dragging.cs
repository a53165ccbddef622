/*
 * Handles dragging of diagram elements: on each pointer move, the methods in the mouse-move region
 * turn the distance between m_downPoint and m_movePoint into a corrected delta. They write the new
 * points into the MovedElement entries of m_movElems, and the hit-test code of the press decides
 * whether a whole shape, a handle, a line segment, a line endpoint or a shape edge is moved. On
 * release, DragUpElement checks every move, settles changes of attachment against the drop target
 * m_trgMovElem, and applies positions through MoveElement. It then calls MoveComplete and notifies
 * connected lines and parent shapes. State shared across the phases is m_downHitTest, m_movElems
 * with its DeltaPoint, m_trgMovElem and m_operType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        #region 第1阶段：鼠标按下 处理相关业务

        #endregion 第1阶段：鼠标按下 处理相关业务

        #region 第2阶段：鼠标移动 处理相关业务;

        #region 图元拖动处理相关代码

        /// <summary>
        /// 修正图形的移动坐标。
        /// </summary>
        /// <param name="shape">指定的图形</param>
        private void ModifyMovedShapePointCoordinate(IShape shape)
        {
            //禁止拖动编辑区之外的图元；
            if (m_downHitTest == null) return;
            // Finds the moved entry for the element under the pointer at press; when the pressed
            // element is not among the moved elements, nothing is changed.
            MovedElement movElem = m_movElems.FirstOrDefault(s => s.Element == m_downHitTest.Element);
            if (movElem == null) return; //禁止在外部拖动图元

            MovedElement boundElem = movElem;

            //根据指定的图形 检索出其有附着关系的子孙图形，记录这些子孙图形的附着关系；
            RecordAttachShape(shape);

            //鼠标移动点的偏移量；
            Point ptDxDy = GetDeltaPtWhenMouseMove();


            // Only shapes with exactly four points have their delta adjusted by their attached
            // elements before the element's own correction.
            if (shape.Points.Length == 4)
            {
                ptDxDy = GetDeltaPointByAttachElems(boundElem, shape, ptDxDy);
            }

            // The element may clamp the delta or return ExtendClass.EmptyPoint; an empty delta
            // skips grid snapping below and is still stored as DeltaPoint.
            ptDxDy = boundElem.Element.CorrectMovedDeltaPoint(this, boundElem, ptDxDy);

            // Snapping is done on the first moved point and turned back into a delta, so the whole
            // shape shifts by one amount and keeps its size; e.g. original (100,100) with delta
            // (13,7) gives (113,107), and if the grid revision returns (110,110) the delta becomes
            // (10,10).
            if (ptDxDy != ExtendClass.EmptyPoint && AllowAlign && this.SnapShapesToGrid && shape.AllowAlignByGrid)
            {
                //修正坐标到所对齐的线上
                Point oriPt = boundElem.MovedPoints[0].OriPoint + ptDxDy;
                Point reviseOriPt = RevisePointByGridLine(oriPt);
                ptDxDy = reviseOriPt - boundElem.MovedPoints[0].OriPoint;
            }
            // The stored DeltaPoint is what ModifyElementBorderWhenDragDrop and MoveElement apply
            // when the pointer is released.
            m_movElems.DeltaPoint = ptDxDy;

            //【鼠标移动中，选中拖动矩形框的点】：检查是否需要：拖动时，动态更改矩形框路径点；
            MovedPoint movePt = m_downHitTest.Tag as MovedPoint;
            // A MovedPoint tag means a resize handle was pressed; the rectangle is rebuilt from
            // OrignalPoints with the handle index and delta, and NewPoints is replaced wholesale
            // so points from earlier move events do not pile up.
            if (movePt != null)
            {
                Point[] newPts = GeoToolkit.GetDragRectanglePoints(boundElem.OrignalPoints, movePt.Index, ptDxDy, new Size(10, 10));
                boundElem.NewPoints.Clear();
                boundElem.NewPoints.AddRange(newPts);
            }
        }

        /// <summary>
        /// 修正移动线段的路径点。
        /// </summary>
        private void ModifyMovedSegment()
        {
            // Segment dragging needs exactly one moved element, and line.MovedPoints must hold
            // exactly two points, the two ends of the grabbed segment.
            if (m_downHitTest == null || m_movElems.Count != 1) return;
            ILine line = m_movElems[0].Element as ILine;
            if (line == null || m_movElems[0].MovedPoints.Count != 2) return;
            if (line.LineType == LineType.Rectangular)
            {
                // Rectangular lines take one of three routines; all other line types use the
                // polyline routine.
                if (IsSelectedMergeLine(line, m_movElems[0].MovedPoints[0].Index))
                {
                    ModifyMovedGeneralRectangularSegment(m_movElems[0], line, m_movElems[0].MovedPoints[0].Index);
                }
                else
                {
                    // A rectangular line with only two scene points whose source and target are
                    // both ports has its own segment routine.
                    if (line.GetScenePos(false).Length == 2 && line.GetSourceElement() is IPort && line.GetTargetElement() is IPort)
                        ModifyMovedRectangularSegmentWhenSrcAndTrgIsPort(m_movElems[0], line);
                    else
                        ModifyMovedRectangularSegment(m_movElems[0], line);
                }
            }
            else
            {
                ModifyMovedPolylineSegment(m_movElems[0], line);
            }
        }

        /// <summary>
        /// 修正移动连接线的端点坐标。
        /// </summary>
        /// <param name="line">连接线</param>
        private void ModifyMovedLinePoint(ILine line)
        {
            // The line argument is only checked for null; the line actually edited is taken from
            // m_movElems[0].
            if (line == null) return;
            ModifyMovedLinePoint();
        }

        /// <summary>
        /// 修正移动线段的路径点。
        /// </summary>
        private void ModifyMovedLinePoint()
        {
            // Endpoint dragging needs exactly one moved point on a line held in the first moved
            // entry.
            if (m_downHitTest == null || m_movElems.Count == 0) return;
            ILine line = m_movElems[0].Element as ILine;
            if (line == null || m_movElems[0].MovedPoints.Count != 1) return;
            //计算出鼠标移动的偏移量；
            double dx = m_movePoint.X - m_downPoint.X;
            double dy = m_movePoint.Y - m_downPoint.Y;
            Point delaPt = new Point(dx, dy);
            MovedElement movElem = m_movElems[0];
            // Index 0 is the start point; a fixed start ignores the drag.
            if (movElem.MovedPoints[0].Index == 0 && !line.Start.AllowMove) return;

            Point[] pts = line.GetScenePos(false);
            // The last scene index is the end point; a fixed end ignores the drag.
            if (movElem.MovedPoints[0].Index == pts.Length - 1 && !line.End.AllowMove) return;

            // Correction is asked of the pressed element, then rectangular and other line types
            // get different point routines.
            delaPt = m_downHitTest.Element.CorrectMovedDeltaPoint(this, movElem, delaPt);
            if (line.LineType == LineType.Rectangular)
            {
                ModifyMovedRectangularPoint(movElem, line, delaPt);
            }
            else
            {
                ModifyMovedPolylinePoint(movElem, line, delaPt);
            }
        }

        /// <summary>
        /// 修正移动图形非矩形图形边大小。
        /// </summary>
        private void ModifyMovedShapeEdge()
        {
            // Edge dragging needs a single moved element; the delta comes from
            // GetDeltaPtWhenMouseMove.
            if (m_downHitTest == null || m_movElems.Count != 1) return;
            Point delaPt = GetDeltaPtWhenMouseMove();

            MovedElement boundElem = m_movElems[0];
            // The two moved points are the ends of the grabbed edge.
            if (boundElem.MovedPoints.Count != 2) return;
            // Ends with equal Y mean a horizontal edge, so only vertical motion is kept; otherwise
            // only horizontal motion is kept; e.g. delta (12,-5) on a top edge becomes (0,-5).
            delaPt = boundElem.MovedPoints[0].OriPoint.Y == boundElem.MovedPoints[1].OriPoint.Y ? delaPt.WithX(0) : delaPt.WithY(0);

            // Only shapes are resized by edge; a non-shape element returns without changing
            // NewPoints.
            if (!(boundElem.Element is IShape)) return;

            delaPt = boundElem.Element.CorrectMovedDeltaPoint(this, boundElem, delaPt);

            // An empty corrected delta leaves NewPoints and DeltaPoint as they were.
            if (delaPt == ExtendClass.EmptyPoint) return;

            // Starts from the shape's current scene points; the case labels treat them as
            // top-left, top-right, bottom-right, bottom-left.
            Point[] newPts = boundElem.Element.GetScenePos(false);
            // The first moved point's index names the edge; each case moves both ends of that edge
            // by one amount so it stays straight, and any other index leaves the points unchanged.
            switch (boundElem.MovedPoints[0].Index)
            {
                case 0://在上边线
                    // E.g. a top edge at Y 20 with delta Y -5 puts both top points at Y 15.
                    newPts[0] = newPts[0].WithY(newPts[0].Y + delaPt.Y);
                    newPts[1] = newPts[1].WithY(newPts[0].Y);
                    //重置点坐标；
                    break;
                case 1://在右边线
                    newPts[1] = newPts[1].WithX(newPts[1].X + delaPt.X);
                    newPts[2] = newPts[2].WithX(newPts[1].X);
                    break;
                case 2://在下边线
                    newPts[2] = newPts[2].WithY(newPts[2].Y + delaPt.Y);
                    newPts[3] = newPts[3].WithY(newPts[2].Y);
                    break;
                case 3://在左边线
                    newPts[0] = newPts[0].WithX(newPts[0].X + delaPt.X);
                    newPts[3] = newPts[3].WithX(newPts[0].X);
                    break;
            }
            // NewPoints is replaced, not appended, so each move event gives one full point set.
            boundElem.NewPoints.Clear();
            boundElem.NewPoints.AddRange(newPts);
            m_movElems.DeltaPoint = delaPt;
        }

        #endregion 图元拖动处理相关代码

        #endregion 第2阶段：鼠标移动 处理相关业务

        #region 第3阶段：鼠标松开 处理相关业务

        /// <summary>
        /// 拖拽鼠标完成；
        /// </summary>
        /// <param name="e">指示事件的状态。</param>
        private void DragUpElement(PointerReleasedEventArgs e)
        {
            // Read-only diagrams ignore the release.
            if (PermissionType == PermissionType.Read) return;

            // A drop needs a pressed element and at least one moved entry.
            if (!(m_downHitTest != null && m_downHitTest.Element != null) || m_movElems.Count == 0) return;

            var exIDAndSecIDShapes = new List<IShape>();
            // Shapes listed by GetAttachIDSecShapes have their IDs exchanged with false before the
            // drop and exchanged back with true after it, so the drop logic works on the exchanged
            // values; for non-shapes the list stays empty and the second call is skipped.
            if (m_downHitTest.Element is IShape shape)
            {
                exIDAndSecIDShapes = GetAttachIDSecShapes(shape);
                ExchangeAttachIDAndSecID(exIDAndSecIDShapes, false);
            }

            DragUpElement();

            if (exIDAndSecIDShapes.Count > 0)
            {
                ExchangeAttachIDAndSecID(exIDAndSecIDShapes, true);
            }

            // After the drop, the diagram is extended and redrawn even when the drop was refused
            // below.
            ExpandDiagram();
            this.InvalidateVisual();
        }

        /// <summary>
        /// 拖拽鼠标完成；
        /// </summary>
        private void DragUpElement()
        {
            // A single invalid move ends the drop at once: no positions are applied and
            // MoveComplete is not called for any element, so all moved elements keep their old
            // places.
            foreach (MovedElement movedElem in m_movElems)
            {
                if (!movedElem.Element.MoveCompleteIsValid(movedElem))
                {
                    return;//如果存在非法移动，就把移动的图元回位；
                }
            }

            // The hit-test code of the press picks the drop routine; codes other than Point,
            // Segment, Element and ShapeEdge go straight to completion.
            if (m_downHitTest.Code == HitTestCode.Point)
            {
                m_operType = TriggerBusinessOperType.Moving;
                DragUpElementWhenDragPoint();
            }
            else if (m_downHitTest.Code == HitTestCode.Segment)
            {
                m_operType = TriggerBusinessOperType.Moving;
                DragUpElementWhenDragLine();
            }
            else if (m_downHitTest.Code == HitTestCode.Element)
            {
                string oriAttachID = null;
                AttachType attachType = AttachType.None;
                // A dragged line is not a shape, so it skips the attachment checks and is moved
                // directly.
                IShape dragShape = m_downHitTest.Element as IShape;
                if (dragShape != null)
                {
                    oriAttachID = dragShape.AttachID;
                    attachType = DragUpElementWhenDragElement(dragShape);
                    // None or AttachReturn ends the drop here, without moving the element or
                    // calling MoveComplete.
                    if (attachType == AttachType.None || attachType == AttachType.AttachReturn) return;
                }
                m_operType = TriggerBusinessOperType.Moving;
                ModifyElementBorderWhenDragDrop();
                // After moving, a drop on another shape is reported as an attachment change when
                // the target differs from the parent held before the drop.
                if (dragShape != null && m_trgMovElem != null && m_trgMovElem.Element is IShape trgShape)
                {
                    if (oriAttachID != trgShape.ID)
                    {
                        //如果与原来的附属于不一致，就假定不是在原来的图形中附属移动；
                        //如果与原来的附属于一致，那么可能有如下情况存在：1：在原来的图形中附属移动；2：移动到新图形返回原位置上；3：冲出图形后又返回移动；
                        dragShape.OnAttachIDChanged(oriAttachID, trgShape.ID);
                    }
                    //针对独立文字1：在原来的图形中移动的情况；
                    else if (dragShape is AloneText)
                    {
                        // A free text dropped inside its own parent has
                        // ModifyElementBorderWhenDragDrop run a second time.
                        ModifyElementBorderWhenDragDrop();
                    }
                }
                else if (dragShape != null && !(dragShape is IPort))
                {
                    // With no shape target, a non-port shape is told its attachment changed from
                    // the old ID to an empty string.
                    dragShape.OnAttachIDChanged(oriAttachID, string.Empty);
                }
            }
            else if (m_downHitTest.Code == HitTestCode.ShapeEdge)
            {
                m_operType = TriggerBusinessOperType.Moving;
                DragUpElementWhenDragShapeEdge();
            }

            foreach (MovedElement movedElem in m_movElems)
            {
                // Cascade entries added by ModifyElementBorderWhenDragDrop are flagged IsVaild
                // false, so only the dragged elements are completed and notified.
                if (movedElem.IsVaild)
                {
                    movedElem.Element.MoveComplete(movedElem);
                    // Every line attached through an endpoint of the moved element is told its
                    // connected element moved.
                    foreach (IEndPoint endPoint in movedElem.Element.EndPoints)
                    {
                        endPoint.Line.NotifyWhenConnElementMoved(endPoint);
                    }
                    // A moved child tells its parent shape that its position changed.
                    if (movedElem.Element is IShape childShape && childShape.Parent is IShape parentShape)
                    {
                        parentShape.OnAttachElementPositionChanged(childShape);
                    }
                }
            }
            // After a handle drag on a shape, the attachments recorded by RecordAttachShape during
            // the move are restored.
            if (m_downHitTest.Code == HitTestCode.Point && m_downHitTest.Element is IShape currShape)
            {
                RestoreAttachShape(currShape);
            }
        }

        /// <summary>
        /// 当移动后图形超出边界后，要回到原位置。
        /// </summary>
        /// <param name="shape">移动的图形</param>
        private void MoveBackShapeWhenOutOfBound(IShape shape)
        {
            // Applies only when one non-Port shape with a parent shape is being moved.
            if (!(shape is Port) && m_movElems.Count == 1 && m_movElems[0].Element == shape && shape.Parent is IShape parent)
            {
                bool isNewPosOutBound = false;
                Point[] parentPts = parent.GetScenePos(false);
                Point[] newPts = m_movElems[0].NewPoints.ToArray();
                Point ptDxDy = shape.CorrectMovedDeltaPoint(this, m_movElems[0], m_movElems.DeltaPoint);
                if (newPts[0].X < parentPts[0].X)
                {
                    isNewPosOutBound = true;
                    double deltaLeft = parentPts[0].X - newPts[0].X;
                }
                if (newPts[0].Y < parentPts[0].Y)
                {
                    isNewPosOutBound = true;
                }
            }
        }

        /// <summary>
        /// 鼠标拖动结束时，检查拖动方式是否合法，若合法，再更改被拖动的图元的附着图元；
        /// 如果：移动的元素（source）的父元素（source.Parent）就是目标元素（target），即使在图元（targe）上拖动、松开，也不需要认为附属于该图元；
        /// 如果：被附属的父元素大于child，就把该child设置到父元素上，若不操作，该child还是应该相对于父元素移动；
        /// </summary>
        /// <param name="dragShape">正在拖拽的图元。</param> 
        private AttachType DragUpElementWhenDragElement(IShape dragShape)
        {
            // Multi-selection, ports and attached texts always return Move, with no change of
            // attachment.
            if (dragShape == null || m_movElems.Count > 1 || dragShape is IPort || dragShape is AttachText) return AttachType.Move;
            // No target, or the target being the dragged shape itself, is treated as a drop on
            // empty space.
            if (m_trgMovElem == null || m_trgMovElem.Element == dragShape)
            {
                return DragUpWhenTrgElemIsNull(dragShape);
            }
            else
            {
                return DragUpWhenTrgElemIsNotNull(dragShape);
            }
        }

        /// <summary>
        /// 切断附属关系，设置dragShape.Parent，然后等待ShapeAttachComponent模块执行后续过程；
        /// </summary>
        /// <param name="dragShape"></param>
        /// <returns></returns>
        private AttachType DragUpWhenTrgElemIsNull(IShape dragShape)
        {
            // A shape with no AttachID simply moves.
            if (!string.IsNullOrEmpty(dragShape.AttachID))
            {
                MovedElement mvElem = m_movElems.FirstOrDefault(s => s.Element == dragShape);
                if (mvElem != null)
                {
                    if (!string.IsNullOrEmpty(dragShape.AttachID) && dragShape.AllowChangeAttachIDWhenDrag)
                    {
                        // OnAllowSelfAloneExist decides whether the shape may stand alone; if it
                        // may not, the shape supplies its own result type.
                        if (OnAllowSelfAloneExist(dragShape))
                        {
                            //======业务步骤2：允许单独存在于画面中；
                            if (dragShape.Parent is IShape parentElement)
                            {
                                //附属有几种情况：独立文字、独立图形，这两者都允许直接变为顶层图形；
                                //附属对象为锚点情况：AttachID在ConnResuableComponent.cs内部已经处理好了，在此要与GetPredefinedAttachID方法对应处理；
                                Rect parentRect = parentElement.GetSceneRectangle();
                                Rect mvElemRect = GeoToolkit.GetRect(mvElem.NewPoints.ToArray());
                                // Detachment happens when the new rectangle is not fully inside
                                // the parent; e.g. parent (0,0,100,100) and new rect at X 90 with
                                // width 20 reaches 110, so the shape becomes top-level.
                                if (!parentRect.Contains(mvElemRect))
                                {
                                    // A veto returns None, which ends the drop without moving the
                                    // shape.
                                    if (!OnAllowAttachIDChanged(dragShape, dragShape.AttachID, null))
                                        return AttachType.None;
                                    //设置文字的附着对象为顶层图形
                                    UpdateValue(dragShape, "AttachID", null, false);
                                }
                            }
                        }
                        else
                        {
                            if (dragShape is IShape attachElem)
                            {
                                return attachElem.GetAttachTypeWhenNoAloneExist();
                            }
                            else return AttachType.None;
                        }

                    }
                }
            }
            // Any other case, including a shape that is not allowed to change AttachID by
            // dragging, just moves.
            return AttachType.Move;
        }

        /// <summary>
        /// 1、鼠标拖拽被附属图形，在拖动之初，就在DragMoveElement过程中设置了对象的DetachTime时间；
        /// 然后在拖拽鼠标完成的时候，处理了真正的附属关系；
        /// 2、如果检查发现拖拽的过程中，拖动的图形没有脱离要被附属的图形，就把原来附属关系的AttachID/SectID 还原；不能执行此步骤：IElement::MoveComplete()方法；
        /// 3、在deltaPoint计算过程中，也有相应的操作；
        /// </summary>
        /// <param name="dragShape"></param>
        /// <returns></returns>
        private AttachType DragUpWhenTrgElemIsNotNull(IShape dragShape)
        {
            if (m_trgMovElem != null)
            {
                // A shape target that is not the current parent opens the attachment decision;
                // dropping back on the current parent falls through to Move.
                if (m_trgMovElem.Element is IShape trgShape && dragShape.AttachID != trgShape.ID)
                {
                    //========业务步骤3：如果dragShape由附着A图形拖拽到图形B内部，则与dragShape相关的附属于的业务控制；
                    AttachType attachType = OnAllowToAttach(dragShape, trgShape);
                    // For Attach, the change is vetted first, then the position is clamped into
                    // the target, the target is grown, and AttachID and AttachIDSec are set.
                    if (attachType == AttachType.Attach)
                    {
                        if (!OnAllowAttachIDChanged(dragShape, dragShape.AttachID, trgShape.ID))
                            return AttachType.None;
                        //设置将前线段移动到目标位置上的坐标；
                        ModifyMovedElementNewPoints(dragShape, trgShape);
                        //根据需要，是否增大父元素（trgElem）的范围；
                        ExpandParentShape(dragShape, trgShape);
                        //修改dragShape的AttachID值；
                        if (dragShape is AloneText)//设置children，把当前独立文字的附着id设置当前对象的AttachID上；
                            dragShape.SetAttachID(trgShape.ID, m_movElems[0].NewPoints.ToArray(), true);
                        else
                            UpdateValue(dragShape, "AttachID", trgShape.ID, false);
                        //自动探测需要把当前图形设置到另一个图形的边线上；
                        string attachIDSec = GetAttachIDSec(dragShape, m_movePoint);
                        // AttachIDSec is found from the pointer position and set to null when none
                        // is found, so no secondary ID from a former parent remains.
                        if (!string.IsNullOrEmpty(attachIDSec))
                        {
                            UpdateValue(dragShape, "AttachIDSec", attachIDSec, false);
                        }
                        else
                        {
                            UpdateValue(dragShape, "AttachIDSec", null, false);
                        }
                    }
                    else if (attachType == AttachType.AttachReturn)
                    {
                        // AttachReturn hands control to OnAttachReturn, and the caller then ends
                        // the drop.
                        OnAttachReturn(dragShape, trgShape);
                    }
                    // The decided type is returned as-is; the caller stops on None and
                    // AttachReturn.
                    return attachType; //在其他图形上拖拽
                }
                else if (m_trgMovElem.Element is ILine trgLine)
                {
                    //======业务步骤4：如果图形dragShape是被拖拽的对象；也不是新附着的图形是连接线，还是原来的父图形；
                    //如果：线段在其他图形上拖拽，检查是否需要触发业务；
                    CollectParamForBusiness(dragShape, trgLine);
                    // A drop on a line only gathers business parameters; None ends the drop, so
                    // the shape is not moved.
                    return AttachType.None; //在线段上拖拽，不产生Attach附着
                }
            }
            // Reached when the target is the current parent or neither a shape nor a line.
            return AttachType.Move;
        }

        /// <summary>
        /// 故意使得Element.AttachID = null;
        /// </summary>
        /// <param name="currShape"></param>
        private void RemoveShapeAttachID(IShape currShape)
        {
            // When the shape may stand alone, its AttachID is cleared directly rather than through
            // UpdateValue, and its border goes back to its original points.
            bool allowSelfAloneExist = OnAllowSelfAloneExist(currShape);
            if (allowSelfAloneExist)
            {
                currShape.AttachID = null;
                MovedElement movedElem = m_movElems.FirstOrDefault(s => s.Element == currShape);
                if (movedElem != null)
                {
                    UpdateBorderPoints(movedElem.Element, movedElem.OrignalPoints);
                }
            }
        }

        /// <summary>
        /// 设置移动后的元素坐标值；
        /// </summary>
        private void ModifyMovedElementNewPoints(IShape currShape, IShape trgShape)
        {
            // Clamps only left and top to the target edge plus ToAttachElemEdgeDistance; right and
            // bottom are handled by growing the target in ExpandParentShape.
            MovedElement movedTarget = m_movElems.FirstOrDefault(s => s.Element == currShape);
            if (movedTarget == null) return;
            Rect rectMovedElem = GeoToolkit.GetRect(movedTarget.NewPoints.ToArray());
            Rect rectTrgElem = trgShape.GetSceneRectangle();
            double left = rectMovedElem.X;
            // E.g. target left 100, distance 10, moved rect X 95 gives left 110; with an original
            // X of 80 that makes dx 30.
            if (left < rectTrgElem.Left + currShape.ToAttachElemEdgeDistance) left = rectTrgElem.Left + currShape.ToAttachElemEdgeDistance;
            double top = rectMovedElem.Y;
            if (top < rectTrgElem.Top + currShape.ToAttachElemEdgeDistance) top = rectTrgElem.Top + currShape.ToAttachElemEdgeDistance;
            double dx = left - movedTarget.OrignalPoints[0].X;
            double dy = top - movedTarget.OrignalPoints[0].Y;
            for (int i = 0; i < movedTarget.NewPoints.Count; i++)
            {
                // Every new point is rebuilt from its original point plus (dx,dy), which needs
                // NewPoints and OrignalPoints to have the same count.
                movedTarget.NewPoints[i] = new Point(movedTarget.OrignalPoints[i].X + dx, movedTarget.OrignalPoints[i].Y + dy);
            }
            // DeltaPoint is overwritten so the later MoveElement call applies the clamped shift.
            m_movElems.DeltaPoint = new Point(dx, dy);
        }

        /// <summary>
        /// 拖动的元素（图元形状）附属到一个新的节点，这个新的节点必须位于指定的父节点内部；
        /// 在拖动的元素（图元形状）上，除让父节点范围都小外，还比父节点超出一部分；
        /// 如果检查发现拖动的元素（图元形状）位于父节点旁边，则把父节点区域拉大，使得新拖入的元素（图元形状）能在父节点的内部；
        /// </summary>
        /// <param name="trgShape"></param>
        private void ExpandParentShape(IShape currShape, IShape trgShape)
        {
            //如果拖入的图形，禁止扩展附属于的父节点，则本方法直接返回；
            if (!currShape.AllowExpandParentWhenAttach) return;
            //如果允许拖入的该父节点，禁止扩展自身，则本方法直接返回；
            if (!trgShape.AllowExpandWhenChildAttach) return;
            // Only the target's right and bottom grow; its top-left stays fixed.
            MovedElement movedTarget = m_movElems.FirstOrDefault(s => s.Element == currShape);
            if (movedTarget == null) return;
            Rect rectMovedElem = GeoToolkit.GetRect(movedTarget.NewPoints.ToArray());
            Rect rectTrgElem = trgShape.GetSceneRectangle();
            double trgWidth = rectTrgElem.Width;
            double trgHeight = rectTrgElem.Height;
            bool isExpandParent = false;
            // E.g. target from X 0 to 100, child right 95 and distance 10 gives 105 > 100, so the
            // width becomes 105.
            if (rectMovedElem.Right + currShape.ToAttachElemEdgeDistance > rectTrgElem.Right)
            {
                trgWidth = rectMovedElem.Right + currShape.ToAttachElemEdgeDistance - rectTrgElem.Left;
                isExpandParent = true;
            }
            if (rectMovedElem.Bottom + currShape.ToAttachElemEdgeDistance > rectTrgElem.Bottom)
            {
                trgHeight = rectMovedElem.Bottom + currShape.ToAttachElemEdgeDistance - rectTrgElem.Top;
                isExpandParent = true;
            }
            if (isExpandParent)
            {
                Point ptTR = new Point(rectTrgElem.Left + trgWidth, rectTrgElem.Top);
                Point ptBR = new Point(ptTR.X, rectTrgElem.Top + trgHeight);
                Point ptBL = new Point(rectTrgElem.Left, ptBR.Y);
                // Corners are passed in top-left, top-right, bottom-right, bottom-left order, the
                // same order the edge cases use.
                Point[] newTrgPts = new Point[] { rectTrgElem.TopLeft, ptTR, ptBR, ptBL };
                UpdateBorderPoints(trgShape, newTrgPts);
                //在更改新的父节点的坐标后，更改相应附属于父节点的子元素的坐标；
                if (!string.IsNullOrEmpty(trgShape.AttachID))
                {
                    trgShape.ExpandParentElement();
                }
            }
        }

        /// <summary>
        /// 修正移动的图元位置，适合一切需求；
        /// </summary>
        private void ModifyElementBorderWhenDragDrop()
        {
            // An empty list or empty DeltaPoint means nothing to move.
            if (m_movElems.Count == 0 || m_movElems.DeltaPoint == ExtendClass.EmptyPoint) return;
            // Iterates over a snapshot because the loop adds cascade entries to m_movElems.
            foreach (MovedElement movedElement in m_movElems.ToArray())
            {
                foreach (IElement cascadeElement in movedElement.Element.GetCascadeElements(new IElement[] { }, movedElement, CascadeElemOperType.Move))
                {
                    // Cascade entries are added with IsVaild false, so they are moved but not
                    // completed.
                    m_movElems.Add(new MovedElement(cascadeElement) { IsVaild = false });
                }
            }
            IElement[] eles = m_movElems.Select(s => s.Element).ToArray();
            // Every entry, dragged or cascaded, is passed to MoveElement with the stored
            // DeltaPoint.
            MoveElement(eles, m_movElems.DeltaPoint);
        }

        /// <summary>
        /// 搬移元素中，会涉及到修正线段路由；
        /// </summary>
        /// <param name="line">线段</param>
        public void ReviseLine(ILine line)
        {
            // Moving the line's source element by a zero delta runs MoveElement's line revision
            // for it; a line with no source element is left alone.
            IElement sourceEle = line.GetSourceElement();
            if (sourceEle != null)
            {
                MoveElement(new IElement[] { sourceEle }, new Point(0, 0));
            }
        }

        /// <summary>
        /// 拖动的图形附属父线段/父图形，要连同父线段/父图形一同拖动；
        /// 修正图元和连接线的坐标。
        /// </summary>
        /// <param name="eles">移动的图元集合</param>
        /// <param name="deltaPt">偏移量</param>
        private void MoveElement(IElement[] eles, Point deltaPt)
        {
            // The full set includes attached shapes, and lines are found from it; positions are
            // recorded before any update because the lines follow the shapes' former places.
            List<IElement> allEles = GetShouldMovedAllElements(eles.ToArray());
            ILine[] shouldMovedLines = GetShouldMovedLineWhenMoveElement(allEles);
            //由于线段依附图元，需要先确定出图元移动前的位置；
            RecElemPoint[] recMovedlinePointsArray = GetAllReqMovedline(allEles, shouldMovedLines);
            // Cascade positions are saved only for elements added by attachment, not for those
            // passed in, so they can be put back after the lines are revised.
            RecElemPoint[] saveCascadeElemArray = GetAllReqMovedAttachShape(allEles.Except(eles).ToArray());

            List<ElementCoordsRec> reviseLineRec = RecordReviseLineInfo(allEles);
            // During a drag, each moved entry takes its absolute NewPoints, with lines reduced to
            // key points; otherwise each element is shifted by deltaPt.
            if (m_movElems.Count > 0)
            {
                foreach (MovedElement movedElem in m_movElems)
                {
                    Point[] newPts;
                    if (movedElem.Element is ILine)
                        newPts = GetLineKeyPoints(movedElem.NewPoints.ToArray());
                    else
                        newPts = movedElem.NewPoints.ToArray();
                    UpdateBorderPoints(movedElem.Element, newPts);
                    // Cached endpoint positions are cleared after the border update.
                    movedElem.Element.ClearEndPointPosition();
                }
            }
            else
            {
                //只是搬移可拖动的图元；
                List<IElement> onlyEles = this.GetOnlyMovedElements(eles);
                foreach (IElement ele in onlyEles)
                {
                    // Lines shift their key points; other elements shift their scene points.
                    Point[] pos = ele is ILine ln ? ln.GetKeyPoints() : ele.GetScenePos(false);
                    for (int i = 0; i < pos.Length; i++)
                    {
                        pos[i] += deltaPt;
                    }
                    UpdateBorderPoints(ele, pos);
                    ele.ClearEndPointPosition();
                }
            }
            if (shouldMovedLines.Length > 0)
            {
                foreach (ILine ln in shouldMovedLines)
                {
                    // Lines that must follow the move are translated by the same delta.
                    ln.MoveElement(deltaPt.X, deltaPt.Y);
                }
            }

            // Line routing is revised only when there are recorded lines and no insert is in
            // progress.
            if (reviseLineRec.Count > 0 && !m_isInserting) ReviseLineWhenShapeMoving(allEles.ToArray(), reviseLineRec.ToArray());///修正线段走线

            // Cascaded elements get their saved coordinates back after the routing change.
            ResetSaveCascadeElement(saveCascadeElemArray, recMovedlinePointsArray);//恢复连带图元的原坐标

            //为了避免自我穿越，而调整坐标的图形，应该要排除该图形的子图形；
            //另：顺便还要检查穿越其子图形的已知附属父线段，重设这些附属父线段的锚点位置；
            if (eles.Length == 1 && eles[0] is IShape ownerShape)
            {
                // A single moved shape is checked for lines crossing it, as the comment above
                // explains.
                RevisePolylineWhenCross(ownerShape);
            }
        }

        /// <summary>
        /// 获取被移动的元素，它是由线段附属图形+线段上的端口元素再加上输入的所有图形元素组成；
        /// </summary>
        /// <param name="oriMoveElems">元素</param>
        /// <returns>要移动的图元</returns>
        private List<IElement> GetShouldMovedAllElements(IElement[] oriMoveElems)
        {
            //为重设附属的线段位置做准备；
            List<IElement> eles = oriMoveElems.ToList();
            // Each input shape adds its attached shapes, found among all diagram shapes, to the
            // returned list.
            List<IShape> allEles = this.GetAllElement<IShape>(false);//获取全部图元对象
            foreach (IShape ele in oriMoveElems.Where(s => s is IShape))
            {
                foreach (IShape attachElement in ele.GetAttachAllElement(allEles, true))
                {
                    // A shape is added when not listed yet; a non-main text that has lines is
                    // added even if already listed.
                    if (!eles.Contains(attachElement) || (attachElement is ITextMeta meta && !meta.IsMainText && meta.GetLines().Count > 0))
                        eles.Add(attachElement);
                }
            }
            return eles;
        }

        /// <summary>
        /// 提取能被拖动的并在控件中显示的图原素
        /// </summary>
        /// <param name="oriMoveElems">元素数组</param>
        /// <returns>图元</returns>
        private List<IElement> GetOnlyMovedElements(IElement[] oriMoveElems)
        {
            // The result starts as the input elements, with every shape reported as attached to an
            // input shape then removed.
            List<IElement> eles = oriMoveElems.ToList();
            List<IShape> allEles = this.GetAllElement<IShape>(false);//获取全部图元对象
            foreach (IShape ele in oriMoveElems.Where(s => s is IShape))
            {
                foreach (IShape attachElement in ele.GetAttachAllElement(allEles, false))
                {
                    // Contains is checked first, so shapes not in the list are ignored and nothing
                    // else is removed.
                    if (eles.Contains(attachElement)) eles.Remove(attachElement);
                }
            }
            return eles;
        }

        #endregion 第3阶段：鼠标松开 处理相关业务;

    }
}
