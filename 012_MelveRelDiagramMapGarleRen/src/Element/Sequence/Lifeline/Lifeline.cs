/*
 * Models a sequence-diagram lifeline as a six-point shape: points 0–3 are the head rectangle, and
 * points 4–5 are the dashed line that drops from the middle of the head's bottom edge. Dragging
 * runs in two stages. CorrectMovedDeltaPoint limits the delta while the mouse moves, using the
 * MovementToolkit movement that OnMouseDown starts and OnMouseUp clears, and MoveComplete then
 * applies it. DrawBorderFrameWhenIsDrag previews the head being resized symmetrically about the
 * line. SetLineBottom sets where the line ends and respects the persisted HasFrozenLineBottom
 * flag, and attached activations and messages are shifted or re-anchored as the head's borders
 * change. The diagram's LifeHeader is kept in step on create, load, delete, undo and redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline
{
    /// <summary>
    /// 生命线
    /// </summary>
    public class Lifeline : MelveRel.DiagramMap.Core.Model.Shape.Rectangle, IMessageEndpoint
    {
        /// <summary>
        /// 头部固定的顶部位置
        /// </summary>
        internal int FixedTop;

        /// <summary>
        /// 底部延伸
        /// </summary>
        protected int BOTTOM_EXTENSION;

        /// <summary>
        /// Length of the dashed line when the lifeline is placed (60), and the minimum depth below
        /// Bottom that GetOptimalBottom returns.
        /// </summary>
        protected int DEFAULT_LINE_LENGTH;

        /// <summary>
        /// 附着的激活条
        /// </summary>
        protected List<ILifelineAttachement> m_attachements;
        /// <summary>
        /// Backing flag for HasFrozenLineBottom, saved as hasFrozenLineBottom. While it is true,
        /// SetLineBottom moves the line end only when forced, and line hit-testing stops at point 5
        /// instead of the display height.
        /// </summary>
        protected bool m_hasFrozenLineBottom;
        protected bool m_mouseDownFirst;
        protected bool m_restoringLocation;


        /// <summary>
        /// 激活条相对生命线head底部偏移量
        /// </summary>
        public virtual int RelativeVerticalOffsetAttachement => 20;

        /// <summary>
        /// 附着的激活条 ids
        /// </summary>
        private List<string> m_attachmentIDs;
        /// <summary>
        /// Created on first read, so a read never yields null. Setting it stores the ids and, when
        /// the lifeline belongs to a diagram, rebuilds m_attachements by looking up each id; ids
        /// that don't resolve to an ILifelineAttachement are dropped. Without a diagram only the id
        /// list changes.
        /// </summary>
        public List<string> AttachementIDs
        {
            get
            {
                if (m_attachmentIDs == null)
                    m_attachmentIDs = new List<string>();
                return m_attachmentIDs;
            }
            set
            {
                m_attachmentIDs = value;

                if (m_attachements == null)
                    m_attachements = new List<ILifelineAttachement>();

                if (Diagram != null)
                {
                    m_attachements.Clear();
                    foreach (var id in value)
                    {
                        var ele = Diagram.GetElement(id) as ILifelineAttachement;
                        if (ele != null)
                            m_attachements.Add(ele);
                    }
                }
            }
        }
        public virtual bool AboutToBeRemoved => false;
        public virtual bool CouldBeMoved { get; set; }
        public virtual bool HasBeenMoved { get; set; }
        /// <summary>
        /// True only while CouldBeMoved is set and the lifeline hasn't moved yet in this pass.
        /// Assigning it sets CouldBeMoved and always resets HasBeenMoved.
        /// </summary>
        public virtual bool ShouldBeMoved { get => CouldBeMoved && !HasBeenMoved; set { CouldBeMoved = value; HasBeenMoved = false; } }
        /// <summary>
        /// X of the dashed line, the midpoint of head corners 2 and 3; corners at 50 and 150 give
        /// 100.
        /// </summary>
        public virtual double LineX => GetLineX(GetScenePos());
        /// <summary>
        /// Highest Y an attachment may start at, 20 below the head's bottom edge; a head bottom of
        /// 110 gives 130.
        /// </summary>
        public double MinAttachementTop => LineTop.Y + RelativeVerticalOffsetAttachement;
        /// <summary>
        /// For a non-empty border this reads index 5, so it expects the full six-point form.
        /// </summary>
        public virtual Avalonia.Point LineBottom => GetLineBottom(GetScenePos());
        public virtual Avalonia.Point LineTop => GetLineTop(GetScenePos());
        public virtual bool HasFrozenLineBottom
        {
            get => m_hasFrozenLineBottom;
            protected set
            {
                m_hasFrozenLineBottom = value;
            }
        }
        protected IElementEndPointPositionInfer m_infer;
        /// <summary>
        /// Built on first use and cached in m_infer, so every caller shares one LifelineInfer.
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (m_infer == null)
                    m_infer = new LifelineInfer(this);

                return m_infer;
            }
        }

        /// <summary>
        /// True when any Message connected to this lifeline has MessageSort.CreateMessage.
        /// </summary>
        public virtual bool ExistsCreateMessage => GetLines<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>().FirstOrDefault(s => s.MessageSort == MessageSort.CreateMessage) != null;

        /// <summary>
        /// True when any attached activation, in any order, reports IsDeleteActivation.
        /// </summary>
        public virtual bool ExistsDeleteMessage => GetActivations(false).FirstOrDefault(s => s.IsDeleteActivation) != null;

        protected override bool AllowAdjustConnLineWhenBorderChanged { get; set; }

        public Lifeline()
        {
            FixedTop = 70;
            BOTTOM_EXTENSION = 30;
            DEFAULT_LINE_LENGTH = 60;

            AllowAlignByElem = false;
            AllowAlignByGrid = false;
            AllowExpandWhenChildAttach = false;
            AllowGotoMark = false;
            VisibleOptimalSize = false;
            AllowAdjustConnLineWhenBorderChanged = false;
            this.AllowDragSizeWhenCreating = false;
        }
        /// <summary>
        /// Halves DefaultWidth and DefaultHeight with integer division, so an odd size loses a
        /// unit. For centre (200,100) and a 100×40 default, the head spans (150,80)–(250,120) and
        /// the line runs from (200,120) to (200,180).
        /// </summary>
        public override void SetBorderPos(Point centerPointInScene)
        {
            int w_offset = this.DefaultWidth / 2;
            int h_offset = this.DefaultHeight / 2;

            Point[] ps = new Point[]{new Point(centerPointInScene.X - w_offset,centerPointInScene.Y - h_offset),
                                   new Point(centerPointInScene.X + w_offset,centerPointInScene.Y - h_offset),
                                   new Point(centerPointInScene.X + w_offset,centerPointInScene.Y + h_offset),
                                   new Point(centerPointInScene.X - w_offset,centerPointInScene.Y + h_offset),
                                   new Point(centerPointInScene.X,centerPointInScene.Y + h_offset),
                                   new Point(centerPointInScene.X,centerPointInScene.Y + h_offset + DEFAULT_LINE_LENGTH),
                                  };
            AddBorderPoint(ps, false);
        }

        public override void CreatedElement(IDiagram diagram)
        {
            base.CreatedElement(diagram);

            // The diagram value LifeLifeExpand steers creation. When it is absent and text
            // metadata exists, the head is sized to fit and aligned with the other lifelines.
            var lifeLifeExpand = diagram.GetValue("LifeLifeExpand");
            if (TextMeta != null && lifeLifeExpand == null)
            {
                SetOptimalSize(SetSizeType.Set);
                SyncProperties();
            }

            // Lengthening runs when the flag is absent or true; a non-null value that isn't a bool
            // counts as false.
            if (lifeLifeExpand == null || (lifeLifeExpand is bool && (bool)lifeLifeExpand))
            {
                LifelineExtensions.LengthenLifelines(diagram);
            }

            var custom = Diagram.Canvas;

            // The canvas inferer is replaced only when it isn't already a CanvasRandomInferer.
            if (custom != null && !(custom.EndPointPostionInfer is CanvasRandomInferer))
            {
                custom.EndPointPostionInfer = new CanvasRandomInferer(custom);
            }

            // The header strip gets this lifeline only when it exists and is visible.
            if (Diagram.LifeHeader != null&&Diagram.LifeHeader.IsVisible )
                Diagram.LifeHeader.AddLifelineHeader(this);  
        }

        /// <summary>
        /// Moves the element by FixedTop − Top so the head top lands on FixedTop; a Top of 120
        /// moves it by −50. If another lifeline exists and this one has six points, its point 5 Y
        /// is copied so both dashed lines end at the same depth.
        /// </summary>
        protected virtual void SyncProperties()
        {
            Point[] ps = GetScenePos();
            MoveElement(0, FixedTop - Top);

            var otherLifeline = LifelineExtensions.GetOtherLifeline(Diagram, this);
            if (otherLifeline != null)
            {
                var opts = otherLifeline.GetScenePos();
                // Positions are read again because the vertical move above changed them.
                ps = GetScenePos();
                if ((ps.Length == 6 && ps[5].Y != opts[5].Y))
                {
                    ps[5] = ps[5].WithY(opts[5].Y);
                    Diagram.UpdateBorderPoints(this, ps);
                }
            }
        }

        /// <summary>
        /// Gives the base rectangle drawing only the four head corners, then draws points 4–5 as a
        /// dashed line.
        /// </summary>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Point[] ps = new Point[] { screenPs[0], screenPs[1], screenPs[2], screenPs[3] };
            base.DrawBorder(context, dgm, ps);

            if (screenPs.Length == 6)
            {
                // The shared BorderPattern is switched to Dash just for the line and restored
                // afterwards, so the head outline keeps its own style on later draws.
                var lineDashStyle = BorderPattern.DashStyle;

                BorderPattern.DashStyle = LineDashStyle.Dash;
                context.DrawLine(BorderPattern.Pen, screenPs[4], screenPs[5]);
                BorderPattern.DashStyle = lineDashStyle;
            }
        }

        /// <summary>
        /// Fills only the head, since the line has no area.
        /// </summary>
        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Point[] ps = new Point[] { screenPs[0], screenPs[1], screenPs[2], screenPs[3] };
            base.FillShape(context, dgm, ps);
        }

        /// <summary>
        /// Only the element under the mouse adjusts its preview. When one corner handle is dragged,
        /// the preview is rebuilt so the opposite side moves the other way and the head stays
        /// centred on the line; corners 0 and 3 are the left side. When the whole shape is dragged,
        /// the active movement draws outlines shifted by the horizontal delta only.
        /// </summary>
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            if (dgm.GetMouseClickElement() == this)
            {
                if (mov.MovedPoints.Count == 1)
                {
                    var oriPs = mov.OrignalPoints;
                    var newPs = mov.NewPoints.ToArray();

                    var movIndex = mov.MovedPoints[0].Index;
                    if (movIndex == 0 || movIndex == 3)
                    {
                        // The helper rewrites mov.NewPoints in place, and the scene points it
                        // returns are converted to diagram coordinates before drawing.
                        screenPs = dgm.GetDiagramPtsByScenePts(GetBorderWhenDragToLeft(mov, oriPs, newPs));
                    }
                    else
                    {
                        screenPs = dgm.GetDiagramPtsByScenePts(GetBorderWhenDragToRight(mov, oriPs, newPs));
                    }
                }
                else
                {
                    if (mov.IsMoveShape())
                    {
                        IElementMovement movement = MovementToolkit.GetMovement(dgm);
                        if (movement != null)
                            movement.DrawElementProfiles(context, dgm, new Point(mov.GetDeltaX(), 0));
                    }
                }

            }
            base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
        }

        private Point[] GetBorderWhenDragToLeft(MovedElement mov, Point[] oriPs, Point[] newPs)
        {
            double deltaX = newPs[0].X - oriPs[0].X;

            if (deltaX < 0)
            {
                mov.NewPoints[1] = new Point(newPs[1].X - deltaX, newPs[1].Y);
                mov.NewPoints[2] = new Point(mov.NewPoints[1].X, newPs[2].Y);
            }
            else if (deltaX > 0)
            {
                Size size = GetOptimalSize(OptimalSizeType.HeadPart);
                if ((oriPs[1].X - oriPs[0].X - deltaX * 2) < size.Width)
                {
                    deltaX = oriPs[4].X - size.Width / 2 - oriPs[0].X;
                    mov.NewPoints[0] = new Point(oriPs[0].X + deltaX, oriPs[0].Y);
                    mov.NewPoints[3] = new Point(mov.NewPoints[0].X, oriPs[3].Y);
                }
                mov.NewPoints[1] = new Point(oriPs[1].X - deltaX, oriPs[1].Y);
                mov.NewPoints[2] = new Point(mov.NewPoints[1].X, oriPs[2].Y);
            }

            return mov.NewPoints.ToArray();
        }

        private Point[] GetBorderWhenDragToRight(MovedElement mov, Point[] oriPs, Point[] newPs)
        {
            double deltaX = newPs[1].X - oriPs[1].X;

            if (deltaX > 0)
            {
                mov.NewPoints[0] = new Point(oriPs[0].X - deltaX, oriPs[0].Y);
                mov.NewPoints[3] = new Point(mov.NewPoints[0].X, newPs[3].Y);
            }
            else if (deltaX < 0)
            {
                Size size = GetOptimalSize(OptimalSizeType.HeadPart);
                if ((oriPs[1].X - oriPs[0].X + deltaX * 2) < size.Width)
                {
                    deltaX = oriPs[4].X + size.Width / 2 - oriPs[1].X;
                    mov.NewPoints[1] = new Point(oriPs[1].X + deltaX, oriPs[1].Y);
                    mov.NewPoints[2] = new Point(mov.NewPoints[1].X, oriPs[2].Y);
                }
                mov.NewPoints[0] = new Point(oriPs[0].X - deltaX, oriPs[1].Y);
                mov.NewPoints[3] = new Point(mov.NewPoints[0].X, mov.NewPoints[3].Y);
            }

            return mov.NewPoints.ToArray();
        }

        /// <summary>
        /// A hit inside the head selects the whole element. Outside it, the four head corners are
        /// resize handles and are reported with their index for MovingLifelinePoint and
        /// MoveLifelinePoint. A four-point border has no line to hit; otherwise the line from point
        /// 4 is tested with a 0.2 tolerance, and a miss returns null.
        /// </summary>
        public override HitTest OnHitTest(IDiagram diagram, Point scenePoint, MouseState mouseState)
        {
            if (IsInHead(scenePoint))
            {
                return new HitTest(scenePoint, this, HitTestCode.BorderInside, this, Cursors.Default, Cursors.Default);
            }

            else
            {
                Point[] ps = this.GetScenePos();
                if (ps.Length == 0)
                    return null;

                for (int i = 0; i < 4; i++)
                {
                    if (GeoToolkit.GetRect(ps[i]).Contains(scenePoint))
                    {
                        return new HitTest(scenePoint, this, HitTestCode.BorderPoint, new MovedPoint(i, ps[i]), Cursors.Cross, Cursors.Cross);
                    }
                }

                if (ps.Length == 4)
                    return null;


                // An unfrozen line is clickable down to the diagram's full display height, not
                // just to its stored end.
                double lineBottom = Diagram.DisplayHeight;
                if (HasFrozenLineBottom)
                    lineBottom = ps[5].Y;
                if (GeoToolkit.PtInLine(scenePoint, ps[4], new Point(ps[4].X, lineBottom), 0.2f))
                {
                    return new HitTest(scenePoint, this, HitTestCode.BorderInside, this, Cursors.Default, Cursors.Default);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Tests the point against the rectangle spanned by corners 0–3.
        /// </summary>
        protected bool IsInHead(Point point)
        {
            Point[] ps = this.GetScenePos();
            return GeoToolkit.GetRect(new Point[] { ps[0], ps[1], ps[2], ps[3] }).Contains(point);
        }

        /// <summary>
        /// Starts the movement that CorrectMovedDeltaPoint and MoveComplete use until OnMouseUp
        /// clears it. A lone lifeline, or a selection that MovementToolkit reports as lifelines,
        /// uses Lifeline mode; any other multiple selection uses MultipleElements.
        /// </summary>
        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            base.OnMouseDown(e);

            if (Diagram.Selections.Length <= 1)
                MovementToolkit.InitMovement(Diagram, MovementMode.Lifeline, this);
            else
            {
                if (MovementToolkit.IsLifelinesSelected(Diagram))
                    MovementToolkit.InitMovement(Diagram, MovementMode.Lifeline, this);
                else
                    MovementToolkit.InitMovement(Diagram, MovementMode.MultipleElements, this);
            }
        }

        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            base.OnMouseUp(e);
            MovementToolkit.Clear(Diagram);
        }

        /// <summary>
        /// Whole-shape moves and single-handle drags are limited by different rules.
        /// </summary>
        public override Point CorrectMovedDeltaPoint(IDiagram diagram, MovedElement movedElem, Point deltaPoint)
        {
            if (movedElem.IsMoveShape())
                return MovingLifeline(movedElem, deltaPoint);
            else
                return MovingLifelinePoint(movedElem, deltaPoint);
        }
        /// <summary>
        /// 修正生命线整体移动时的偏移量
        /// </summary>
        protected virtual Point MovingLifeline(MovedElement movedElem, Point deltaPoint)
        {
            // With an active Lifeline or MultipleElements movement, the delta is reduced to one
            // axis. A vertical movement keeps only a revised Y; a horizontal one keeps a revised
            // X, which GetDeltaPt may limit further.
            MovementMode moveMode = MovementToolkit.GetMovementMode(Diagram);
            if (moveMode == MovementMode.Lifeline || moveMode == MovementMode.MultipleElements)
            {
                IElementMovement movement = MovementToolkit.GetMovement(Diagram, moveMode);
                if (movement != null)
                {
                    double deltaX = deltaPoint.X;
                    double deltaY = deltaPoint.Y;

                    if (movement.IsVerticalMovement)
                    {
                        deltaX = 0;
                        deltaY = movement.Revise(deltaPoint.Y);
                    }
                    else
                    {
                        deltaX = movement.Revise(deltaPoint.X);
                        deltaY = 0;

                        var p = GetDeltaPt(new Point(deltaX, deltaY));
                        deltaX = p.X;
                        deltaY = p.Y;
                    }

                    deltaPoint = new Point(deltaX, deltaY);
                    return deltaPoint;
                }
            }

            // Used when no suitable movement is active: the drag becomes purely horizontal.
            deltaPoint = deltaPoint.WithY(0);
            return deltaPoint;
        }

        /// <summary>
        /// 获取移动点
        /// </summary>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        private Point GetDeltaPt(Point deltaPoint)
        {
            // Limits the horizontal delta so related items stay on the canvas. The first key point
            // of each DurationConstraint tied to this lifeline must stay at X ≥ 10; a key point at
            // 30 with deltaX −50 gives 30 − 10 − 50 < 0, so deltaX becomes −20. Each clamp only
            // raises deltaX, so the strictest one wins.
            var list = Diagram.GetAllElement(false);
            var times = list.Where(s => s is DurationConstraint).Cast<DurationConstraint>();
            List<LostMessage> lostMag;

            foreach (var durationConstraint in times)
            {
                if (durationConstraint.GetConnLifeline(true) == this || durationConstraint.GetConnLifeline(false) == this)
                {
                    var ps = durationConstraint.GetKeyPoints();
                    if (ps.Length != 0)
                    {
                        double diff = ps[0].X - 10;
                        if (deltaPoint.X + diff < 0) //只要拖动后判断内部元素超出边框则不允许移动
                            deltaPoint = deltaPoint.WithX(10 - ps[0].X);
                    }
                }
            }

            lostMag = GetLostMessages();

            foreach (LostMessage lostMessage in lostMag)
            {
                // The circle end may be the source or the target; the source is checked first. Its
                // first point must stay at X ≥ 0.
                CircleEndpoint item = lostMessage.GetSourceElement() as CircleEndpoint;
                if (item == null)
                {
                    item = lostMessage.GetTargetElement() as CircleEndpoint;
                }

                if (item != null)
                {
                    var endPs = item.GetScenePos();
                    if (endPs[0].X + deltaPoint.X < 0)
                        deltaPoint = deltaPoint.WithX(-endPs[0].X);
                }
            }

            return deltaPoint;

        }

        /// <summary>
        /// 返回附着图形中的所有LostMeaage列表
        /// </summary>
        /// <returns></returns>
        public List<LostMessage> GetLostMessages()
        {
            // Gathers LostMessage lines from each shape GetAttachAllElement returns. Unlike
            // GetAllMessage, it makes no duplicate check.
            List<LostMessage> lostMessagesLists = new List<LostMessage>();
            var attachList = GetAttachAllElement();

            foreach (IShape shape in attachList)
            {
                foreach (LostMessage item in shape.GetLines().Where(s => s is LostMessage))
                {
                    lostMessagesLists.Add(item); ;
                }
            }
            return lostMessagesLists;

        }

        /// <summary>
        /// With no moved point the delta passes through unchanged. Points 4 and 5 return
        /// EmptyPoint, so the line ends can't be dragged directly.
        /// </summary>
        protected virtual Point MovingLifelinePoint(MovedElement movedElem, Point deltaPoint)
        {
            if (movedElem.MovedPoints.Count == 0)
                return deltaPoint;

            var pointIndex = movedElem.MovedPoints[0].Index;

            if (pointIndex == 4 || pointIndex == 5)
                return ExtendClass.EmptyPoint;


            else
            {
                double deltaX = deltaPoint.X;

                // pointIndex % 3 == 0 selects the left corners 0 and 3, so this branch is a
                // shrink: a left corner moving right or a right corner moving left. The width is
                // kept at or above the main part's optimal width; for a width of 120 and an
                // optimal width of 80, a deltaX of +60 becomes 40. Y is always dropped.
                if ((pointIndex % 3 == 0 && deltaX > 0) || (pointIndex % 3 != 0 && deltaX < 0))
                {
                    Size optimalSize = GetMainPartOptimalSize();
                    if (deltaX > 0)
                    {
                        if (deltaX > Size.Width - optimalSize.Width)
                            deltaX = Size.Width - optimalSize.Width;
                    }
                    else
                    {
                        if (deltaX < optimalSize.Width - Size.Width)
                            deltaX = optimalSize.Width - Size.Width;
                    }
                }

                return new Point(deltaX, 0);
            }
        }

        public override void MoveComplete(MovedElement movedElem)
        {
            // Other elements in the same drag return at once, so the move is finished only by the
            // lifeline under the mouse.
            if (Diagram.GetMouseClickElement() != this)
                return;

            if (movedElem.IsMoveShape())
                MoveLifeline(movedElem);
            else
                MoveLifelinePoint(movedElem);
        }

        /// <summary>
        /// Applies the drag through the active movement: Lifeline mode passes the X delta,
        /// MultipleElements mode passes the Y delta, and a zero delta is skipped. Afterwards every
        /// ILifelineAssociation in the diagram runs ExtendWidth, even when nothing moved.
        /// </summary>
        protected virtual void MoveLifeline(MovedElement movedElem)
        {
            MovementMode moveMode = MovementToolkit.GetMovementMode(Diagram);
            if (moveMode == MovementMode.Lifeline || moveMode == MovementMode.MultipleElements)
            {
                double deltaMove = moveMode == MovementMode.Lifeline ? movedElem.GetDeltaX() : movedElem.GetDeltaY();
                IElementMovement movement = MovementToolkit.GetMovement(Diagram, moveMode);

                if (deltaMove != 0 && movement != null)
                    movement.Move(deltaMove);

                var attachs = Diagram.GetAllElement<ILifelineAssociation>(false);
                foreach (ILifelineAssociation attach in attachs)
                {
                    attach.ExtendWidth();
                }
            }
        }

        /// <summary>
        /// Measures how far the line X moved. LineX averages corners 2 and 3, so a one-sided drag
        /// moves it by half. With corners at 100 and 200 (line at 150), dragging the left corner to
        /// 80 puts the line at 140; deltaX is −10, so the lifeline is shifted by +10. Attached
        /// shapes then shift by −|deltaX| for a left corner or by deltaX for a right corner.
        /// </summary>
        protected virtual void MoveLifelinePoint(MovedElement movedElem)
        {
            int pointIndex = movedElem.GetPointIndex();
            double oldLineX = GetLineX(movedElem.OrignalPoints);
            double newLineX = GetLineX(movedElem.NewPoints);

            double deltaX = newLineX - oldLineX;
            double deltaY = movedElem.GetDeltaY(pointIndex);

            if (0 != deltaX)
            {
                this.MoveHorizontally(-deltaX);
                var attachs = GetAttachElement(false);
                if (attachs.IsNotEmpty())
                {
                    if (pointIndex == 0 || 3 == pointIndex)
                    {
                        if (deltaX > 0)
                            attachs.MoveHorizontally(-deltaX);
                        else
                            attachs.MoveHorizontally(deltaX);
                    }
                    else
                        attachs.MoveHorizontally(deltaX);
                }
                deltaX = 0;
            }
        }

        /// <summary>
        /// A frozen bottom ignores the call unless isMandatory is set. Only point 5's Y changes,
        /// and only on a six-point border with a different value, so a call that would change
        /// nothing sends no update to the diagram.
        /// </summary>
        public virtual void SetLineBottom(double lineBottom, bool isMandatory = false)
        {
            if (!HasFrozenLineBottom | isMandatory)
            {
                Point[] ps = GetScenePos();
                if (ps.Length == 6 && ps[5].Y != lineBottom)
                {
                    ps[5] = new Point(ps[5].X, lineBottom);
                    Diagram.UpdateBorderPoints(this, ps);
                }
            }
        }

        /// <summary>
        /// Starts at Bottom + DEFAULT_LINE_LENGTH, then looks at the attached shapes plus every
        /// ILifelineAssociation listing this ID. The shape that ElementYMaxComparer orders last
        /// gives a candidate 30 below its Bottom, and the larger value wins. A Bottom of 180 gives
        /// 240; a last shape ending at 300 gives 330, which is returned.
        /// </summary>
        public double GetOptimalBottom()
        {
            double bottom = Bottom + DEFAULT_LINE_LENGTH;
            List<ILifelineAssociation> associations = Diagram.GetAllElement<ILifelineAssociation>(false).Where(s => s.LifelineIds.Contains(ID)).ToList();
            List<IShape> attachs = GetAttachElement(false);
            attachs.AddRange(associations);
            if (attachs.Count > 0)
            {
                if (attachs.Count > 1)
                    attachs.Sort(new ElementYMaxComparer());
                IShape lastChild = attachs[attachs.Count - 1];
                double temp = lastChild.Bottom + BOTTOM_EXTENSION;
                bottom = Math.Max(temp, bottom);
            }
            return bottom;
        }

        /// <summary>
        ///获取线上距离
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetPointDistance(int borderNo, Avalonia.Point point)
        {
            // Returns the point's Y below Top, whatever borderNo is. Convert.ToInt32 rounds halves
            // to even, so 12.5 becomes 12.
            return System.Convert.ToInt32(point.Y - Top);
        }

        /// <summary>
        /// Normal and invisible activations sit 5 left of the line, delete markers 10 left, with
        /// the top raised to MinAttachementTop. LineX 150, a requested top of 100 and
        /// MinAttachementTop 130 give (145,130); Delete gives (140,130).
        /// </summary>
        public virtual Avalonia.Point GetActivationLocation(ActivationType activationType, double activationTop)
        {
            double top = GetActivationTop(activationTop);
            switch (activationType)
            {
                case ActivationType.Normal:
                    return new Point(LineX - 5, top);
                case ActivationType.Invisible:
                    return new Point(LineX - 5, top);
                case ActivationType.Delete:
                    return new Point(LineX - 10, top);
                default:
                    return new Point(LineX - 5, top);
            }
        }

        public virtual double GetActivationTop(double activationTop)
        {
            // Only Y values smaller than MinAttachementTop are raised; larger ones pass unchanged.
            if (activationTop < MinAttachementTop)
                activationTop = MinAttachementTop;
            return activationTop;
        }

        protected virtual double GetLineX(IList<Point> points)
        {
            // Fewer than four points give 0.
            if (points.Count > 3)
                return (points[2].X + points[3].X) / 2;
            else
                return 0;
        }

        protected virtual Point GetLineBottom(Point[] points)
        {
            // A non-empty border is read at index 5, so it must have six points.
            if (points.IsNotEmpty())
            {
                return new Point(GetLineX(points), points[5].Y);
            }
            else
            {
                return ExtendClass.EmptyPoint;
            }
        }

        protected virtual Point GetLineTop(Point[] points)
        {
            if (points.IsNotEmpty())
            {
                // The line starts at the head's bottom edge, at point 3's Y.
                return new Point(GetLineX(points), points[3].Y);
            }
            else
            {
                return ExtendClass.EmptyPoint;
            }
        }

        public List<Activation.Activation> GetActivations(bool sort = true, params Activation.Activation[] excluded)
        {
            var container = new List<Activation.Activation>();

            // Excluded activations are copied into a list so each candidate can be checked with
            // Contains; a null params array excludes nothing.
            if (excluded != null)
                container.AddRange(excluded);

            var attachs = GetAttachElement<Activation.Activation>().Where(s => !container.Contains(s)).ToList();
            if (sort)
                return attachs.SortByLocation();
            else
                return attachs;
        }

        public List<Activation.Activation> GetActivations(ActivationType activationType, bool sort = true, params Activation.Activation[] excluded)
        {
            // Drops activations of Delete type from the unsorted list, and sorts only when
            // something remains.
            var list = GetActivations(false, excluded).Where(s => s.ActivationType != ActivationType.Delete).ToList();
            if (list.IsNotEmpty() && sort)
                return list.SortByLocation();
            else
                return list;
        }

        /// <summary>
        /// Moves the element by deltaY. When moveOthers is set, its connected lines and attached
        /// shapes are then shifted by −deltaY; CreateMessage lines are left out of that opposite
        /// shift.
        /// </summary>
        public virtual void MoveVertically(double deltaY, bool moveOthers = true)
        {
            this.MoveElement(0, deltaY);
            if (moveOthers)
            {
                var attachs = GetLines().Where(s => !(s is CreateMessage)).ToList();
                attachs.MoveVertically(-deltaY);
                GetAttachElement(false).MoveVertically(-deltaY);
            }
        }

        /// <summary>
        /// Gathers messages from this lifeline and every attached shape. Contains skips a message
        /// reached through more than one of them.
        /// </summary>
        public List<Message.Message> GetAllMessage(bool sort = true)
        {
            var attachs = new List<Message.Message>();
            var shapes = GetAttachAllElement();
            shapes.Add(this);

            foreach (var shape in shapes)
            {
                foreach (var line in shape.GetLines<Message.Message>())
                {
                    if (!attachs.Contains(line))
                    {
                        attachs.Add(line);
                    }
                }
            }
            if (sort)
                return attachs.SortByLocation();
            else
                return attachs;
        }



        public virtual void SetFrozenLineBottom(double lineBottom)
        {
            // Sets the flag through Diagram.UpdateValue, then forces the end to move so the new
            // freeze can't block it.
            Diagram.UpdateValue(this, "HasFrozenLineBottom", true, false);
            SetLineBottom(lineBottom, true);
        }

        /// <summary>
        /// After unfreezing, lenthen matches the line end to another lifeline when one exists, or
        /// otherwise uses GetOptimalBottom. Both calls are non-mandatory, so they depend on the
        /// flag update above having taken effect.
        /// </summary>
        public virtual void ClearFrozenLineBottom(bool lenthen = true)
        {
            Diagram.UpdateValue(this, "HasFrozenLineBottom", false, false);

            if (lenthen)
            {
                var otherLifeline = LifelineExtensions.GetOtherLifeline(Diagram, this);
                if (otherLifeline != null)
                    SetLineBottom(otherLifeline.LineBottom.Y);
                else
                {
                    double bottom = GetOptimalBottom();
                    SetLineBottom(bottom);
                }
            }
        }

        public virtual double GetActivationLeft()
        {
            // Same X as a normal activation in GetActivationLocation.
            return LineX - 5;
        }

        public virtual DeleteActivation GetDeleteActivation()
        {
            // Searches the sorted list, so it returns the first DeleteActivation by location, or
            // null.
            return GetActivations().FirstOrDefault(s => s is DeleteActivation) as DeleteActivation;
        }

        /// <summary>
        /// Keeps the line at the head centre. If point 4 is off the midpoint of corners 0 and 1, or
        /// off the head's bottom, points 4 and 5 are recentred, sent back to the diagram, and the
        /// attachments follow the centre. Otherwise a change in width shifts the activations by
        /// minus the left edge's move. Only six-point borders are handled.
        /// </summary>
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);

            if (newPs.Length == 6)
            {
                double centerX = (newPs[0].X + newPs[1].X) / 2;
                if (newPs[4].X != centerX || newPs[3].Y != newPs[4].Y)
                {
                    newPs[4] = new Point(centerX, newPs[3].Y);
                    newPs[5] = new Point(centerX, newPs[5].Y);

                    // If UpdateBorderPoints raises this handler again, point 4 is now centred, so
                    // that pass takes the else branch.
                    Diagram.UpdateBorderPoints(this, newPs);

                    AdjustAttachWhenBorderChanged(oldPs, newPs);
                }
                else
                {
                    double oriWidth = oldPs[1].X - oldPs[0].X;
                    double newWidth = newPs[1].X - newPs[0].X;
                    if (oriWidth != newWidth)
                    {
                        double offsetX = newPs[0].X - oldPs[0].X;
                        if (offsetX != 0)
                        {
                            GetActivations(false).MoveHorizontally(-offsetX);
                        }
                    }
                    NotifyMessageWhenLifeMove(newPs[0].X - oldPs[0].X);
                }
            }
        }

        /// <summary>
        /// Moves every attached shape by the change in the head centre; a head going from 100–200
        /// to 120–220 moves them by 20. No change returns early.
        /// </summary>
        private void AdjustAttachWhenBorderChanged(Point[] oldPs, Point[] newPs)
        {
            double oldCenterX = 0.5 * (oldPs[0].X + oldPs[1].X);
            double newCenterX = 0.5 * (newPs[0].X + newPs[1].X);
            double deltaX = newCenterX - oldCenterX;

            if (deltaX == 0)
                return;

            List<IShape> attaches = GetAttachElement(false);
            foreach (var attach in attaches)
            {
                attach.MoveElement(deltaX, 0);
            }
        }

        private void NotifyMessageWhenLifeMove(double deltaX)
        {
            if (!Diagram.IsOperatingUndoCommand)
            {
            }
        }

        public override bool AllowAttachBy(IShape srcShape)
        {
            // Only activations and state invariants may attach to a lifeline.
            return srcShape is Activation.Activation || srcShape is StateInvariant;
        }

        public override bool AllowMoveByKey(IElement[] eles, KeyType type)
        {
            // The up and down keys never move a lifeline; other keys use the base rule.
            if (type == Core.Common.KeyType.Up || type == KeyType.Down)
                return false;

            return base.AllowMoveByKey(eles, type);
        }

        public virtual void AfterCreatingMessage(Message.Message message)
        {
            if (message is CreateMessage)
                ExpandBottomWhenHaveDeleteMsgOfCreateCreatingMsg(message);
        }

        /// <summary>
        /// For a frozen line with a delete activation, forces the line end to that activation's
        /// centre Y; otherwise nothing changes.
        /// </summary>
        private void ExpandBottomWhenHaveDeleteMsgOfCreateCreatingMsg(Message.Message message)
        {
            if (HasFrozenLineBottom)
            {
                var bar = GetActivations().FirstOrDefault(s => s.IsDeleteActivation) as DeleteActivation;
                if (bar != null)
                {
                    SetLineBottom(bar.Center.Y, true);
                }
            }
        }

        public virtual void AfterMovingMessage(Message.Message message)
        {
        }

        public virtual void AfterRemovingMessage(Message.Message message)
        {
            // Runs only when the removed message is a create message ending on this lifeline and
            // the lifeline isn't deleted. The head returns to FixedTop and all lifelines are
            // lengthened. Re-anchoring to the delete activation also needs a CreateMessage
            // instance, not just the sort.
            if (message.End.AttachElem == this && message.MessageSort == MessageSort.CreateMessage && !this.IsDeleted())
            {
                RestoreDefaultTopLocation();
                LifelineExtensions.LengthenLifelines(Diagram);

                if (message is CreateMessage)
                    ExpandBottomWhenHaveDeleteMsgOfCreateCreatingMsg(message);
            }
        }

        public virtual void RestoreDefaultTopLocation()
        {
            // A Top of 150 gives −80; zero skips the move.
            double deltaY = FixedTop - Top;
            if (0 != deltaY)
                MoveVertically(deltaY, true);
        }

        public virtual void CouldBeRemoved(Message.Message aboutToBeRemoved)
        {
        }

        public virtual void DrawProfile(DrawingContext graphics, Pen pen, Point deltaPoint)
        {
            // Offsets the diagram points by deltaPoint, then outlines the closed head and the
            // line; a border without six points draws nothing.
            Point[] rectPs = GeoToolkit.GetPoints(GetDiagramPos(), deltaPoint);
            if (rectPs.Length == 6)
            {
                graphics.DrawLines(pen, new Point[] { rectPs[0], rectPs[1], rectPs[2], rectPs[3], rectPs[0] });
                graphics.DrawLine(pen, rectPs[4], rectPs[5]);
            }
        }

        /// <summary>
        /// Compares the message's cross point with the head edges by exact equality. As the source,
        /// a point on Left means Left and anything else Right; as the target, a point on Right
        /// means Right and anything else Left. The start is checked first, and a null or unattached
        /// message gives None.
        /// </summary>
        public virtual Borders GetBorder(Message.Message message)
        {
            if (message != null)
            {
                var src = message.Start;
                if (src.AttachElem == this)
                    return (src.GetCrossPoint(false, false).X == Left ? Borders.Left : Borders.Right);

                var end = message.End;
                if (end.AttachElem == this)
                    return (end.GetCrossPoint(false, false).X == Right ? Borders.Right : Borders.Left);
            }
            return Borders.None;
        }

        /// <summary>
        /// Returns a new empty list whatever the arguments; the source and target variants below do
        /// the same.
        /// </summary>
        public virtual List<Message.Message> GetMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            return new List<Message.Message>();
        }

        public virtual List<Message.Message> GetSourceMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            return new List<Message.Message>();
        }

        public virtual List<Message.Message> GetTargetMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            return new List<Message.Message>();
        }

        /// <summary>
        /// Needs a non-zero delta and ShouldBeMoved. Clearing ShouldBeMoved right after the move
        /// makes repeat calls in the same pass do nothing. Messages are then moved by −deltaY
        /// through LifelineExtensions, and activations by +deltaY.
        /// </summary>
        public virtual void Move(double deltaY)
        {
            if (0 != deltaY && ShouldBeMoved)
            {
                MoveVertically(deltaY, true);
                ShouldBeMoved = false;

                LifelineExtensions.MoveMessageVertically(this, -deltaY);

                var ebs = GetActivations();
                if (ebs.IsNotEmpty())
                {
                    foreach (var eb in ebs)
                        eb.MoveVertically(deltaY);
                }
            }
        }

        /// <summary>
        /// Ignored unless the message itself should move. The lifeline follows when it is still due
        /// to move, or when the message is a CreateMessage targeting it. Either way HasBeenMoved is
        /// set, so ShouldBeMoved turns false for the rest of the pass.
        /// </summary>
        public virtual void Move(Message.Message message, double deltaY)
        {
            if (!message.ShouldBeMoved)
                return;

            if (ShouldBeMoved)
            {
                MoveVertically(deltaY);
                HasBeenMoved = true;
            }
            else if (message is CreateMessage && (message as CreateMessage).GetTargetElement() == this)
            {
                MoveVertically(deltaY);
                HasBeenMoved = true;
            }

        }

        /// <summary>
        /// 头部移动最小距离
        /// </summary>
        public virtual double Revise(double deltaY)
        {
            // Limits a vertical head move. Upward it can't pass FixedTop: a Top of 100 with deltaY
            // −50 gives −30. Downward, the uppermost attached endpoint that can't move must stay
            // at or below MinAttachementTop: with its top at 200 and MinAttachementTop at 130,
            // deltaY is capped at 70.
            if (deltaY < 0)
            {
                if (deltaY < FixedTop - Top)
                    deltaY = FixedTop - Top;
            }
            else if (deltaY > 0)
            {
                var attachs = GetAttachElement<IMessageEndpoint>().Where(s => !s.CouldBeMoved);

                if (attachs.Any())
                {
                    var uppermost = attachs.GetUppermost().First();
                    if (deltaY > uppermost.Top - MinAttachementTop)
                        deltaY = uppermost.Top - MinAttachementTop;
                }
            }

            return deltaY;
        }

        /// <summary>
        /// Same upward limit as above. Downward, only activations that can't move count, and Bottom
        /// may go no lower than 20 above the uppermost one: an activation top of 250 with a Bottom
        /// of 200 caps deltaY at 30. With no such activation the delta is unchanged.
        /// </summary>
        public virtual double Revise(Message.Message message, double deltaY)
        {
            if (deltaY < 0)
            {
                double gap = FixedTop - Top;
                if (deltaY < gap)
                    deltaY = gap;
            }
            else if (deltaY > 0)
            {
                var attachs = GetAttachElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation>().Where(s => !s.CouldBeMoved).ToList();
                var uppermost = ElementExtensions.GetUppermost(attachs).FirstOrDefault();

                if (uppermost != null)
                {
                    double minTop = uppermost.Top - RelativeVerticalOffsetAttachement;
                    var gap = minTop - Bottom;

                    if (deltaY > gap)
                        deltaY = gap;
                }
            }

            return deltaY;
        }

        public override void WriteValueTo(Core.Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // The flag is stored as text under hasFrozenLineBottom, after the base values.
            entities.Add(new Core.Common.EntityDefinition("hasFrozenLineBottom", m_hasFrozenLineBottom.ToString()));
        }
        public override void ReadValueFrom(Core.Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // Read straight into the field; isTemplate is passed through to ReadBool.
            m_hasFrozenLineBottom = entities.ReadBool("hasFrozenLineBottom", isTemplate);
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);

            // Unlike CreatedElement, this doesn't check that the header is visible.
            if (Diagram.LifeHeader != null)
            {
                Diagram.LifeHeader.AddLifelineHeader(this);
            }
        }

        /// <summary>
        /// Unbinds this lifeline's ID from fragments that still list it, skipping fragments deleted
        /// in the same batch, then removes its header entry.
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);

            // clear the reference fragment.
            var fragments = Diagram.GetAllElement(false).Where(s => s is Fragment.Fragment).ToArray();
            foreach (Fragment.Fragment fragment in fragments)
            {
                if (!eles.Contains(fragment) && fragment.LifelineIds.FirstOrDefault(s => s == ID) != null)
                {
                    fragment.UnbindLifeline(Diagram, ID);
                }
            }

            if (Diagram.LifeHeader != null)
            {
                Diagram.LifeHeader.RemoveLifelineHeader(this);
            }
        }

        public virtual List<Activation.Activation> GetUppermostActivations(params Activation.Activation[] excluded)
        {
            // Takes the unsorted activations minus the excluded ones and returns the ones
            // GetUppermost picks.
            var activations = GetActivations(false, excluded);
            return activations.GetUppermost();
        }

        public override CopyPointType GetCopyPointType(IElement[] eles)
        {
            return CopyPointType.Relative;
        }

        /// <summary>
        /// Undoing a create removes the header entry, and undoing a delete restores it; RedoCommand
        /// below does the reverse of each.
        /// </summary>
        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
            if (Diagram.LifeHeader != null)
            {
                if (cmd is CreateCommand)
                {
                    Diagram.LifeHeader.RemoveLifelineHeader(this);
                }
                else if (cmd is DeleteCommand)
                {
                    Diagram.LifeHeader.AddLifelineHeader(this);
                }
            }
        }

        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
            if (Diagram.LifeHeader != null)
            {
                if (cmd is CreateCommand)
                {
                    cmd.Diagram.LifeHeader.AddLifelineHeader(this);
                }
                else if (cmd is DeleteCommand)
                {
                    cmd.Diagram.LifeHeader.RemoveLifelineHeader(this);
                }
            }
        }

        public override bool AllowIncOrDecSpaceMove(bool isVer, bool increaseSpace, Point mouseScenePt, bool currInRange)
        {
            // Moves that insert or remove space apply only horizontally, and only when the current
            // element is in range.
            return !isVer && currInRange;
        }
        public override bool AllowIncOrDecSpaceMoveWhenCross(MoveDirectionType direction, bool increase, Point mouseScenePt)
        {
            // Crossing moves are allowed only from left to right or from right to left.
            return direction == MoveDirectionType.Left_To_Right || direction == MoveDirectionType.Right_To_Left;
        }

        /// <summary>
        /// Reshapes this lifeline's points against the bounding rectangle of all lifelines. The
        /// head keeps its height but its top goes to the rectangle's top, point 4 sits on the new
        /// head bottom, and point 5's Y goes to the rectangle's bottom. A head at 70–110 with a
        /// rectangle top of 50 becomes 50–90. Borders without six points are returned unchanged.
        /// </summary>
        public override Point[] GetScenePosWhenWhenIncOrDecSpace()
        {
            var lifes = Diagram.GetAllElement<Lifeline>(false);
            var rect = MelveRel.DiagramMap.Core.Common.CommonFun.GetRect(lifes.ToArray());
            var ps = GetScenePos();
            if (ps.Length == 6)
            {
                var height = ps[2].Y - ps[1].Y;
                ps[0] = ps[0].WithY(rect.Y);
                ps[1] = ps[1].WithY(ps[0].Y);
                ps[2] = ps[2].WithY(ps[1].Y + height);
                ps[3] = ps[3].WithY(ps[2].Y);
                ps[4] = ps[4].WithY(ps[2].Y);
                ps[5] = ps[0].WithY(rect.Bottom);
            }

            return ps;

        }

        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
        }

        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {
            base.OnStereotypeVisTypeChanged(type);
            // Resizes to the optimal size after the stereotype display style changes.
            SetOptimalSize(SetSizeType.Set);
        }

        /// <summary>
        /// Explicit IElement implementation that forwards to the base SetTextVisible.
        /// </summary>
        void IElement.SetTextVisible(bool vis) => base.SetTextVisible(vis);
    }
}
