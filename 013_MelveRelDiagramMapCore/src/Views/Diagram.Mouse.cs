using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.Core.Views;

/// <summary>
/// Pointer and keyboard input: turns the control's input events into the press, move and release
/// stages the other parts of Diagram handle (hit testing, creating, dragging, frame selection,
/// the space tools, key moves and in-place text editing). Points kept here (m_downPoint,
/// m_movePoint, m_frameRect) are diagram coordinates, the position divided by the zoom.
/// </summary>
public partial class Diagram
{
    /// <summary>
    /// The drawing surface the control shows; it also hosts the in-place text editor.
    /// </summary>
    private Avalonia.Controls.Canvas canvas;

    /// <summary>
    /// Whether Ctrl was held at the last pointer or key event.
    /// </summary>
    public bool CtrlDown { get; private set; }

    /// <summary>
    /// The pointer captured by the last press, released on pointer release.
    /// </summary>
    private IPointer m_capturedPointer;

    /// <summary>
    /// The diagram's default context menu (the control's ContextMenu).
    /// </summary>
    public ContextMenu DefContextMenu
    {
        get => ContextMenu;
        set => ContextMenu = value;
    }

    /// <summary>
    /// The selection list itself; clearing it empties the selection without touching the
    /// elements' Selected flags.
    /// </summary>
    public List<IElement> SelectedElements => m_selections;

    /// <summary>
    /// Ends a pointer capture started by a press on the diagram.
    /// </summary>
    public void ReleaseMouseCapture()
    {
        m_capturedPointer?.Capture(null);
        m_capturedPointer = null;
    }

    /// <summary>
    /// Adds element templates (type ID to template markup); a type ID that already has a template
    /// keeps it.
    /// </summary>
    public void SetElementTemplate(Dictionary<string, string> templates)
    {
        if (templates == null) return;
        foreach (var template in templates.Values)
        {
            if (!string.IsNullOrEmpty(template)) Core.CustomizationCache.AddTemplate(template);
        }
    }

    #region pointer
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (IsFromTextEditor(e.Source)) return;
        TextEditor.Close(true);
        Focus();

        CtrlDown = (e.KeyModifiers & KeyModifiers.Control) != 0;
        m_mouseButton = e.GetMouseButton(this);
        m_downPoint = GetMousePos(e);
        m_movePoint = m_downPoint;
        m_firstMove = true;
        m_operType = TriggerBusinessOperType.None;
        Point scenePt = GetScenePtByDiagramPt(m_downPoint);
        if (m_mouseButton == MouseButton.Right) m_cpyDownPt = scenePt;

        // Two presses on the same spot within the double-click interval.
        DateTime now = DateTime.Now;
        bool isDoubleClick = e.ClickCount >= 2 || (now - m_lastPointerPressedTime).TotalMilliseconds <= m_timeInterval && m_lastDownTest != null;
        m_lastPointerPressedTime = now;

        if (CreatingParam != null || m_creatingElem != null)
        {
            // Creation happens on release; the press only records where the drag starts.
            CapturePointer(e.Pointer);
            return;
        }

        if (IsMouseTool)
        {
            m_dragingOffset = View == null ? Vector.Zero : View.Offset;
            m_dragLineMovType = DragLineType.None;
            CapturePointer(e.Pointer);
            return;
        }

        m_downHitTest = OnHitTest(scenePt, MouseState.MouseDown);
        if (isDoubleClick && m_mouseButton == MouseButton.Left && m_downHitTest != null && m_lastDownTest != null
            && m_downHitTest.Element == m_lastDownTest.Element)
        {
            m_lastDownTest = null;
            OnDoubleClick(m_downHitTest);
            m_downHitTest = null;
            return;
        }
        m_lastDownTest = m_downHitTest;

        m_movElems.Clear();
        m_frameRect = ExtendClass.EmptyRect;
        if (m_downHitTest == null || m_downHitTest.Element == null)
        {
            m_downHitTest = null;
            ClearSelectedElement(CtrlDown);
            OnSelectedElement(Selections, m_mouseButton == MouseButton.Left);
        }
        else
        {
            if (!m_downHitTest.Element.Selected && !CtrlDown) ClearSelectedElement(false);
            if (m_downHitTest.Code == HitTestCode.ShapeEdge)
            {
                RecordSelectedShapeEdge();
            }
            else
            {
                RecordSelectedElement();
                RecordMovedPoints();
            }
            ElementMouseDown(e);
        }
        CapturePointer(e.Pointer);
        Invalidate();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (IsFromTextEditor(e.Source)) return;
        CtrlDown = (e.KeyModifiers & KeyModifiers.Control) != 0;
        m_movePoint = GetMousePos(e);
        Point scenePt = GetScenePtByDiagramPt(m_movePoint);
        bool pressed = m_mouseButton != MouseButton.None;

        if (CreatingParam != null || m_creatingElem != null)
        {
            m_moveHitTest = OnHitTest(scenePt, pressed ? MouseState.MouseDownMove : MouseState.MouseMove);
            CreatingElementWhenMouseMove(e);
            Invalidate();
            return;
        }

        if (pressed && IsMouseTool)
        {
            MoveWhenMouseOper();
            Invalidate();
            return;
        }

        if (pressed && m_downHitTest != null)
        {
            // Small jitter right after the press is not a drag.
            if (m_firstMove && !MoveIsValid(3)) return;
            m_firstMove = false;
            m_moveHitTest = OnHitTest(scenePt, MouseState.MouseDownMove);
            OnElementMoved(e);
            return;
        }

        if (pressed && m_mouseButton == MouseButton.Left)
        {
            // Frame selection from the press point to the pointer.
            if (MoveIsValid(3))
            {
                m_frameRect = new Rect(
                    new Point(Math.Min(m_downPoint.X, m_movePoint.X), Math.Min(m_downPoint.Y, m_movePoint.Y)),
                    new Point(Math.Max(m_downPoint.X, m_movePoint.X), Math.Max(m_downPoint.Y, m_movePoint.Y)));
                Invalidate();
            }
            return;
        }

        // Hover: show the cursor of whatever is under the pointer.
        m_moveHitTest = OnHitTest(scenePt, MouseState.MouseMove);
        Cursor = m_moveHitTest?.HoverCursor ?? Cursor.Default;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (IsFromTextEditor(e.Source)) return;
        CtrlDown = (e.KeyModifiers & KeyModifiers.Control) != 0;
        m_movePoint = GetMousePos(e);
        ReleaseMouseCapture();
        try
        {
            if (CreatingParam != null || m_creatingElem != null)
            {
                ReleaseWhenCreating(e);
            }
            else if (IsMouseTool)
            {
                ReleaseWhenMouseOper();
            }
            else if (m_downHitTest != null)
            {
                OnElementMouseUp(e);
            }
            else if (m_frameRect != ExtendClass.EmptyRect)
            {
                SelectElementsInFrame(GetSceneRectangle(m_frameRect));
            }
        }
        finally
        {
            m_downHitTest = null;
            m_moveHitTest = null;
            m_trgMovElem = null;
            m_trgAttachInfo = null;
            m_movElems.Clear();
            m_frameRect = ExtendClass.EmptyRect;
            m_mouseButton = MouseButton.None;
            m_dragLineMovType = DragLineType.None;
            m_firstMove = false;
            Invalidate();
        }
    }

    private void CapturePointer(IPointer pointer)
    {
        pointer.Capture(this);
        m_capturedPointer = pointer;
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        // Ctrl + wheel zooms; the plain wheel is left to the scroll viewer.
        if ((e.KeyModifiers & KeyModifiers.Control) != 0)
        {
            ZoomInOut(e);
            e.Handled = true;
            return;
        }
        base.OnPointerWheelChanged(e);
    }

    private bool IsFromTextEditor(object source)
    {
        if (source is not Visual v || TextEditor.EditingText == null) return false;
        return v != this && v.FindAncestorOfType<Controls.EditableTextBox>(true) != null;
    }

    /// <summary>
    /// The moved-point list the point, segment and edge drags read: the pressed point, or the two
    /// ends of the pressed segment.
    /// </summary>
    private void RecordMovedPoints()
    {
        if (m_downHitTest == null) return;
        var mov = m_movElems.FirstOrDefault(s => s.Element == m_downHitTest.Element);
        if (mov == null) return;
        if (m_downHitTest.Tag is MovedPoint mp)
        {
            mov.MovedPoints.Add(mp);
        }
        else if (m_downHitTest.Tag is MovedLine ml)
        {
            mov.MovedPoints.Add(ml.StartPt);
            mov.MovedPoints.Add(ml.EndPt);
        }
    }

    /// <summary>
    /// A double click edits the text of the element in place when the host allows editing it;
    /// otherwise the host is told through DoubleClickedElement.
    /// </summary>
    private void OnDoubleClick(HitTest hit)
    {
        IElement ele = hit.Element;
        ITextMeta txt = ele as ITextMeta ?? (ele as ITextOper)?.TextMeta;
        if (txt != null && txt.AllowToEdit && OnGetEditType(ele))
        {
            AddTextEditor(txt);
            return;
        }
        DoubleClickedElement?.Invoke(ele is ITextMeta t && t.IsMainText && t.Parent != null ? t.Parent : ele);
    }

    /// <summary>
    /// Creation ends on release: a left release creates the element at the pointer (a line needs
    /// one release for its start and one for its end), a right release cancels. Creating resets
    /// the creation mode itself (ClearCreateParam). A line end released on a shape's row that
    /// refuses the line goes to the shape, as while the pointer moves.
    /// </summary>
    private void ReleaseWhenCreating(PointerReleasedEventArgs e)
    {
        m_moveHitTest = OnHitTest(GetScenePtByDiagramPt(m_movePoint), MouseState.MouseUp);
        if (m_creatingElem is ILine line && m_moveHitTest?.Element != null) ShowConnLineSrcElemEffect(line, m_moveHitTest.Element, line.Start.IsEmpty);
        CreatingElementWhenMouseUp(e);
    }

    /// <summary>
    /// Selects the main elements inside the frame (scene coordinates). With CrossSelected an
    /// element that only touches the frame is selected too. Ctrl adds to the selection.
    /// </summary>
    private void SelectElementsInFrame(Rect sceneFrame)
    {
        var found = new List<IElement>();
        foreach (var ele in GetAllMainElement())
        {
            if (!ele.Visible || ele is Model.Shape.Canvas) continue;
            Rect rc = ele.GetSceneRectangle();
            if (sceneFrame.Contains(rc) || (CrossSelected && sceneFrame.Intersects(rc)))
                found.Add(ele);
        }
        SetElementSelected(found.ToArray(), CtrlDown, true);
    }
    #endregion

    #region mouse tools
    /// <summary>
    /// A mouse tool holds the pointer from press to release; the select modes that the diagram views set (Select,
    /// Selected) pick and move elements as None does.
    /// </summary>
    private bool IsMouseTool => MouseOper is not (MouseOper.None or MouseOper.Select or MouseOper.Selected);

    /// <summary>
    /// DragCanvas pans the view with the pointer. The space tools decide on the first real move
    /// whether the split runs horizontally or vertically.
    /// </summary>
    private void MoveWhenMouseOper()
    {
        if (!MoveIsValid(3)) return;
        if (MouseOper == MouseOper.DragCanvas)
        {
            if (View != null)
            {
                double dx = (m_movePoint.X - m_downPoint.X) * ZoomLevel;
                double dy = (m_movePoint.Y - m_downPoint.Y) * ZoomLevel;
                View.Offset = new Vector(Math.Max(0, m_dragingOffset.X - dx), Math.Max(0, m_dragingOffset.Y - dy));
            }
            return;
        }
        if (m_dragLineMovType == DragLineType.None)
        {
            m_dragLineMovType = Math.Abs(m_movePoint.Y - m_downPoint.Y) >= Math.Abs(m_movePoint.X - m_downPoint.X)
                ? DragLineType.Ver : DragLineType.Hor;
        }
    }

    /// <summary>
    /// Ends a space tool: every top-level shape and free text lying beyond the press line (below
    /// it for a vertical drag, right of it for a horizontal drag) moves by the drag distance,
    /// away from the line for IncreaseSpace and towards it for DecreaseSpace. Shapes are never
    /// pushed back across the line.
    /// </summary>
    private void ReleaseWhenMouseOper()
    {
        if (MouseOper == MouseOper.DragCanvas || m_dragLineMovType == DragLineType.None || !MoveIsValid(3)) return;
        if (!IsAllowOperationDgm(PermissionType.Update)) return;
        bool ver = m_dragLineMovType == DragLineType.Ver;
        Point lineScenePt = GetScenePtByDiagramPt(m_downPoint);
        double distance = ver ? Math.Abs(m_movePoint.Y - m_downPoint.Y) : Math.Abs(m_movePoint.X - m_downPoint.X);
        if (MouseOper == MouseOper.DecreaseSpace) distance = -distance;

        var targets = GetAllMainElement().OfType<IShape>()
            .Where(s => s is not Model.Shape.Canvas && string.IsNullOrEmpty(s.AttachID))
            .Where(s =>
            {
                Rect rc = s.GetSceneRectangle();
                return ver ? rc.Top >= lineScenePt.Y : rc.Left >= lineScenePt.X;
            }).ToList();
        if (targets.Count == 0) return;
        if (distance < 0)
        {
            // Do not move any shape past the line.
            double room = targets.Min(s => ver ? s.GetSceneRectangle().Top - lineScenePt.Y : s.GetSceneRectangle().Left - lineScenePt.X);
            distance = -Math.Min(-distance, room);
            if (distance == 0) return;
        }
        Point delta = ver ? new Point(0, distance) : new Point(distance, 0);
        OnTriggerBusinessOperStart();
        BeginCommandSet();
        MoveElement(targets.Cast<IElement>().ToArray(), delta);
        EndCommandSet();
        OnTriggerBusinessOperEnd(TriggerBusinessOperType.Moving);
    }

    /// <summary>
    /// The pointer position the space-tool guide line is drawn through.
    /// </summary>
    private Point GetDragLineMousePoint()
    {
        return m_movePoint;
    }
    #endregion

    #region keyboard
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        CtrlDown = (e.KeyModifiers & KeyModifiers.Control) != 0;
        if (e.Handled || TextEditor.EditingText != null) return;
        switch (e.Key)
        {
            case Key.Up:
                MoveElementByKey(KeyType.Up);
                e.Handled = true;
                break;
            case Key.Down:
                MoveElementByKey(KeyType.Down);
                e.Handled = true;
                break;
            case Key.Left:
                MoveElementByKey(KeyType.Left);
                e.Handled = true;
                break;
            case Key.Right:
                MoveElementByKey(KeyType.Right);
                e.Handled = true;
                break;
            case Key.Escape:
                HitESCKey();
                e.Handled = true;
                break;
            case Key.F2:
                if (GetEditableSelectedText() is ITextMeta txt)
                {
                    AddTextEditor(txt);
                    e.Handled = true;
                }
                break;
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        CtrlDown = (e.KeyModifiers & KeyModifiers.Control) != 0;
    }

    protected override void OnTextInput(TextInputEventArgs e)
    {
        base.OnTextInput(e);
        // Typing on a selected element starts editing its text with the typed characters.
        if (e.Handled || string.IsNullOrEmpty(e.Text) || CtrlDown || TextEditor.EditingText != null) return;
        if (char.IsControl(e.Text[0])) return;
        if (GetEditableSelectedText() is ITextMeta txt)
        {
            AddTextEditor(txt, e.Text);
            e.Handled = true;
        }
    }

    /// <summary>
    /// The text of the single selected element, when the host allows editing it.
    /// </summary>
    private ITextMeta GetEditableSelectedText()
    {
        if (m_selections.Count != 1) return null;
        IElement ele = m_selections[0];
        ITextMeta txt = ele as ITextMeta ?? (ele as ITextOper)?.TextMeta;
        if (txt == null || !txt.AllowToEdit || !OnGetEditType(ele)) return null;
        return txt;
    }

    /// <summary>
    /// Esc cancels what the pointer is doing: creation mode (the host is told through
    /// CreatingElementTypeChanged), a drag in progress and frame selection.
    /// </summary>
    public void HitESCKey()
    {
        if (CreatingParam != null) CreatingParam = null;
        m_creatingElem = null;
        m_trgMovElem = null;
        m_trgAttachInfo = null;
        m_movElems.Clear();
        m_downHitTest = null;
        m_frameRect = ExtendClass.EmptyRect;
        if (MouseOper != MouseOper.None) MouseOper = MouseOper.None;
        Invalidate();
    }
    #endregion
}
