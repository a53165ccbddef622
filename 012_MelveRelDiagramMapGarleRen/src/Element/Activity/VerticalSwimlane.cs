/*
 * Models a vertical swimlane whose lanes form left-to-right sibling chains through the inherited
 * Prev/Next links, and each lane can hold its own chain of sublanes that it finds through the
 * stored ID of the first one. Creating, deleting, dragging and resizing all go through a few
 * shared layout passes: RelocateSubsequentSwimlanes and RefreshLocation make siblings abut,
 * SetBottom gives every lane in the tree one bottom, and UpdateHeadHeight gives every leaf lane
 * one header bottom. Structural edits sit between Diagram.BeginCommandSet and EndCommandSet, and
 * persistent values are changed through Diagram.UpdateValue. When the top-level lane is attached
 * to a CrossSwimlane, the container is resized around the edit and shapes bound to lanes by a
 * secondary attach ID have their IDs exchanged and then restored. After each layout change,
 * connector lines between shapes in the lanes are shifted and re-anchored through ReviseLine and
 * SaveLinePoints.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using ElementState = MelveRel.DiagramMap.Core.Common.ElementState;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity;

/// <summary>
/// The lane tree is held only in links: siblings through Prev/Next from the base class, children
/// through FirstSublaneId. Every layout method walks these links from FirstRootSwimlane, so a lane
/// whose links or first-sublane ID are inconsistent drops out of every pass. Subclasses such as
/// HorizontalSwimlane reuse the same code and branch on "this is HorizontalSwimlane" where the axis
/// matters.
/// </summary>
public class VerticalSwimlane : LinkedRectangle<VerticalSwimlane>
{
    /// <summary>
    /// Cache of the first sublane. The FirstSublane getter fills it lazily from m_firstSublaneID,
    /// and the FirstSublaneId setter clears it, so a new ID is resolved again on the next read.
    /// </summary>
    protected VerticalSwimlane? m_firstSublane;

    /// <summary>
    /// The constructor sets this to true. It is not read anywhere in this class.
    /// </summary>
    public virtual bool IsVertical { get; protected set; }
    /// <summary>
    /// Height of the header band, measured down from Top. The setter stores the value without any
    /// diagram notification; undoable changes go through SetHeaderHeightCmd, which routes the new
    /// value through Diagram.UpdateValue.
    /// </summary>
    public virtual double HeadHeight
    {
        get { return m_headHeight; }
        set
        {
            m_headHeight = value;
        }
    }
    
    /// <summary>
    /// Scene Y of the header's lower edge. For example, Top 100 and HeadHeight 24 give 124. Header
    /// alignment across lanes compares this value, not HeadHeight, because sibling lanes may have
    /// different tops.
    /// </summary>
    protected virtual double HeadBottom => Top + HeadHeight;

    public virtual string FirstSublaneId
    {
        get
        {
            return m_firstSublaneID;
        }
        // Clearing the cache before storing the new ID ensures that FirstSublane and Sublanes
        // never return the lane that the previous ID pointed to.
        set
        {
            m_firstSublane = null;
            m_firstSublaneID = value;
        }
    }
    
    public VerticalSwimlane? FirstSublane
    {
        // The lookup runs only when the cache is empty and an ID is present. If the element is
        // missing or is not a VerticalSwimlane, the cache stays null and the lookup is tried again
        // on every read.
        get
        {
            if (m_firstSublane == null && !string.IsNullOrEmpty(m_firstSublaneID))
                m_firstSublane = Diagram.GetElement(m_firstSublaneID) as VerticalSwimlane;

            return m_firstSublane;
        }
    }

    public virtual VerticalSwimlane[] Sublanes
    {
        // A new array is built on each call by walking Next from the first sublane. Callers that
        // read Sublanes several times in a loop therefore walk the chain each time.
        get
        {
            if (FirstSublane != null)
            {
                List<VerticalSwimlane> lanes = new List<VerticalSwimlane>();
                
                for (VerticalSwimlane? current = FirstSublane; current != null; current = current.Next)
                {
                    lanes.Add(current);
                }
                
                return lanes.ToArray();
            }

            return Array.Empty<VerticalSwimlane>();
        }
    }

    public virtual VerticalSwimlane RootParentLane
    {
        // Climbs ParentLane until none is left. A top-level lane returns itself, including one
        // whose Parent is a CrossSwimlane, because ParentLane only counts VerticalSwimlane
        // parents.
        get
        {
            VerticalSwimlane parent = this;

            while (parent.ParentLane != null)
                parent = parent.ParentLane;

            return parent;
        }
    }

    /// <summary>
    /// The leftmost lane of the top-level chain that this lane belongs to. Most whole-tree walks
    /// below start here.
    /// </summary>
    public virtual VerticalSwimlane? FirstRootSwimlane => RootParentLane.Head;

    public virtual VerticalSwimlane? LastSublane => FirstSublane?.Tail;

    /// <summary>
    /// A CrossSwimlane parent is not a VerticalSwimlane, so lanes hosted by one report null here
    /// and are treated as top-level.
    /// </summary>
    public VerticalSwimlane? ParentLane => Parent as VerticalSwimlane;

    public virtual bool IsSublane => ParentLane != null;

    /// <summary>
    /// Defaults: a 24-unit header, 200 by 400 default size and a 60 by 100 minimum. Grid and
    /// element alignment, goto marks, optimal-size marks and parent expansion on attach are turned
    /// off because lane geometry is controlled by the layout passes in this class.
    /// </summary>
    public VerticalSwimlane()
    {
        m_firstSublaneID = null;
        m_headHeight = 24;
        // Line snapshots taken by RecordSwLines before a header drag is accepted and replayed by
        // ReviseSwLine after the lanes are reordered.
        m_swLines = new List<SwLine>();
        // Lanes that followed this one, captured by DoRemoveSwimlane before the lane is unlinked
        // and used by DeletedElement once deletion has finished.
        m_afterCurrentVers = new List<VerticalSwimlane>();
        DefaultWidth = 200;
        DefaultHeight = 400;
        MinSize = new Size(60, 100);
        VisibleOptimalSize = false;
        VisibleSelectedMark = false;
        ToAttachElemEdgeDistance = 0;
        AllowExpandParentWhenAttach = false;
        AllowExpandWhenChildAttach = false;
        AllowGotoMark = false;
        IsVertical = true;
        AllowAlignByElem = false;
        AllowAlignByGrid = false;
        AllowStereotypeImageVis = false;
        AllowChangeAttachIDWhenDrag = false;
    }

    /// <summary>
    /// Raw first-sublane ID. ReadValueFrom and IDChangedWhenCopyPaste assign it; the latter goes
    /// through the property setter so the cache is cleared.
    /// </summary>
    private string? m_firstSublaneID;
    private double m_headHeight;
    private List<SwLine> m_swLines;
    private List<VerticalSwimlane> m_afterCurrentVers;
    
    /// <summary>
    /// Draws the open lane outline. A selected lane adds a frame: after mouse-up a 2-unit rectangle
    /// around its own points; while the mouse is still down, a rectangle around the whole top-level
    /// row, from the leftmost to the rightmost root lane, so the user sees the row that a body drag
    /// moves.
    /// </summary>
    protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPoints)
    {
        DrawShape(context, screenPoints);
        if (Selected)
        {
            if (MouseUpState)
            {
                // BorderPattern is shared with normal drawing, so the width is widened to 2 only
                // for this rectangle and then put back.
                int penWidth = BorderPattern.LineWidth;
                BorderPattern.LineWidth = 2;
                Rect rect = GeoToolkit.GetRect(screenPoints);
                context.DrawRectangle(BorderPattern.Pen, rect, 0);
                BorderPattern.LineWidth = penWidth;
            }
            else
            {
                // Both walks start at the root lane, not at this lane, so a selected sublane still
                // frames the whole top-level row.
                var rootLeftSwim = RootParentLane;
                while (rootLeftSwim?.Prev != null)
                {
                    rootLeftSwim = rootLeftSwim.Prev;
                }

                var rootRightSwim = RootParentLane;
                while (rootRightSwim?.Next != null)
                {
                    rootRightSwim = rootRightSwim.Next;
                }

                if (rootLeftSwim != null && rootRightSwim != null)
                {
                    // The union of the two end lanes is in scene units and is converted to diagram
                    // coordinates before drawing.
                    Rect rect = CommonFun.GetRect(new IElement[] { rootLeftSwim, rootRightSwim });
                    context.DrawRectangle(BorderPattern.Pen, dgm.GetDiagramRectangle(rect), 0);
                }
            }
        }
    }
    /// <summary>
    /// Draws the left, top and right edges and the header separator at Top + HeadHeight. No bottom
    /// edge is drawn here. While data is dragged onto this lane, its header is outlined in blue,
    /// inset by 1 so the highlight sits inside the outline.
    /// </summary>
    protected virtual void DrawShape(DrawingContext context, Point[] screenPoints)
    {
        Pen pen = BorderPattern.Pen;
        Rect rect = GeoToolkit.GetRect(screenPoints);
        
        context.DrawLine(pen, rect.TopLeft, new Point(rect.Left, rect.Bottom));
        context.DrawLine(pen, rect.TopLeft, new Point(rect.Right, rect.Top));
        context.DrawLine(pen, new Point(rect.Right, rect.Top), new Point(rect.Right, rect.Bottom));
        ExtendClass.DrawLine(context, pen, rect.Left, rect.Top + HeadHeight, rect.Right, rect.Top + HeadHeight);

        if (IsDragingDataToAttachCurrent)
        {
            Rect headerRect = Diagram.GetDiagramRectangle(GetHeaderRect().Inflate(-1));
            context.DrawRectangle(Pens.Blue, headerRect, 0);
        }
    }
    
    /// <summary>
    /// Chooses the drag preview. Edge drags go to DrawDragShapeEdge. Body drags preview the hosting
    /// CrossSwimlane shifted by the drag offset or, with no host, the frame of all top-level lanes.
    /// Head drags and any other case use the base preview.
    /// </summary>
    public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPoints)
    {
        if (ElementExtend.IsMoveShapeEdge(mov))
            DrawDragShapeEdge(context, dgm, mov, screenPoints);
        else
        {
            //变更了横向泳道宽度的情况
            if (mov.HitTest != null && mov.HitTest.Tag != null && mov.HitTest.Tag.ToString() == "Body")
            {
                CrossSwimlane? cross = RootParentLane.Parent as CrossSwimlane;
                
                if (cross != null)
                {
                    Point[] crossRegion = cross.GetDiagramPos();
                    // The offset is the movement of the first dragged point. For example, an
                    // original point (10,0) dragged to (35,5) shifts the container frame by
                    // (25,5).
                    double deltaX = mov.NewPoints[0].X - mov.OrignalPoints[0].X;
                    double deltaY = mov.NewPoints[0].Y - mov.OrignalPoints[0].Y;
                    crossRegion = GeoToolkit.GetPoints(crossRegion, new Point(deltaX, deltaY));
                    cross.DrawBorderFrameWhenIsDrag(context, dgm, mov, crossRegion);
                }
                else
                {
                    DrawDraggingShape(context, dgm, screenPoints);
                }
            }
            else
                base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPoints);
        }
    }
    
    /// <summary>
    /// Nothing is drawn until the diagram accepts the move (MoveIsValid with 3). A right-edge drag
    /// previews the new rectangle of this lane. A bottom-edge drag previews one horizontal line
    /// across the whole top-level row, because SetBottom later applies the new bottom to every
    /// lane.
    /// </summary>
    protected virtual void DrawDragShapeEdge(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPoints)
    {
        if (!dgm.MoveIsValid(3)) return;

        if (ElementExtend.IsMoveRightEdge(mov))
        {
            Rect rect = dgm.GetDiagramRectangle(GeoToolkit.GetRect(mov.NewPoints.ToArray()));
            context.DrawRectangle(BorderPattern.Pen, rect, 0);
        }
        else if (ElementExtend.IsMoveBottomEdge(mov))
        {
            VerticalSwimlane? rootSw = FirstRootSwimlane;
            if (rootSw != null)
            {
                VerticalSwimlane? rootTailSw = rootSw.Tail;
                if (rootTailSw != null)
                {
                    Point bottomLeft = dgm.GetDiagramPtByScenePt(mov.NewPoints[2]);
                    // The line is lengthened by this lane's scene distance to the first root lane
                    // on the left and to the root tail on the right. For a lane with Left 300 and
                    // a first root lane at 100, the line starts 200 units left of this lane's
                    // first screen point.
                    Point p1 = new Point(screenPoints[0].X - (Left - rootSw.Left), bottomLeft.Y);
                    Point p2= new Point(screenPoints[1].X + (rootTailSw.Right - Right), bottomLeft.Y);
                    context.DrawLine(BorderPattern.Pen, p1, p2);
                }
            }
        }
    }
    
    /// <summary>
    /// Previews a body drag as one 2-unit frame around all top-level lanes, shifted by the offset
    /// between this lane's dragged screen point and its current position, so the whole row appears
    /// to move together.
    /// </summary>
    protected virtual void DrawDraggingShape(DrawingContext context, IDiagram dgm, Point[] screenPoints)
    {
        int penWidth = BorderPattern.LineWidth;
        BorderPattern.LineWidth = 2;
        Rect rect = GetOutRectOfAllSwimlanes();
        
        // Calculate translate position
        Point sourcePos = dgm.GetDiagramPtByScenePt(GetScenePos()[0]);
        double deltaX = screenPoints[0].X - sourcePos.X;
        double deltaY = screenPoints[0].Y - sourcePos.Y;
        rect = new Rect(rect.X + deltaX, rect.Y + deltaY, rect.Width, rect.Height);
        rect = dgm.GetDiagramRectangle(rect);
        context.DrawRectangle(BorderPattern.Pen, rect, 0);
        BorderPattern.LineWidth = penWidth;
    }
    
    /// <summary>
    /// The border uses the same open outline as the shape itself, so selection drawing does not add
    /// a separate closed rectangle.
    /// </summary>
    protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        DrawShape(context, screenPs);
    }

    /// <summary>
    /// 获取所有泳道的外围坐标轴内矩形。
    /// </summary>
    /// <returns></returns>
    protected virtual Rect GetOutRectOfAllSwimlanes()
    {
        VerticalSwimlane? rootSw = FirstRootSwimlane;
        if (rootSw == null) return ExtendClass.EmptyRect;

        Rect leftRect = rootSw.GetSceneRectangle();
        VerticalSwimlane? tail = rootSw.Tail;
        if (tail == null) return ExtendClass.EmptyRect;

        Rect rightRect = tail.GetSceneRectangle();
        return new Rect(leftRect.TopLeft, new Size(rightRect.Right - leftRect.Left, leftRect.Height));
    }
    
    /// <summary>
    /// Scene points are ordered top-left, top-right, bottom-right, bottom-left. The two bottom
    /// corners are raised to Top + HeadHeight, which leaves only the header band.
    /// </summary>
    protected virtual Rect GetHeadRect()
    {
        Point[] scenePs = GetScenePos();
        scenePs[2] = new Point(scenePs[2].X, scenePs[1].Y + HeadHeight);
        scenePs[3] = new Point(scenePs[3].X, scenePs[2].Y);
        return GeoToolkit.GetRect(scenePs);
    }
    
    /// <summary>
    /// The mirror of GetHeadRect: the two top corners are lowered to the header bottom, which
    /// leaves the area below the header.
    /// </summary>
    protected virtual Rect GetBodyRect()
    {
        Point[] scenePs = GetScenePos();
        scenePs[0] = new Point(scenePs[0].X, scenePs[1].Y + HeadHeight);
        scenePs[1] = new Point(scenePs[1].X, scenePs[0].Y);
        return GeoToolkit.GetRect(scenePs);
    }
    
    /// <summary>
    /// Returns the scene rectangle for the next sublane. If there are none yet, the new lane fills
    /// the body below the header and is at least 200 wide, or wider when attached shapes reach
    /// further right. Otherwise it is placed to the right of the last sublane with the same top and
    /// height.
    /// </summary>
    protected virtual Rect GetRectangleOfNewSublane()
    {
        Rect rect = ExtendClass.EmptyRect;
        
        if (FirstSublane == null)
        {
            var width = GetAttachElement().Count > 0
                ? GetOptimalRight() - Left
                : 200;
            width = Math.Max(width, 200);
            
            //判断当前应该布置的高度是否比header高度高，大就变更到直接布置文本的位置
            double defaultHeadBottom = GetMainPartOptimalSize(OptimalSizeType.OnlyText).Height;
            // Before the first sublane is added, HeadHeight is set to the text-only optimal height
            // when HeadBottom is larger than that value. The change is applied without
            // notification, and the rectangle below then starts at the resulting HeadBottom.
            if (HeadBottom > defaultHeadBottom)
            {
                Diagram.UpdateValue(this, nameof(HeadHeight), defaultHeadBottom, autoNotification:false);
            }
            
            rect = new Rect(Left, HeadBottom, width,  Bottom - HeadBottom);
        }
        else
        {
            if (LastSublane != null)
            {
                Rect lastRect = LastSublane.GetSceneRectangle();
                // The width is at least 200 and reaches this lane's right edge if that is further
                // out. With the last sublane ending at 500, Right 800 gives 300 and Right 600
                // gives 200.
                double width = Math.Max(lastRect.Right + 200, Right) - lastRect.Right;
                rect = new Rect(lastRect.Right, lastRect.Top, width, lastRect.Height);
            }
        }

        return rect;
    }
    
    /// <summary>
    /// Forks, split lines and other lanes are ignored because they span lanes rather than sit in
    /// one. For ordinary shapes, the result is one unit past the largest bottom-right X; with none
    /// attached it is Left + MinSize.Width, which is Left + 60 by default.
    /// </summary>
    protected virtual double GetOptimalRight()
    {
        double right;
        var childAttaches = GetAttachElement().Where(elem=>elem is not VerticalSwimlane && elem is not Fork && elem is not SplitLine).ToList();
        if (childAttaches.IsNotEmpty()) right = childAttaches.Max(elem=>elem.GetScenePos()[2].X) + 1;
        else right = Left + MinSize.Width;
        return right;
    }

    /// <summary>
    /// Adopts an existing lane as the last sublane inside one undoable command. Its AttachID is
    /// set, it is linked into the chain, and it is moved to abut the previous last sublane, or to
    /// sit at the left under the header if it is the first. Null input and a lane already in the
    /// chain are ignored.
    /// </summary>
    public virtual void AddSublane(VerticalSwimlane sublane)
    {
        if (!ContainsSublane(sublane) && sublane != null)
        {
            Diagram.BeginCommandSet(); //设置命令开始

            // The previous last lane is read before AddToSublaneSeq changes the chain; afterwards
            // LastSublane would be the new lane itself.
            VerticalSwimlane? lastlane = LastSublane;
            Diagram.UpdateValue(sublane, nameof(AttachID), ID);
            AddToSublaneSeq(sublane);

            Point loc;
            if (lastlane != null)
                loc = new Point(lastlane.Right - sublane.Left, lastlane.Top - sublane.Top);
            else
                loc = new Point(Left - sublane.Left, HeadBottom - sublane.Top);

            sublane.MoveElement(loc.X, loc.Y);
            //对父泳道进行扩展
            SetBottom(Math.Max(sublane.Bottom, Bottom), true);
            // RefreshLocation repacks this lane's row and sublanes so the parent's right edge
            // reaches the new last sublane.
            RefreshLocation();
            Diagram.EndCommandSet();
        }
    }
    
    /// <summary>
    /// Compares by ID while walking the chain. The loop reads the cache field directly, which the
    /// FirstSublane check above has just filled.
    /// </summary>
    public bool ContainsSublane(VerticalSwimlane? sublane)
    {
        if (sublane == null || FirstSublane == null)
            return false;

        for (VerticalSwimlane? swimlane = m_firstSublane; swimlane != null; swimlane = swimlane.Next)
        {
            if (swimlane.ID == sublane.ID)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Inserts a new lane before or after this one and lays out the whole tree inside one undoable
    /// command. Steps: widen any CrossSwimlane host, rebind secondary-ID shapes, create and link
    /// the lane, realign headers, repack followers, shift lines to the right of the insertion
    /// point, refit the host, restore the bindings. The new lane is returned, or null if it could
    /// not be created.
    /// </summary>
    public virtual VerticalSwimlane? CreateSibling(bool after, string? typeId = null, string? id = null,
        string?
            name = null, string? text = null, string? buisinessID = null, string? attachID = null, bool expand = true)
    {
        Diagram.BeginCommandSet(); //设置命令开始
        
        if (expand)
        {
            //先扩展横向或纵向泳道的外层容器
            ExpandContainWhenCreateSibling();
        }
        
        //如果父泳道是寄宿容器Cross的顶层泳道，则将内部同心为它id的元素改为它的兄弟泳道。
        List<IShape>? idSecIsSwShapes = null;
        // Shapes whose secondary attach ID points at lanes of this orientation in the host have
        // their IDs exchanged for the layout passes, and they are exchanged again once layout is
        // done.
        if (RootParentLane.Parent is CrossSwimlane cross)
        {
            idSecIsSwShapes = GetSecIDIsSwShapes(cross);
            if (idSecIsSwShapes.Count > 0)
            {
                Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, true);
            }
        }

        VerticalSwimlane? lane = DoCreateSibling(after, typeId, id, name, text, buisinessID, attachID);
        if (lane == null) return null;

        UpdateHeadHeight();

        //如果使用了动态横向泳道的高度，则无需重新调整泳道的位置
        if (Diagram.GetValue("DynFormHorSwHeight") == null)
            lane.RelocateSubsequentSwimlanes();

        // For an insert after, the reference X is this lane's right edge; for an insert before, it
        // is the new lane's left. Line points right of that X move right by the new lane's width,
        // so lines on the lanes that were pushed along keep their shape.
        ReviseLine(after ? this : lane, new Point(lane.Size.Width, 0), after ? GetScenePos()[1].X : lane.GetScenePos()[0].X);
        
        //最后扩展横向或纵向泳道到原来的位置
        ExpandContainAndSwimlane(false);
        
        //然后将最初被变更了寄宿id为the id守护关系图形，再次还原。
        if (idSecIsSwShapes.IsNotEmpty())
        {
            Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, true);
        }

        Diagram.EndCommandSet(); //设置命令结束
        Diagram.ExpandDiagram();
        return lane;
    }

    /// <summary>
    /// The new sibling is 200 wide, with this lane's top and height and the same AttachID. An
    /// insert before places it at this lane's Left, and the later repack pushes this lane and its
    /// followers right. When the sibling becomes the head of a sublane chain, the parent's
    /// FirstSublaneId is moved to it.
    /// </summary>
    protected virtual VerticalSwimlane? DoCreateSibling(bool after, string? typeId, string? id, string? name, string? text, string? businessID, string? attachID)
    {
        Rect sceneRect = after
            ? new Rect(Right, Top, 200, Size.Height)
            : new Rect(Left, Top, 200, Size.Height);

        VerticalSwimlane? sibling = CreateSwimlane(sceneRect, AttachID, typeId, id, name, text, businessID);
        if (sibling == null)
            return null;

        Point[] points = GeoToolkit.GetPoints(sceneRect);
        // The border points are written through the diagram so the exact rectangle is recorded;
        // creation alone only sets a center and size.
        Diagram.UpdateBorderPoints(sibling, points);

        if (after)
            InsertNext(sibling);
        else
            InsertPrev(sibling);

        if (!sibling.HasPrev && sibling.ParentLane != null)
        {
            Diagram.UpdateValue(sibling.ParentLane, nameof(FirstSublaneId), sibling.ID);
        }

        return sibling;
    }
    
    /// <summary>
    /// Splits a leaf lane into two sublanes. The first takes over every shape attached to this lane
    /// and the second is placed to its right. If sublanes already exist, nothing is created and the
    /// last sublane is returned.
    /// </summary>
    public virtual VerticalSwimlane? CreateSublane(string? typeId = null)
    {
        if (FirstSublane != null)
            return LastSublane;

        Diagram.BeginCommandSet(); //设置命令开始
        
        //如果父泳道是寄宿容器Cross的顶层泳道，则将内部同心为它id的元素改为它的兄弟泳道。
        List<IShape>? idSecIsSwShapes = null;
        if (RootParentLane.Parent is CrossSwimlane cross)
        {
            idSecIsSwShapes = GetSecIDIsSwShapes(cross);
            if (idSecIsSwShapes.Count > 0)
            {
                Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, true);
            }
        }

        // Right is read before creation so the growth in width can be passed to ReviseLine
        // afterwards.
        double oldRight = Right;
        VerticalSwimlane? firstSublane = DoCreateSublane(typeId, true);
        if (firstSublane == null)
        {
            // Early exits still close the command set that was opened above.
            Diagram.EndCommandSet();
            return null;
        }

        MoveAttachedShapeToSublane(firstSublane);

        VerticalSwimlane? lastSublane = DoCreateSublane(typeId);
        if (lastSublane == null)
        {
            Diagram.EndCommandSet();
            return null;
        }

        UpdateHeadHeight();

        lastSublane.RelocateSubsequentSwimlanes();

        double newRight = Right;
        // Lines move down by the first sublane's header height and, right of the first sublane's
        // right edge, sideways by the growth in width.
        ReviseLine(firstSublane, new Point(newRight - oldRight, firstSublane.HeadHeight), firstSublane.Right);
        
        //最后扩展横向或纵向泳道到原来的位置
        ExpandContainAndSwimlane(true);
        
        //然后将最初被变更了寄宿id为the id守护关系图形，再次还原。
        if (idSecIsSwShapes.IsNotEmpty())
        {
            Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, true);
        }
        
        Diagram.EndCommandSet();  //设置命令结束
        Diagram.ExpandDiagram();
        return firstSublane;
    }
    
    /// <summary>
    /// Creates one sublane through CreateSwimlane and appends it to the chain. When firstSublane is
    /// true, the parent's FirstSublaneId is set to the new GUID before the shape exists.
    /// </summary>
    protected virtual VerticalSwimlane? DoCreateSublane(string? typeId, bool firstSublane = false)
    {
        // The rectangle is computed before FirstSublaneId is set; afterwards
        // GetRectangleOfNewSublane would no longer take its first-sublane branch.
        Rect rect = GetRectangleOfNewSublane();
        string newId = Guid.NewGuid().ToString();

        if (firstSublane)
        {
            Diagram.UpdateValue(this, nameof(FirstSublaneId), newId);
        }

        VerticalSwimlane? sublane = CreateSwimlane(rect, ID, typeId, newId, null, null, null, new Dictionary<string, object>());
        if (sublane != null)
        {
            Point[] points = GeoToolkit.GetPoints(rect);
            Diagram.UpdateBorderPoints(sublane, points);
            AddToSublaneSeq(sublane);
        }
        
        return sublane;
    }
    
    /// <summary>
    /// Creates a lane through the diagram's shape factory at the rectangle's center and size. An
    /// empty typeId falls back to this lane's TypeID, an empty id to a new GUID and empty text to a
    /// fixed default label. Returns the first created element as a lane, or null if nothing
    /// suitable was created.
    /// </summary>
    protected virtual VerticalSwimlane? CreateSwimlane(Rect sceneRect, string attachId, string? typeId, string? id, string? name, string? text, string? businessID, Dictionary<string, object>? dics = null)
    {
        typeId = !string.IsNullOrEmpty(typeId) ? typeId : TypeID;
        id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        string shapeText = string.IsNullOrEmpty(text) ? "泳道" : text;

        if (dics==null) dics = new Dictionary<string, object>();
        
        ShapeCreatingParam param = new(id, name, shapeText, typeId!, sceneRect.Center)
        {
            AttachID = attachId, BusinessID = businessID, Size = sceneRect.Size, InitProperty = dics
        };

        var list = Diagram.CreateShapeElement(param);
        if (list.IsNotEmpty()) return list[0] as VerticalSwimlane;

        return null;
    }
    
    /// <summary>
    /// 移动附着当前泳道的元素到泳道的子泳道中。
    /// </summary>
    protected virtual void MoveAttachedShapeToSublane(VerticalSwimlane sublane)
    {
        var shapes = GetAttachElement().Where(s => s != sublane);
        foreach (IShape shape in shapes)
        {
            Point[] scenePs = shape.GetScenePos();
            shape.SetAttachID(sublane.ID, scenePs, true);
        }
    }
    
    /// <summary>
    /// Sets every leaf lane's header bottom to the global header bottom through DoUpdateHeadHeight,
    /// which also moves each leaf's directly attached shapes by that leaf's own change.
    /// </summary>
    protected virtual void UpdateHeadHeight1()
    {
        double globalHeadBottom = GetGlobalHeadBottom();
        List<VerticalSwimlane> leaves = GetAllLeaves();
        if (leaves.IsNotEmpty())
        {
            foreach (VerticalSwimlane leaf in leaves)
                leaf.DoUpdateHeadHeight(globalHeadBottom);
        }
    }
    /// <summary>
    /// Aligns the header bottoms of all leaf lanes to the global header bottom. Each leaf whose
    /// HeadBottom differs gets a new HeadHeight. Then the shapes attached to every leaf move down
    /// by the largest downward change, so content stays clear of the tallest header.
    /// </summary>
    protected virtual void UpdateHeadHeight()
    {
        double globalHeadBottom = GetGlobalHeadBottom();
        List<VerticalSwimlane> leaves = GetAllLeaves();
        
        if (leaves.IsNotEmpty())
        {
            double maxMove = 0;
            foreach (VerticalSwimlane leaf in leaves)
            {
                // Example: global bottom 150 with leaves at 124 and 150. The first leaf's header
                // grows by 26, maxMove becomes 26, and the shapes on both leaves move down 26. A
                // leaf whose header only shrinks changes height but does not raise maxMove,
                // because maxMove starts at 0.
                double delta= globalHeadBottom - leaf.HeadBottom;
                if (delta!=0)
                {
                    maxMove = Math.Max(maxMove, delta);
                    leaf.SetHeaderHeightCmd(globalHeadBottom - leaf.Top);
                }
            }

            if (maxMove!=0)
            {
                List<IShape> atts = new List<IShape>();
                foreach (VerticalSwimlane leaf in leaves)
                {
                    atts.AddRange(leaf.GetAttachAllElement());
                }
                RelocateAttachedElements(atts, maxMove);
            }
        }
    }

    /// <summary>
    /// First every lane's header is reset to its text-only optimal height, which moves sublanes
    /// with it. The result is the largest of this lane's default header bottom and every leaf's
    /// HeadBottom. Leaves without scene points are skipped.
    /// </summary>
    protected virtual double GetGlobalHeadBottom()
    {
        RestoreOptimalHeadHeight();
        double bottom = GetDefaultHeadBottom();
        
        List<VerticalSwimlane> leaves = GetAllLeaves();
        if (leaves.IsNotEmpty())
        {
            foreach (VerticalSwimlane leaf in leaves)
            {
                if (leaf.GetScenePos().Length==0) continue;

                bottom = Math.Max(leaf.HeadBottom, bottom);
            }
        }
        
        return bottom;
    }

    /// <summary>
    /// Breadth-first walk over the whole tree from the first root lane, applying each lane's
    /// optimal header height.
    /// </summary>
    protected virtual void RestoreOptimalHeadHeight()
    {
        Queue<VerticalSwimlane> queue = new();
        queue.Enqueue(FirstRootSwimlane);
        while (queue.Count > 0)
        {
            VerticalSwimlane current = queue.Dequeue();

            // Only top-level lanes follow Next. Sublanes are queued all at once through Sublanes,
            // so following Next from them would visit the same lanes again.
            if (!current.IsSublane && current.HasNext)
                queue.Enqueue(current.Next);
            
            current.DoRestoreOptimalHeadHeight();
            
            if (current.Sublanes.Length != 0) queue.Enqueue(current.Sublanes);
        }
    }

    /// <summary>
    /// The optimal header height is the height of the text alone; SetHeadHeight then moves the
    /// sublanes to match.
    /// </summary>
    protected virtual void DoRestoreOptimalHeadHeight()
    {
        double defaultHeadBottom = GetMainPartOptimalSize(OptimalSizeType.OnlyText).Height;
        SetHeadHeight(defaultHeadBottom);
    }
    
    /// <summary>
    /// Changes the header through an undoable update and moves every direct sublane down by the
    /// change, so sublanes stay just under the header. For example, 24 to 40 moves them down by 16.
    /// </summary>
    protected virtual void SetHeadHeight(double headHeight)
    {
        if (HeadHeight != headHeight)
        {
            double lastHeaderHeight = HeadHeight;
            SetHeaderHeightCmd(headHeight);
            double deltaHeaderHeight = HeadHeight - lastHeaderHeight;

            foreach (var sublane in Sublanes)
            {
                sublane.MoveElement(0, deltaHeaderHeight);
            }
        }
    }

    //得到的泳道是从上往下，从左到右的顺序，即按照开始搜索时的顺序
    protected virtual List<VerticalSwimlane> GetAllLeaves()
    {
        List<VerticalSwimlane> ret = new();
        Queue<VerticalSwimlane> queue = new();
        if (FirstRootSwimlane != null) queue.Enqueue(FirstRootSwimlane);
        
        while (queue.Count > 0)
        {
            VerticalSwimlane current = queue.Dequeue();

            if (current.ParentLane==null && current.Next != null) 
                queue.Enqueue(current.Next);
            
            if (current.FirstSublane != null) 
                queue.Enqueue(current.Sublanes);
            else ret.Add(current);
        }

        if (ret.Count > 0) return ret.ToList();
        
        return new List<VerticalSwimlane>();
    }

    /// <summary>
    /// Where this lane's header would end if its height were only the text-only optimal height.
    /// </summary>
    protected virtual double GetDefaultHeadBottom()
    {
        return Top + GetMainPartOptimalSize(OptimalSizeType.OnlyText).Height;
    }
    
    /// <summary>
    /// Propagates a width change outward. For each queued lane: stretch its right edge to its last
    /// sublane's right, shift every following sibling to abut its predecessor, then queue the
    /// parent of that chain. For example, a sublane widened by 50 pushes its later siblings 50
    /// right, and then its parent's right edge and the parent's followers move by the same 50.
    /// </summary>
    internal virtual void RelocateSubsequentSwimlanes() //internal修饰只允许当前程序集使用。
    {
        //确保当前泳道的后续泳道和后续泳道中的子泳道都存在。
        Queue<VerticalSwimlane> queue = new();
        queue.Enqueue(this);
        while (queue.Count > 0)
        {
            VerticalSwimlane current = queue.Dequeue();
            
            if (current.LastSublane != null)
                current.SetBorderLocation(2, current.LastSublane.Right);
            
            //往后追溯（遍历上层泳道和当前泳道的所有后续泳道）
            while (current != null && current.Next != null)
            {
                current = current.Next;
                if (current != null && current.Prev != null)
                    current.MoveElement(current.Prev.Right - current.Left, 0);
            }
            // After the inner loop, current is the chain's tail, and the tail has the same parent
            // as every lane in that chain.
            if (current != null && current.ParentLane != null) 
                queue.Enqueue(current.ParentLane); //先处理后续泳道再处理父泳道，保证适应泳道宽度的计算正确
        }
    }
    
    /// <summary>
    /// Links a lane as the new last sublane. With no chain yet, it only records the lane as the
    /// first sublane.
    /// </summary>
    protected void AddToSublaneSeq(VerticalSwimlane? sublane)
    {
        if (FirstSublane == null)
        {
            Diagram.UpdateValue(this, nameof(FirstSublaneId), sublane?.ID);
        }
        else
        {
            LastSublane?.InsertNext(sublane);
        }
    }
    
    /// <summary>
    /// Decides what this lane reports under the pointer. Resize edges come first. While elements
    /// are being created or moved, a lane with sublanes never answers, so drops reach the leaf
    /// lanes. Otherwise, a mouse-down on such a lane is also passed through, and a plain click
    /// returns a Head or Body hit. That tag later decides whether the drag reorders or moves the
    /// row.
    /// </summary>
    public override HitTest? OnHitTest(IDiagram diagram, Point scenePoint, MouseState mouseState)
    {
        int edgeIndex = GetShapeEdgeIndex(scenePoint);
        if (edgeIndex != -1)
            return CreateBorderHistTest(edgeIndex, scenePoint);

        IElement[] movedEles = Diagram.GetCreatingOrMovingElement();
        if (movedEles.Length > 0 && !diagram.IsDraggingToElement)
        {
            // A lane with sublanes stays transparent to drops so that the leaf under the pointer
            // receives the dropped element.
            if (FirstSublane != null) return null;

            //这里要对外层容器泳道的子泳道进行命中测试，因为CrossSwimlane的控件没有显示Size。
            if (GetBodyRect().Contains(scenePoint))
                return base.OnHitTest(diagram, scenePoint, mouseState);

            // A single moving element that is not this lane gets the base hit test even outside
            // the body.
            if (movedEles.Length == 1 && (movedEles[0] != diagram.GetElement(ID)))
            {
                return base.OnHitTest(diagram, scenePoint, mouseState);
            }
        }
        else
        {
            if (mouseState == MouseState.Down && FirstSublane != null) return null;
            
            if (GetSceneRectangle().Contains(scenePoint) && AllowSelectedCurrSw(scenePoint))
            {
                if (GetHeadRect().Contains(scenePoint))
                    return new HitTest(scenePoint, this, HitTestCode.Body, "Head");

                return new HitTest(scenePoint, this, HitTestCode.Body, "Body");
            }
        }

        return null;
    }

    /// <summary>
    /// When another lane is selected and the point lies on that lane's resize edge, this lane
    /// declines the hit so the edge drag goes to the selected lane.
    /// </summary>
    private bool AllowSelectedCurrSw(Point scenePoint)
    {
        if (Diagram.Selection is VerticalSwimlane selSw && selSw != this)
        {
            return (selSw.GetShapeEdgeIndex(scenePoint) == -1);
        }
        return true;
    }
    
    /// <summary>
    /// Only a selected lane exposes resize edges: 2 for the right edge, 3 for the bottom edge,
    /// within 0.5 scene units. The right edge is tested first, so the bottom-right corner resizes
    /// the width. Any other point gives -1.
    /// </summary>
    protected int GetShapeEdgeIndex(Point point)
    {
        Point[] scenePs = GetScenePos();
        if (Selected)
        {
            if (GeoToolkit.PtInLine(point, scenePs[1], scenePs[2], 0.5f))//右上-右下
            {
                return 2;
            }
            if (GeoToolkit.PtInLine(point, scenePs[2], scenePs[3], 0.5f))//右下-左下
            {
                return 3;
            }
        }

        return -1;
    }
    
    /// <summary>
    /// Builds an edge hit that moves both end points of the chosen edge: corners 1 and 2 with a
    /// west-east cursor for the right edge, and corners 2 and 3 with a north-south cursor for the
    /// bottom edge.
    /// </summary>
    protected virtual HitTest? CreateBorderHistTest(int edgeIndex, Point point)
    {
        Point[] scenePs = GetScenePos();
        if (edgeIndex == 2)
        {
            MovedPoint p1 = new MovedPoint(1, scenePs[1]);
            MovedPoint p2 = new MovedPoint(2, scenePs[2]);
            return new HitTest(point, this, HitTestCode.BorderPointOrEdgeOrSelectOutter,
                new MovedPoint[] { p1, p2 }, Cursors.SizeWestEast, Cursors.SizeWestEast);
        }
        else if (edgeIndex == 3)
        {
            MovedPoint p1 = new MovedPoint(2, scenePs[2]);
            MovedPoint p2 = new MovedPoint(3, scenePs[3]);
            return new HitTest(point, this, HitTestCode.BorderPointOrEdgeOrSelectOutter, new MovedPoint[] { p1, p2 },
                Cursors.SizeNorthSouth, Cursors.SizeNorthSouth);
        }

        return null;
    }
    
    /// <summary>
    /// Constrains drag offsets. A Body drag is clamped so the whole group stays at non-negative
    /// coordinates. A Head drag stays within the sibling chain. Edge drags respect content and host
    /// limits. Any other kind of movement is replaced by ExtendClass.EmptyPoint.
    /// </summary>
    public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movedElem, Point deltaPoint)
    {
        if (ElementExtend.IsMoveShape(movedElem))
        {
            if (movedElem.HitTest != null && movedElem.HitTest.Tag != null)
            {
                if (movedElem.HitTest.Tag.ToString()=="Body")
                {
                    deltaPoint = GetDeltaPtWhenMoveBody(deltaPoint);
                }
                else if (movedElem.HitTest.Tag.ToString()=="Head")
                {
                    deltaPoint = GetDeltaPtWhenMoveHead(movedElem, deltaPoint);
                }
            }
        }
        else if (ElementExtend.IsMoveShapeEdge(movedElem))
            deltaPoint = UpdateBorderMovement(movedElem, deltaPoint);
        else
            deltaPoint = ExtendClass.EmptyPoint;

        return deltaPoint;
    }
    
    /// <summary>
    /// Takes the union rectangle of this lane and every other lane in the tree, and clamps the
    /// offset so the union's left and top do not go below 0. With the union at X 30, a delta of -50
    /// becomes -30.
    /// </summary>
    protected Point GetDeltaPtWhenMoveBody(Point deltaPoint)
    {
        IShape source = this;
            
        IShape[] associates = GetAssociateShapes();

        var shapes = new List<IShape>(1 + associates.Length) { source };
        shapes.AddRange(associates);
        
        IElement[] objArray = shapes.ToArray();
        Rect rectangle = ElementExtend.GetRectangle(objArray);
        
        if (rectangle.X + deltaPoint.X < 0) deltaPoint = deltaPoint.WithX(-rectangle.X);
        if (rectangle.Y + deltaPoint.Y < 0) deltaPoint = deltaPoint.WithY(-rectangle.Y);
        return deltaPoint;
    }
    
    /// <summary>
    /// For a single-lane chain, a Head drag behaves like a Body drag. Otherwise vertical movement
    /// is removed, and horizontal movement is clamped so the dragged left stays at or right of the
    /// chain head's Left and the dragged right at or left of the tail's Right.
    /// </summary>
    protected virtual Point GetDeltaPtWhenMoveHead(MovedElement movedElem, Point deltaPoint)
    {
        VerticalSwimlane? start = Head;
        VerticalSwimlane? end = Tail;
        if (start == null || end == null) return deltaPoint;

        if (start == end)
        {
            return GetDeltaPtWhenMoveBody(deltaPoint);
        }
        else
        {
            double deltaX = deltaPoint.X;
            if (movedElem.OrignalPoints[0].X + deltaPoint.X < start.Left)
                deltaX = start.Left - movedElem.OrignalPoints[0].X;
            else if (movedElem.OrignalPoints[1].X + deltaPoint.X > end.Right)
                deltaX = end.Right - movedElem.OrignalPoints[1].X;

            return new Point(deltaX, 0);
        }
    }
    /// <summary>
    /// Every lane in the tree except this one, top-level lanes followed by their descendants, so
    /// the base drag logic moves them together.
    /// </summary>
    public override IShape[] GetAssociateShapes()
    {
        List<VerticalSwimlane> list = GetAllSwimlanes();
        list.Remove(this);
        List<VerticalSwimlane> lsh = list;
        int index = 0;
        IShape[] objArray = new IShape[lsh.Count];
        foreach (VerticalSwimlane sh in lsh)
        {
            objArray[index] = sh;
            index++;
        }
        return objArray;
    }
    
    /// <summary>
    /// A right edge may not move left of GetOptimalRight, and a bottom edge may not move above the
    /// deepest content of any lane. Lanes hosted by a CrossSwimlane are then also clamped against
    /// their attached and secondary-attached shapes.
    /// </summary>
    protected virtual Point UpdateBorderMovement(MovedElement movedElem, Point deltaPoint)
    {
        int edgeIndex = movedElem.GetEdgtIndex();
        if (edgeIndex == 2)
        {
            double maxRight = GetOptimalRight();
            // Example: optimal right 350, original right 400, requested delta -80. The new right
            // would be 320, so the delta becomes -50 and the edge stops at 350.
            if (movedElem.OrignalPoints[1].X + deltaPoint.X < maxRight) 
                deltaPoint = deltaPoint.WithX(maxRight - movedElem.OrignalPoints[1].X);
        }
        else if (edgeIndex == 3)
        {
            double maxBottom = GetGlobalOptimalBottom();
            if (movedElem.OrignalPoints[2].Y + deltaPoint.Y < maxBottom) 
                deltaPoint = deltaPoint.WithY(maxBottom - movedElem.OrignalPoints[2].Y);
        }

        if (RootParentLane.Parent is CrossSwimlane)//受限于寄宿容器CrossSwimlane
        {
            deltaPoint = GetMoveDeltaPoint(movedElem, deltaPoint, edgeIndex);
        }

        return deltaPoint;
    }
    
    /// <summary>
    /// Walks every chain in the tree, starting from the first root lane, and returns the largest
    /// optimal bottom. It starts from the first root lane's Top and returns 0 when there is no root
    /// lane.
    /// </summary>
    protected virtual double GetGlobalOptimalBottom()
    {
        VerticalSwimlane? rootFirst = FirstRootSwimlane;
        if (rootFirst == null) return 0;

        double maxTop = rootFirst.Top;
        Queue<VerticalSwimlane> queue = new();
        queue.Enqueue(rootFirst);
        while (queue.Count != 0)
        {
            for (VerticalSwimlane? lane = queue.Dequeue(); lane != null; lane = lane.Next)
            {
                double bottom = lane.GetOptimalBottom();
                if (bottom > maxTop) maxTop = bottom;
                if (lane.FirstSublane != null) queue.Enqueue(lane.FirstSublane);
            }
        }
        return maxTop;
    }
    
    //重写子类
    protected virtual double GetOptimalBottom()
    {
        double bottom;
        var childAttaches = GetAttachElement().Where(s => s is not VerticalSwimlane).ToList();
        
        if (childAttaches.Count > 0) bottom = childAttaches.Max(s => s.GetScenePos()[2].Y) + 1;
        else bottom = Top + MinSize.Height;
        
        return bottom;
    }
    
    /// <summary>
    /// Accepts a Head drag only when it ends over a sibling other than itself, and not over the
    /// half of an adjacent lane that would put this lane back where it is. An accepted Head drag
    /// snapshots line points for the reorder. Any move is rejected while more than one lane is
    /// selected.
    /// </summary>
    public override bool MoveCompleteIsValid(MovedElement movElem)
    {
        if (ElementExtend.IsMoveShape(movElem) && movElem.HitTest != null && movElem.HitTest.Tag != null
                                               && movElem.HitTest.Tag.ToString() == "Head")
        {
            Point scenePt = Diagram.GetScenePtByDiagramPt(Diagram.DgmMousePostion);
            List<IShape> shapes = Diagram.GetShapeElems(scenePt);
            shapes.Remove(this);
            if (shapes.Count==0)
                return false;
            
            if (shapes[0] is not VerticalSwimlane visitedSw)
                return false;

            if (!Siblings.Contains(visitedSw))
                return false;

            Point[] scenePs = visitedSw.GetScenePos();
            //两个泳道头标之间移动不允许（拖动边框则行）
            if ((scenePt.X >= scenePs[0].X && scenePt.X <= (scenePs[0].X + scenePs[1].X) / 2 && visitedSw.Prev == this)
                || (scenePt.X > (scenePs[0].X + scenePs[1].X) / 2 && scenePt.X <= scenePs[1].X && visitedSw.Next == this))
            {
                return false;
            }

            // The snapshot is taken before the lanes move so that ReviseSwLine can re-place
            // lane-bound line points relative to the lanes' new left-top corners.
            RecordSwLines();
        }

        if (Diagram.Selections.Where(s => s is VerticalSwimlane).Count() > 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates one SwLine record per line in the diagram, built from that line and the current leaf
    /// lanes.
    /// </summary>
    protected void RecordSwLines()
    {
        m_swLines.Clear();
        List<ILine> lines = Diagram.GetAllElement<ILine>();
        List<VerticalSwimlane> leaves = GetAllLeaves();
        foreach (ILine line in lines)
        {
            m_swLines.Add(new SwLine(line, leaves));
        }
    }
    
    /// <summary>
    /// Applies a finished drag. With several lanes selected, a whole-shape move is left as it is.
    /// An edge drag relays out the lanes, refits any host and expands the diagram. A Body drag
    /// moves the whole group, and a Head drag reorders the lanes.
    /// </summary>
    public override void MoveComplete(MovedElement movElem)
    {
        //ctrl选中了多个元素的时候不做移动的校正,只有一个恢复原样
        if (Diagram.Selections.Where(s => s is VerticalSwimlane).Count() > 1 && ElementExtend.IsMoveShape(movElem)) 
        {
        }
        else if (ElementExtend.IsMoveShapeEdge(movElem))
        {
            MoveShapeEdge(movElem);
            ExpandCrossSwimlane(movElem);
            Diagram.ExpandDiagram();
        }
        else if (ElementExtend.IsMoveShape(movElem))
        {
            if (movElem.HitTest != null && movElem.HitTest.Tag != null)
            {
                if (movElem.HitTest.Tag.ToString()=="Body")
                {
                    MoveAllSwimlanes(movElem);
                }
                else if (movElem.HitTest.Tag.ToString()=="Head")
                {
                    ExchangeSwimlane(movElem);
                }
            }
        }
    }
    
    /// <summary>
    /// A right-edge drag repacks the following lanes and shifts line points right of the new right
    /// edge by the drag offset. A bottom-edge drag passes the dragged bottom to SetBottom with
    /// isMoveEdge true, so every lane in the tree takes that bottom.
    /// </summary>
    protected virtual void MoveShapeEdge(MovedElement movedElem)
    {
        int edgeIndex = movedElem.GetEdgtIndex();
        if (edgeIndex == 2)
        {
            //移动结束后，需要重新计算与其关联的下层泳道的位置
            RelocateSubsequentSwimlanes();

            // The offset is taken from the first moved point's index, so the same offset is used
            // for both dragged corners of the edge.
            int dragIndex = movedElem.MovedPoints[0].Index;
            Point deltaPoint = movedElem.NewPoints[dragIndex] - movedElem.OrignalPoints[dragIndex];
            ReviseLine(this, deltaPoint, Right);
        }
        else
        {
            double lastBottom = Bottom;
            SetBottom(lastBottom, true);
        }
    }
    
    /// <summary>
    /// Moves the whole group by the offset of the first dragged point, re-anchors every line in the
    /// diagram, and resets text layout for the lanes to remove small errors that build up from
    /// repeated moves.
    /// </summary>
    protected virtual void MoveAllSwimlanes(MovedElement movedElem)
    {
        double deltaX = movedElem.NewPoints[0].X - movedElem.OrignalPoints[0].X;
        double deltaY = movedElem.NewPoints[0].Y - movedElem.OrignalPoints[0].Y;
        Point deltaPoint = new Point(deltaX, deltaY);

        if (movedElem.Element is VerticalSwimlane sw)
        {
            MoveAllowSwimlane(deltaPoint);

            //在顶层泳道下层的宿主容器上的修改开头和结尾坐标不能移动,以adjustValue，也即以moveElement的delta移动
            if (Parent != null) this.MoveElement(-deltaPoint.X, -deltaPoint.Y);
        }
        
        foreach (ILine line in Diagram.GetAllElement<ILine>())
        {
            // Clearing the cached end points before RevisePoint makes each end be computed again
            // from the shapes' new positions.
            line.Start.SetPoint(ExtendClass.EmptyPoint);
            line.End.SetPoint(ExtendClass.EmptyPoint);
                            
            line.RevisePoint(line.Start);
            line.RevisePoint(line.End);
        }

        if (this is HorizontalSwimlane)
        {
            //修改MoveElement(float dx, float dy)的偏差累积问题
            foreach (VerticalSwimlane swimlane in GetAllSwimlanes())
            {
                swimlane.ResetAllTextMetasBorderPoints(Diagram);
            }
        }
        
        //顶层泳道中的元素重新调用ResetAllTextMetasBorderPoints是为了修改MoveElement(float dx, float dy)的偏差累积问题
        CrossSwimlane? cross = RootParentLane.Parent as CrossSwimlane;
        if (cross != null)
        {
            foreach (VerticalSwimlane swimlane in GetAllSwimlane(cross))
            {
                swimlane.ResetAllTextMetasBorderPoints(Diagram);
            }
        }
    }
    
    /// <summary>
    /// 允许移动整个泳道。
    /// </summary>
    /// <param name="deltaPoint"></param>
    protected virtual void MoveAllowSwimlane(Point deltaPoint)
    {
        VerticalSwimlane? current = FirstRootSwimlane;
        
        if (string.IsNullOrEmpty(current.AttachID))
        {
            while (current != null)
            {
                if (current != this)
                    current.MoveElement(deltaPoint.X, deltaPoint.Y);
                if (current.Next != null)
                {
                    current = current.Next;
                }
                else
                {
                    break;
                }
            }
        }
        else
        {
            current.Parent.MoveElement(deltaPoint);
        }
    }
    
    /// <summary>
    /// Reorders by dropping this lane onto a sibling under the mouse: the left half inserts it
    /// before that sibling and the right half after it. Secondary-ID bindings in a CrossSwimlane
    /// host are exchanged around the reorder, with false on the first call and true on the
    /// restoring call.
    /// </summary>
    protected virtual void ExchangeSwimlane(MovedElement movElem)
    {
        if (movElem.HitTest == null) return;

        //如果当前泳道是顶级泳道并拥有寄宿容器（即横向泳道），则将暂时接管当前泳道的寄宿关系。
        List<IShape>? idSecIsSwShapes = null;
        if (RootParentLane.Parent is CrossSwimlane cross)
        {
            idSecIsSwShapes = GetSecIDIsSwShapes(cross);
            if (idSecIsSwShapes.Count > 0)
            {
                Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, false);
            }
        }

        Point scenePt = Diagram.GetScenePtByDiagramPt(Diagram.DgmMousePostion);
        var shapes = Diagram.GetShapeElems(scenePt);
        shapes.Remove(this);
        if (shapes.Count > 0 && shapes[0] is VerticalSwimlane sw)
        {
            Point[] scenePs = sw.GetScenePos();
            if (scenePt.X >= scenePs[0].X && scenePt.X <= (scenePs[0].X + scenePs[1].X) / 2)
            {
                InsertSwToLeft(movElem, sw);
            }
            else if (scenePt.X > (scenePs[0].X + scenePs[1].X) / 2 && scenePt.X <= scenePs[1].X)
            {
                InsertSwToRight(movElem, sw);
            }
        }

        if (idSecIsSwShapes.IsNotEmpty())
        {
            Diagram.ExchangeAttachIDAndSecID(idSecIsSwShapes, true);
        }
    }
    
    /// <summary>
    /// Does nothing when this lane is already directly before the target. Otherwise it unlinks
    /// itself, links in before the target, updates the parent's first-sublane ID when the check
    /// below allows it, and repacks the siblings.
    /// </summary>
    protected void InsertSwToLeft(MovedElement movElem, VerticalSwimlane targetSw)
    {
        if (targetSw.Prev != this)
        {
            BreakLink();
            targetSw.InsertPrev(this);
            
            //如果泳道存在父泳道，则更新父泳道中的firstLaneID.
            if (ParentLane != null && Head != FirstSublane)
                Diagram.UpdateValue(ParentLane, nameof(FirstSublaneId), Head.ID);

            ResetSiblingBorderPoints(movElem);
        }
    }
    /// <summary>
    /// The mirror of InsertSwToLeft: skipped when already directly after the target, and otherwise
    /// inserted after it.
    /// </summary>
    protected void InsertSwToRight(MovedElement movElem, VerticalSwimlane targetSw)
    {
        if (targetSw.Next != this)
        {
            BreakLink();
            targetSw.InsertNext(this);

            //如果泳道存在父泳道，则更新父泳道中的firstLaneID.
            if (ParentLane != null && Head != FirstSublane)
                Diagram.UpdateValue(ParentLane, nameof(FirstSublaneId), Head.ID);

            ResetSiblingBorderPoints(movElem);
        }
    }
    
    /// <summary>
    /// Repacks the chain from a start X, placing each lane at the running X and adding its own
    /// width. For top-level lanes, the start is the left of all siblings together with the dragged
    /// lane's original points, so the row does not drift. For sublanes, it is the parent's Left.
    /// Example: widths 100, 150, 200 from 50 give lefts 50, 150, 300.
    /// </summary>
    protected virtual void ResetSiblingBorderPoints(MovedElement movElem)
    {
        double startX = 0;
        VerticalSwimlane? lane = null;
        if (ParentLane == null)
        {
            var points = new List<Point>();
            points.AddRange(CommonFun.GetPoints(Siblings.ToArray()));
            points.AddRange(movElem.OrignalPoints);
            Rect rect = GeoToolkit.GetRect(points.ToArray());
            
            startX = rect.Left;
            lane = Head;
        }
        else
        {
            startX = ParentLane.Left;
            lane = ParentLane.FirstSublane;
        }

        while (lane != null)
        {
            Point[] scenePs = lane.GetScenePos();
            lane.MoveElement(startX - scenePs[0].X, 0);
            startX += scenePs[1].X - scenePs[0].X;

            lane = lane.Next;
        }
        
        //重置泳道上连接线端点位置
        ReviseSwLine();
        
        //重置泳道上端点无落点的连接线的端点位置
        ReviseEndPoint();
    }
    
    /// <summary>
    /// Replays the line snapshot. A point that was recorded relative to a lane becomes that lane's
    /// new LeftTop plus the recorded offset; other points keep their absolute position. Each line
    /// with points is written back through the diagram.
    /// </summary>
    protected void ReviseSwLine()
    {
        foreach (SwLine swline in m_swLines)
        {
            List<Point> list = new();
            foreach (SWPoint line in swline.SWPoints)
            {
                if (line.Sw != null)
                    list.Add(line.Sw.LeftTop + line.DeltaPt);
                else
                    list.Add(line.Point);
            }
            
            if (list.Count > 0)
            {
                Diagram.UpdateBorderPoints(swline.Line, list.ToArray());
            }
        }
    }
    
    /// <summary>
    /// 重新校准落点在泳道上的连线
    /// </summary>
    protected void ReviseEndPoint()
    {
        var shapes = GetAttachAllElement().Where(s=>s is not VerticalSwimlane).ToArray();
        foreach (var shape in shapes)
        {
            foreach (var line in shape.GetLines())
            {
                //泳道元素的连接线上没有关键点，并且是个连接族群线，则校准其端点的命名（只发生在带泳道的时序图）
                if (line.LineType==LineType.StraightLineGroup && line.GetKeyPoints().Length == 0)
                {
                    Point[] ps = line.GetScenePos();
                    if (ps.Length == 2)
                    {
                        ReviseLineEndPointWhenNotPoints(line, ps);
                    }
                }
                //增加有落点连接线的重新计算边号和百分比（改变showKeyPoints、startPoint.Z变更后，必须调该计算，强势泳道的连接线画成唯一时）
                else
                {
                    line.Start.ReCalcuBorderNoAndPercent(line);
                    line.End.ReCalcuBorderNoAndPercent(line);
                }
            }
        }
    }
    
    /// <summary>
    /// Each end that is a shape is placed where the line crosses that shape's outline. The opposite
    /// shape's center, or the far point when there is no opposite shape, decides which of two
    /// crossings is used.
    /// </summary>
    private void ReviseLineEndPointWhenNotPoints(ILine line, Point[] ps)
    {
        var start = line.GetSourceElement() as IShape;
        var end = line.GetTargetElement() as IShape;
        if (start == null && end == null) return;

        if (start != null)
        {
            Point secondPoint = end != null ? end.GetCenterPoint() : ps[1];
            Point p1 = GetCrossPoint(start, ps, secondPoint);
            UpdateLineEndPoint(start, line.Start, p1);
        }

        if (end != null)
        {
            Point firstPoint = start != null ? start.GetCenterPoint() : ps[^1];
            Point p2 = GetCrossPoint(end, ps, firstPoint);
            UpdateLineEndPoint(end, line.End, p2);
        }
    }
    
    /// <summary>
    /// With two crossings, the one nearer the other end is used. For example, crossings at
    /// distances 40 and 90 from the other center select the first. No crossing, or more than two,
    /// returns EmptyPoint.
    /// </summary>
    private Point GetCrossPoint(IShape shape, Point[] ps, Point otherCenterPt)
    {
        Point[] crossPts = GeoToolkit.GetCrossPoints(shape.GetScenePos(), ps[0], ps[1]);
        if (crossPts.Length == 1)
        {
            return crossPts[0];
        }
        else if (crossPts.Length == 2)
        {
            return GeoToolkit.GetDistance(crossPts[0], otherCenterPt) < GeoToolkit.GetDistance(crossPts[1], otherCenterPt)
                ? crossPts[0]
                : crossPts[1];
        }
        return ExtendClass.EmptyPoint;
    }
    
    /// <summary>
    /// Converts the point to a border number and distance on the shape, and writes both in one
    /// undoable update only when either differs from the end point's stored values.
    /// </summary>
    private void UpdateLineEndPoint(IShape shape, IEndPoint endPt, Point pt)
    {
        int borderNo = shape.GetBorderNo(pt);
        double distance = shape.GetPointDistance(borderNo, pt);
        if (borderNo != endPt.BorderNo || distance != endPt.Distance)
        {
            Diagram.UpdateValue(endPt.Line, endPt, new string[] { "BorderNo", "Distance" },
                new object[] { borderNo, distance });
        }
    }
    
    /// <summary>
    /// Walks Next from the first root lane, so it returns the top-level row in left-to-right order
    /// without descendants.
    /// </summary>
    public List<VerticalSwimlane> GetTopSwimlanes()
    {
        List<VerticalSwimlane> swList = new();
        for (VerticalSwimlane? sw = FirstRootSwimlane; sw != null; sw = sw.Next)
        {
            swList.Add(sw);
        }

        return swList;
    }

    /// <summary>
    /// Reacts when an ordinary child shape moves; lanes, forks and split lines are skipped. The
    /// shape is pushed out of the header, every lane's bottom is lowered to fit content, and this
    /// lane is widened when needed. Lines right of the old right edge then move by the added width,
    /// so lines to the following lanes stay continuous.
    /// </summary>
    public override void OnAttachElementPositionChanged(IShape childShape)
    {
        if (childShape is not VerticalSwimlane && childShape is not Fork 
                                               && childShape is not SplitLine)
        {
            // The points are captured before any change so the old right edge can serve as the
            // reference for moving lines.
            Point[] lastScenePs = GetScenePos();
            
            //在Header保持子节点的位置
            MoveOutElementInHeader(childShape);

            //保持子节点不能超出父节点
            double lastBottom = GetOptimalBottom();
            // isMoveEdge false only lowers bottoms that sit above the content, so this path never
            // shrinks a lane.
            SetBottom(lastBottom, false);

            //宽度变更最左边的不动，也就是Left属性值不变，变更最右边的X坐标计算当前自动宽度(在Size=Size.Empty时产生作用)
            double deltaX = ExpandWidth(childShape);
            //当前泳道的前后泳道应该跟着当前自动宽度的变更联动，而且还得保持与前后泳道的连接线始末端点的连续性
            if (deltaX != 0)
            {
                ReviseLine(this, new Point(deltaX, 0), lastScenePs[1].X);
            }
        }
    }

    public override bool AllowAttachBy(IShape srcShape)
    {
        // A lane cannot be attached by dropping it on another lane; sublanes are attached through
        // AddSublane or the creation methods, which set AttachID directly.
        if (srcShape is VerticalSwimlane) return false;

        return base.AllowAttachBy(srcShape);
    }
    
    /// <summary>
    /// Calls WhenTextChanged only when the text really changed and the base flags allow borders to
    /// follow text with auto-resize or wrapping. WhenTextChanged does nothing here and is meant for
    /// subclasses.
    /// </summary>
    protected override void OnTextChanged(string? oldText, string? newText)
    {
        base.OnTextChanged(oldText, newText);
        if (AllowChangeBorderByTextChanged && (AutoResize || AllowWrap) && oldText != newText)
            WhenTextChanged(newText);
    }

    protected virtual void WhenTextChanged(string? text)
    {
    }
    
    /// <summary>
    /// Repacks from this lane forward. Each lane snaps to its predecessor's right, or to the
    /// parent's left when it heads a chain. Sublanes are repacked recursively and the lane's right
    /// edge is stretched to the last sublane. At a chain's end the walk continues with the parent's
    /// next sibling, and it stops at the end of a top-level chain or when that parent has no next
    /// sibling.
    /// </summary>
    public virtual void RefreshLocation()
    {
        VerticalSwimlane? current = this;
        while (current != null)
        {
            if (current.Prev != null)
                current.MoveElement(current.Prev.Right - current.Left, 0);
            else if (current.ParentLane != null)
                current.MoveElement(current.ParentLane.Left - current.Left, 0);
            
            if (current.FirstSublane != null)
            {
                foreach (VerticalSwimlane sublane in current.Sublanes)
                    sublane.RefreshLocation();
                
                if (current.LastSublane != null && current.Right != current.LastSublane.Right)
                    current.SetBorderLocation(2, current.LastSublane.Right);
            }

            if (current.Next == null)
            {
                if (current.ParentLane!=null)
                    current = current.ParentLane.Next;
                else
                    return;
            }
            else
                current = current.Next;
        }
    }
    
    /// <summary>
    /// Applies DoSetBottom to every lane in the tree, breadth-first from the first root lane, so
    /// all lanes share one bottom rule.
    /// </summary>
    public virtual void SetBottom(double bottom, bool isMoveEdge)
    {
        Queue<VerticalSwimlane> queue = new();
        if (FirstRootSwimlane != null) queue.Enqueue(FirstRootSwimlane);
        
        while (queue.Count > 0)
        {
            VerticalSwimlane current = queue.Dequeue();

            if (current.ParentLane == null)
            {
                if (current.HasNext && current.Next != null)
                    queue.Enqueue(current.Next);
            }
            
            current.DoSetBottom(bottom, isMoveEdge);
            
            if (current.FirstSublane != null) queue.Enqueue(current.Sublanes);
        }
    }

    /// <summary>
    /// Sets the bottom when the lane's current bottom is above the target, or always when
    /// isMoveEdge is true. Example: a bottom of 400 with target 350 stays at 400 when isMoveEdge is
    /// false and becomes 350 when it is true.
    /// </summary>
    protected virtual void DoSetBottom(double bottom, bool isMoveEdge)
    {
        Point[] lastScenePs = GetScenePos();
        if (lastScenePs[2].Y < bottom | isMoveEdge)
            SetBorderLocation(3, bottom);
    }
    
    //如果配置的右坐标大的值大于配置的右坐标，则使用大的值；并且当前泳道的前泳道和后泳道的右坐标要改变
    protected virtual double ExpandWidth(IShape shape)
    {
        double originalRight = GetOriginalRight();
        // A reference of 0 means the lane has no usable geometry yet, which happens while loading,
        // and no width change is made.
        if (originalRight == 0) return 0;  //防止反序列化时的异常

        double optimalRight = Math.Max(Right, GetOptimalRight(shape));
        if (originalRight!=optimalRight)
        {
            SetBorderLocation(2, Math.Max(optimalRight, originalRight));
            RelocateSubsequentSwimlanes();
            return optimalRight - originalRight;
        }
        return 0;
    }
    //有父泳道时该方法重写
    protected virtual double GetOptimalRight(IShape shape)
    {
        // One unit past the shape's top-right X.
        return shape.GetScenePos()[1].X + 1;
    }
    protected virtual double GetOriginalRight()
    {
        double right = 0;
        if (Next != null)
            right = Next.Left;
        else if (ParentLane!=null)
            right = ParentLane.Right;
        else
            right = Right;
        return right;
    }
    
    /// <summary>
    /// Any overlap between the header band and the shape's scene rectangle counts as a conflict.
    /// </summary>
    protected virtual bool InHeadRectangle(IShape shape)
    {
        //当前泳道Header与子元素相交则判定产生冲突
        return GetHeadRect().Intersects(shape.GetSceneRectangle());
    }
    /// <summary>
    /// Moves an overlapping shape straight down so its top sits one unit below the header. With
    /// HeadBottom 124 and the shape top at 110, it moves down 15 to 125.
    /// </summary>
    protected virtual void MoveOutElementInHeader(IShape shape)
    {
        //从Header矩形中移动开
        if (InHeadRectangle(shape))
        {
            //HeadTop 要往下调1， HeadBottom不变，这样才能保证shape.Top - HeadBottom >0
            double headBottom = HeadBottom + 1;

            //对齐上面的线
            Point[] shapeScenePs = shape.GetScenePos();
            shape.MoveElement(0, (headBottom - shapeScenePs[0].Y));
        }
    }
    
    /// <summary>
    /// Moves the direct non-lane children vertically by delta. Lines with key points have the end
    /// at the moved shape re-anchored; lines without key points have cached end positions cleared
    /// so they are routed again.
    /// </summary>
    protected virtual void RelocateAttachedElements(double delta)
    {
        List<IShape> attaches = GetAttachElement();
        if (attaches.IsNotEmpty())
        {
            foreach (IShape shape in attaches.Where(s => s is not VerticalSwimlane))
            {
                shape.MoveElement(0, delta);
                foreach (var line in shape.GetLines())
                {
                    if (line.GetKeyPoints().Length > 0)
                        line.RevisePoint(line.GetSourceElement() == shape ? line.Start : line.End);
                    else
                        line.ClearEndPointPosition();
                }
            }
        }
    }
    /// <summary>
    /// Same as the overload above, but for a supplied list of shapes. Ports are not moved
    /// themselves, but their lines are still re-anchored or cleared.
    /// </summary>
    protected virtual void RelocateAttachedElements(List<IShape> childShapes, double delta)
    {
        foreach (IShape shape in childShapes.Where(s => s is not VerticalSwimlane))
        {
            if (shape is not IPort)
                shape.MoveElement(0, delta);
                
            foreach (var line in shape.GetLines())
            {
                //恢复泳道上端点无落点的连接线的端点位置
                if (line.GetKeyPoints().Length > 0)
                    line.RevisePoint(line.GetSourceElement() == shape ? line.Start : line.End);
                else
                    line.ClearEndPointPosition();
            }
        }
    }
    
    //当前泳道Bottom与目标泳道Top相交则判定目标泳道产生位置冲突
    internal virtual void RelocateSubsequentSiblings(VerticalSwimlane stop) //泳道本身的宽度增加带来的后续兄弟泳道同步移动
    {
        VerticalSwimlane? current = this;
        while (current != null && current.HasNext)
        {
            current = current.Next;
            if (current == stop) return;
            if (current != null && current.Prev != null) 
                current.MoveElement(current.Prev.Right - current.Left, 0);
        }
    }

    //standardValue: 文本内部射线和出边的有效交点的横坐标配置值，销毁创建泳道要移动泳道上的线
    protected virtual void ReviseLine1(VerticalSwimlane current, Point deltaPoint, double standartValue)
    {
        List<VerticalSwimlane> swims = current.GetAfterCurrentVers();
        var shapes = new List<IShape>();
        foreach (VerticalSwimlane sw in swims)
        {
            shapes.AddRange(sw.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
        }
        List<ILine> lines = new List<ILine>();
        foreach (IShape shape in shapes)
        {
            foreach (ILine line in shape.GetLines())
            {
                IElement start = line.GetSourceElement();
                IElement end = line.GetTargetElement();

                if (shapes.Contains(start) || shapes.Contains(end))
                {
                    if (!lines.Contains(line))
                    {
                        lines.Add(line);
                        //连接线起点和终点都不依附当前要变更的泳道（避免发生当前泳道的后续泳道和自身的重叠）
                        if (start is IShape sh && sh.AttachID != current.ID || end is IShape sh1 && sh1.AttachID != current.ID)
                        {
                            ResetLineBorder(line, deltaPoint, standartValue);
                        }
                    }
                }
            }
        }

        foreach (ILine line in Diagram.GetAllElement<ILine>())
        {
            line.Start.SetPoint(ExtendClass.EmptyPoint);
            line.End.SetPoint(ExtendClass.EmptyPoint);
        }
    }
    /// <summary>
    /// Moves a line's key points in place: points left of the reference X only move vertically, and
    /// the others move by the full offset. With reference 300 and offset (200,0), points at X 250
    /// and 350 become 250 and 550. The result is written only when it differs.
    /// </summary>
    protected virtual void ResetLineBorder(ILine line, Point deltaPoint, double standartValue) //控件内部射线和边框的交点横坐标大于standardValue输入值的点也偏移输入值(保证不能有部分偏移)
    {
        Point[] keyPts = line.GetKeyPoints();
        
        var list = new List<Point>();
        foreach (Point keyPt in keyPts)
        {
            if (keyPt.X < standartValue)
                list.Add(new Point(keyPt.X, keyPt.Y + deltaPoint.Y));
            else
                list.Add(new Point(keyPt.X + deltaPoint.X, keyPt.Y + deltaPoint.Y));
        }
        if (!GeoToolkit.IsEqual(keyPts.ToArray(), list.ToArray()))
            Diagram.UpdateBorderPoints(line, list.ToArray());
    }

    //standardValue: 文本内部射线和出边的有效交点的横坐标配置值，泳道宽度变更要移动泳道上的线
    protected virtual void ReviseLine(VerticalSwimlane current, Point deltaPoint, double standartValue)
    {
        List<RecElemPoint> recLines = GetRecLineInSws();
        List<VerticalSwimlane> swims = current.GetAfterCurrentVers();
        var shapes = new List<IShape>();
        
        foreach (VerticalSwimlane sw in swims)
        {
            shapes.AddRange(sw.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
        }

        if (deltaPoint.X != 0)
        {
            ReviseLineByHor(current, recLines, shapes, deltaPoint.X, standartValue);
        }

        if (deltaPoint.Y != 0)
        {
            ReviseLineByVer(recLines, deltaPoint.Y);
        }

        SaveLinePoints(recLines);
    }

    /// <summary>
    /// Only lines whose source and target are both shapes attached to leaf lanes are recorded;
    /// RecElemPoint holds an editable copy of their points in OldPoints.
    /// </summary>
    protected List<RecElemPoint> GetRecLineInSws()
    {
        var recLines = new List<RecElemPoint>();
        var shapes = new List<IShape>();
        List<VerticalSwimlane> leaves = GetAllLeaves();
        foreach (VerticalSwimlane leaf in leaves)
        {
            shapes.AddRange(leaf.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
        }

        var lines = Diagram.GetAllElement<ILine>();
        foreach (ILine line in lines)
        {
            // The patterns require both ends to be shapes, so lines attached to another line or to
            // nothing are left out.
            if (line.GetSourceElement() is IShape s && shapes.Contains(s) && line.GetTargetElement() is IShape e && shapes.Contains(e))
            {
                recLines.Add(new RecElemPoint(line));
            }
        }

        return recLines;
    }

    /// <summary>
    /// Each snapshot line touching a shape on the later lanes is shifted once. A line is skipped
    /// when both its ends attach directly to current, because such a line moves with current
    /// itself.
    /// </summary>
    protected void ReviseLineByHor(VerticalSwimlane current, List<RecElemPoint> recLines, List<IShape> shapes,double delta, double standartValue)
    {
        List<RecElemPoint> modified = new();
        foreach (RecElemPoint recLine in recLines)
        {
            IElement start = ((ILine)recLine.Elem).GetSourceElement();
            IElement end = ((ILine)recLine.Elem).GetTargetElement();

            if (shapes.Contains(start) || shapes.Contains(end))
            {
                if (!modified.Contains(recLine))
                {
                    modified.Add(recLine);
                    //连接线起点不依附当前要变更的泳道和终点不依附当前要变更的泳道（避免发生当前泳道的后续泳道和自身的重叠）
                    if (start is IShape sh && sh.AttachID != current.ID || end is IShape sh1 && sh1.AttachID != current.ID)
                    {
                        ResetLineBorder(recLine, delta, standartValue);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Only points strictly right of the reference X move, so a whole segment right of the
    /// insertion point shifts without splitting lines that lie to its left. The line's cached end
    /// positions are then cleared.
    /// </summary>
    protected void ResetLineBorder(RecElemPoint recLine, double delta, double standartValue) //控件内部射线和边框的交点横坐标大于standardValue输入值的点也偏移输入值(保证不能有部分偏移)
    {
        for (int i = 0; i < recLine.OldPoints.Length; i++)
        {
            if (recLine.OldPoints[i].X > standartValue)
                recLine.OldPoints[i] = recLine.OldPoints[i].WithX(recLine.OldPoints[i].X + delta);
        }
        (recLine.Elem as ILine)?.ClearEndPointPosition();
    }
    
    /// <summary>
    /// Shifts every point of lines that have at least two points by the vertical delta.
    /// </summary>
    protected void ReviseLineByVer(List<RecElemPoint> recLines, double delta)
    {
        foreach (RecElemPoint recLine in recLines)
        {
            if (recLine.OldPoints.Length > 1)
            {
                for (int i = 0; i < recLine.OldPoints.Length; i++)
                {
                    recLine.OldPoints[i] = recLine.OldPoints[i].WithY(recLine.OldPoints[i].Y + delta);
                }
            }
        }
    }

    /// <summary>
    /// Writes snapshot points back only when they differ from the line's current key points. Lines
    /// with more than two scene points get both ends re-anchored, and every snapshot line has its
    /// cached end points cleared. Lines without key points that touch leaf shapes but were not in
    /// the snapshot get the end on a leaf shape re-anchored: the start when the source is such a
    /// shape, the end otherwise.
    /// </summary>
    protected virtual void SaveLinePoints(List<RecElemPoint> recLines)
    {
        //先转换Points中的点，将原来相对于泳道的坐标系转换为绝对的坐标系，以防止泳道移动后计算的关键点产生相对偏差。
        foreach (RecElemPoint recLine in recLines)
        {
            if (recLine.OldPoints.Length == 0) continue;

            ILine line = (ILine)recLine.Elem;
            
            if (!GeoToolkit.IsEqual(recLine.OldPoints, line.GetKeyPoints()))
            {
                Diagram.UpdateBorderPoints(recLine.Elem, recLine.OldPoints);
            }

            Point[] scenePs = line.GetScenePos();
            if (scenePs.Length > 2)
            {
                //泳道变更后，和泳道上元素的连接关系的源点或目标点的百分偏移会发生变化
                line.RevisePoint(line.Start);
                line.RevisePoint(line.End);
            }
            line.Start.SetPoint(ExtendClass.EmptyPoint);//没有调整过的Center点要清除掉
            line.End.SetPoint(ExtendClass.EmptyPoint);
        }
        
        //处理泳道上的线点和泳道的起始位置不对齐，需要重新计算关键点(由于不会从寄宿容器的结尾处输出，所以该方法放到开头还是结尾都可以)
        var list = new List<IShape>();
        List<VerticalSwimlane> leaves = GetAllLeaves();
        foreach (VerticalSwimlane leaf in leaves)
        {
            list.AddRange(leaf.GetAttachAllElement());
        }

        var lines = new List<ILine>();
        foreach (IShape shape in list)
        {
            foreach (ILine line in shape.GetLines())
            {
                if (!lines.Contains(line))
                {
                    lines.Add(line);
                }
            }
        }
        lines.Except(recLines.Select(s => s.Elem as ILine)).ToList().ForEach(line =>
        {
            if (line.GetKeyPoints().Length ==0)
            {
                if (list.Contains(line.GetSourceElement()))
                {
                    line.RevisePoint(line.Start);
                }
                else
                {
                    line.RevisePoint(line.End);
                }
            }
        });
    }

    //父泳道和子泳道同时变更头标高度
    protected virtual void DoUpdateHeadHeight(double headBottom)
    {
        if (HeadBottom != headBottom)
        {
            //顶层泳道外部包含的控件平移偏移值
            RelocateAttachedElements(headBottom - HeadBottom);
            SetHeaderHeightCmd(headBottom - Top);
        }
    }

    /// <summary>
    /// Adds descendants depth-first in pre-order, so each lane appears directly before its own
    /// sublanes.
    /// </summary>
    protected void GetChildSwimlanes(VerticalSwimlane parentSw, List<VerticalSwimlane> list)
    {
        if (parentSw.Sublanes.IsEmpty()) return;

        foreach (VerticalSwimlane sw in parentSw.Sublanes)
        {
            list.Add(sw);
            if (parentSw.Sublanes.IsNotEmpty())
                GetChildSwimlanes(sw, list);
        }
    }

    /// <summary>
    /// 获取当前泳道最优大小
    /// </summary>
    /// <returns></returns>
    protected override Size GetOptimalSizeWhenAttachElementIsShape()
    {
        IElement[]? childAttaches = GetAttachElement()
            .Where(s => s is not Port && s.Visible).ToArray();

        if (childAttaches.Length > 0)
        {
            Rect rect = CommonFun.GetRect(childAttaches);
            Point[] scenePts = GetScenePos();
            if (scenePts.Length == 4)
            {
                double width = rect.Right - scenePts[0].X;
                double height = rect.Bottom - scenePts[0].Y;

                return new Size(width, height);
            }
        }

        return MinSize;
    }

    /// <summary>
    /// Goes through Diagram.UpdateValue without auto-notification, and only when the value changes,
    /// so repeated alignment passes do not add empty updates.
    /// </summary>
    internal void SetHeaderHeightCmd(double headerHeight)
    {
        if (HeadHeight != headerHeight)
        {
            Diagram.UpdateValue(this, nameof(HeadHeight), headerHeight, autoNotification:false);
        }
    }
    /// <summary>
    /// The header band in scene coordinates, from the top-left corner to the top-right X,
    /// HeadHeight tall.
    /// </summary>
    public virtual Rect GetHeaderRect()
    {
        Point[] scenePs = GetScenePos();
        return new Rect(scenePs[0].X, scenePs[0].Y, scenePs[1].X - scenePs[0].X, HeadHeight);
    }

    public override bool AllowCopyMapElement(IDiagram dgm, IShape[] shapes)
    {
        return base.AllowCopyMapElement(dgm, shapes);
    }

    /// <summary>
    /// After paste, maps the old first-sublane ID to its new copy. Only acts when this lane appears
    /// as a new ID in the mapping. If the old first sublane was not copied, FirstSublaneId becomes
    /// null.
    /// </summary>
    public override void IDChangedWhenCopyPaste(ElementIDMapping[] eleMaps)
    {
        base.IDChangedWhenCopyPaste(eleMaps);

        var oldEntity = eleMaps.FirstOrDefault(s => s.NewID == ID);
        if (oldEntity == null)
            return;
        
        if (!string.IsNullOrEmpty(m_firstSublaneID))
        {
            var firstEntity = eleMaps.FirstOrDefault(s => s.OldID == m_firstSublaneID);
            FirstSublaneId = firstEntity?.NewID;
        }
    }

    /// <summary>
    /// A stereotype change can change the header text size, so vertical lanes realign header
    /// bottoms, set every bottom to the deeper of the content bottom and the previous bottom, and
    /// repack the lanes.
    /// </summary>
    public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
    {
        base.OnStereotypeNameChanged(oldNames, newNames);

        if (this is not HorizontalSwimlane)
        {
            double lastBottom = Bottom;
            UpdateHeadHeight();
            double maxBottom = GetGlobalOptimalBottom();
            maxBottom = Math.Max(maxBottom, lastBottom);
            SetBottom(maxBottom, true);
            RelocateSubsequentSwimlanes();
        }
        
    }

    /// <summary>
    /// Keyboard moves are allowed only when every top-level lane is among the moved elements, so
    /// the row cannot be split by arrow keys.
    /// </summary>
    public override bool AllowMoveByKey(IElement[] eles, KeyType type)
    {
        var tops = GetTopSwimlanes();
        foreach (VerticalSwimlane sw in tops)
        {
            if (!eles.Contains(sw))
                return false;
        }

        return true;
    }

    /// <summary>
    /// For update type 524308, the first item's text is parsed as a lane count and, if positive,
    /// that many sublanes are created with the item's type ID. Unparsable text gives 0 and creates
    /// nothing. Other update types go to the base.
    /// </summary>
    protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
    {
        if (content.UpdateType == 524308)
        {
            if (dgm!=null && content.Items.Count>0)
            {
                //获取泳道数目
                int.TryParse(content.Items[0].Text, out int laneCount);
                if (laneCount > 0)
                {
                    string typeID = content.Items[0].TypeID;
                    CreateSublanes(typeID, laneCount);
                }
            }
        }
        else
        {
            base.UpdatePropertyValue(dgm, textMetas, content);
        }
    }

    //创建泳道
    public virtual void CreateSublanes(string? typeId = null, int count=2)
    {
        if (FirstSublane != null)
            return;

        Diagram.BeginCommandSet(); //设置命令开始

        for (int i = 0; i < count; i++)
        {
            VerticalSwimlane? sublane = DoCreateSublane(typeId);
            if (sublane != null)
            {
                if (i == 0) MoveAttachedShapeToSublane(sublane);
                if (i == count - 1)
                {
                    sublane.RelocateSubsequentSwimlanes();
                }
            }
        }
        
        UpdateHeadHeight();

        Diagram.EndCommandSet(); //设置命令结束
        Diagram.ExpandDiagram();
    }
    
    /// <summary>
    /// Loads the first-sublane ID and header height directly into the fields. A header height that
    /// cannot be parsed falls back to 20.
    /// </summary>
    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);

        entities.ReadValueFrom("firstSublane", (ed) => { m_firstSublaneID = ed.Value; }, !isTemplate);
        entities.ReadValueFrom("headHeight", (ed) =>
        {
            if (double.TryParse(ed.Value, out double headHeight)) m_headHeight = headHeight;
            else m_headHeight = 20;
        }, !isTemplate);
    }
    
    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        
        // The first-sublane key is written only when an ID is set; the header height is always
        // written.
        if (FirstSublaneId != null)
            entities.Write("firstSublane", FirstSublaneId);
        
        entities.Write("headHeight", HeadHeight);
    }
    
    /// <summary>
    /// Runs before deletion. Lines on later lanes and this lane's size are captured first, while
    /// the links are still intact. Unless the whole tree is being deleted or this is an undo, the
    /// lane is unlinked, the neighbours close the gap and headers are realigned. Finally, the
    /// captured lines move left by the removed width.
    /// </summary>
    public override bool DeletingElement(IElement[] eles)
    {
        List<ILine> lines = GetAfterCurrentLines(eles);
        Size size = Size;

        //判断所有泳道是否都在被删除的元素中
        List<VerticalSwimlane> allSwimlanes = GetAllSwimlanes();
        bool allSwimlanesDeleted = true;
        foreach (VerticalSwimlane sh in allSwimlanes)
        {
            // The loop leaves the flag true only when every lane in the tree is in the deleted
            // set; the first lane that is kept sets it to false.
            allSwimlanesDeleted = eles.Contains(sh);
            if (!allSwimlanesDeleted) break;
        }
        //校准布局
        if (!allSwimlanesDeleted && ElementState != ElementState.Undo)
        {
            // Header alignment runs from the neighbour that took over the space or, when none
            // exists, from the parent.
            var lane = DoRemoveSwimlane() ?? ParentLane;
            //横向泳道的头标高度可能会变化
            if (lane != null)
                lane.UpdateHeadHeight();
        }

        if (lines.Count != 0)
        {
            MoveAfterCurrentLines(lines, size);
        }

        return true;
    }

    /// <summary>
    /// Collects the lines of shapes on later leaf lanes once each.
    /// </summary>
    private List<ILine> GetAfterCurrentLines(IElement[] eles)
    {
        var shapes = GetAfterCurrentShapes(eles);
        var linesSet = new List<ILine>();
        foreach (var shape in shapes)
        {
            foreach (var line in shape.GetLines())
            {
                linesSet.Add(line);
            }
        }
        return linesSet.Distinct().ToList();
    }
    
    /// <summary>
    /// Shapes on leaf lanes whose right edge lies past this lane's right edge and that are not
    /// being deleted, meaning the content that shifts left once this lane is gone.
    /// </summary>
    protected virtual List<IShape> GetAfterCurrentShapes(IElement[] eles)
    {
        var siblings = GetAllSwimlanes();
        double right = Right;
        siblings = siblings.Where(s => s.Right > right && !eles.Contains(s) && s.Sublanes.Count() == 0).ToList();
        var list = new List<IShape>();
        foreach (VerticalSwimlane sibling in siblings)
        {
            list.AddRange(sibling.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
        }

        return list;
    }

    /// <summary>
    /// Lines with key points move left by the removed lane's width. Cached end points of every line
    /// are cleared, and the moved lines then re-anchor both ends. Lines without key points are left
    /// to be routed again.
    /// </summary>
    protected virtual void MoveAfterCurrentLines(List<ILine> lines, Size size)
    {
        if (lines.Count != 0)
        {
            foreach (var line in lines)
            {
                //泳道不影响连接线的端点位置
                if (line.GetKeyPoints().Length != 0)
                {
                    line.MoveElement(-size.Width, 0);
                }
            }

            foreach (ILine line in Diagram.GetAllElement<ILine>())
            {
                line.ClearEndPointPosition();
            }
            foreach (var line in lines)
            {
                //泳道上端点有落点的连接线的端点位置
                if (line.GetKeyPoints().Length != 0)
                {
                    line.RevisePoint(line.Start);
                    line.RevisePoint(line.End);
                }
            }
        }
    }

    //删除有子泳道的兄弟泳道
    protected virtual VerticalSwimlane? DoRemoveSwimlane()
    {
        VerticalSwimlane? preferLane = null;
        if (ParentLane != null && ParentLane.FirstSublane == this)
        {
            Diagram.UpdateValue(ParentLane, nameof(FirstSublaneId), Next?.ID);
        }

        if (HasNext)
        {
            preferLane = Next;
            if (preferLane != null && FirstRootSwimlane != null)
            {
                if (preferLane != FirstRootSwimlane.Tail)
                {
                    preferLane.MoveElement(Left - preferLane.Left, 0);
                }
                else
                {
                    preferLane.SetBorderLocation(0, Left);
                }
            }
        }
        //后续兄弟泳道没有了，则最后一个泳道的右边界变成前一个泳道
        else if (HasPrev)
        {
            preferLane = Prev;
            if (preferLane != null && RootParentLane != null && this == RootParentLane.Tail)
            {
                preferLane.SetBorderLocation(2, Right);
            }
        }

        // Taken before BreakLink because the walk follows Next and ParentLane links;
        // DeletedElement later uses the list.
        m_afterCurrentVers = GetAfterCurrentVers();
        BreakLink();
        
        preferLane?.ResizeSublanes();
        return preferLane;
    }
    
    /// <summary>
    /// For shapes on the given lanes, trims the key points of their lines where the points enter
    /// the shape, and updates the end's border number to match.
    /// </summary>
    protected void ReviseFirstOrLastPoint(List<VerticalSwimlane> list)
    {
        List<IShape>? shapes = new List<IShape>();

        foreach (VerticalSwimlane sw in list)
        {
            shapes.AddRange(sw.GetAttachAllElement());
        }

        foreach (IShape shape in shapes)
        {
            foreach (ILine line in shape.GetLines())
            {
                Point[] keyPs = line.GetKeyPoints();
                if (keyPs.Length != 0)
                {
                    //移动泳道影响连接线的端点位置
                    if (line.GetSourceElement() == shape)
                    {
                        ReviseLineEndPointWhenNotPoints(shape, line.Start, keyPs);
                    }
                    else
                    {
                        ReviseLineEndPointWhenNotPoints(shape, line.End, keyPs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops key points from the first one inside the shape onward, writing the line only if some
    /// were removed. The first point (for an input end) or last point (otherwise) then decides the
    /// border number, which is stored with its distance when the border number changed.
    /// </summary>
    private void ReviseLineEndPointWhenNotPoints(IShape shape, IEndPoint ep, Point[] keyPs)
    {
        var keyPsWithoutSwPt = GetProcessLinePoint(shape, ep, keyPs);
        if (keyPsWithoutSwPt.Count != keyPs.Length)
        {
            Diagram.UpdateBorderPoints(ep.Line, keyPsWithoutSwPt.ToArray());
        }

        if (keyPsWithoutSwPt.Count > 0)
        {
            Point checkPt = ep.IsInput ? keyPsWithoutSwPt[0] : keyPsWithoutSwPt[^1];
            int borderNo = shape.GetBorderNo(checkPt);
            int distance = shape.GetPointDistance(borderNo, checkPt);
            if (ep.BorderNo != borderNo)
            {
                Diagram.UpdateValue(ep.Line, ep, new string[] { "BorderNo", "Distance" },
                    new object[] { borderNo, distance });
            }
        }
    }

    /// <summary>
    /// Returns the key points before the first one that falls inside the shape's rectangle. For
    /// points A, B, C with B inside, the result is A alone. When none are inside, all points are
    /// returned.
    /// </summary>
    private List<Point> GetProcessLinePoint(IShape shape, IEndPoint ep, Point[] keyPs)
    {
        var rect = shape.GetSceneRectangle();
        List<Point> checkedPts = new List<Point>();
        foreach (Point point in keyPs)
        {
            if (rect.Contains(point))
            {
                checkedPts.Add(point);
            }
        }

        if (checkedPts.Count > 0)
        {
            var ret = new List<Point>();
            foreach (Point ptAll in keyPs)
            {
                if (ptAll == checkedPts[0])
                {
                    break;
                }

                ret.Add(ptAll);
            }

            return ret;
        }
        else
        {
            return keyPs.ToList();
        }
    }

    /// <summary>
    /// Lists lanes after this one in reading order: the following siblings, then the parent's next
    /// siblings, climbing while a parent has no next. Sublanes of lanes reached this way are not
    /// included. Example: top lanes A, B, C with A holding a1 and a2; from a1 the result is a2, B,
    /// C.
    /// </summary>
    internal virtual List<VerticalSwimlane> GetAfterCurrentVers() //前序泳道(可配置布局相对线段(前泳道布局高度变化，连接到其上泳道的连接线相对泳道左端距离不变))
    {
        List<VerticalSwimlane> list = new List<VerticalSwimlane>();
        VerticalSwimlane? current = this; //后序泳道先写在前面，计算后续大于配置的坐标值的元素线的坐标，不受前面泳道布局变化引起的再次变更
        while (current != null)
        {
            if (current.Next != null) current = current.Next;
            else
            {
                current = current.ParentLane;
                if (current != null)
                {
                    if (current.Next != null) current = current.Next;
                    else
                    {
                        current = current.ParentLane;
                        if (current != null)
                        {
                            continue;
                        }

                        break;
                    }
                }
            }

            if (current != null) list.Add(current);
        }

        return list;
    }
    
    /// <summary>
    /// After a deletion, rebuilds positions from this lane up to the top: repack up to the root,
    /// repack the root's siblings before the tail, snap the tail's left edge to its predecessor,
    /// then re-pack the tail's sublanes and stretch its last-sublane chain to the parent's right.
    /// </summary>
    internal virtual void ResizeSublanes() //调整所有的子泳道
    {
        VerticalSwimlane? rootSw = RootParentLane;
        if (rootSw == null) return;

        VerticalSwimlane? rootTailSw = rootSw.Tail;

        if (HasNext || rootSw != rootTailSw) RelocateUntilTopLevelSwimlane();

        //如果顶级泳道不是唯一的最后一个泳道，则需调整其后续的兄弟节点
        if (rootSw != rootTailSw)
            rootSw.RelocateSubsequentSiblings(rootTailSw);

        //顶级泳道层缩短泳道的头标，所以尾部泳道的头标也要随之变化
        if (rootTailSw != null && rootTailSw.Prev != null)
            rootTailSw.SetBorderLocation(0, rootTailSw.Prev.Right);
       
        //只有顶级泳道才进入该节点，子泳道的根是顶级泳道
        if (rootTailSw != null && rootTailSw.FirstSublane != null)
        {
            VerticalSwimlane? firstSublane = rootTailSw.FirstSublane;
            VerticalSwimlane? lastSublane = rootTailSw.LastSublane;

            //调整最后一个泳道的第一个子泳道的位置
            if (firstSublane != null && firstSublane.ParentLane != null && firstSublane != lastSublane)
            {
                double deltaX = firstSublane.ParentLane.Left - firstSublane.Left;
                firstSublane.MoveElement(deltaX, 0);
                //调整它的后续子泳道的位置
                firstSublane.RelocateSubsequentSiblings(lastSublane);
            }
            
            if (lastSublane != null && lastSublane.Prev != null)
                lastSublane.SetBorderLocation(0, lastSublane.Prev.Right);

            //调整最后一个子泳道是不会影响前面的泳道的，所以最后平级地调整最后一个子泳道的右边界为父泳道的右边界
            //只有自己的泳道宽度变化时，后续的泳道才需要移动并计算宽度
            rootTailSw.ResizeLastSublanes();
        }
    }

    /// <summary>
    /// Follows the last-sublane chain downward and sets each lane's right edge to its parent's
    /// right, so the rightmost column fills its parent at every depth.
    /// </summary>
    internal virtual void ResizeLastSublanes() //调整最后一个子泳道链的每个子泳道的右边界
    {
        //在一个垂直的最后的子泳道里的尾部分支子泳道继续进行迭代
        if (FirstSublane != null)
        {
            for (VerticalSwimlane? lane = LastSublane; lane != null && lane.ParentLane != null; lane = lane.LastSublane)
            {
                lane.SetBorderLocation(2, lane.ParentLane.Right);
            }
        }
    }

    /// <summary>
    /// At each level, shifts following siblings to abut, sets the parent's right edge to the chain
    /// end's right, and then continues from the parent. The walk stops at the root lane, so it does
    /// nothing when this lane is top-level.
    /// </summary>
    protected virtual void RelocateUntilTopLevelSwimlane()
    {
        VerticalSwimlane? rootSw = RootParentLane;
        VerticalSwimlane? current = this;
        var currentSwim = current;
        while (currentSwim != null && currentSwim != rootSw)
        {
            while (currentSwim != null && currentSwim.HasNext)
            {
                currentSwim = currentSwim.Next;
                if (currentSwim != null && currentSwim.Prev != null)
                    currentSwim.MoveElement(currentSwim.Prev.Right - currentSwim.Left, 0);
            }
            if (currentSwim != null)
            {
                currentSwim.ParentLane?.SetBorderLocation(2, currentSwim.Right);
                currentSwim = currentSwim.ParentLane;
            }
        }
    }
    
    /// <summary>
    /// Each top-level lane is followed by its descendants in depth-first order.
    /// </summary>
    protected List<VerticalSwimlane> GetAllSwimlanes()
    {
        List<VerticalSwimlane> list = new List<VerticalSwimlane>();
        for (VerticalSwimlane? sw = FirstRootSwimlane; sw != null; sw = sw.Next)
        {
            list.Add(sw);
            GetChildSwimlanes(sw, list);
        }

        return list;
    }

    public override void DeletedElement(IElement[] eles)
    {
        // Runs after deletion and trims line points inside shapes on the lanes that
        // DoRemoveSwimlane recorded as following this one.
        base.DeletedElement(eles);
        ReviseFirstOrLastPoint(m_afterCurrentVers);
    }

    public override string ToString()
    {
        return TextMeta?.Text ?? "";
    }
    
    public override bool AllowAttachTo(IShape trgShape)
    {
        // Allows only VerticalSwimlane targets, including subclasses.
        return trgShape is VerticalSwimlane;
    }

    /// <summary>
    /// After an edge drag of a lane in a CrossSwimlane host: refit the host, push the dragged edge
    /// to the matching lanes, and, for sublanes, stretch the other orientation's lanes and refit
    /// the host again.
    /// </summary>
    protected void ExpandCrossSwimlane(MovedElement movElem)
    {
        if (string.IsNullOrEmpty(RootParentLane.AttachID)) return;
        
        if (RootParentLane.Parent is CrossSwimlane pShape)
        {
            //1.扩展父泳道
            ExpandContrainer(pShape);
            //2.移动拖动的边线
            ExpandSwimlane(pShape, movElem.GetEdgtIndex());
            
            //扩展高度则updateHeaderHeight，而且要影响到后续的横向泳道
            if (ParentLane != null)
            {
                //3.拉伸拖动的横向泳道最后边的纵向泳道；或拉伸拖动的纵向泳道下方的横向泳道到最后的下边
                ExpandSwimlaneWhendragChildSwimlane(pShape);
                //4.方法三有扩展过的，父泳道要扩展
                ExpandContrainer(pShape);
            }
        }
    }
    
    /// <summary>
    /// For a horizontal lane, vertical lanes in the host have their bottoms set to the lowest
    /// horizontal lane's bottom; for a vertical lane, horizontal lanes have their right edges set
    /// to the rightmost vertical lane's right. The loop stops at the first lane that is already
    /// aligned.
    /// </summary>
    private void ExpandSwimlaneWhendragChildSwimlane(IShape pShape)
    {
        Point[] sceneCurrPs = GetScenePos();//必须放在方法开头，后面比较大小需要用未扩展前的值
        if (this is HorizontalSwimlane)
        {
            HorizontalSwimlane? lastHorSw = GetLastHorizontalSwimlane(pShape);
            if (lastHorSw!=null)
            {
                double bottom = lastHorSw.Bottom;
                foreach (var verSw in GetAllVerticalSwimlane(pShape))
                {
                    var scenePs = verSw.GetScenePos();
                    if (scenePs[2].Y != bottom)
                    {
                        scenePs[2] = scenePs[2].WithY(bottom);
                        scenePs[3] = scenePs[3].WithY(bottom);
                        Diagram.UpdateBorderPoints(verSw, scenePs);
                    }
                    else
                    {
                        break;
                    }
                }
            }

        }
        else
        {
            VerticalSwimlane? lastVerSw = GetLastVerticalSwimlane(pShape);
            //横向泳道拖动右侧边线的情况
            if (lastVerSw!=null)
            {
                double right = lastVerSw.Right;
                foreach (var horSw in GetAllHorizontalSwimlane(pShape))
                {
                    var scenePs = horSw.GetScenePos();
                    if (scenePs[1].X != right)
                    {
                        scenePs[1] = scenePs[1].WithX(right);
                        scenePs[2] = scenePs[2].WithX(right);
                        Diagram.UpdateBorderPoints(horSw, scenePs);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets the host's right and bottom to the bounding corners of everything attached to it, which
    /// may grow or shrink it. A host with nothing attached is left as it is.
    /// </summary>
    protected void ExpandContrainer(IShape pShape)
    {
        Point[] scenePs = pShape.GetScenePos();
        
        if (pShape.GetAttachAllElement().ToArray() is not { Length: > 0 } elements)
            return;

        bool hasChanged = false;
        Point[] points = CommonFun.GetPoints(elements);
        if (scenePs[1].X != points[1].X)
        {
            scenePs[1] = scenePs[1].WithX(points[1].X);
            scenePs[2] = scenePs[2].WithX(points[1].X);
            hasChanged = true;
        }
        if (scenePs[2].Y != points[2].Y)
        {
            scenePs[2] = scenePs[2].WithY(points[2].Y);
            scenePs[3] = scenePs[3].WithY(points[2].Y);
            hasChanged = true;
        }

        if (hasChanged)
        {
            Diagram.UpdateBorderPoints(pShape, scenePs);
        }
    }
    /// <summary>
    /// Pushes the dragged edge across the host: index 2 is the right edge and any other index the
    /// bottom. The lanes that receive the host's new extent depend on whether this lane is
    /// horizontal.
    /// </summary>
    private void ExpandSwimlane(IShape pShape, int index)
    {
        Point[] scenePs = pShape.GetScenePos();//目标对象一定是Cross，containVer，containHor中的Vertical不需要修饰，Hor需要修饰，子泳道不露面，没事
        if (index == 2)
        {
            if (this is HorizontalSwimlane)//当前的横向泳道的高度加大，则只需调整其下方的直接子泳道高度变大
            {
                //顶层横向泳道的下方是兄弟相邻纵向泳道，其子泳道的高度与Cross顶层横向泳道的bottom对齐
                UpdateLastVerSwRight(pShape, scenePs);
            }
            else//当前的纵向泳道的高度加大，则也需要调整其后方纵向泳道的底部是横向泳道
            {
                //顶层横向泳道的下方是兄弟相邻纵向泳道，其子泳道的高度与Cross顶层横向泳道的bottom对齐
                UpdateChildHorBottomSwimlane(pShape, scenePs);
            }
        }
        else
        {
            if (this is HorizontalSwimlane)//当前的横向泳道的高度加大，则只需调整其下方的直接子泳道高度变大
            {
                UpdateChildVerBottomSwimlane(pShape, scenePs);
            }
            else//当前的纵向泳道的高度加大，则也需要调整其后方纵向泳道的底部是横向泳道
            {
                UpdatelastHorSwsBottom(pShape, scenePs);
            }
        }
    }
    
    /// <summary>
    /// Every horizontal lane in the host gets its right edge set to the host's right edge.
    /// </summary>
    private void UpdateChildHorBottomSwimlane(IShape pShape, Point[] mainPs)
    {
        foreach (var horSw in pShape.GetAttachAllElement().Where(s => s is HorizontalSwimlane))
        {
            var horSwScenePs = horSw.GetScenePos();
            if (horSwScenePs[1].X != mainPs[1].X)
            {
                horSwScenePs[1] = horSwScenePs[1].WithX(mainPs[1].X);
                horSwScenePs[2] = horSwScenePs[2].WithX(mainPs[1].X);
                Diagram.UpdateBorderPoints(horSw, horSwScenePs);
            }
        }
    }
    /// <summary>
    /// Every vertical lane in the host (horizontal lanes excluded) gets its bottom set to the
    /// host's bottom.
    /// </summary>
    private void UpdateChildVerBottomSwimlane(IShape pShape, Point[] mainPs)
    {
        foreach (var verSw in pShape.GetAttachAllElement().Where(s => s is not HorizontalSwimlane && s is VerticalSwimlane))
        {
            var verSwScenePs = verSw.GetScenePos();
            if (verSwScenePs[2].Y != mainPs[2].Y)
            {
                verSwScenePs[2] = verSwScenePs[2].WithY(mainPs[2].Y);
                verSwScenePs[3] = verSwScenePs[3].WithY(mainPs[2].Y);
                Diagram.UpdateBorderPoints(verSw, verSwScenePs);
            }
        }
    }
    
    /// <summary>
    /// Finds the last column of vertical lanes by probing 10 units inside the bottom-right corner
    /// of their bounding box. Each lane whose body contains that point gets its right edge set to
    /// the host's right.
    /// </summary>
    private void UpdateLastVerSwRight(IShape pShape, Point[] mainPs)
    {
        var ss = pShape.GetAttachAllElement().Where(s => s is not HorizontalSwimlane && s is VerticalSwimlane);
        Point[] points = CommonFun.GetPoints(ss.ToArray());
        Point locPt = new Point(points[1].X - 10, points[2].Y - 10);
        List<VerticalSwimlane> candidates = new();
        foreach (VerticalSwimlane verSh in ss)
        {
            if (verSh.GetBodyRect().Contains(locPt))
            {
                candidates.Add(verSh);
            }
        }

        foreach (var verSw in candidates)
        {
            var verSwScenePs = verSw.GetScenePos();
            if (verSwScenePs[1].X != mainPs[1].X)
            {
                verSwScenePs[1] = verSwScenePs[1].WithX(mainPs[1].X);
                verSwScenePs[2] = verSwScenePs[2].WithX(mainPs[1].X);
                Diagram.UpdateBorderPoints(verSw, verSwScenePs);
            }
        }
    }
    
    /// <summary>
    /// The same probe for horizontal lanes: those whose body contains a point 10 units inside the
    /// group's bottom-right corner get their bottom set to the host's bottom.
    /// </summary>
    private void UpdatelastHorSwsBottom(IShape pShape, Point[] mainPs)
    {
        var hs = pShape.GetAttachAllElement().Where(s => s is HorizontalSwimlane);
        Point[] points = CommonFun.GetPoints(hs.ToArray());
        Point locPt = new Point(points[2].X - 10, points[2].Y - 10);
        List<VerticalSwimlane> candidates = new();
        foreach (VerticalSwimlane sh in hs)
        {
            if (sh.GetBodyRect().Contains(locPt))
            {
                candidates.Add(sh);
            }
        }

        foreach (var verSw in candidates)
        {
            var verSwScenePs = verSw.GetScenePos();
            if (verSwScenePs[2].Y != mainPs[2].Y)
            {
                verSwScenePs[2] = verSwScenePs[2].WithY(mainPs[2].Y);
                verSwScenePs[3] = verSwScenePs[3].WithY(mainPs[3].Y);
                Diagram.UpdateBorderPoints(verSw, verSwScenePs);
            }
        }
    }
    
    /// <summary>
    /// Grows the host by value: to the right when isHorExp is true, downward otherwise. The
    /// opposite corner of that edge is copied so the edge stays straight.
    /// </summary>
    private void ExpandContrainer(IShape pShape, bool isHorExp, int value)
    {
        Point[] scenePs = pShape.GetScenePos();
        if (isHorExp)
        {
            scenePs[1] = scenePs[1].WithX(scenePs[1].X + value);
            scenePs[2] = scenePs[2].WithX(scenePs[1].X);
        }
        else
        {
            scenePs[2] = scenePs[2].WithY(scenePs[2].Y + value);
            scenePs[3] = scenePs[3].WithY(scenePs[2].Y);
        }

        Diagram.UpdateBorderPoints(pShape, scenePs);
    }
    
    /// <summary>
    /// Widens the host by DefaultWidth before a vertical lane adds a sibling, or deepens it by
    /// DefaultHeight for a horizontal lane, so the new lane has room inside the container.
    /// </summary>
    private void ExpandContainWhenCreateSibling()
    {
        if ((RootParentLane.Parent is CrossSwimlane pShape))
        {
            var isHorExp = this is not HorizontalSwimlane;
            var height = this is HorizontalSwimlane
                ? DefaultHeight
                : DefaultWidth;
            
            ExpandContrainer(pShape, isHorExp, height);
        }
    }

    /// <summary>
    /// After lane creation, refits the host to its contents and aligns the other orientation's
    /// lanes to it. When sublanes were created, that group is also offset by the header size and
    /// the host is refitted again.
    /// </summary>
    protected void ExpandContainAndSwimlane(bool isCreateSubSwimlane)
    {
        //如果父泳道是寄宿容器Cross的顶层泳道，则将内部的宽度或者高度跟着一起进行对齐。
        if ((RootParentLane.Parent is CrossSwimlane pShape))
        {
            ExpandContrainer(pShape);//横向泳道的右侧删除纵向泳道后，其右侧坐标是不对的
            Point[] mainScenePs = pShape.GetScenePos();

            if (this is HorizontalSwimlane)
            {
                UpdateChildVerBottomSwimlane(pShape, mainScenePs);
            }
            else
            {
                UpdateChildHorBottomSwimlane(pShape, mainScenePs);
            }
            
            if (isCreateSubSwimlane)
            {
                MoveSwimelaneWhenCreateSubSwimlane();
                //方法三有扩展过的，父泳道要扩展
                ExpandContrainer(pShape);
            }
        }
    }
    /// <summary>
    /// Creating sublanes can grow the header, so the other orientation's lanes are shifted to start
    /// exactly one header size from the host's origin. Example: host left 0, first vertical lane at
    /// 40 and header size 64 move every vertical lane 24 right. The host is then refitted and
    /// realigned.
    /// </summary>
    protected void MoveSwimelaneWhenCreateSubSwimlane()
    {
        //当是顶级泳道时，往宿主容器CrossSwimlane是需要偏移的，子泳道往宿主容器CrossSwimlane不需要偏移
        if (RootParentLane.Parent is CrossSwimlane pShape)
        {
            Point[] mainScenePs = pShape.GetScenePos();
            double headHeight = GetSwimlaneHeaderHeight(RootParentLane);
            
            if (this is HorizontalSwimlane)//横向泳道添加子泳道时，添加完后横向泳道的右侧会后移
            {
                List<VerticalSwimlane> ss = pShape.GetAttachElement().Where(s => s is not HorizontalSwimlane).Cast<VerticalSwimlane>().ToList();;
                if (ss.Count > 0)
                {
                    var scenePs = ss[0].FirstRootSwimlane.GetScenePos();
                    if (scenePs[0].X - mainScenePs[0].X != headHeight)
                    {
                        for (int i = 0; i < ss.Count; i++)
                        {
                            ss[i].MoveElement(headHeight-(scenePs[0].X - mainScenePs[0].X), 0);
                        }
                        ExpandContrainer(pShape);//横向泳道中删除的纵向泳道可能多于放进横向泳道的纵向泳道
                        mainScenePs = pShape.GetScenePos();
                        UpdateChildHorBottomSwimlane(pShape, mainScenePs);
                    }
                }
            }
            else//纵向泳道添加子泳道时，添加完后纵向泳道下部会变长
            {
                List<HorizontalSwimlane> hs = pShape.GetAttachElement().Where(s => s is HorizontalSwimlane).Cast<HorizontalSwimlane>().ToList();;
                if (hs.Count > 0)
                {
                    var scenePs = hs[0].FirstRootSwimlane.GetScenePos();
                    double deltaY = scenePs[0].Y - mainScenePs[0].Y;
                    if (deltaY != headHeight)
                    {
                        for (int i = 0; i < hs.Count; i++)
                        {
                            hs[i].MoveElement(0 ,headHeight-deltaY);
                        }
                        ExpandContrainer(pShape);//横向泳道中删除的纵向泳道可能多于放进横向泳道的纵向泳道
                        mainScenePs = pShape.GetScenePos();
                        UpdateChildVerBottomSwimlane(pShape, mainScenePs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Header size is the last leaf's default header bottom measured from the root lane's Left for
    /// horizontal lanes and from its Top otherwise.
    /// </summary>
    private double GetSwimlaneHeaderHeight(VerticalSwimlane pSw)
    {
        List<VerticalSwimlane> leaves = GetAllLeaves();
        VerticalSwimlane root = RootParentLane;
        if (this is HorizontalSwimlane)
        {
            return leaves[^1].GetDefaultHeadBottom() - root.Left;
        }
        else
        {
            return  leaves[^1].GetDefaultHeadBottom() - root.Top;
        }
    }

    /// <summary>
    /// Sorting by ElementXComparer puts the rightmost vertical lane last.
    /// </summary>
    private VerticalSwimlane? GetLastVerticalSwimlane(IShape pShape)
    {
        List<VerticalSwimlane> ss = pShape.GetAttachElement().Where(s => s is not HorizontalSwimlane).Cast<VerticalSwimlane>().ToList();
        if (ss.Count > 0)
        {
            ss.Sort(new ElementXComparer());
            return ss[^1];
        }
        return null;
    }
    
    /// <summary>
    /// The same sort, returning the first vertical lane in comparer order instead.
    /// </summary>
    private VerticalSwimlane? GetFirstVerticalSwimlane(IShape pShape)
    {
        List<VerticalSwimlane> ss = pShape.GetAttachElement().Where(s => s is not HorizontalSwimlane).Cast<VerticalSwimlane>().ToList();
        if (ss.Count > 0)
        {
            ss.Sort(new ElementXComparer());
            return ss[0];
        }
        return null;
    }
    /// <summary>
    /// Sorting by ElementYComparer puts the lowest horizontal lane last.
    /// </summary>
    private HorizontalSwimlane? GetLastHorizontalSwimlane(IShape pShape)
    {
        List<HorizontalSwimlane> ss = pShape.GetAttachElement().Where(s => s is HorizontalSwimlane).Cast<HorizontalSwimlane>().ToList();
        if (ss.Count > 0)
        {
            ss.Sort(new ElementYComparer());
            return ss[^1];
        }
        return null;
    }
    
    private HorizontalSwimlane? GetFirstHorizontalSwimlane(IShape pShape)
    {
        List<HorizontalSwimlane> ss = pShape.GetAttachElement().Where(s => s is HorizontalSwimlane).Cast<HorizontalSwimlane>().ToList();
        if (ss.Count > 0)
        {
            ss.Sort(new ElementYComparer());
            return ss[0];
        }
        return null;
    }
    /// <summary>
    /// Uses the whole attached set of the host at any depth, so nested vertical lanes are included
    /// too.
    /// </summary>
    private List<VerticalSwimlane> GetAllVerticalSwimlane(IShape pShape)
    {
        return pShape.GetAttachAllElement().Where(s => s is not HorizontalSwimlane && s is VerticalSwimlane)
            .Cast<VerticalSwimlane>().ToList();
    }
    private List<HorizontalSwimlane> GetAllHorizontalSwimlane(IShape pShape)
    {
        return pShape.GetAttachAllElement().Where(s => s is HorizontalSwimlane)
            .Cast<HorizontalSwimlane>().ToList();
    }
    private List<VerticalSwimlane> GetAllSwimlane(IShape pShape)
    {
        return pShape.GetAttachAllElement().Where(s => s is VerticalSwimlane)
            .Cast<VerticalSwimlane>().ToList();
    }

    /// <summary>
    /// Lanes never take a secondary attach ID. Other shapes may use one only while this lane has no
    /// sublanes, since a lane with sublanes passes content to its leaves.
    /// </summary>
    public override bool AllowAttachIDSec(IShape shape)
    {
        if (shape is VerticalSwimlane) return false;
        //有子泳道的泳道修改寄宿泳道挂载点时，连带其子泳道挂载点一起修改
        if (Sublanes.Length == 0)
            return true;

        return false;
    }

    /// <summary>
    /// Non-lane shapes whose secondary attach ID names any lane of this orientation in the host;
    /// these are the shapes exchanged around structural edits.
    /// </summary>
    private List<IShape> GetSecIDIsSwShapes(IShape pshape)
    {
        var otherAll = Diagram.GetAllElement<IShape>()
            .Where(s => s is not VerticalSwimlane && !string.IsNullOrEmpty(s.AttachIDSec));
        if (this is HorizontalSwimlane)
        {
            List<HorizontalSwimlane> list = GetAllHorizontalSwimlane(pshape);
            return AddExistSecIDShapes(list, otherAll);
        }
        else
        {
            List<VerticalSwimlane> list = GetAllVerticalSwimlane(pshape);
            return AddExistSecIDShapes(list, otherAll);
        }
    }

    /// <summary>
    /// Matches each shape's secondary attach ID against the IDs of the given lanes.
    /// </summary>
    private List<IShape> AddExistSecIDShapes(IEnumerable<VerticalSwimlane> list, IEnumerable<IShape> allShapes)
    {
        var ret = new List<IShape>();
        List<string> ssIDs = list.Select(s => s.ID).ToList();
        foreach (var item in allShapes)
        {
            if (ssIDs.Contains(item.AttachIDSec))
            {
                ret.Add(item);
            }
        }
        return ret;
    }
    
    /// <summary>
    /// Non-lane shapes bound to this lane by either its primary or its secondary attach ID.
    /// </summary>
    private List<IShape> GetCurrSwimlaneAttachAndSecAttach()
    {
        List<IShape> list= Diagram.GetAllElement<IShape>()
            .Where(s => s is not VerticalSwimlane && (s.AttachID == ID || s.AttachIDSec == ID)).ToList();
        return list;
    }
    
    /// <summary>
    /// 限定当前泳道到顶级泳道为止的所有泳道最多拖动宽度为寄宿容器宽度.
    /// </summary>
    /// <param name="movedElem"></param>
    /// <param name="deltaPoint"></param>
    /// <returns></returns>
    private Point GetMoveDeltaPoint(MovedElement movedElem, Point deltaPoint, int index)
    {
        if (RootParentLane.Parent is CrossSwimlane cross)
        {
            //原始挂载点的图形，如果图形衔接在当前的泳道上，或者图形与当前泳道脱离关系并附着CrossSwimlane，则不能给图形梯度
            List<IShape> list = GetCurrSwimlaneAttachAndSecAttach();
            Point[] points = CommonFun.GetPoints(list.ToArray());
            if (index == 2)
            {
                if (movedElem.OrignalPoints[1].X + deltaPoint.X < points[1].X - 1)
                {
                    deltaPoint = deltaPoint.WithX(points[1].X - movedElem.OrignalPoints[1].X + 1);
                }
            }
            else if (index == 3)
            {
                //与上面变宽的方式有点不同，原来变高是临时变为无上下限
                if (movedElem.OrignalPoints[2].Y + deltaPoint.Y + 1 < points[2].Y - 1)
                {
                    deltaPoint = deltaPoint.WithY(points[2].Y - movedElem.OrignalPoints[2].Y + 1);
                }
            }
        }

        return deltaPoint;
    }
    
    /// <summary>
    /// Deleting any lane inside a CrossSwimlane host cascades to the host and everything attached
    /// to it, with the host first. A Body drag cascades to the other top-level lanes, so the row
    /// moves together. Every other case returns an empty list.
    /// </summary>
    public override List<IElement> GetCascadeElements(IElement[] eles, MovedElement movElem, CascadeElemOperType type)
    {
        if (type == CascadeElemOperType.ElemsDelete && RootParentLane.Parent is CrossSwimlane cs)
        {
            List<IElement> list = new();
            var cc = cs.GetAttachAllElement();
            cc.Insert(0, cs);
            foreach (IElement s in cc)
            {
                list.Add(s);
            }

            return list;
        }
        else if (type == CascadeElemOperType.ElemsMove && ElementExtend.IsMoveShape(movElem) && movElem.HitTest != null)
        {
            if (movElem.HitTest.Tag != null && movElem.HitTest.Tag.ToString() == "Body")
            {
                List<VerticalSwimlane> tops = GetTopSwimlanes();
                tops.Remove(this);
                return tops.Cast<IElement>().ToList();
            }
            else
            {
                return new List<IElement>();
            }    
        }

        return new List<IElement>();
    }

    /// <summary>
    /// Sets the same header bottom on every descendant, recursing through each sublane's own
    /// sublanes.
    /// </summary>
    protected virtual void UpdateChildrenHeadBottom(double newHeadBottom)
    {
        //修改弟弟后置节点的匹配头标高度为(valule.newBottom)
        List<VerticalSwimlane>? subSws = FirstSublane != null ? Sublanes.ToList() : new List<VerticalSwimlane>();

        foreach (VerticalSwimlane sw in subSws)
        {
            sw.DoUpdateHeadHeight(newHeadBottom);
            sw.UpdateChildrenHeadBottom(newHeadBottom);
        }
    }
    
    /// <summary>
    /// Follows only whether the pointer is within range.
    /// </summary>
    public override bool AllowIncOrDecSpaceMove(bool isVer, bool increaseSpace, Point mouseScenePt, bool currInRange)
    {
        //只有在外部鼠标键托动的时候，才有机会调用该方法
        return currInRange; //拖动外部鼠标键扩展泳道之前会未雨绸缪的调整原来的后续泳道，防止拖动鼠标键后上方泳道会遮挡的情况。
    }

    public override bool AllowIncOrDecSpaceMoveWhenCross(MoveDirectionType direction, bool increase,
        Point mouseScenePt)
    {
        return false;
    }

    public override bool AllowIncOrDecSpaceMoveWhenCross(IElement parent, MoveDirectionType direction,
        bool increaseSpace, Point mouseScenePt)
    {
        return false;
    }

    /// <summary>
    /// Child elements take part in a space move only along the lane's own axis: up or down for
    /// horizontal lanes, and the vertical direction types for vertical lanes.
    /// </summary>
    public override bool AllowIncOrDecSpaceMoveChildElemsWhenCross(IElement[] childElems, MoveDirectionType direction,
        bool increaseSpace, Point mouseScenePt)
    {
        if (this is HorizontalSwimlane && (direction==MoveDirectionType.DownForHor || direction==MoveDirectionType.UpForHor))
            return true;
        if (this is not HorizontalSwimlane && (direction==MoveDirectionType.DownForVer || direction==MoveDirectionType.UpForVer))
            return true;

        return false;
    }

    /// <summary>
    /// Limits a shrinking space move so the attached element cannot move into the header. The limit
    /// is this lane's origin plus HeadHeight minus the element's origin. Example: top 100, header
    /// 24 and element top 150 give -26, so a requested -40 becomes -26.
    /// </summary>
    public override double ReviseMoveDistaneWhenIncOrDecSpaceNotifyParent(IElement[] movElems, IElement attachElem, double deltaValue, bool isVer)
    {
        Point[] selfScenePs = GetScenePos();
        Point[] attScenePs = attachElem.GetScenePos();
        if (this is HorizontalSwimlane)
        {
            if (!isVer && deltaValue<0)
            {
                double delta = selfScenePs[0].X + HeadHeight - attScenePs[0].X;
                if (delta > deltaValue)
                {
                    return delta;
                }
            }
        }
        else
        {
            if (isVer && deltaValue<0)
            {
                double delta = selfScenePs[0].Y + HeadHeight - attScenePs[0].Y;
                if (delta > deltaValue)
                {
                    return delta;
                }
            }
        }

        return deltaValue;
    }
    
    /// <summary>
    /// After a space change, extends every lane to the union of all lanes: right edges for
    /// horizontal lanes, bottoms for vertical lanes. Lanes are only extended, never shrunk.
    /// </summary>
    public override void IncOrDecSpaceCompletedNotfiyParent(IElement[] eles, IElement childElem)
    {
        base.IncOrDecSpaceCompletedNotfiyParent(eles, childElem);
        //同级横向泳道的所有子元素形成的最小矩形，必须在纵向泳道的右侧
        //同级纵向泳道的所有子元素形成的最小矩形，必须在横向泳道的下方
        List<VerticalSwimlane> lsh = GetAllSwimlanes();
        Rect rect = CommonFun.GetRect(lsh.ToArray());

        if (this is HorizontalSwimlane)
        {
            foreach (var s in lsh)
            {
                var scenePs = s.GetScenePos();
                if (scenePs[1].X < rect.Right)
                {
                    scenePs[1] = scenePs[1].WithX(rect.Right);
                    scenePs[2] = scenePs[2].WithX(rect.Right);
                    Diagram.UpdateBorderPoints(s, scenePs);
                }
            }
        }
        else
        {
            foreach (var s in lsh)
            {
                var scenePs = s.GetScenePos();
                if (scenePs[2].Y < rect.Bottom)
                {
                    scenePs[2] = scenePs[2].WithY(rect.Bottom);
                    scenePs[3] = scenePs[3].WithY(rect.Bottom);
                    Diagram.UpdateBorderPoints(s, scenePs);
                }
            }
        }
    }
}
