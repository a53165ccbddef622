/*
 * Handles pointer-driven moving and selecting of diagram elements, and exposes the diagram-wide
 * properties that write through to the lazily created Canvas. On press, RecordSelectedElement or
 * RecordSelectedShapeEdge fill m_movElems from m_downHitTest and m_selections. OnElementMoved may
 * retarget the pressed hit to an owning shape, drags, and tracks a drop target in m_trgMovElem and
 * m_trgAttachInfo. OnElementMouseUp commits a valid move inside a command set, then updates
 * m_selections and forwards the release to the pressed element. Most property setters skip
 * unchanged values, several also require IsAllowOperationDgm, and visual changes end with
 * OnDiagramParamChanged.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;

using MelveRel.DiagramMap.Core.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia.Threading;
using System.ComponentModel;
using Avalonia.Data;
using Avalonia.Controls.Primitives;
using Canvas = MelveRel.DiagramMap.Core.Model.Shape.Canvas;

namespace MelveRel.DiagramMap.Core.Views;
#pragma warning disable CS8669
public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun
{
    #region 公共成员
    #region 私有方法
    /// <summary>
    /// Builds a candidate list from the current selection plus the pressed element, then turns it
    /// into MovedElement entries in m_movElems; existing entries in m_movElems are kept.
    /// </summary>
    private void RecordSelectedElement()
    {
        // The extra slot covers the one element the pressed hit may add.
        var result = new List<IElement>(m_selections.Count + 1);
        result.AddRange(m_selections);

        if (m_downHitTest != null)
        {
            var text = m_downHitTest.Element as ITextMeta;
            // Attached text (anything text-like except AloneText) is resolved against its owner,
            // so pressing a label usually moves the shape rather than the label.
            if (text != null && text is not AloneText)
            {
                var shape = text.Parent as IShape;
                if (shape != null)
                {
                    // Example: pressing the main text of an unselected shape A adds the text
                    // itself if its AllowMove is true, otherwise A; if A is already selected, the
                    // else branch adds A once instead.
                    if (text.IsMainText && !m_selections.Contains(shape))
                    {
                        if (text.AllowMove)
                            result.Add(text);
                        else result.Add(shape);
                    }
                    else
                    {
                        if (!result.Contains(shape))
                            result.Add(shape);
                    }
                }
                else
                {
                    // Text without a shape parent is moved on its own, added once.
                    if (!result.Contains(text))
                        result.Add(text);
                }
            }
            else
            {
                // Any other pressed element is added unless it is already part of the selection
                // copied above.
                if (!m_selections.Contains(m_downHitTest.Element))
                    result.Add(m_downHitTest.Element);
            }
        }

        // A shape is skipped when SelectionsContainElementParent finds one of its
        // GetAttachElementToBottom elements selected, or when its direct parent is also in the
        // list. Shapes with no scene points or already recorded are also skipped; non-shapes are
        // added without a duplicate check.
        foreach (var value in result)
        {
            var shape = value as IShape;
            if (shape != null)
            {
                if (!SelectionsContainElementParent(shape) && !result.Contains(shape.Parent))
                {
                    if (shape.GetScenePos().Length != 0 && m_movElems.FirstOrDefault(s => s.Element == shape) == null)
                        m_movElems.Add(new MovedElement(shape));
                }
            }
            else
            {
                m_movElems.Add(new MovedElement(value));
            }
        }

        if (m_downHitTest != null && m_movElems.FirstOrDefault(s => s.Element == m_downHitTest.Element) == null)
        {
            var downShape = m_downHitTest.Element as IShape;
            if (downShape != null)
            {
                var parent = GetMaxBottomElement(m_movElems.Select(s => s.Element).ToArray(), downShape);
                if (parent != null)
                {
                }
            }
        }

        // Every entry, including ones recorded before this call, gets the current press hit test.
        foreach (var movedEle in m_movElems)
        {
            movedEle.HitTest = this.m_downHitTest;
        }
    }

    /// <summary>
    /// 图形边点阵
    /// </summary>
    private void RecordSelectedShapeEdge()
    {

        //判断元素
        if (m_downHitTest != null)
        {
            //添加此元素
            MovedElement movEle = new MovedElement(m_downHitTest.Element);

            //设置点属性
            var arr = m_downHitTest.Tag as MovedPoint[];
            // Tag carries the MovedPoint array for an edge hit; when it is absent the entry is
            // recorded with no moved points.
            if (arr != null)
            {
                movEle.MovedPoints.AddRange(arr);
            }
            movEle.HitTest = m_downHitTest;

            // Only the pressed element is recorded here, with no duplicate check against existing
            // entries.
            m_movElems.Add(movEle);
        }
    }

    /// <summary>
    /// Walks Parent upward while each parent is an IShape and returns the last such ancestor, or
    /// null when the direct parent is not a shape. Example: S inside group G inside canvas C, with
    /// C's parent not a shape, returns C.
    /// </summary>
    private IElement GetMaxBottomElement(IElement[] allElems, IShape shape)
    {
        var currElem = shape.Parent as IShape;
        if (currElem == null) return currElem;
        while (currElem != null)
        {
            var currElem1 = currElem.Parent as IShape;
            if (currElem1 == null)
            {
                break;
            }
            else
            {
                currElem = currElem1;
            }
        }
        return currElem;
    }

    /// <summary>
    /// True as soon as any element from the shape's GetAttachElementToBottom chain is selected; an
    /// empty chain gives false.
    /// </summary>
    private bool SelectionsContainElementParent(IShape shape)
    {
        foreach (IShape shape1 in shape.GetAttachElementToBottom())
        {
            if (m_selections.Contains(shape1)) return true;
        }
        return false;
    }
    /// <summary>
    /// The press reaches only the pressed element, and only when both the hit test and its element
    /// exist.
    /// </summary>
    private void ElementMouseDown(PointerPressedEventArgs e)
    {
        if (m_downHitTest != null && m_downHitTest.Element != null)
        {
            m_downHitTest.Element.OnMouseDown(e);
        }
    }
    private void OnElementMoved(PointerEventArgs e)
    {
        if (m_downHitTest != null)
        {
            // A ShapeAttachText whose parent exists and is not a port is swapped for its parent
            // inside the hit test itself, so the rest of the gesture, mouse-up selection included,
            // acts on the owner; port labels stay as they are.
            ShapeAttachText atext = m_downHitTest.Element as ShapeAttachText;
            if (atext != null && atext.Parent != null && atext.Parent is not IPort)
                m_downHitTest.Element = atext.Parent;
        }
        // Dragging runs before the drop-target check, so the target is judged against the already
        // moved position.
        DragElement();
        if (m_downHitTest != null && m_downHitTest.Code == HitTestCode.Element &&
            (m_downHitTest.Element is ShapeMeta || m_downHitTest.Element is AloneText))
        {
            var shape = m_downHitTest.Element as IShape;
            if (shape != null)
            {
                // A target is shown when hovering a different ShapeMeta that is not in the shape's
                // attach set and accepts it via AllowAttachTo, any line segment, or an AloneText.
                // Otherwise both target fields are cleared so a target from an earlier move does
                // not survive.
                if ((m_moveHitTest != null &&
                    m_moveHitTest.Code == HitTestCode.Element && m_moveHitTest.Element is ShapeMeta && shape != (ShapeMeta)m_moveHitTest.Element && !IsAttachElement(shape, (ShapeMeta)m_moveHitTest.Element) && shape.AllowAttachTo((ShapeMeta)m_moveHitTest.Element)) ||
                     (m_moveHitTest != null && m_moveHitTest.Code == HitTestCode.Segment && m_moveHitTest.Element is ILine) || (m_moveHitTest != null && m_moveHitTest.Element is AloneText))
                {
                    ShowMovingEffect(shape, m_moveHitTest.Element);
                }
                else
                {
                    m_trgMovElem = null;
                    m_trgAttachInfo = null;
                }
            }
        }
        // The element's own move handler runs after dragging, then the control repaints.
        if (m_downHitTest != null && m_downHitTest.Element != null)
            m_downHitTest.Element.OnMouseMove(e);
        InvalidateVisual();
    }

    /// <summary>
    /// Collects everything GetAttachAllElement reports for the shape; OnElementMoved uses the
    /// result so a shape is not offered an element already in its attach set as a target.
    /// </summary>
    private bool IsAttachElement(IShape shape, IShape trgShape)
    {
        List<IShape> all = new List<IShape>();
        shape.GetAttachAllElement(all);
        return all.Contains(trgShape);
    }

    /// <summary>
    /// A move is committed only when MoveIsValid(3) returns true: the business-operation start
    /// event fires, DragUpElement runs inside one command set, and the end event fires after that
    /// set is closed. Selection handling and the element's mouse-up run whether or not a move was
    /// committed.
    /// </summary>
    private void OnElementMouseUp(PointerReleasedEventArgs e)
    {

        //判断是否放置元素成功了
        if (MoveIsValid(3))
        {
            //打开界图事件
            OnTriggerBusinessOperStart();
            //开启处理命令模式
            BeginCommandSet();
            //处理拖到完成时，出来元素连接关系
            DragUpElement(e);
            //结束处理命令模式
            EndCommandSet();

            OnTriggerBusinessOperEnd(m_operType);
        }

        //处理框选
        SelectElementWhenMouseUp(e);

        //处理元素相关
        ElementMouseUp(e);
    }

    private void SelectElementWhenMouseUp(PointerReleasedEventArgs e)
    {
        if (m_downHitTest != null)
        {
            // The value is false only when the pressed element is already selected and Ctrl is
            // held. Example: Ctrl-releasing on a selected element deselects it and removes it from
            // m_selections, while a plain release selects it through SetElementSelected with a
            // flag for the left button.
            bool value = !m_selections.Contains(m_downHitTest.Element) || !CtrlDown;
            if (value)
                SetElementSelected(m_downHitTest.Element, value, e.GetMouseButton(this) == MouseButton.Left);
            else
            {
                //删除选择
                m_downHitTest.Element.Selected = false;
                // MouseUpState is reset together with Selected so the removed element keeps no
                // release state.
                m_downHitTest.Element.MouseUpState = false;
                m_selections.Remove(m_downHitTest.Element);
            }
        }

    }

    /// <summary>
    /// Forwards the release to the pressed element when both the hit test and its element exist.
    /// </summary>
    private void ElementMouseUp(PointerReleasedEventArgs e)
    {
        if (m_downHitTest != null && m_downHitTest.Element != null)
        {
            m_downHitTest.Element.OnMouseUp(e);
        }
    }
    #endregion
    /// <summary>
    /// Reading the ID has side effects. The first read, or any read while it is empty, generates a
    /// new GUID, registers the diagram with DiagramManager and notifies the overview.
    /// </summary>
    public string? DiagramID
    {
        get
        {
            if (string.IsNullOrEmpty(m_diagramID))
            {
                m_diagramID = Guid.NewGuid().ToString();
                DiagramManager.Register(this);

                //通知概览集合，打开对象
                DiagramManager.OpenDgmNotifyOverview(this);
            }
            return m_diagramID;
        }
        set
        {
            if (m_diagramID != value)
            {
                // The old ID, which may still be null, is passed on so DiagramCache can move
                // element records to the new ID.
                string oldDgmID = m_diagramID;
                m_diagramID = value;

                DiagramManager.Register(this);

                //处理改变ID
                ProcessChangedDgmID(oldDgmID, m_diagramID);

                //通知概览集合，打开对象
                DiagramManager.OpenDgmNotifyOverview(this);
            }
        }
    }

    /// <summary>
    /// The pressed element wins; otherwise the most recently added selection is returned, or null
    /// when nothing is selected.
    /// </summary>
    public IElement Selection
    {
        get
        {
            if (m_downHitTest != null && m_downHitTest.Element != null)
                return m_downHitTest.Element;
            else if (m_selections.Count > 0)
            {
                return m_selections[m_selections.Count - 1];
            }
            return null;
        }
    }

    public IElement[] Selections
    {
        // Returns a copy, so callers cannot change m_selections through it.
        get { return m_selections.ToArray(); }
    }

    public CreateingParam CreatingParam
    {
        get { return m_creatingParam; }
        set
        {
            if (m_creatingParam != value)
            {
                // The previous value is cloned before being replaced, so OnCreatingParamChanged
                // receives its own snapshot of the old param.
                CreateingParam oldValue = m_creatingParam != null ? m_creatingParam?.Clone() : null;
                m_creatingParam = value;

                // Any element being created and any move target are dropped whenever the param
                // changes.
                if (m_creatingElem != null)
                    m_creatingElem = null;
                if (m_trgMovElem != null)
                    m_trgMovElem = null;

                OnCreatingParamChanged(oldValue, m_creatingParam);
            }
        }
    }

    public bool ContinueCreating
    {
        get { return _continue; }
        set{ _continue = value; }
    }

    /// <summary>
    /// Border drawing and the canvas text visibility are toggled together; unlike BorderColor, this
    /// setter has no permission check.
    /// </summary>
    public bool ShowBorder
    {
        get { return m_showBorder; }
        set
        {
            if (m_showBorder != value)
            {
                m_showBorder = value;
                if (this.Canvas != null)
                {
                    this.Canvas.BorderPattern.IsDraw = value;

                    this.Canvas.TextMeta.Visible = value;

                }
                InvalidateVisual();

                OnDiagramParamChanged();
            }
        }
    }

    /// <summary>
    /// The canvas is created on first access; if creation yields no Canvas, the next access tries
    /// again.
    /// </summary>
    public Canvas Canvas
    {
        get
        {
            if (m_canvas == null)
            {
                CreateCanvas();
            }
            return m_canvas;
        }
    }

    public int DisplayWidth
    {
        // Reports the canvas width converted to int.
        get { return Convert.ToInt32(Canvas?.Size.Width); }
        set
        {
            if (this.Canvas.Size.Width != value)
            {
                int overWidth;
                int width = Convert.ToInt32(Canvas?.Size.Width);
                if (width != value)
                {
                    overWidth = value;
                    if (this.Canvas != null)
                    {
                        //检查传来的值和最小值大小
                        //如果传来的值小于最小值，设置为最小值
                        Size size1 = this.Canvas.MinSize;
                        // Requests below the canvas minimum are raised to it. Example: MinSize
                        // width 200 and value 150 give 200.
                        if (size1.Width > value) overWidth = (int)size1.Width;
                        Point[] scenePos = this.Canvas.GetScenePos();
                        //修改画布的宽度
                        scenePos[1] = new Point(scenePos[0].X + overWidth, scenePos[1].Y);
                        scenePos[2] = new Point(scenePos[1].X, scenePos[2].Y);
                        this.Canvas.AddBorderPoint(scenePos);

                        //处理偏移点
                        List<IShape> ports = new List<IShape>();
                        // Every port among the canvas's attached elements has its text border
                        // points recomputed, because resizing moves the edge the ports sit on.
                        foreach (Port item in this.Canvas.GetAttachAllElement().Where(s => s is IPort))
                        {
                            ports.Add(item);
                        }
                        this.Canvas.ProcessPortTextBorderPoint(ports);
                    }
                    OnDiagramParamChanged();
                }
                overWidth = DisMargin.ToLeft + value + DisMargin.ToRight;
                if (overWidth < 1000)
                    overWidth = 1000;

                //设置显示大小
                SetDiagramSize();
            }
        }
    }

    public int DisplayHeight
    {
        get { return Convert.ToInt32(Canvas?.Size.Height); }
        set
        {
            if (this.Canvas.Size.Height != value)
            {
                int overHeight;
                int height = Convert.ToInt32(Canvas?.Size.Height);
                if (height != value)
                {
                    overHeight = value;
                    if (this.Canvas != null)
                    {
                        //检查传来的值和最小值大小
                        //如果传来的值小于最小值，设置为最小值
                        Size size1 = this.Canvas.MinSize;
                        // Requests below the canvas minimum height are raised to it.
                        if (size1.Height > value) overHeight = (int)size1.Height;
                        Point[] scenePos = this.Canvas.GetScenePos();
                        //修改画布的高度
                        scenePos[2] = new Point(scenePos[2].X, scenePos[1].Y + overHeight);
                        scenePos[3] = new Point(scenePos[3].X, scenePos[2].Y);
                        this.Canvas.AddBorderPoint(scenePos);

                        //处理偏移点
                        List<IShape> ports = new List<IShape>();
                        // Ports have their text border points recomputed after the bottom edge
                        // moves.
                        foreach (Port item in this.Canvas.GetAttachAllElement().Where(s => s is IPort))
                        {
                            ports.Add(item);
                        }
                        this.Canvas.ProcessPortTextBorderPoint(ports);
                    }
                    OnDiagramParamChanged();
                }

                overHeight = DisMargin.ToTop + value + DisMargin.ToBottom;
                if (overHeight < 1000)
                    overHeight = 1000;

                //设置显示大小
                SetDiagramSize();
            }
        }
    }

    public Margin DisMargin
    {
        get { return m_margin; }
        set { m_margin = value; }
    }

    #region 私有方法
    /// <summary>
    /// Creates the canvas with the fixed ID "Canvas", places its border around half its default
    /// size, registers the resulting border points, caches it and attaches a centered main text
    /// that cannot be edited.
    /// </summary>
    private void CreateCanvas()
    {
        if (m_canvas == null)
        {
            m_canvas = CreateElement(typeof(Canvas)) as Canvas;
            if (m_canvas != null)
            {
                m_canvas.ID = "Canvas";
                m_canvas.SetBorderPos(new Point(m_canvas.DefaultWidth / 2, m_canvas.DefaultHeight / 2));

                Point[] scenePos = m_canvas.GetScenePos();
                m_canvas.AddBorderPoint(scenePos);
                AddElementToCache(m_canvas);

                ITextMeta inner = CreateAttachTextInner(m_canvas, null, null, null, TextMetaType.Main, StandardPointType.Center, false, false);
                if (inner != null)
                    inner.AllowToEdit = false;
            }
        }
    }

    #endregion
    /// <summary>
    /// Changing the flag immediately runs ExpandDiagram.
    /// </summary>
    public bool AutoAdjustsize
    {
        get { return m_autoAdjustsize; }
        set
        {
            if (m_autoAdjustsize != value)
            {
                m_autoAdjustsize = value;
                ExpandDiagram();
            }
        }
    }

    public PermissionType PermissionType
    {
        get
        {
            // None is read as full Read, Create, Update and Delete permission and stored, so
            // assigning None later yields full permission on the next read.
            if (m_permissionType == PermissionType.None)
                m_permissionType = PermissionType.Read
                    | PermissionType.Create | PermissionType.Update
                    | PermissionType.Delete;
            return m_permissionType;
        }
        set
        {
            if (m_permissionType != value)
            {
                m_permissionType = value;
            }
        }
    }

    public bool SupportRedoUndo
    {
        get { return m_supportRedoUndo; }
        set
        {
            // Changes are silently ignored without Update permission.
            if (m_supportRedoUndo != value && IsAllowOperationDgm(PermissionType.Update))
            {
                m_supportRedoUndo = value;
            }
        }
    }

    public DrawType DrawType { get; set; }
    #region 私有方法
    /// <summary>
    /// Each tip pen is built on first use and reused afterwards, all with width 2, flat caps and
    /// miter joins with a limit of 10.
    /// </summary>
    private Pen TipFrameInforPen
    {
        get
        {
            if (m_tipInforPen == null)
            {
                m_tipInforPen = new Pen(Colors.Blue.ToUInt32(), 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
            }
            return m_tipInforPen;
        }
    }
    private Pen TipFrameWarnPen
    {
        get
        {
            if (m_tipWarnPen == null)
            {
                m_tipWarnPen = new Pen(Color.FromRgb(255, 200, 000).ToUInt32(), 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
            }
            return m_tipWarnPen;
        }
    }
    private Pen TipFrameDebugPen
    {
        get
        {
            if (m_tipDebugPen == null)
            {
                m_tipDebugPen = new Pen(Color.FromRgb(127, 127, 127).ToUInt32(), 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
            }
            return m_tipDebugPen;
        }
    }
    private Pen TipFrameErrorPen
    {
        get
        {
            if (m_tipErrorPen == null)
            {
                m_tipErrorPen = new Pen(Colors.Red.ToUInt32(), 2, null, PenLineCap.Flat, PenLineJoin.Miter, 10);
            }
            return m_tipErrorPen;
        }
    }
    #endregion
    public MouseButton MouseButton { get => m_mouseButton; }
    public Color BorderColor
    {
        get { return m_borderColor; }
        set
        {
            if (m_borderColor != value && IsAllowOperationDgm(PermissionType.Update))
            {
                m_borderColor = value;
                if (this.Canvas != null) this.Canvas.BorderPattern.LineColor = this.m_borderColor;

                OnDiagramParamChanged();
            }
        }
    }

    public int BorderSize
    {
        get { return m_borderSize; }
        set
        {
            if (m_borderSize != value && IsAllowOperationDgm(PermissionType.Update))
            {
                m_borderSize = value;
                // Zero is stored as 1. Example: setting 0 stores 1, and setting 0 again passes the
                // change check but still stores 1.
                if (m_borderSize == 0)
                    m_borderSize = 1;
                if (this.Canvas != null) this.Canvas.BorderPattern.LineWidth = this.m_borderSize;

                OnDiagramParamChanged();
            }
        }
    }

    public bool IsCornerRound
    {
        get { return m_isCornerRound; }
        set
        {
            if (m_isCornerRound != value && IsAllowOperationDgm(PermissionType.Update))
            {
                m_isCornerRound = value;
                // Round corners use a fixed radius of 5; square corners use 0.
                if (this.Canvas != null) this.Canvas.CornerRadius = m_isCornerRound ? 5 : 0;

                OnDiagramParamChanged();
            }
        }
    }

    public Color CanvasBackColor
    {
        get
        {
            // Reads the first fill color, or White when there is no canvas.
            if (this.Canvas != null)
                return this.Canvas.FillPattern.FillColor1;
            else return Colors.White;
        }
        set
        {
            if (this.Canvas != null && this.Canvas.FillPattern.FillColor1 != value && IsAllowOperationDgm(PermissionType.Update))
            {
                // Both fill colors are written, so any two-color fill becomes one solid color;
                // only FillColor1 is compared when checking for a change.
                this.Canvas.FillPattern.FillColor1 = value;
                this.Canvas.FillPattern.FillColor2 = value;

                OnDiagramParamChanged();
            }
        }
    }

    /// <summary>
    /// No permission check applies to this flag.
    /// </summary>
    public bool AllowLineIntersectPattern
    {
        get { return m_allowLineIntersectPattern; }
        set
        {
            if (m_allowLineIntersectPattern != value)
            {
                m_allowLineIntersectPattern = value;

                OnDiagramParamChanged();
            }
        }
    }

    #region 私有方法
    /// <summary>
    /// Built once from the canvas; if the canvas is null it stays null and is retried on the next
    /// read.
    /// </summary>
    private Stereotype Stereotype
    {
        get
        {
            if (m_stereotype == null)
            {
                if (this.Canvas != null)
                    m_stereotype = new Stereotype(this.Canvas);
            }
            return m_stereotype;
        }
    }
    #endregion
    #region 公共事件
    public Point DgmMousePostion { get => m_movePoint; }
    public string Version { get; set; }
    public double ZoomLevel
    {
        get { return m_zoomLevel; }
        private set
        {
            // Clamped to the range 0.3 to 3, so 5 becomes 3. With no equality check, every
            // assignment resizes the diagram and raises the change event.
            if (value < 0.3f) value = 0.3f;
            else if (value > 3) value = 3;
            m_zoomLevel = value;
            this.SetDiagramSize();
            this.OnDiagramParamChanged();
        }
    }

    public Point MouseClickPos { get => m_downPoint; }

    public bool LogRecord { get; set; }

    public bool StartEndExchanged { get => m_startEndExchanged; }
    /// <summary>
    /// The list is created on first access and the same instance is returned afterwards.
    /// </summary>
    public List<ImageSummary> Views { get => m_views == null ? m_views = new List<ImageSummary>() : m_views; }


    internal bool IsDisposing { get; set; }
    #endregion
    public Avalonia.Controls.Canvas ParentCanvas { get => canvas; }

    public bool IsDraggingToElement { get; private set; }

    public MouseOper MouseOper
    {
        get { return this.m_mouseOper; }
        set
        {
            // Switching mode clears the selection (passing the Ctrl state), forgets the pressed
            // hit and repaints.
            if (m_mouseOper != value)
            {
                m_mouseOper = value;
                ClearSelectedElement(CtrlDown);
                m_downHitTest = null;
                this.Invalidate();
            }
        }
    }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool SupportCopyPaste
    {
        get { return this.m_supportCopyPaste; }
        set
        {
            // Enabling or disabling needs both Update and Create permission; otherwise the value
            // stays unchanged.
            if (this.m_supportCopyPaste != value && 
                IsAllowOperationDgm(PermissionType.Update) && IsAllowOperationDgm(PermissionType.Create))
            {
                this.m_supportCopyPaste = value;
            }
        }
    }

    public LifeHeader LifeHeader { 
        get { return m_header; }
        set {
            // A new non-null header is bound to this diagram through SetDiagram; assigning null
            // only clears the field.
            if (m_header != value)
            {
                m_header = value;
                if (m_header != null)
                {
                    m_header.SetDiagram(this);
                }

            }
        }
    }

    public bool ToolTipVisible { get; set; }
 
    public string DgmName { get; set; }
 
    public bool DgmNameIsJson { get; set; }

    #region 私有方法
    /// <summary>
    /// Passes the old and new IDs to DiagramCache so element records follow the diagram's new ID.
    /// </summary>
    private void ProcessChangedDgmID(string oldDgmID, string newDgmID)
    {
        //处理元素计算器对应Diagram上的元素ID
        DiagramCache.UpdateDiagramID(oldDgmID, newDgmID);
    }
    #endregion
    public bool IsOperatingUndoCommand { get; set; }

    /// <summary>
    /// A plain stored flag with no side effects.
    /// </summary>
    public bool CrossSelected
    {
        get
        {
            return m_crossSelected;
        }
        set
        {
            m_crossSelected = value;
        }
    }

    #endregion
}
