/*
 * Implements a small circle that is a message end in a sequence diagram. It keeps its centre on
 * the message's attach point, reports which side (left or right) each message touches, and removes
 * itself from the diagram once its message is removed. Messages drive it through the
 * IMessageEndpoint hooks: creation aligns it, Move shifts it when both sides allow, CouldBeRemoved
 * flags it, and AfterRemovingMessage deletes it. Border side is decided by comparing a message's
 * cross point X exactly with Left or Right. Vertical drag is blocked unless the circle's single
 * LostMessage is selected with it.
 */
using Avalonia;
using Avalonia.Media;

using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Shape;

using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap
{
    public class CircleEndpoint : Circle, IMessageEndpoint
    {
        public const int RADIUS = 8;

        public virtual bool AboutToBeRemoved { get; protected set; }

        public virtual bool CouldBeMoved { get; set; }

        public virtual bool HasBeenMoved { get; set; }

        /// <summary>
        /// True only while CouldBeMoved is set and HasBeenMoved is not; setting it writes
        /// CouldBeMoved and always clears HasBeenMoved, so assigning true re-arms a move even after
        /// one was recorded.
        /// </summary>
        public virtual bool ShouldBeMoved
        {
            get
            {
                return CouldBeMoved && !HasBeenMoved;
            }

            set
            {
                CouldBeMoved = value;
                HasBeenMoved = false;
            }
        }

        /// <summary>
        /// Created on first access and cached in m_infer, which the constructor starts at null.
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (null == m_infer)
                    m_infer = new CircleEndpointInfer(this);

                return m_infer;
            }
        }

        public CircleEndpoint()
        {
            m_infer = null;

            // Size comes from RADIUS: 8 * 2 gives a 16x16 box, and MinSize is pinned to that so
            // the circle cannot shrink.
            DefaultWidth = RADIUS * 2;
            DefaultHeight = RADIUS * 2;
            AllowGotoMark = false;
            VisibleOptimalSize = false;
            VisibleSelectedMark = false;
            MinSize = new Size(DefaultWidth, DefaultHeight);
            AllowAlignByGrid = false;
            AllowAlignByElem = false;
        }

        private IElementEndPointPositionInfer m_infer;

        /// <summary>
        /// Arrow-key moves are refused whatever elements or key are given.
        /// </summary>
        public override bool AllowMoveByKey(IElement[] eles, KeyType type)
        {
            return false;
        }

        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            List<LostMessage> lines = GetLines<LostMessage>();
            // Vertical movement is kept only when exactly one LostMessage is attached and that
            // message is also selected, so the two move together; in every other case only the X
            // delta reaches the base.
            if (1 == lines.Count &&
                dgm.Selections.Contains(lines[0]))
            {
                ;
            }
            else
            {
                // 如果不是与丢失消息（LostMessage）连接，则 Y 轴不允许移动。
                deltaPoint = deltaPoint.WithY(0);
            }
            return base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
        }

        /// <summary>
        /// Moves the circle so its MiddleY matches the message's cross point on whichever end
        /// attaches here; for example, a cross point at Y 120 with MiddleY 112 gives deltaY 8, the
        /// circle moves down 8, and the message is moved by -8 with this circle passed along.
        /// </summary>
        public virtual void AfterCreatingMessage(Message.Message message)
        {
            if (ReferenceEquals(message.Start.AttachElem, this)) // 以此元素为源
            {
                Point attachPt = message.Start.GetCrossPoint();
                if (MiddleY != attachPt.Y)
                {
                    double deltaY = attachPt.Y - MiddleY;
                    this.MoveVertically(deltaY);
                    message.MoveVertically(-deltaY, this);
                }
            }
            else if (ReferenceEquals(message.End.AttachElem, this)) // 以此元素为目标
            {
                // 此时由于不知道源端是什么类型的元素，两对象可能都需要调整到适当位置
                Point attachPt = message.End.GetCrossPoint();
                if (MiddleY != attachPt.Y)
                {
                    double deltaY = attachPt.Y - MiddleY;
                    this.MoveVertically(deltaY);
                    message.MoveVertically(-deltaY, this);
                }
            }
        }

        public virtual void AfterMovingMessage(Message.Message message)
        {
        }

        /// <summary>
        /// The circle does not outlive its message: it deletes itself from the diagram as soon as
        /// the message is removed.
        /// </summary>
        public virtual void AfterRemovingMessage(Message.Message message)
        {
            Diagram.RemoveElement(new IElement[] { this });
        }

        /// <summary>
        /// Flags the circle for removal only when msg is non-null, is attached at either end to
        /// this circle, and is itself AboutToBeRemoved; a null or unrelated message clears the flag
        /// instead.
        /// </summary>
        public virtual void CouldBeRemoved(Message.Message msg)
        {
            bool isNeedRemove = false;
            if (null != msg)
            {
                if (!ReferenceEquals(msg.Start.AttachElem, this) &&
                    !ReferenceEquals(msg.End.AttachElem, this))
                    isNeedRemove = false;
                else if (!msg.AboutToBeRemoved)
                    isNeedRemove = false;
                else
                    isNeedRemove = true;
            }
            AboutToBeRemoved = isNeedRemove;
        }

        /// <summary>
        /// Only the outline is drawn (null brush), using the screen rectangle shifted by
        /// deltaPoint.
        /// </summary>
        public virtual void DrawProfile(DrawingContext graphics, Pen pen, Point deltaPoint)
        {
            Rect rect = GetScreenRectangle().Move(deltaPoint);
            graphics.DrawEllipse(null, pen, rect);
        }

        /// <summary>
        /// A start end is Left only when its cross point X equals Left exactly and Right otherwise,
        /// while a target end is Right only on an exact match and Left otherwise; a null or
        /// unattached message gives None.
        /// </summary>
        public virtual Borders GetBorder(Message.Message message)
        {
            if (null != message)
            {
                if (ReferenceEquals(message.Start.AttachElem, this))
                    return message.Start.GetCrossPoint().X == Left ? Borders.Left : Borders.Right;
                else if (ReferenceEquals(message.End.AttachElem, this))
                    return message.End.GetCrossPoint().X == Right ? Borders.Right : Borders.Left;
            }

            return Borders.None;
        }

        public virtual List<Message.Message> GetMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            List<Message.Message> lines = GetMessages(false, excluded);
            // Masking keeps only the left and right bits, so top or bottom bits in the argument
            // are ignored; the list is fetched unsorted and sorting is left to the filtering
            // helper.
            borders &= Borders.VerticalBorders;
            return GetMessages(lines, borders, sort);
        }

        public virtual List<Message.Message> GetMessages(bool sort = true, params Message.Message[] excluded)
        {
            // SelectAs turns the remaining ILine objects into Message.Message instances before the
            // optional sort by sequence number.
            List<Message.Message> lines = GetLines().Exclude(excluded).SelectAs<Message.Message, ILine>();

            if (sort)
                return lines.SortBySequenceNum();
            else
                return lines;
        }

        public virtual List<Message.Message> GetSourceMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            List<Message.Message> lines = GetSourceMessages(false, excluded);
            borders &= Borders.VerticalBorders;
            return GetMessages(lines, borders, sort);
        }

        public virtual List<Message.Message> GetTargetMessages(Borders borders, bool sort = true, params Message.Message[] excluded)
        {
            List<Message.Message> lines = GetTargetMessages(false, excluded);
            borders &= Borders.VerticalBorders;
            return GetMessages(lines, borders, sort);
        }

        public virtual List<Message.Message> GetSourceMessages(bool sort = true, params Message.Message[] excluded)
        {
            // Source is decided by GetSourceElement rather than by Start.AttachElem.
            List<Message.Message> lines = GetLines().Exclude(excluded).Filter(line => ReferenceEquals(line.GetSourceElement(), this)).SelectAs<Message.Message, ILine>();
            if (sort)
                return lines.SortBySequenceNum();
            else
                return lines;
        }

        public virtual List<Message.Message> GetTargetMessages(bool sort = true, params Message.Message[] excluded)
        {
            List<Message.Message> lines = GetLines().Exclude(excluded).Filter(line => ReferenceEquals(line.GetTargetElement(), this)).SelectAs<Message.Message, ILine>();
            if (sort)
                return lines.SortBySequenceNum();
            else
                return lines;
        }

        public virtual void Move(double deltaY)
        {
        }

        /// <summary>
        /// Nothing happens unless the message allows moving; the circle itself moves only when its
        /// own ShouldBeMoved is true.
        /// </summary>
        public virtual void Move(Message.Message message, double deltaY)
        {
            if (!message.ShouldBeMoved) return;

            if (ShouldBeMoved)
            {
                this.MoveVertically(deltaY);
                // Start is used when this circle is the message's source, otherwise End.
                IEndPoint end = ReferenceEquals(message.GetSourceElement(), this) ? message.Start : message.End;

                // 将当前连接点的偏移重置，保证其绘制于当前位置
                // 同时恢复成默认偏移
                if (null != end)
                {
                    end.SetPoint(ExtendClass.EmptyPoint, false);
                }
            }
        }

        /// <summary>
        /// Both Revise overloads return the delta unchanged, so the circle places no limit on a
        /// proposed vertical shift.
        /// </summary>
        public virtual double Revise(double deltaY)
        {
            return deltaY;
        }

        public virtual double Revise(Message.Message message, double deltaY)
        {
            return deltaY;
        }

        protected virtual List<Message.Message> GetLeftMessages(IEnumerable<Message.Message> messages)
        {
            return messages.Filter(m =>
            {
                if (ReferenceEquals(m.Start.AttachElem, this) &&
                    m.Start.GetCrossPoint().X == Left) // 相交
                    return true;
                else if (ReferenceEquals(m.End.AttachElem, this) &&
                    m.End.GetCrossPoint().X == Left)
                    return true;
                else
                    return false;
            });
        }

        /// <summary>
        /// When both sides are requested, the list is returned as given; only a single side is
        /// filtered and optionally sorted, and None or any other value gives an empty list.
        /// </summary>
        protected virtual List<Message.Message> GetMessages(List<Message.Message> messages, Borders borders, bool sort)
        {
            if (Borders.None != borders)
            {
                if (Borders.VerticalBorders == borders)
                    return messages;
                else if (Borders.Left == borders)
                {
                    messages = GetLeftMessages(messages);
                    if (sort) messages.SortBySequenceNum();
                    return messages;
                }
                else if (Borders.Right == borders)
                {
                    messages = GetRightMessages(messages);
                    if (sort) messages.SortBySequenceNum();
                    return messages;
                }
            }

            return new List<Message.Message>();
        }

        /// <summary>
        /// Keeps only attached messages whose CouldBeMoved is set, in sequence-number order.
        /// </summary>
        protected virtual List<Message.Message> GetMovableMessages()
        {
            List<Message.Message> messages = GetMessages();
            return messages.Filter(m => m.CouldBeMoved);
        }

        protected virtual List<Message.Message> GetRightMessages(IEnumerable<Message.Message> messages)
        {
            return messages.Filter(m =>
            {
                if (ReferenceEquals(m.Start.AttachElem, this) &&
                    m.Start.GetCrossPoint().X == Right) // 相交
                    return true;
                else if (ReferenceEquals(m.End.AttachElem, this) &&
                    m.End.GetCrossPoint().X == Right)
                    return true;
                else
                    return false;
            });
        }

        /// <summary>
        /// Undoing a delete brings the circle back, so its pending-removal flag is cleared to keep
        /// it from being treated as still on its way out.
        /// </summary>
        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);

            DeleteCommand delCmd = cmd as DeleteCommand;
            if (null != delCmd)
            {
                AboutToBeRemoved = false;
            }
        }

        public override void IncOrDecSpaceCompleted(MovedElement mov, IElement[] eles, Point deltaPoint)
        {
            base.IncOrDecSpaceCompleted(mov, eles, deltaPoint);

            // After the base applies the space change, the circle is shifted back by the opposite
            // delta; Y takes precedence, so (0, 30) moves it up 30, and X is undone only when Y is
            // zero.
            if (0.0 != deltaPoint.Y)
            {
                this.MoveVertically(-deltaPoint.Y);
            }
            else if (0.0 != deltaPoint.X)
            {
                this.MoveHorizontally(-deltaPoint.X);
            }
        }

        #region 消除名称冲突
        /// <summary>
        /// Explicit interface implementation that forwards to the base SetTextVisible.
        /// </summary>
        void IElement.SetTextVisible(bool vis) => base.SetTextVisible(vis);
        #endregion
    }
}
