/*
 * Turns a pointer gesture into a diagram element and provides the element factory and
 * re-identification helpers around it. While the pointer moves, the hover hit test (m_moveHitTest)
 * is checked against the temporary element in m_creatingElem; an accepted attach or drop target is
 * recorded in m_trgMovElem, and a shape can be sized from the drag between m_downPoint and
 * m_movePoint. On left mouse up the shape's attach rules or the line's endpoint rules are checked.
 * Only if they pass is the real element built from the temporary one, inside one command set,
 * possibly splitting a hovered line and growing its parent. The cached attach answer in
 * m_trgAttachInfo and the hit tests are shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Core;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram
    {
        #region Process For Element Creating When Mouse Up

        /// <summary>
        /// 控件事件触发的元素创建事件
        /// </summary>
        public event Action<CreateParamArg>? CreatingElement;
        /// <summary>
        /// 完成元素创建事件
        /// </summary>
        public event Action<ElementArgs>? CreatedElement;

        #region 更新元素Value

        /// <summary>
        /// Only elements implementing ITextOper are renamed; others return untouched. Text metas
        /// and attached shapes are gathered first. Then the ID is changed and the cache command is
        /// run with the old and new IDs. Finally every text meta, attached shape and connected line
        /// endpoint that pointed at the element gets its AttachID set to the new ID.
        /// </summary>
        private void ReplaceID(IElement ele, string newID)
        {
            if (ele is not ITextOper ctrl) return;
            // The old ID must be read before UpdateValue overwrites it, because the cache command
            // needs both IDs.
            string oldID = ele.ID;
            List<ITextMeta> textmetaCollection = ctrl.GetAllTextMeta();

            List<IShape> attachEleCol = new List<IShape>();
            // Attached shapes are collected before the rename, while the element still carries its
            // old ID; non-shapes keep the empty list.
            if (ele is IShape shape) attachEleCol = shape.GetAttachElement<IShape>();

            UpdateValue(ele, "ID", newID);
            ICommand idChangeCmd = new UpdateElementCacheCommand(this, ele, oldID, newID);
            ExecuteCommand(idChangeCmd);

            foreach (ITextMeta metatext in textmetaCollection) UpdateValue(metatext, "AttachID", newID);
            if (ele is IShape shp) foreach (IShape ctrol in attachEleCol) UpdateValue(ctrol, "AttachID", newID);

            // Each endpoint of the element belongs to a line, so the overload taking the line and
            // the endpoint rewrites the endpoint's AttachID inside its owning line.
            foreach (IEndPoint ep in ele.EndPoints) UpdateValue(ep.Line, ep, "AttachID", newID);

        }

        #endregion

        #region element replace
        /// <summary>
        /// Converts a line to another type within one command set. A replacement of trgTypeID is
        /// created from the old line, the old line is removed, and template data is carried over.
        /// </summary>
        private void ElementRefactor(ILine line, string trgTypeID)
        {
            BeginCommandSet();
            ILine refactoLine = CreateElement(string.Empty, line, trgTypeID, false) as ILine;
            // When no replacement could be created, the command set opened above is still closed
            // before returning, so Begin and End stay paired.
            if (refactoLine == null) { EndCommandSet(); return; }
            RemoveElement(line);
            ConvertElementTemplateComplete(line, refactoLine);
            EndCommandSet();
            // Raised only after the command set is closed, so handlers see the completed
            // conversion.
            ConvertElementComplete?.Invoke(refactoLine);
        }
        #endregion

        #region 收集画布中图形和连接线的名称

        /// <summary>
        /// Returns one mark per element, in the order GetAllElement yields them.
        /// </summary>
        public string[] GetAllElementMark()
        {
            List<string> strList = new List<string>();
            foreach (IElement ele in GetAllElement())
            {
                strList.Add(ele.GetMark(false));
            }
            return strList.ToArray();
        }
        #endregion

        #region 清除移动选中的元素集
        /// <summary>
        /// 清除移动选中的元素集
        /// </summary>
        public void ClearSelectedMovElems()
        {
            if (m_movElems != null) m_movElems.Clear();
        }
        #endregion

        #region Creat Element

        /// <summary>
        /// 创建图形以及文本
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private T? CreateElement<T>()
        {
            // Requires T to have a parameterless constructor; only instances derived from
            // BaseElement get the diagram ID and owner set.
            T? t = Activator.CreateInstance<T>();
            if (t is BaseElement ele) SetCreatingElementDgmIDAndDgm(ele);
            return t;
        }

        /// <summary>
        /// Returns null for a null type, and also for a type that does not implement IElement,
        /// because the as cast then yields null.
        /// </summary>
        public IElement? CreateElement(Type type)
        {
            if (type == null) return null;
            IElement? ele;
            ele = Activator.CreateInstance(type) as IElement;
            if (ele != null)
            {
                SetCreatingElementDgmIDAndDgm(ele);
            }
            return ele;
        }

        /// <summary>
        /// Resolves the concrete CLR type through the base type. When no base type ID is given, it
        /// is looked up from typeID in CustomizationCache. The element type registered for that
        /// base ID supplies the type to instantiate. The new element keeps typeID as its TypeID.
        /// Null is returned when no element type or CLR type is found.
        /// </summary>
        public IElement? CreateElement(string typeID, string? baseTypeID)
        {
            if (string.IsNullOrEmpty(baseTypeID))
            {
                string? baseID = CustomizationCache.GetBaseTypeID(typeID);
                if (baseID != null) baseTypeID = baseID;
            }
            ElementType? et = null;
            if (baseTypeID != null)
            {
                et = CustomizationCache.ElementTypeSet.GetElementType(baseTypeID);
            }
            IElement? ele = null;
            if (et != null && et.Type != null)
            {
                ele = CreateElement(et.Type);
                if (ele != null)
                {
                    ele.TypeID = typeID;
                    ele.BaseTypeID = (baseTypeID == null ? typeID : baseTypeID);
                    SetCreatingElementDgmIDAndDgm(ele);
                }
            }
            return ele;
        }

        /// <summary>
        /// 设置创建图形的DgmID，有些图形需要GetDiagramID，所以需要先设置下
        /// </summary>
        /// <param name="ele"></param>
        private void SetCreatingElementDgmIDAndDgm(IElement ele)
        {
            // The element must derive from BaseElement. For any other IElement the cast yields
            // null and the assignment throws.
            ele.DiagramID = DiagramID;
            (ele as BaseElement)!.Diagram = this;
        }
        #endregion

        /// <summary>
        /// 进行创建元素时图形附着的相应处理
        /// </summary>
        /// <param name="e"></param>
        private void CreatingElementWhenMouseMove(PointerEventArgs e)
        {
            // The target is cleared on every move. It is only set again below when the hovered
            // element is an accepted attach, drop or connection target.
            m_trgMovElem = null;
            if (m_moveHitTest != null && m_moveHitTest.Element != null)
            {
                IElement? hitEle = m_moveHitTest.Element;
                if (m_creatingElem is IShape creatingShape)
                {
                    ShowMovingEffect(creatingShape, hitEle,true);
                    //按照鼠标拖动的距离设置图形的大小
                    if (m_mouseButton == MouseButton.Left && MoveIsValid(3) && creatingShape.AllowDragSizeWhenCreating)
                    {
                        // Drag-sizing applies only while the left button is held, after
                        // MoveIsValid(3) accepts the move, and only for shapes that allow sizing
                        // while being created.
                        SetCreatingShapeFrameSize(creatingShape);
                    }
                }
                else if (m_creatingElem is ILine creatingLine)
                {
                    // isSrc is true while the line has no start yet, so the hovered element is
                    // tested as a possible source; once a start exists it is tested as a target.
                    ShowConnLineSrcElemEffect(creatingLine, hitEle, creatingLine.Start.IsEmpty);
                }
            }
            else 
            {
                // With nothing under the pointer, a shape can still be sized by dragging.
                if (m_mouseButton == MouseButton.Left && MoveIsValid(3) && m_creatingElem is IShape shape && shape.AllowDragSizeWhenCreating)
                {
                    SetCreatingShapeFrameSize(shape);
                }
            }
        }

        /// <summary>
        /// 拖动生成图形时改变图形的大小 
        /// </summary>
        /// <param name="shape"></param>
        private void SetCreatingShapeFrameSize(IShape shape)
        {
            // Ports are never sized by dragging.
            if (shape is IPort) return;
            //根据拖动大小调整图元边界点
            double minx = Math.Min(m_downPoint.X, m_movePoint.X);
            double maxX = Math.Max(m_downPoint.X, m_movePoint.X);
            double minY = Math.Min(m_downPoint.Y, m_movePoint.Y);
            double maxY = Math.Max(m_downPoint.Y, m_movePoint.Y);
            // A drag with no width or no height is ignored. For example, down (10,10) and move
            // (10,50) give minx == maxX.
            if (minx == maxX || minY == maxY) return;
            Point rp = RevisePointByGridLine(new Point(minx, minY));
            Point rp2 = RevisePointByGridLine(new Point(maxX, maxY));
            // Corners are built clockwise from the grid-snapped extremes. Down (40,80) and move
            // (10,20) give lt (10,20), rt (40,20), rb (40,80) and lb (10,80) before snapping.
            Point lt = rp;
            Point rt = new Point(rp2.X, rp.Y);
            Point rb = rp2;
            Point lb = new Point(rp.X, rp2.Y);
            // The shape may adjust the four corners before they become its border points.
            Point[] pts = shape.GetRevisePoint(new Point[] { lt, rt, rb, lb });
            shape.AddBorderPoint(pts);
        }


        /// <summary>
        /// 显示附着效果
        /// </summary>
        /// <param name="currShape"></param>
        /// <param name="targetElem"></param>
        private void ShowMovingEffect(IShape currShape, IElement targetElem, bool currShapeIsCreatingElem = false)
        {
            // A shape meta or free text other than the moving shape itself is a target only if the
            // attach rules answer Attach or AttachReturn.
            if ((targetElem is ShapeMeta || targetElem is AloneText) && currShape != targetElem)
            {
                IShape trgShape = (IShape)targetElem;
                AttachType attachType = GetAttachType(currShape, trgShape);
                if (attachType == AttachType.Attach || attachType == AttachType.AttachReturn)
                {
                    m_trgMovElem = new MovedElement(trgShape);
                }
                else m_trgMovElem = null;
            }
            else if (targetElem is ILine trgLine && AllowDropShapeToLine != null)
            {
                // For a hovered line, the AllowDropShapeToLine callback decides from the line's
                // source, target, the line and the shape. If the callback refuses, the target is
                // left as the caller set it.
                InsertInfo insertInfo = new InsertInfo(trgLine.GetSourceElement(), trgLine.GetTargetElement(), trgLine, currShape);
                if (AllowDropShapeToLine(insertInfo))
                {
                    m_trgMovElem = new MovedElement(trgLine);
                }
            }
        }

        /// <summary>
        /// 获取将移动的图形是否附着到目标图形的附着类型
        /// </summary>
        /// <param name="currShape"></param>
        /// <param name="trgShape"></param>
        /// <returns></returns>
        private AttachType GetAttachType(IShape currShape, IShape trgShape)
        {
            // OnAllowToAttach is asked again only when the shape pair differs from the cached one.
            // Repeated moves over the same target reuse the stored answer.
            if (m_trgAttachInfo == null || m_trgAttachInfo.SrcShape != currShape || m_trgAttachInfo.TrgShape != trgShape)
            {
                AttachType att = OnAllowToAttach(currShape, trgShape);
                m_trgAttachInfo = new TrgAttachShapeInfo(currShape, trgShape, att);
            }
            return m_trgAttachInfo.AttachType;
        }

        /// <summary>
        /// 进行创建连接线时显示源元素的显示效果
        /// </summary>
        /// <param name="line">创建的连接线</param>
        /// <param name="elem">附属于源元素的连接线的起点</param>
        /// <param name="isSrc">是否为鼠标DownHitElement元素效果处理</param>
        private void ShowConnLineSrcElemEffect(ILine line, IElement elem, bool isSrc)
        {
            bool allow;
            if (isSrc)
                allow = OnAllowConnLine(elem, null, line, ExtendClass.EmptyPoint, isSrc);
            else
                allow = OnAllowConnLine(line.Start.IsEmpty ? null : line.Start.AttachElem, elem, line, ExtendClass.EmptyPoint, isSrc);
            // When a hovered text meta is refused and its parent is a BaseMetaClass, the same
            // check is retried against the parent.
            if (!allow && elem is ITextMeta textmeta && textmeta.Parent is BaseMetaClass)
            {
                if (isSrc)
                    allow = OnAllowConnLine(textmeta.Parent, null, line, ExtendClass.EmptyPoint, isSrc);
                else
                    allow = OnAllowConnLine(line.Start == null ? null : line.Start.AttachElem, textmeta.Parent, line, ExtendClass.EmptyPoint, isSrc);
                if (allow)
                {
                    elem = textmeta.Parent;
                    // When the parent is accepted, the hover hit test is redirected to it, so the
                    // mouse-up step connects to the parent rather than to its text.
                    if (m_moveHitTest != null) m_moveHitTest.Element = elem;
                }
            }
            if(allow)
            {
                m_trgMovElem = new MovedElement(elem);
            }
        }


        private void CreatingElementWhenMouseUp(PointerReleasedEventArgs e)
        {
            // Mouse up does nothing unless an element is being created.
            if (m_creatingElem == null) return;
            MouseButton mb = e.GetMouseButton(this);
            if (mb == MouseButton.Left)
            {
                IsCreateByMouse = true;
                // The pointer position is converted from diagram to scene coordinates before
                // creation.
                Point scenePt = GetScenePtByDiagramPt(GetMousePos(e));
                CreatingElementWhenMouseLeft(m_creatingElem, scenePt);
            }
            else if (mb == MouseButton.Right)
            {
                CreatingElementWhenMouseRight();
            }
        }

        private void CreatingElementWhenMouseLeft(IElement creatingElem, Point scenePt)
        {
            bool canCreat = true;
            // The temporary element is marked Creating before the validity checks run.
            creatingElem.ElementState = ElementState.Creating;
            if (m_creatingElem is IShape shape)
            {
                // The shape is validated against whatever element was under the pointer at the
                // last move, or against none.
                canCreat = IsSucessCreateShape(shape, m_moveHitTest != null ? m_moveHitTest.Element : null);
            }
            else if (m_creatingElem is ILine line)
            {
                // The line first revises the point itself; it is then snapped to the grid unless
                // the line allows no grid alignment or starts at a port.
                Point revScenePt = line.ReviseMousePointWhenTempDraw(scenePt);
                if (line.AllowAlignByGrid && line.GetSourceElement() is not IPort) revScenePt = RevisePointByGridLine(revScenePt);
                IElement? hitElem = m_moveHitTest == null || m_moveHitTest.Element == null ? null : m_moveHitTest.Element;
                // For a line created by a single click, CreateLine runs twice. The first call sets
                // Start and the second sets End, so canCreat is true after one click. An ordinary
                // line's first click only sets Start, leaves End empty, and creation continues.
                if (line.IsOnceClickCreated) IsSucessCreateLine(line, revScenePt, hitElem);
                canCreat = IsSucessCreateLine(line, revScenePt, hitElem);
            }
            if (canCreat)
            {
                // Everything from here runs only after validation passed.
                m_trgMovElem = null;
                OnTriggerBusinessOperStart();
                string dgmName = GetDgmName();
                DgmCreatElementLog log = new DgmCreatElementLog() { DgmName = dgmName, Start = DateTime.Now };

                // Creating the element and any line split share one command set.
                BeginCommandSet();
                IElement? creatElem = CreateElementByMouse(creatingElem, scenePt);
                if (creatElem is IShape creatShape && m_moveHitTest != null && m_moveHitTest.Element is ILine movHitLine &&
                    creatShape.AllowSplitLine(movHitLine))
                {
                    // A shape dropped on a line is inserted into it, but only when the shape
                    // allows splitting that line.
                    InsertShapeWhenCreated(creatShape, movHitLine, m_movePoint);
                }
                EndCommandSet();
                OnTriggerBusinessOperEnd(TriggerBusinessOperType.Create);
                // Timing is logged only when shape logging is switched on and an element was
                // actually created.
                if (ConstantDefine.LogCreateShape && creatElem != null)
                {
                    log.End = DateTime.Now;
                    log.ElementName = creatElem.Text;
                    CommonFun.LogRecord(log);
                }
                //判断是否为附征对象，如果是，则判断新加入的图形是否需要自动变化大小
                if (creatElem is IShape nshp && nshp is not IPort && !string.IsNullOrEmpty(nshp.AttachID))
                {
                    // A newly attached shape whose scene rectangle is not fully inside its
                    // parent's makes the parent expand.
                    if (nshp.Parent is IShape parentShape)
                    {
                        if (!parentShape.GetSceneRectangle().Contains(nshp.GetSceneRectangle())) nshp.ExpandParentElement();
                    }
                }
            }
        }
        /// <summary>
        /// 获取图形的名称(非元空间相关的操作)
        /// </summary>
        /// <returns></returns>
        private string GetDgmName()
        {
            // Empty unless the canvas has a text meta. Without a format description the plain text
            // is used. Otherwise the last parsed text area is used when there is more than one
            // area, with a trailing "]" removed; "Sales]" becomes "Sales".
            string dgmName = string.Empty;

            if (Canvas != null && Canvas.TextMeta != null)
            {
                if (string.IsNullOrEmpty(Canvas.TextMeta.FormatDescribe))
                {
                    dgmName = Canvas.TextMeta.Text;
                }
                else
                {
                    // The canvas text meta must be the concrete TextMeta type for this cast to
                    // succeed.
                    TextParser textParser = ((TextMeta)Canvas.TextMeta).TextParser;
                    if (textParser != null && textParser.Areas.Count > 1)
                    {
                        List<TextArea> textAreas = textParser.Areas;
                        dgmName = textAreas[textAreas.Count - 1].Text;
                        if (dgmName != null && dgmName.EndsWith("]"))
                        {
                            dgmName = dgmName.Substring(0, dgmName.Length - 1);
                        }
                    }
                }
            }
            return dgmName;
        }

        private void CreatingElementWhenMouseRight()
        {
            // Right-clicking while drawing a line that has a source reports it through
            // TempLineTargetClicked with false. The connection-refused path in CreateLineEnd
            // passes true instead.
            if (m_creatingElem is ILine line && TempLineTargetClicked != null)
            {
                IElement? ele = line.GetSourceElement();
                if (ele != null)
                {
                    TempLineTargetClicked(ele, line, GetScenePtByDiagramPt(m_downPoint), false);
                }
            }
            else
            {
                // Any other right-click during creation is handled as an Escape key press.
                HitESCKey();
            }
        }

        /// <summary>
        /// The shape's own AllowCreatElement veto comes first. A line target is always accepted
        /// here. A shape target goes through the attach rules, and no target requires the shape to
        /// be allowed to stand alone. Any other kind of target is rejected.
        /// </summary>
        private bool IsSucessCreateShape(IShape shape, IElement? trgElem)
        {
            if (!shape.AllowCreatElement(trgElem)) return false;
            m_trgMovElem = null;
            if (trgElem != null)
            {
                if (trgElem is ILine)
                {
                    return true;
                }
                if (trgElem is IShape trgShape)
                {
                    return IsSucessCreateShapeWhenTrgElemIsShape(shape, trgShape);
                }
            }
            else
            {
                return IsSucessCreateShapeWhenTrgElemIsNULL(shape);
            }
            return false;
        }
        /// <summary>
        /// 成功创建图形当目标图形不为空
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="trgShape"></param>
        /// <returns></returns>
        private bool IsSucessCreateShapeWhenTrgElemIsShape(IShape shape, IShape trgShape)
        {
            // None rejects creation. A port is accepted only for Attach, not AttachReturn.
            AttachType attachType = OnAllowToAttach(shape, trgShape);
            if (attachType == AttachType.None) return false;
            if (shape is IPort && attachType != AttachType.Attach) return false;
            if (attachType == AttachType.Attach)
            {
                // Scene positions are read before AttachID is assigned and passed back to
                // AddBorderPoint afterwards. The target shape is then told about its new
                // attachment.
                Point[] pts = shape.GetScenePos(false);
                shape.AttachID = trgShape.ID;
                shape.AddBorderPoint(pts);//for handle
                trgShape.AttachedWhenCreatedElement(shape);
            }
            return true;
        }
        /// <summary>
        /// 成功创建图形的图形当目标图形为空
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        private bool IsSucessCreateShapeWhenTrgElemIsNULL(IShape shape)
        {
            // Free text may always exist without an owner; other shapes need
            // OnAllowSelfAloneExist.
            if (shape is AloneText) return true;
            return OnAllowSelfAloneExist(shape);
        }
        /// <summary>
        /// 成功创建连接线
        /// </summary>
        /// <param name="line"></param>
        /// <param name="revScenePt"></param>
        /// <param name="movHitElem"></param>
        /// <returns></returns>
        private bool IsSucessCreateLine(ILine line, Point revScenePt, IElement? movHitElem)
        {
            // Success means the line has an end. A call that only set the start returns false, so
            // creation goes on.
            CreateLine(line, movHitElem, revScenePt);
            return !line.End.IsEmpty;
        }
        /// <summary>
        /// 进行创建连接线时图形附着的相应处理
        /// </summary>
        /// <param name="line"></param>
        /// <param name="ele"></param>
        private void CreateLine(ILine line, IElement? ele, Point revScenePt)
        {
            // Holding Ctrl ignores the hovered element, so a click never attaches while Ctrl is
            // down.
            if (ele != null && !CtrlDown)
            {
                // Clicking an element's main text connects to the element itself.
                if (ele is ITextMeta textmeta && textmeta.TextType == TextMetaType.Main && textmeta.Parent != null) ele = textmeta.Parent;
                if (line.Start.IsEmpty)
                {
                    CreateLineStart(ele, line, revScenePt);
                }
                else if (line.End.IsEmpty)
                {
                    CreateLineEnd(ele, line, revScenePt);
                }
            }
            else
            {
                if (line.Start.IsEmpty)
                {
                    CreateLineStart(null, line, revScenePt);
                }
                else
                {
                    if (CtrlDown)
                    {
                        // With Ctrl held and a start already set, the click only adds a bend
                        // point. End stays empty, so the line keeps being drawn.
                        line.AddTempClickPoint(this, revScenePt);
                    }
                    else
                    {
                        CreateLineEnd(ele, line, revScenePt);
                    }
                }
            }
            // The connection line field is cleared after every click.
            m_connLine = null;
        }

        /// <summary>
        /// A start without a source element needs OnAllowCreateAloneLine for the line type. A start
        /// on an element needs OnAllowConnLine in source mode. When refused, Start stays empty and
        /// the click has no effect.
        /// </summary>
        private void CreateLineStart(IElement? srcElem, ILine line, Point scenePt)
        {
            bool allow = false;
            if (srcElem == null)
            {
                allow = OnAllowCreateAloneLine(line.TypeID);
            }
            else
            {
                allow = OnAllowConnLine(srcElem, null, line, scenePt, true);
            }
            if (allow)
            {
                line.Start = CreateEndPoint(line, srcElem == null ? null : srcElem.ID, true, scenePt);
            }
        }

        /// <summary>
        /// A line whose start is not attached takes its end without any connection check, either
        /// free or on the clicked element. An attached start is first registered in its source
        /// element's endpoint list, with no duplicates, and then the connection rules decide.
        /// </summary>
        private bool CreateLineEnd(IElement? trgElem, ILine line, Point scenePt)
        {
            bool result = false;
            if (line.Start.AttachElem == null)
            {
                if (trgElem == null)
                {
                    line.End = CreateEndPoint(line, (string?)null, false, scenePt);
                }
                else
                {
                    line.End = CreateEndPoint(line, trgElem.ID, false, scenePt);
                }
                result = true;
            }
            else
            {
                if (!(line.Start.AttachElem.EndPoints.Contains(line.Start)))
                {
                    line.Start.AttachElem.EndPoints.Add(line.Start);
                }
                bool allow = OnAllowConnLine(line.Start.AttachElem, trgElem, line, scenePt, false);
                if (allow)
                {
                    string? trgID = trgElem == null ? null : trgElem.ID;
                    line.End = CreateEndPoint(line, trgID, false, scenePt);
                    result = true;
                }
                else
                {
                    if (TempLineTargetClicked != null)
                    {
                        IElement? ele = line.GetSourceElement();
                        // A refused connection reports the source, the line and the scene position
                        // of the mouse-down point, with true.
                        if (ele != null) TempLineTargetClicked(ele, line, GetScenePtByDiagramPt(m_downPoint), true);
                    }
                }
            }
            if (result)//表示成功连线
            {
                // TempCreateComplete runs only when an end was set.
                line.TempCreateComplete();
                return result;
            }
            else return false;
        }

        /// <summary>
        /// 创建连接线图形的起点
        /// </summary>
        /// <param name="line"></param>
        /// <param name="attachID"></param>
        /// <param name="isSrcElem"></param>
        /// <returns></returns>
        public IEndPoint CreateEndPoint(ILine line, string? attachID, bool isSrcElem, Point point)
        {
            // A null line still yields an endpoint, just one without an owning line. IsInput marks
            // the source end.
            EndPoint ep;
            if (line == null) ep = new EndPoint();
            else ep = new EndPoint(line);
            ep.AttachID = attachID;
            ep.IsInput = isSrcElem;
            ep.SetPoint(point);
            return ep;
        }

        /// <summary>
        /// 创建图形跟随鼠标是存在一定的偏差，需要做处理
        /// </summary>
        /// <param name="creatingElem"></param>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        private IElement? CreateElementByMouse(IElement creatingElem, Point scenePt)
        {
            // A shape's center is pushed right or down so that half its default size never reaches
            // below zero. With DefaultWidth 100 and x = 20, 20 - 50 < 0, so x becomes 20 + 30 =
            // 50. The point is then snapped by ReviseShapeByGrid.
            if (creatingElem is IShape shape)
            {
                double x = scenePt.X;
                double y = scenePt.Y;
                if (x - shape.DefaultWidth / 2 < 0) x += (shape.DefaultWidth / 2 - x);
                if (y - shape.DefaultHeight / 2 < 0) y += (shape.DefaultHeight / 2 - y);
                scenePt = ReviseShapeByGrid(shape, new Point(x, y));
            }
            IElement? eleBase = CreateMapElement(creatingElem, scenePt);
            if (eleBase != null)
            {
                // The new element replaces the mouse-down hit test, as if it had been pressed at
                // its creation point.
                m_downHitTest = new HitTest(scenePt, eleBase, HitTestCode.Element, null, Cursor.Default, Cursor.Default);
                if (IsSetSelectedWhenCreated)
                {
                    SetElementSelected(eleBase, false);
                }
            }
            return eleBase;
        }
        /// <summary>
        /// 生成图元
        /// </summary>
        /// <param name="creatingElem"></param>
        /// <param name="centerPt"></param>
        /// <returns></returns>
        private IElement? CreateMapElement(IElement? creatingElem, Point centerPt)
        {
            // Builds a creation parameter object from the temporary element and hands it to
            // CreateShapeElement or CreateLineElement. The first element returned is the main one;
            // null if nothing was produced.
            if (creatingElem == null) return null;
            IElement?[]? elems = null;
            if (creatingElem is IShape shape)
            {
                Size desSize = ExtendClass.EmptySize;
                Point[] pts = shape.GetScenePos(false);
                // At least three points are expected. When the drawn frame equals the default
                // size, the points are dropped so default geometry is used. With a default of
                // 120×60 and points (0,0), (120,0), (120,60), the frame matches and pts becomes
                // empty.
                if (shape.DefaultWidth == (pts[1].X - pts[0].X) && shape.DefaultHeight == (pts[2].Y - pts[1].Y))
                {
                    pts = Array.Empty<Point>();
                }
                if (pts.Length > 0)
                {
                    // Negative coordinates are shifted so the first point is no longer below zero;
                    // a first point of (-15,30) gives the offset (15,0).
                    double offsetX = pts[0].X < 0 ? -pts[0].X : 0;
                    double offsetY = pts[0].Y < 0 ? -pts[0].Y : 0;
                    if (offsetX != 0 || offsetY != 0)
                    {
                        pts = GeoToolkit.GetOffsetPoint(pts, new Point(offsetX, offsetY));
                    }
                }
                string attachIDSec = GetAttachIDSec(shape, centerPt);
                ShapeCreatingParam sp = new ShapeCreatingParam(creatingElem.ID, creatingElem.Name, creatingElem.Text, creatingElem.TypeID, centerPt)
                {
                    AttachID = shape.AttachID, Points = pts, AttachIDSec = attachIDSec
                };
                elems = CreateShapeElement(sp);
            }
            else if (creatingElem is ILine line)
            {
                // Null name, text and attach IDs become empty strings. The start ID is used only
                // when the start endpoint is not empty.
                string lname = line.Name == null ? string.Empty : line.Name;
                string ltext = line.Text == null ? string.Empty : line.Text;
                string lstartid = !line.Start.IsEmpty && line.Start.AttachID != null ? line.Start.AttachID : string.Empty;
                string lendid = line.End.AttachID == null ? string.Empty : line.End.AttachID;
                LineCreatingParam lp = new LineCreatingParam(line.ID, lname, ltext, line.TypeID, lstartid, lendid, line.GetKeyPoints(), line.Start, line.End);
                elems = CreateLineElement(lp);
            }
            if (elems != null && elems.Length >= 1)
            {
                // A second element that is a text meta without points gets its border points
                // reset.
                if (elems.Length > 1 && elems[1] is ITextMeta tm && tm.Points.Length == 0)
                {
                    tm.ResetFormBorderPoints(true);
                }
                return elems[0];
            }
            else return null;
        }
        /// <summary>
        /// 获取组合连接属性集
        /// </summary>
        /// <param name="shape">当前图形（以ID起始寻源，若该shape不为空则获取)</param>
        /// <param name="screenCenterPt"></param>
        /// <returns></returns>
        string? GetAttachIDSec(IShape shape, Point screenCenterPt)
        {
            // Applies only when the shape allows a secondary attach ID and is attached to another
            // shape. The shapes under the center point, minus that attach owner, are tried in
            // hit-test order. The ID of the first one accepting the shape is returned. The result
            // is null when none accepts.
            string? key = null;
            if (shape.AllowDoAttachIDSec)
            {
                List<IShape> shapeList = GetHitTestAllShapeElement(GetDiagramPtByScenePt(screenCenterPt));
                if (shapeList.Count > 0 && shape.AttachElem is IShape atShape)
                {
                    shapeList.Remove(atShape);
                    if (shapeList.Count > 0)
                    {
                        foreach (IShape shp in shapeList)
                        {
                            bool allow = shp.AllowAttachIDSec(shape);
                            if (allow)
                            {
                                key = shp.ID;
                                break;
                            }
                        }
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// 交换区域和父节点ID
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="attachIDChangedOperCmd"></param>
        void ExchangeAttachIDAndSecID(IShape shape, bool attachIDChangedOperCmd)
        {
            // Needs both IDs. The secondary ID becomes the attach ID, set with the current scene
            // points, and the old attach ID becomes the secondary one. AttachID "A" with
            // AttachIDSec "B" ends as "B" and "A", so a second call swaps them back.
            if (!string.IsNullOrEmpty(shape.AttachID) && !string.IsNullOrEmpty(shape.AttachIDSec))
            {
                Point[] destPts = shape.GetScenePos(false);
                string atid = shape.AttachID;
                shape.SetAttachID(shape.AttachIDSec, destPts, attachIDChangedOperCmd);
                UpdateValue(shape, "AttachIDSec", atid, false);
            }
        }
        /// <summary>
        /// 获取子节点属于附加ID列表的所有图形
        /// </summary>
        /// <param name="pShape"></param>
        /// <returns></returns>
        List<IShape> GetAttachIDSecShapes(IShape pShape)
        {
            // Selects shapes that have an attach ID and whose secondary attach ID is pShape's ID.
            List<IShape> sList = (from s in GetAllElement<IShape>(false) where !string.IsNullOrEmpty(s.AttachID) && s.AttachIDSec == pShape.ID select (IShape)s).ToList();
            return sList;
        }
        /// <summary>
        /// 交换区域和父节点ID
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="attachIDChangedOperCmd"></param>
        public void ExchangeAttachIDAndSecID(List<IShape> shapes, bool attachIDChangedOperCmd)
        {
            // Each shape in the list is swapped one by one; an empty list changes nothing.
            if (shapes.Count > 0)
            {
                foreach (IShape s in shapes)
                {
                    ExchangeAttachIDAndSecID(s, attachIDChangedOperCmd);
                }
            }
        }

        #endregion
    }
}
