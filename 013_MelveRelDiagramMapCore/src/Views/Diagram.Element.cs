/*
 * Resolves where lines meet shapes, creates attached text labels, removes elements together with
 * everything that depends on them, steps the zoom level, and turns pointer drags into new element
 * coordinates. Removal first gathers a cascade set: attached and child shapes, connected lines and
 * their labels, per-element cascades, then any text attached to the gathered IDs. It then moves
 * that set through Deleting, Deleted and None states around the deleting and deleted events. Zoom
 * steps use ZoomDescAttribute values read from ZoomType members. Dragging computes one shared
 * delta from m_downPoint to m_movePoint, optionally snaps it to the grid, and writes NewPoints
 * from OrignalPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 提供元素操作、创建、删除等功能的实现
    /// </summary>
    public partial class Diagram
    {
        #region private methed

        #region CreateElement

        /// <summary>
        /// Picks a line end: with an explicit endPt it tries the shape crossing point, with only a
        /// point list it takes the first (source) or last (target) point, and with neither it uses
        /// the attached element's centre or EmptyPoint.
        /// </summary>
        private Point GetConnPoint(string? eleID, Point endPt, Point[]? ps, bool isSrc)
        {
            if (ps.IsNotEmpty() || endPt != ExtendClass.EmptyPoint)
            {
                if (endPt == ExtendClass.EmptyPoint)
                {
                    if (isSrc) return ps![0];
                    else return ps![ps!.Length - 1];
                }
                else
                {
                    // An empty point list is passed as an empty array, and GetCrossPointWithShape
                    // then returns endPt unchanged.
                    Point ctPt = GetCrossPointWithShape(eleID!, endPt, ps ?? Array.Empty<Point>(), isSrc);
                    return ctPt;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(eleID))
                {
                    IElement? ele = GetElement(eleID!);
                    if (ele != null)
                    {
                        return ele.GetCenterPoint(null);
                    }
                }
                return ExtendClass.EmptyPoint;
            }
        }

        /// <summary>
        /// Returns endPt unless it lies inside the attached shape; then it asks GeoToolkit for a
        /// crossing point using the shape's scene position, the near end of the point list and
        /// endPt, and falls back to endPt when none is found.
        /// </summary>
        private Point GetCrossPointWithShape(string eleID, Point endPt, Point[] ps, bool isSrc)
        {
            if (ps.Length == 0) return endPt;
            else
            if (string.IsNullOrEmpty(eleID)) return endPt;

            IShape? shape = GetElement(eleID) as IShape;
            if (shape == null) return endPt;

            Rect shapeRt = shape.GetSceneRectangle();
            // Inflate(-1) trims one unit from every side, so for a 100x50 rectangle at (0,0) the
            // test area starts at (1,1) and a point on the original border counts as outside.
            shapeRt = shapeRt.Inflate(-1); // 多添加 -1 像素, 保证直线的另一端点不在矩形边界上.
            if (shapeRt.Contains(endPt))
            {
                Point conPt = isSrc ? ps[0] : ps[ps.Length - 1];
                Point ctPt = GeoToolkit.GetCrossPoint(shape.GetScenePos(false), conPt, endPt);
                if (ctPt != ExtendClass.EmptyPoint)
                    return ctPt;
            }
            return endPt;
        }

        /// <summary>
        /// Binds the endpoint to its line and registers it with the attached element; the Contains
        /// check keeps repeated calls from adding the same endpoint twice.
        /// </summary>
        private IEndPoint CreateEndPoint(ILine line, IEndPoint ep)
        {
            (ep as EndPoint)!.Line = line;

            if (ep.AttachElem != null && !ep.AttachElem.EndPoints.Contains(ep))
            {
                ep.AttachElem.EndPoints.Add(ep);
            }

            return ep;
        }

        #endregion CreateElement

        #region CreateAttachText
        /// <summary>
        /// Builds a label for a shape or a line: IShape parents get ShapeAttachText and every other
        /// parent gets LineAttachText. Defaults are set first, initProperty is applied after them,
        /// and the label is cached before any creation event is raised.
        /// </summary>
        internal ITextMeta? CreateAttachTextInner(IElement parentElem, string? id, string name, string? text,
            TextMetaType type, StandardPointType pointType, bool isFormatDescribe,
            bool operCreated,
            Dictionary<string, object?>? initProperty = null)
        {
            AttachText? aText;
            // A null result from CreateElement makes the whole method return null without touching
            // the parent.
            if (parentElem is IShape) aText = CreateElement<ShapeAttachText>();
            else aText = CreateElement<LineAttachText>();

            if (aText == null) return null;

            aText.ElementState = ElementState.Creating; // 准备开始建立, 状态修改为 Creating

            // A null id keeps whatever ID CreateElement assigned.
            if (id != null) aText.ID = id;
            aText.DiagramID = this.DiagramID;
            aText.Name = name;
            // Formatted labels derive their text from name and text; otherwise the raw text is
            // stored as is.
            if (isFormatDescribe) aText.SetFormatDescribe(name, text);
            else aText.Text = text!;
            aText.AttachID = parentElem.ID;
            aText.TextType = type;
            aText.StandardPointType = pointType;

            aText.AttachID = parentElem.ID;

            ITextOper? oper = parentElem as ITextOper;  // 使设定生效
            // Only the main label becomes the parent's TextMeta; secondary labels are linked
            // solely through AttachID.
            if (oper != null && aText.IsMainText)
            {
                oper.TextMeta = aText;
            }

            if (!aText.IsMainText)
            {
                aText.EditAlign = HorizontalAlignment.Left;
            }
            else
            {
                aText.EditAlign = HorizontalAlignment.Center;
            }

            // Applied after the alignment and type defaults, so matching property entries are set
            // last.
            if (initProperty != null && initProperty.Count > 0)
            {
                AssignPropertyValue(aText, initProperty);
            }
            AddElementToCache(aText);

            // With operCreated false the label is cached silently and no creation event fires.
            if (operCreated)
            {
                OnCreatedElement(new IElement[] { aText }, false, null);
            }

            return aText;
        }
        #endregion CreateAttachText

        #region remove
        /// <summary>
        /// Any element whose DeletingElement returns false cancels the whole batch before anything
        /// changes; OnDeletingElement can then veto as well.
        /// </summary>
        internal void RemoveMapElementInner(IElement[]? eles, bool triggerBusiness = true)
        {
            if (eles.IsEmpty()) return;

            foreach (IElement ele in eles!)
            {
                if (ele.DeletingElement(eles) == false)
                {
                    return;
                }
            }

            if (OnDeletingElement(eles!, triggerBusiness))
            {
                // Passing true makes gathering detach line endpoints from their shapes' EndPoints
                // lists, so the cascade step already changes the model.
                List<IElement> removeEles = GetCascadeElementWhenRemoveElement(eles!, true);

                // The cascaded set, not just eles, passes through Deleting, then removal from
                // cache and selection, then Deleted, and is finally reset to None after
                // OnDeletedElement.
                foreach (IElement ele in removeEles)
                    ele.ElementState = ElementState.Deleting;

                foreach (IElement ele in removeEles)
                {
                    DiagramCache.Remove(ele);

                    if (m_selections.Contains(ele)) m_selections.Remove(ele);
                }

                foreach (IElement ele in removeEles)
                    ele.ElementState = ElementState.Deleted;

                foreach (IElement ele in removeEles)
                {
                    ele.Selected = false;
                    // Each removed element is told about the originally requested elements, not
                    // the full cascade list.
                    ele.DeletedElement(eles);

                    if (m_selections.Contains(ele)) m_selections.Remove(ele);
                }

                OnDeletedElement(eles!, triggerBusiness);

                foreach (IElement ele in removeEles)
                    ele.ElementState = ElementState.None;

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// 获取移除图元时,级联的子孙元素:
        /// 比如: 移除继承关系时,会自动移除关系两端标签; 移除带标签的线或图形时同时也移除它的标签
        /// </summary>
        /// <returns></returns>
        public List<IElement> GetCascadeElementWhenRemoveElement(IElement[] eles, bool deleteRelation)
        {
            // Starts from a copy of the request and grows in a fixed order: attached shapes,
            // connected lines and their labels, per-element cascades, then text attached to any
            // collected ID.
            List<IElement> allEles = new List<IElement>(eles);
            List<IElement> fillAllElems = GetAllElement(false);

            FillAttachElement(allEles, fillAllElems);
            FillRelationElement(allEles, deleteRelation);

            //级联子对象
            List<IElement> descEles;
            // Iterates a snapshot because allEles grows inside the loop; descendants added during
            // this pass are not expanded again.
            foreach (IElement ele in allEles.Where(s => s != null).ToList())
            {
                descEles = ele.GetCascadeElements(allEles.ToArray(), null, CascadeElemOperType.Delete)!;
                if (!descEles.IsEmpty())
                {
                    foreach (IElement descEle in descEles)
                    {
                        if (!allEles.Contains(descEle)) allEles.Add(descEle);
                    }
                }
            }

            //绑定文本
            FillTextMeta(allEles);

            return allEles;
        }

        /// <summary>
        /// 图元关系:将删除图元关联的其他图元添加到集合
        /// 1.Shape添加和其相关的Line. Line添加所属的Shape(beAttachIDs)
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="allElems">所有图元</param>
        private void FillAttachElement(List<IElement> eles, List<IElement> allElems)
        {
            // Candidate pool of every shape in the diagram.
            var allBoxes = allElems.Where(s => s is IShape).Cast<IShape>().Select(shape => shape).ToList();

            List<IElement> beAdds = new List<IElement>();
            // Additions go to beAdds because eles is being enumerated; shapes found here are not
            // searched again for their own children.
            foreach (IShape shape in eles.Where(s => s is IShape))
            {
                //0.子shape
                List<IShape> containerShapes = shape.GetAttachAllElement(allBoxes, false);
                if(containerShapes.Count > 0)  beAdds.AddRange(containerShapes);

                //2.与删除图形, 关联的其他图形(attachIDSec)
                beAdds.AddRange(allBoxes.Where(s => s.AttachIDSec == shape.ID));
            }

            if (beAdds.Count > 0)
            {
                foreach (IElement ele in beAdds)
                {
                    if (!eles.Contains(ele)) eles.Add(ele);
                }
            }
        }

        /// <summary>
        /// Adds lines touching the collected elements, plus the labels and further lines reached
        /// through them, via FillLineElement. Results are buffered in newLines and merged without
        /// duplicates after the loop, since eles is being enumerated.
        /// </summary>
        private void FillRelationElement(List<IElement> eles, bool deleteRelation)
        {
            List<IElement> newLines = new List<IElement>();
            foreach (IElement ele in eles)
            {
                newLines.AddRange(ele.GetCascadeElements(eles.ToArray(), null, CascadeElemOperType.Delete)!);
                if (ele is LineMeta)
                {
                    FillLineElement(newLines, (LineMeta)ele, deleteRelation);
                }
                else
                if (ele is IShape)
                {
                    newLines.Add(ele);

                    // Every line with an endpoint attached to this shape.
                    ILine[] lines = ((IShape)ele).EndPoints.Select(s => s.Line!).ToArray();

                    foreach (ILine line in lines)
                    {
                        FillLineElement(newLines, line, deleteRelation);             
                    }
                }
            }

            if (newLines.Count > 0)
            {
                foreach (IElement ele in newLines)
                {
                    if (!eles.Contains(ele))
                    {
                        eles.Add(ele);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the line, optionally unhooks both ends from their attached elements, adds all its
        /// labels, and recurses into lines whose endpoints attach to this line.
        /// </summary>
        private void FillLineElement(List<IElement> list, ILine line, bool deleteRelation)
        {
            // The duplicate check prevents adding the line twice, but the labels and connected
            // lines are still processed on each visit.
            if (!list.Contains(line)) list.Add(line);

            if (deleteRelation)
            {
                if (line.Start.AttachElem != null)
                {
                    line.Start.AttachElem.EndPoints.Remove(line.Start);
                }
                if (line.End.AttachElem != null)
                {
                    line.End.AttachElem.EndPoints.Remove(line.End);
                }
            }

            //带标签要加入的元素
            list.AddRange((line as ITextOper)!.GetAllTextMeta());

            foreach (ILine sline in line.EndPoints.Select(s => s.Line!).ToArray())
            {
                FillLineElement(list, sline, deleteRelation);
            }
        }

        /// <summary>
        /// 将beAttachIDs 为 eles中元素id 或 TextMeta.ID存在于集合的元素都加入到集合 
        /// </summary>
        /// <param name="list">集合</param>
        private void FillTextMeta(List<IElement> list)
        {
            // Single pass: for example, if the list holds shape "A" and a label has AttachID "A",
            // that label is appended; labels already present are skipped.
            string[] ids = list.Select(s => s.ID).ToArray();
            ITextMeta[] allTextMeta = this.GetAllElement<ITextMeta>(false)!.Where(
                s => ids.Contains(s.AttachID) && !list.Contains(s)).ToArray();

            list.AddRange(allTextMeta);
        }
        #endregion remove
        #endregion private methed

        #region proect method

        #region zoom
        /// <summary>
        /// 缩放至指定级别
        /// </summary>
        /// <param name="e"></param>
        private void ZoomInOut(PointerWheelEventArgs e)
        {
            // A positive wheel delta zooms in and any other value zooms out.
            ZoomInOut(e.Delta.Y > 0);
        }

        /// <summary>
        /// 缩小或放大(level不变)
        /// </summary>
        /// <param name="isZoomIn"></param>
        public void ZoomInOut(bool isZoomIn)
        {
            // Inside the attribute table it moves one table index up or down; outside it changes
            // the raw level by 1 when above 1.0, or by 0.1 otherwise. For example, a level of 5
            // becomes 6 or 4.
            double value = 0;
            if (IsInZoomRange(this.ZoomLevel))
            {
                double level = GetZoomBy(this.ZoomLevel);

                if (isZoomIn)
                {
                    level += 1;
                }
                else
                {
                    level -= 1;
                }

                // The stepped index is cast to ZoomType; GetZoomDescBy clamps anything above
                // Per_300 or below Per_30 to those members.
                float? v = GetZoomValueBy((ZoomType)(int)level);
                if (v != null)
                {
                    value = v.Value;
                }
            }
            else
            {
                double zLevel = this.ZoomLevel;

                float offset = zLevel > 1 ? 1 : 0.1f;
                if (isZoomIn)
                {
                    zLevel += offset;
                }
                else
                {
                    zLevel -= offset;
                }
                value = zLevel;
            }


            SetZoom(value);
        }

        /// <summary>
        /// 判断value是否超出允许缩放范围
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsInZoomRange(double value)
        {
            // The first and last descriptors in enum value order form inclusive bounds.
            var scales = GetAllZoomDesc();
            ZoomDescAttribute min = scales[0];
            ZoomDescAttribute max = scales[scales.Count - 1];

            return value >= min.Value && value <= max.Value;
        }

        /// <summary>
        /// 获取所有ZoomType代表的缩放描述集合
        /// </summary>
        /// <returns></returns>
        private List<ZoomDescAttribute> GetAllZoomDesc()
        {
            // Enum.GetValues returns members sorted by underlying value, and members without a
            // ZoomDescAttribute are left out of the list.
            Array values = Enum.GetValues(typeof(ZoomType));
            List<ZoomDescAttribute> scales = new List<ZoomDescAttribute>();

            ZoomDescAttribute? desc;
            foreach (var s in values)
            {
                desc = GetZoomDescBy((ZoomType)s);
                if (desc != null) scales.Add(desc);
            }

            return scales;
        }

        /// <summary>
        /// 获取值对应的缩放描述
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public ZoomDescAttribute? GetZoomDescBy(ZoomType type)
        {
            // Out-of-range casts are clamped to the end members instead of failing the lookup.
            if ((int)type > (int)ZoomType.Per_300)
            {
                type = ZoomType.Per_300;
            }
            else if ((int)type < (int)ZoomType.Per_30)
            {
                type = ZoomType.Per_30;
            }

            // The attribute is read from the enum field with the member's name; a value with no
            // named member produces a numeric name, finds no member, and returns null.
            System.Reflection.MemberInfo[] memInfo = type.GetType().GetMember(type.ToString());
            if (memInfo.Length == 1)
            {
                ZoomDescAttribute? attr = Attribute.GetCustomAttribute(memInfo[0], typeof(ZoomDescAttribute)) as ZoomDescAttribute;
                if (attr != null)
                {
                    return attr;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取value与ZoomType枚举相匹配的整形值，当value介于两缩放级别之间时，舍弃小数位
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetZoomBy(double value)
        {
            // Returns a list index, not a zoom value. A -1 result, meaning no match, is clamped to
            // 0.
            var scales = GetAllZoomDesc();

            var flag = GetEqualBiggerZoomDesc(scales, value);
            if (flag < 0) flag = 0;
            else if (flag > scales.Count - 1) flag = scales.Count - 1;

            return flag;
        }

        /// <summary>
        /// 返回索引
        /// </summary>
        /// <param name="list"></param>
        /// <param name="value"></param>
        private int GetEqualBiggerZoomDesc(List<ZoomDescAttribute> list, double value)
        {
            // Walks adjacent pairs: an exact match returns its index, and a value strictly between
            // two entries returns the upper index. For example, with values 0.5, 1 and 2, a value
            // of 1.5 gives 2. An empty or single-entry list gives -1.
            for (int i = 0; i < list.Count - 1; i++)
            {
                var min = list[i];
                var max = list[i + 1];
                if (min.Value == value) return i;
                if (max.Value == value) return i + 1;


                if (value > min.Value && value < max.Value)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// 获取ZoomType代表的缩放值
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public float? GetZoomValueBy(ZoomType type)
        {
            ZoomDescAttribute? attr = GetZoomDescBy(type);

            // A missing attribute yields 0, so this method never returns null.
            return attr == null ? 0 : attr.Value;
        }

        /// <summary>
        /// 获取缩放值的最大值和最小值
        /// </summary>
        /// <returns></returns>
        public Size GetZoomMinMaxValue()
        {
            // Packs the smallest descriptor value into Size.Width and the largest into Height. It
            // returns EmptySize when the enum is empty or either end lacks the attribute.
            Array values = Enum.GetValues(typeof(ZoomType));
            if (values.Length > 0)
            {
                ZoomDescAttribute? min = null, max = null;

                var one = values.GetValue(0);
                if (one != null)
                {
                    ZoomType type = (ZoomType)one;
                    min = GetZoomDescBy(type);
                }

                max = null;
                var two = values.GetValue(values.Length - 1);
                if (two != null)
                {
                    ZoomType type = (ZoomType)two;
                    max = GetZoomDescBy(type);
                }

                if (min != null && max != null)
                {
                    return new Size(min.Value, max.Value);
                }
            }

            return ExtendClass.EmptySize;
        }
        #endregion zoom

        #region drag
        private void DragElement()
        {
            // Dispatches on what was hit at pointer-down; a vertex moves only when the element
            // allows point moves, and hit codes not listed here do nothing.
            if (m_downHitTest == null) return;

            if (m_downHitTest.Code == HitTestCode.Point)
            {
                if (m_downHitTest.Element!.AllowPointMove)
                {
                    if (m_downHitTest.Element is IShape)
                        ModifyMovedShapePointCoordinate((IShape)m_downHitTest.Element!);
                    else
                    if (m_downHitTest.Element is ILine)
                        ModifyMovedLinePoint((ILine)m_downHitTest.Element!);
                }
            }
            else
            if (m_downHitTest.Code == HitTestCode.Segment)
            {
                ModifyMovedSegment();
            }
            else
            if (m_downHitTest.Code == HitTestCode.Element)
            {
                ModifyMovedElementPoint();
            }
            else
            if (m_downHitTest.Code == HitTestCode.ShapeEdge)
            {
                ModifyMovedShapeEdge();
            }
        }

        private void ModifyMovedElementPoint()
        {
            if (this.m_downHitTest == null || this.m_downHitTest.Element == null || !m_downHitTest.Element.AllowMove) return;
            // Labels on a shape and standalone texts need OnAllowMoveShapeTextMeta approval; line
            // labels skip that check.
            if (m_downHitTest.Element is ITextMeta)
            {
                ITextMeta? text = m_downHitTest.Element as ITextMeta;

                if (text!.Parent is IShape || text is AloneText)
                {
                    bool canMove = this.OnAllowMoveShapeTextMeta(text);
                    if (canMove == false) return;
                }
            }

            DragMoveElement();
        }

        /// <summary>
        /// 鼠标拖动中，当前鼠标坐标点与拖动zhong最新坐标点的delta值
        /// </summary>
        /// <returns></returns>
        private Point GetDeltaPtWhenMouseMove()
        {
            // Measures the total offset since the press rather than since the last move, for
            // example from (10,10) to (25,4) gives (15,-6), because the new points are rebuilt
            // from the original points.
            double deltaX = m_movePoint.X - m_downPoint.X;
            double deltaY = m_movePoint.Y - m_downPoint.Y;
            Point dp = new Point(deltaX, deltaY);

            return dp;
        }

        /// <summary>
        /// 一次拖动所有选中图元
        /// </summary>
        private void DragMoveElement()
        {
            if (m_downHitTest == null) return;

            Point deltaPt = GetDeltaPtWhenMouseMove();  // 一次拖动中, 鼠标移动的delta坐标值
            Point deltaMove = deltaPt;                  // 一次拖动中,指定图形移动的delta坐标值(允许一个图形delta为属性, 计算后被调整)
            IElement[] lElems = m_movElems.Select(s => s.Element).ToArray();
            double x = deltaMove.X;
            double y = deltaMove.Y;
            // Each element can shrink the delta through CorrectMovedDeltaPoint. The group keeps
            // the smallest movement in the drag direction so that everything moves the same
            // amount.
            foreach (MovedElement mov in this.m_movElems)
            {
                //在包络的容器中,因为容器随同同时移动, 故容器中的图元不允许指定移动量
                if (mov.Element is IShape)
                {
                    IShape shape = (IShape)mov.Element;
                    if (shape.Parent != null)
                    {
                        // A shape whose container is also being moved is skipped so its offset is
                        // not limited twice.
                        if (Array.IndexOf(lElems, shape.Parent) > -1) continue;
                    }
                }

                Point p = mov.Element!.CorrectMovedDeltaPoint(this, mov, deltaPt);

                // Once any element reports 0 on an axis, that axis stays 0 for the group. For
                // example, with a drag X of 10, replies of 10 and 6 give 6, and with -10, replies
                // of -10 and -4 give -4.
                if (p.X == 0)//存在禁止移动的情况,则为0
                    x = 0;
                else
                    x = deltaPt.X >= 0 ? Math.Min(p.X, x) : (Math.Max(p.X, x));        // 取所有选中图元的delta最小值, 并应用到此次鼠标移动deltaValue中

                if (p.Y == 0)//存在禁止移动的情况,则为0
                    y = 0;
                else
                    y = deltaPt.Y >= 0 ? (Math.Min(p.Y, y)) : (Math.Max(p.Y, y));
            }
            deltaMove = new Point(x, y);

            //在拖动过程中, 若选中图元捕捉到指定位置,修改deltaMove.
            ReviseShapePointWhenDragElement(deltaMove);
        }

        /// <summary>
        /// 拖动时在修改后的拖动数据, [坐标对齐; 等大对齐; 隐藏线等]
        /// </summary>
        /// <param name="deltaPt"></param>
        private void ReviseShapePointWhenDragElement(Point deltaPt)
        {
            //坐标对齐
            if (this.SnapShapesToGrid)
            {
                // Only the first moving ShapeMeta drives the snap, and its adjusted delta is
                // applied to the whole group.
                MovedElement? aamov = m_movElems.FirstOrDefault(s => s.Element is ShapeMeta && this.AllowAlign);
                if (aamov != null)
                {
                    deltaPt = GetDeltaPtWhenSnapShapesToGrid(aamov, deltaPt);
                }
            }

            m_movElems.DeltaPoint = deltaPt;

            // A zero delta leaves every NewPoints list as it was.
            if (deltaPt.X != 0 || deltaPt.Y != 0)
            {
                foreach (MovedElement m in m_movElems)
                {
                    // A line is moved with the group only if its source or target element is also
                    // moving; otherwise its points are left for its own endpoint handling.
                    if (m.Element is ILine)
                    {
                        IElement[] lElems = m_movElems.Select(s => s.Element).ToArray();
                        if (!lElems.Contains(((ILine)m.Element).GetSourceElement())
                                     && !lElems.Contains(((ILine)m.Element).GetTargetElement()))
                        {
                            continue;
                        }
                    }

                    // NewPoints is rebuilt from OrignalPoints on every move, so deltas never
                    // compound.
                    m.NewPoints.Clear();
                    foreach (Point pt in m.OrignalPoints)
                    {
                        m.NewPoints.Add(new Point(pt.X + deltaPt.X, pt.Y + deltaPt.Y));
                    }
                }
            }
        }

        /// <summary>
        /// 拖动中鼠标移动使图形与网格线对齐时,修改鼠标移动的偏移量
        /// </summary>
        /// <param name="mov"></param>
        /// <param name="deltaPt"></param>
        private Point GetDeltaPtWhenSnapShapesToGrid(MovedElement mov, Point deltaPt)
        {
            // Snaps the element's first original point after the shift and converts the result
            // back into a delta. For example, from an original (100,40) with delta (13,7), a
            // revised point of (110,50) gives a delta of (10,10). Shapes that do not allow grid
            // alignment keep the delta unchanged.
            Point pt0 = new Point(mov.OrignalPoints[0].X + deltaPt.X, mov.OrignalPoints[0].Y + deltaPt.Y);
            Point newPt0 = pt0;

            if (mov.Element is IShape && ((IShape)mov.Element).AllowAlignByGrid)
                newPt0 = RevisePointByGridLine(pt0);

            return new Point(newPt0.X - mov.OrignalPoints[0].X, newPt0.Y - mov.OrignalPoints[0].Y);
        }

        private Point GetDeltaPtWhenCenterAlign(MovedElement mov, Point deltaPt)
        {
            return deltaPt;
        }
        #endregion drag
        #endregion proect method
    }
}
