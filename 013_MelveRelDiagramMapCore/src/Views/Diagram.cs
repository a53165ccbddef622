/*
 * Hosts a diagram as an Avalonia control inside an ancestor ScrollViewer, accepting drag-and-drop
 * and keeping the scroll offset across focus changes and scrolling. Create and update requests
 * pass a permission check, become command objects and run through ExecuteCommand. The public
 * create methods wrap that in BeginCommandSet/EndCommandSet and then run post-create notification
 * and CreatingParam cleanup. Border-point updates pick a path by element type, turn scene points
 * into element-local points where needed, and write "Points" through UpdateValue. They then
 * refresh attached text positions and clear the cached endpoint of every line connected to the
 * moved element.
 */
namespace MelveRel.DiagramMap.Core.Views;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Media.TextFormatting;
using Avalonia.Svg.Skia;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.ApplicationLifetimes;
using Svg.Model;

using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Moving;
using Newtonsoft.Json;

/// <summary>
/// 矩形框图域
/// </summary>
public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable {

    /// <summary>画笔</summary>
    private Pen m_gridPen;

    public bool IsSetSelectedWhenCreated { get; set; } = true;
    /// <summary>模型的推进对外的</summary>
    public bool TriggerBusinessNotify { get; set; } = true;
    public bool DesignMode { get; set; } = true;
    private MelveRel.DiagramMap.Core.Model.Shape.Canvas m_canvas;
    public bool AllowAlign { get; set; } = true;
    public bool IsCreateByMouse { get; set; } = true;
    private TextEditor m_textEditor = null;

    /// <summary>
    /// Finds the nearest ancestor ScrollViewer on first access and subscribes to its
    /// EffectiveViewportChanged once. While no ancestor viewer exists, m_view stays null and later
    /// accesses search again.
    /// </summary>
    private ScrollViewer View {
        get {
            if(m_view == null) {
                m_view = GetViewer(this);
                if(m_view != null) {
                    m_view.EffectiveViewportChanged += View_EffectiveViewportChanged;
                }
            }
            return m_view;
        }
    }

    /// <summary>
    /// Prefers the bounds of a ScrollContentPresenter parent, then the ancestor viewer's bounds.
    /// When the control is not hosted in either, it returns a 0×0 size.
    /// </summary>
    public Size Size {
        get {
            ScrollContentPresenter scroll = Parent as ScrollContentPresenter;
            if(scroll != null) {
                return scroll.Bounds.Size;
            }
            else if(View != null) {
                return View.Bounds.Size;
            }
            return new Size(0, 0);
        }
    }

    /// <summary>
    /// Last known scroll offset. It is saved on scroll and when the viewer loses focus, and written
    /// back to the viewer when it regains focus.
    /// </summary>
    private Vector m_offset = Vector.Zero;
    private ScrollViewer m_view = null;
    /// <summary>
    /// Guards the viewer event hookup in OnGotFocus. It is cleared after the first focus whether or
    /// not a viewer was found, so the hookup is attempted once.
    /// </summary>
    private bool m_assignEvent = true;
    private Dictionary<string, object> m_dics = new Dictionary<string, object>(2);
    private MovingInfer m_infer = null; // 磁场效应}
    private bool m_startEndExchanged = false; // 闭交换起点和终点
    private Stopwatch _watch = Stopwatch.StartNew();

    private List<RecElemPoint> m_recordAttachShape = new List<RecElemPoint>();
    private IElement m_mainDragElem = null;
    private MovedElement m_trgMovElem = null;
    private TrgAttachShapeInfo m_trgAttachInfo = null;
    private ConnLineInfo m_connLine = null;
    private IElement m_creatingElem = null;
    /// <summary>
    /// True only while DoProcessAfterCreated runs its notifications, and reset to false at the end
    /// of that block.
    /// </summary>
    private bool m_notifyWhenCreate = false;
    private bool m_drawThumbnail = true;
    private CrossPointInfoComparer m_lineComparer = null;
    internal bool m_reCalcuSegments = false;
    private bool m_sumImage = false;
    #region Grid 
    private int m_gridSize = 10;
    private int m_minCount = 5;
    private bool m_showGrid = true;
    private bool m_snapShapesToGrid = true;
    private bool m_snapPathsToGrid = true;
    private Color m_gridColor = Color.FromRgb(0x99, 0x99, 0x99);
    #endregion
    #region flag-00 拖拽行樗释蒙龋本地臃侥**********************************************************************************

    private CommandManger m_manager = null;

    private DragLineType m_dragLineMovType = DragLineType.None;

    private bool m_startToMaxCoordMove = true;

    private bool m_isInserting = false;

    private int m_interval = 50; // 水平默y横向
    private int m_bottomInterval = 25;
    #endregion
    #region flag-01 日志这6个方}******************************************************************************************************
    private string fileName = "./DiagramLog.txt";
    #endregion
    #region flag02 一k操作相关菜单    *************************************************************************************

    private HitTest m_downHitTest = null;
    private HitTest m_moveHitTest = null;
    private HitTest m_lastDownTest = null; // 下事件上一次hittest
    private Point m_downPoint = ExtendClass.EmptyPoint;
    private Point m_movePoint = ExtendClass.EmptyPoint;
    private Point m_cpyDownPt = ExtendClass.EmptyPoint;
    private Rect m_frameRect = ExtendClass.EmptyRect;
    private MouseButton m_mouseButton = MouseButton.None;
    private DateTime m_lastPointerPressedTime = DateTime.MinValue;
    private int m_timeInterval = 500;
    private bool m_firstMove = false;
    private Vector m_dragingOffset = Vector.Zero;
    private System.Timers.Timer m_notifyTimer = null;
    private object m_timerTag = null;

    private IElement m_toolipElement = null;

    private bool m_crossSelected = true;
    private MovedElementCollection m_movElems = new MovedElementCollection();
    #endregion
    #region flag03 事件和菜喅t}*********************************************************************************************
    private string m_diagramID = string.Empty;

    private TriggerBusinessOperType m_operType = TriggerBusinessOperType.None;
    #endregion
    #region flag04 面板关联和边距***************************************************************************************

    private List<IElement> m_selections = new List<IElement>();
    #endregion
    private CreateingParam m_creatingParam = null;
    private bool m_showBorder = true;
    private Margin m_margin = Common.Margin.Default;

    private bool m_autoAdjustsize = false;
    #region flag-7 权限
    private PermissionType m_permissionType = PermissionType.None;
    private bool m_supportRedoUndo = true;
    private bool m_supportCopyPaste = true;
    #endregion

    #region 构造与视图
    /// <summary>
    /// Focusable is needed so OnGotFocus runs and can attach the viewer handlers. Drag-drop
    /// handlers listen on both Direct and Bubble routes, so drops aimed at the control and drops
    /// bubbling up from child visuals are both handled.
    /// </summary>
    public Diagram() {
        InitializeComponent();
        Focusable = true;
        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragEnterEvent, OnDragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    /// <summary>
    /// The name argument is ignored. Construction is the same as the parameterless constructor.
    /// </summary>
    public Diagram(string name) : this() {
    }

    protected override void OnGotFocus(GotFocusEventArgs e) {
        base.OnGotFocus(e);
        if(m_assignEvent) {
            ScrollViewer viewer = View;
            if(viewer != null) {
                viewer.GotFocus += View_GotFocus;
                viewer.LostFocus += View_LostFocus;
                viewer.ScrollChanged += View_ScrollChanged;
            }
        }
        m_assignEvent = false;
    }

    /// <summary>
    /// Reacts only when the offset really moved, with a nonzero delta on either axis. It then hides
    /// the text editor so it is not left at a stale position, and records the new offset.
    /// </summary>
    private void View_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        if(e.OffsetDelta.X != 0 || e.OffsetDelta.Y != 0) {
            HideEditor();
            ScrollViewer viewer = sender as ScrollViewer;
            if(viewer != null) {
                m_offset = viewer.Offset;
            }
        }
    }

    private void View_LostFocus(object sender, RoutedEventArgs e) {
        ScrollViewer viewer = sender as ScrollViewer;
        if(viewer != null)
            m_offset = viewer.Offset;
    }

    /// <summary>
    /// Restores the offset saved by the scroll and lost-focus handlers.
    /// </summary>
    private void View_GotFocus(object sender, GotFocusEventArgs e) {
        ScrollViewer viewer = sender as ScrollViewer;
        if(viewer != null) {
            viewer.Offset = m_offset;
        }
    }

    /// <summary>
    /// Starts from the element's parent, so the element itself is never returned. It walks up
    /// recursively and returns null once the top of the tree is reached without finding a
    /// ScrollViewer.
    /// </summary>
    private ScrollViewer GetViewer(StyledElement element) {
        if(element == null)
            return null;
        ScrollViewer viewer = element.Parent as ScrollViewer;
        if(viewer != null) {
            return viewer;
        }
        return GetViewer(element.Parent);
    }

    /// <summary>
    /// Any change of the visible viewport redraws the thumbnail.
    /// </summary>
    private void View_EffectiveViewportChanged(object sender, EffectiveViewportChangedEventArgs e) {
        DrawThumbnail();
    }
    #endregion

    #region property 1

    private Pen m_tipDebugPen = null;
    private Pen m_tipInforPen = null;
    private Pen m_tipWarnPen = null;
    private Pen m_tipErrorPen = null;
    private int m_borderSize = 1;
    private Color m_borderColor = Colors.Black;
    public void Render1(DrawingContext context)
    {
        Typeface font = new Typeface("Segoe UI");
        CultureInfo culture = CultureInfo.InvariantCulture;
        var rect = new Rect(100, 300, 200, 100);
        string text = "Hello world";
        Typeface typeface = new Typeface("Arial");
        int fontSize = 12;

        var textLayout = new TextLayout(text, new Typeface(typeface.FontFamily), fontSize, Brushes.Black);

        Size size = new Size(textLayout.Width, textLayout.Height);
    }
    private bool m_isCornerRound = false;
    private bool m_allowLineIntersectPattern = false;
    private Stereotype m_stereotype = null;
    private double m_zoomLevel = 1;
    /// <summary>
    /// A null command throws ArgumentNullException. Otherwise the command is handed to
    /// CommandManger through ExecuteAndAddCommand.
    /// </summary>
    public void ExecuteCommand(ICommand command) {
        if(command == null)
            throw new ArgumentNullException("command");

        CommandManger.ExecuteAndAddCommand(command);
    } // ExecuteCommand
    /// <summary>
    /// Starts aggregating commands in CommandManger. Every call must be paired with EndCommandSet.
    /// </summary>
    public void BeginCommandSet() {
        CommandManger.BeginAggregatingCommands();
    } // BeginCommandSet
    /// <summary>
    /// Closes the aggregation opened by BeginCommandSet.
    /// </summary>
    public void EndCommandSet() {
        CommandManger.EndAggregatingCommands();
    } // EndCommandSet

    #endregion

    #region property 2
    private List<ImageSummary> m_views = null;
    private MouseOper m_mouseOper = MouseOper.None;

    private LifeHeader m_header = null;
    private bool _continue = false;
    #endregion

    #region  Create
    /// <summary>
    /// Every rejection returns an empty array and never null. A request is rejected when the
    /// parameter is null or has neither TypeID nor Type, when Create permission is missing, when
    /// the TypeID is refused by OnGetCreatePermissionType, or when an explicit ID already exists in
    /// the diagram.
    /// </summary>
    public IElement[] CreateShapeElement(ShapeCreatingParam shapeParam) {
        if(shapeParam == null || (string.IsNullOrEmpty(shapeParam.TypeID) && shapeParam.Type == null)) {
            return Array.Empty<IElement>();
        }
        if(!IsAllowOperationDgm(PermissionType.Create)) {
            return Array.Empty<IElement>();
        }
        if(!string.IsNullOrEmpty(shapeParam.TypeID) && !OnGetCreatePermissionType(shapeParam.TypeID)) {
            return Array.Empty<IElement>();
        }
        if(!string.IsNullOrEmpty(shapeParam.ID) && GetElement(shapeParam.ID) != null) {
            return Array.Empty<IElement>();
        }
        // Replaces CreatingParam only when GenCreatingParam is set, TypeID is non-empty, and no
        // param exists or it holds another type. For example, a current TypeID "A" with a request
        // for "B" yields a new param for "B"; a second request for "A" keeps the existing one.
        if((CreatingParam == null || CreatingParam.TypeID != shapeParam.TypeID) && shapeParam.GenCreatingParam) {
            if(!string.IsNullOrEmpty(shapeParam.TypeID))
                CreatingParam = new CreateingParam(shapeParam.TypeID, shapeParam.BaseTypeID, shapeParam.Name, shapeParam.Text) {
                    TriggerBusiness = shapeParam.TriggerBusiness
                };
        }
        // The create command runs inside its own command set, and the set is closed before
        // post-processing starts.
        BeginCommandSet();
        CreateCommand comm = new CreateShapeCommand(this, shapeParam);
        ExecuteCommand(comm);
        EndCommandSet();
        DoProcessAfterCreated(comm.NewElems, shapeParam.TriggerBusiness);
        return comm.NewElems;
    }

    /// <summary>
    /// Runs only when elements were produced. OnCreatedElement fires first, then each non-null
    /// element gets CreatedElement and its state reset to None, then the create param is cleared,
    /// and OnCreatedEnd fires last. Both business notifications are skipped when triggerBusiness is
    /// false.
    /// </summary>
    private void DoProcessAfterCreated(IElement[] eles, bool triggerBusiness) {
        if(eles.IsNotEmpty()) {
            m_notifyWhenCreate = true;
            if(triggerBusiness)
                OnCreatedElement(eles, false);
            foreach(IElement oneEle in eles) {
                if(oneEle != null) {
                    oneEle.CreatedElement(this);
                    oneEle.ElementState = ElementState.None;
                }
            }
            ClearCreateParam();
            if(triggerBusiness)
                OnCreatedEnd(eles, false);
            m_notifyWhenCreate = false;
        }
    }

    /// <summary>
    /// With ContinueCreating off, both the param and the element being created are dropped. With it
    /// on, CreatingParam is kept so the next creation of the same type proceeds, and only
    /// m_creatingElem is cleared.
    /// </summary>
    private void ClearCreateParam() {
        if(!ContinueCreating) {
            CreatingParam = null;
            m_creatingElem = null;
        }
        else {
            if(m_creatingElem != null) {
                m_creatingElem = null;
            }
        }
    }

    /// <summary>
    /// Returns null when Create permission is missing, parentElem is null, or the parent's type is
    /// refused. The null check precedes parentElem.TypeID through short-circuiting. No command set
    /// is opened here.
    /// </summary>
    public ITextMeta CreateAttachText(IElement parentElem, string id, string name, string text, TextMetaType type, StandardPointType pointType, bool isFormatDescribe, bool operCreated, Dictionary<string, object> initProperty = null) {
        if(!IsAllowOperationDgm(PermissionType.Create) || parentElem == null || !OnGetCreatePermissionType(parentElem.TypeID)) {
            return null;
        }
        CreateTextCommand comm = new CreateTextCommand(this, parentElem, id, name, text, type, pointType, isFormatDescribe, operCreated, initProperty);
        ExecuteCommand(comm);
        // When the command produced elements, only the first is returned, cast to ITextMeta. That
        // gives null if it is not a text meta.
        if(comm.NewElems.IsEmpty()) return null;
        else return comm.NewElems[0] as ITextMeta;
    }

    /// <summary>
    /// An empty TypeID skips the per-type permission check. The rest follows CreateShapeElement,
    /// except that there is no duplicate-ID test.
    /// </summary>
    public IElement[] CreateLineElement(LineCreatingParam lineParam) {
        if(!IsAllowOperationDgm(PermissionType.Create)) {
            return Array.Empty<IElement>();
        }
        if(!string.IsNullOrEmpty(lineParam.TypeID)) {
            if(!OnGetCreatePermissionType(lineParam.TypeID)) {
                return Array.Empty<IElement>();
            }
        }
        if((CreatingParam == null || CreatingParam.TypeID != lineParam.TypeID) && lineParam.GenCreatingParam) {
            if(!string.IsNullOrEmpty(lineParam.TypeID))
                CreatingParam = new CreateingParam(lineParam.TypeID, lineParam.BaseTypeID, lineParam.Name, lineParam.Text) {
                    TriggerBusiness = lineParam.TriggerBusiness
                };
        }
        BeginCommandSet();
        CreateCommand comm = new CreateLineCommand(this, lineParam);
        ExecuteCommand(comm);
        // Collects the new elements plus the cascade elements reported by the first new element
        // for a Created operation. All of them go through post-create processing, but only
        // comm.NewElems is returned.
        List<IElement> s_lst = new List<IElement>();
        if(comm.NewElems.Length > 0) {
            s_lst.AddRange(comm.NewElems);
            s_lst.AddRange(comm.NewElems[0].GetCascadeElements(Array.Empty<IElement>(), null, CascadeElemOperType.Created));
        }

        EndCommandSet();
        DoProcessAfterCreated(s_lst.ToArray(), lineParam.TriggerBusiness);
        // For example, a line with two cascade elements gives a count of 3, which fires
        // OnCreatingParamChanged with m_creatingParam and null. A line alone does not.
        if(s_lst.Count > 2) {
            OnCreatingParamChanged(m_creatingParam, null);
        }
        Invalidate();
        return comm.NewElems;
    }

    /// <summary>
    /// Calls CreateShapeElementInner directly, with none of the permission checks, command set or
    /// post-create processing that CreateShapeElement performs.
    /// </summary>
    public IElement[] CreateShapeElementNoCommand(ShapeCreatingParam shpParam) {
        return CreateShapeElementInner(shpParam);
    }
    /// <summary>
    /// Calls CreateLineElementInner directly, without the checks and command set used by
    /// CreateLineElement.
    /// </summary>
    public IElement[] CreateLineElementNoCommand(LineCreatingParam lineParam) {
        return CreateLineElementInner(lineParam);
    }
    #endregion

    #region Update
    /// <summary>
    /// 修改元素属性
    /// Updates the value.
    /// </summary>
    /// <param name="ele">Ele.</param>
    /// <param name="propertyName"> name.</param>
    /// <param name="newValue">New value.</param>
    /// <param name="reCalcuTextPoints">是否重新计算文字坐标</param>
    public void UpdateValue(IElement ele, string propertyName, object newValue, bool reCalcuTextPoints = false) {
        // "Points" is refused here with an exception. Point changes are meant to go through
        // UpdateBorderPoints, which also handles attached text and connected lines.
        if(propertyName == "Points")
            throw new Exception("请改用UpdateBorderPoints方法");
        UpdateValue(ele, ele, propertyName, newValue, reCalcuTextPoints);
    }
    /// <summary>
    /// Returns silently without Update permission, and a null property name is a no-op. The change
    /// runs as a PropertyCommand through ExecuteCommand, and text points are recomputed only when
    /// requested and ele implements ITextOper.
    /// </summary>
    public void UpdateValue(IElement ele, object owner, string propertyName, object newValue, bool reCalcuTextPoints = false) {
        if(!IsAllowOperationDgm(PermissionType.Update)) {
            return;
        }
        if(propertyName != null) {
            ICommand comm = new PropertyCommand(ele, owner, propertyName, newValue);
            ExecuteCommand(comm);

            if(reCalcuTextPoints && ele is ITextOper) {
                (ele as ITextOper).ResetAllTextMetasBorderPoints(this, true);
            }
            InvalidateVisual();
        }
    }
    public void UpdateValue(IElement ele, string[] propertyNames, object[] value, bool reCalcuTextPoints = false) {
        UpdateValue(ele, ele, propertyNames, value, reCalcuTextPoints);
    }
    /// <summary>
    /// All name/value pairs go into one PropertySetCommand, so they execute as a single command. An
    /// empty name array does nothing.
    /// </summary>
    public void UpdateValue(IElement ele, object owner, string[] propertyNames, object[] values, bool reCalcuTextPoints = false) {
        if(!IsAllowOperationDgm(PermissionType.Update)) {
            return;
        }
        if(propertyNames.IsNotEmpty()) {
            ICommand comm = new PropertySetCommand(ele, owner, propertyNames, values);
            ExecuteCommand(comm);
            if(reCalcuTextPoints && ele is ITextOper) {
                (ele as ITextOper).ResetAllTextMetasBorderPoints(this, true);
            }
            InvalidateVisual();
        }
    }

    /// <summary>统一更新坐标，支持场景坐标和元素坐标两种方式</summary>
    /// <param name="ele"></param>
    /// <param name="points"></param>
    /// <param name="type"></param>
    public void UpdateBorderPoints1(IElement ele, Point[] points, PointType type = PointType.ScenPs) {
        // Incoming scene points are converted to element-local points, while ElemPs points are
        // used as they are.
        Point[] oldScenePs = ele.GetScenePos(false);
        Point[] oldElePs = null;
        if(type == PointType.ScenPs) {
            oldElePs = ele.ScenePosToElementPos(points);
        }
        else {
            oldElePs = points;
        }

        bool sEmp1 = oldScenePs.IsEmpty();
        bool sEmp2 = oldElePs.IsEmpty();
        // Ports are always written. Other elements are written only when at least one array is
        // non-empty and the old scene points differ from the converted points.
        if(ele is IPort || ((!sEmp1 || !sEmp2) && !oldScenePs.IsEqual(oldElePs))) {
            UpdateValue(ele, ele, "Points", oldElePs, false);
            Point[] newScenePs = ele.GetScenePos(false);
            // For a port, the new scene points reported to listeners are the caller's points
            // rather than the re-read ones.
            if(ele is IPort) {
                newScenePs = points;
            }
            ((BaseElement)ele).TriggerBorderPointChanged(oldScenePs, newScenePs);

            if(ele is ShapeMeta) {
                ShapeMeta shape = ele as ShapeMeta;
                // Text is re-laid out only when the width from the first two points changes. For
                // example, old scene (0,0),(100,50) and new (0,0),(120,50) give 100 versus 120, so
                // texts are reset. At least two points are needed.
                if(oldScenePs[1].X - oldScenePs[0].X != oldElePs[1].X - oldElePs[0].X) {
                    shape.ResetAllTextMetasBorderPoints(this, true);
                }
            }
            else if(ele is LineMeta) {
                LineMeta line = ele as LineMeta;
                line.ResetAllTextMetasBorderPoints(this, true);
            }
        }
    }

    /// <summary>
    /// 统一更新坐标
    /// </summary>
    /// <param name="ele">Ele.</param>
    /// <param name="newScenePs">新的场景坐标</param>
    public void UpdateBorderPoints(IElement ele, params Point[] newScenePs) {
        // Lines report their key points as the old positions, and every other element reports its
        // scene points.
        Point[] oldScenePs;
        if(ele is ILine) {
            ILine s_line = ele as ILine;
            oldScenePs = s_line.GetKeyPoints();
        }
        else {
            oldScenePs = ele.GetScenePos(false);
        }
        UpdateBorderPoints(ele, oldScenePs, newScenePs);
    }

    /// <summary>
    /// Picks the update path by concrete type. Whatever the type, the connected lines are still
    /// handled afterwards.
    /// </summary>
    public void UpdateBorderPoints(IElement ele, Point[] oldScenePs, Point[] newScenePs) {
        if(ele is ShapeMeta) {
            UpdateShapeMetaBorderPoints(ele as ShapeMeta, oldScenePs, newScenePs);
        }
        else if(ele is ShapeAttachText) {
            UpdateShapeTextBorderPoints(ele, oldScenePs, newScenePs);
        }
        else if(ele is LineMeta) {
            UpdateLineMetaBorderPoints(ele as LineMeta, oldScenePs, newScenePs);
        }
        else if(ele is LineAttachText) {
            UpdatePureElemBorderPoints(ele, oldScenePs, newScenePs, oldScenePs, newScenePs);
        }
        else if(ele is AloneText) {
            AloneText alone = ele as AloneText;
            if(alone.Parent == null)
                UpdateAloneTextBorderPoints(ele, oldScenePs, newScenePs);
            else {
                // For a parented AloneText, the caller's newScenePs array is rewritten in place to
                // be relative to the parent's first scene point. For example, (50,40) with the
                // parent at (10,10) becomes (40,30).
                Point[] oldParentScenePoints = alone.Parent.GetScenePos(false);
                Point relPosPoint = newScenePs[0] - oldParentScenePoints[0];
                for(int ix = 0; ix < newScenePs.Length; ix++) {
                    newScenePs[ix] = newScenePs[ix] - oldParentScenePoints[0];
                }
                UpdateAloneTextBorderPoints(ele, oldScenePs, newScenePs);
            }
        }

        // Clearing the endpoint on this element's side (Start when ele is the line's source,
        // otherwise End) makes each connected line take a fresh value for it.
        ILine[] lines = ele.GetLines().ToArray();
        {
            foreach(ILine line in lines) { // 元素对应的所有线的端点需要重新取值
                if(line.GetSourceElement() == ele)
                    line.Start.SetPoint(ExtendClass.EmptyPoint, false);
                else
                    line.End.SetPoint(ExtendClass.EmptyPoint, false);
            }
        }
    }

    /// <summary>更新形状及其文字的坐标</summary>
    /// <param name="shape"></param>
    /// <param name="oldScenePs"></param>
    /// <param name="newScenePs"></param>
    private void UpdateShapeMetaBorderPoints(ShapeMeta shape, Point[] oldScenePs, Point[] newScenePs) {
        // Snapshots every attached text before the shape moves, so RecElemPoint holds the pre-move
        // points. The shape is updated first, then each text's new points are re-read. Simple
        // ports skip text updates.
        RecElemPoint[] arrTextShape = GetRecElemPoints(shape);
        UpdateShapeTextBorderPoints(shape, oldScenePs, newScenePs);
        foreach(RecElemPoint ele in arrTextShape) {
            if(ele.Elem is ITextMeta) { // 需要更新文字位置的形状
                if(shape is Port && (shape as Port).IsSimplePort) {
                    continue;
                }
                Point[] newPoints = (ele.Elem as ITextMeta).ReGetBorderPoints();
                // reset forces the text update when the shape's first point moved, even if the
                // converted local points compare equal. For example, a move from (10,10) to
                // (30,10) gives true, and empty old points give false.
                bool reset = oldScenePs.Length == 0 ? false : oldScenePs[0].X != newScenePs[0].X || oldScenePs[0].Y != newScenePs[0].Y;
                UpdateShapeTextBorderPoints(ele.Elem, ele.OldPoints, newPoints, reset);
            }
        }
    }

    /// <summary>将场景坐标转为局部坐标后更新</summary>
    /// <param name="ele"></param>
    private void UpdateShapeTextBorderPoints(IElement ele, Point[] oldScenePs, Point[] newScenePs, bool sureUpdate = false) {
        // Both point sets are converted with the element's own scene-to-local mapping, while the
        // scene points are still passed on for the change notification.
        Point[] oldPs = ele.ScenePosToElementPos(oldScenePs);
        Point[] newPs = ele.ScenePosToElementPos(newScenePs);

        UpdatePureElemBorderPoints(ele, oldPs, newPs, oldScenePs, newScenePs, sureUpdate);
    }

    private void UpdateLineMetaBorderPoints(LineMeta line, Point[] oldScenePs, Point[] newScenePs) {
        RecElemPoint[] arrTextLine = GetRecElemPoints(line);
        // Lines get the scene points as both local and scene arrays, so no coordinate conversion
        // is applied to them.
        UpdatePureElemBorderPoints(line, oldScenePs, newScenePs, oldScenePs, newScenePs);
        foreach(RecElemPoint ele in arrTextLine) {
            if(ele.Elem is ITextMeta) { // 需要更新文字位置的形状
                Point[] newPoints = (ele.Elem as ITextMeta).ReGetBorderPoints();
                // Attached texts are compared against the snapshot taken before the line changed.
                UpdatePureElemBorderPoints(ele.Elem, ele.OldPoints, newPoints, ele.OldPoints, newPoints);
            }
        }
    }

    /// <summary>更新单个元素的坐标</summary>
    /// <param name="ele"></param>
    /// <param name="oldPs">旧的局部指</param>
    /// <param name="newPs">新的局部指</param>
    /// <param name="oldScenePs">旧的绝对指</param>
    /// <param name="newScenePs">新的绝对指</param>
    private void UpdatePureElemBorderPoints(IElement ele, Point[] oldPs, Point[] newPs, Point[] oldScenePs, Point[] newScenePs, bool sureUpdate = false) {
        bool oldIsEmp = oldPs.IsEmpty();
        bool newIsEmp = newPs.IsEmpty();
        // Writes when any of these holds: a line has empty old points, the element is a port, the
        // points differ and are not both empty, sureUpdate is set, or a text's points differ.
        if((oldIsEmp && ele is ILine) || ele is IPort || ((!oldIsEmp || !newIsEmp) && !oldPs.IsEqual(newPs)) || sureUpdate || (ele is ITextMeta && !oldPs.IsEqual(newPs))) {
            // The write goes through UpdateValue and so is subject to the Update permission check
            // and the command manager. A line then clears its stored endpoint positions, and the
            // change event carries scene points. The cast requires ele to derive from BaseElement.
            UpdateValue(ele, ele, "Points", newPs, false);
            if(ele is ILine)
                ele.ClearEndPointPosition();
            ((BaseElement)ele).TriggerBorderPointChanged(oldScenePs, newScenePs);
        }
    }

    /// <summary>记录元素所有文字的原始坐标</summary>
    private RecElemPoint[] GetRecElemPoints(ITextOper oper) {
        // Takes one RecElemPoint per text meta of the owner. It must run before the owner's points
        // change so the stored old points are the pre-move ones.
        List<RecElemPoint> lstRes = new List<RecElemPoint>();
        foreach(ITextMeta text in oper.GetAllTextMeta()) {
            lstRes.Add(new RecElemPoint(text));
        }
        return lstRes.ToArray();
    }


    #endregion
}
