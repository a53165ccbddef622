/*
 * Models an activation bar on a sequence-diagram lifeline, a rectangle that messages attach to,
 * and keeps its vertical extent fitted to those messages and to bars nested inside it. Message
 * events (AfterCreatingMessage, AfterMovingMessage, AfterRemovingMessage) and drags (Move/DoMove)
 * end in the same tools: ExpandTop and ExpandBottomCascadinglly refit this bar and its parent
 * chain, MergeSibling folds overlapping siblings together, Split moves a group of messages onto
 * another bar, and Promote moves nested bars one level up. Geometry changes go through
 * Diagram.UpdateBorderPoints and reattachment through the "AttachID" value. Nested bars sit 5
 * units right of the parent's left edge and keep 10-unit margins from its top and bottom. The
 * CouldBeMoved/HasBeenMoved flags and AboutToBeRemoved are shared state read across calls during
 * one move or delete.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation
{
    public class Activation : Rectangle, IMessageEndpoint
    {
        /// <summary>
        /// Top-level bars start at level 1; DoAddNestedActivation gives a child its parent's Level
        /// plus one, and ReviseMovingDownwards adds (Level - 1) * 10 to a nested bar's bottom when
        /// clamping against a delete bar.
        /// </summary>
        protected const int DEFAULT_LEVEL = 1;

        /// <summary>
        /// Backing field for IsDeleteActivation; when true DrawProfile draws a cross on the
        /// outline, and DeletedElement may clear the lifeline's frozen bottom.
        /// </summary>
        protected bool m_isDeleteActivation;

        /// <summary>
        /// Cached inferer, created on first read of EndPointPostionInfer and then reused.
        /// </summary>
        private IElementEndPointPositionInfer m_infer;

        public virtual bool IsDeleteActivation
        {
            get { return m_isDeleteActivation; }
            set { m_isDeleteActivation = value; }
        }

        /// <summary>
        /// Independent of IsDeleteActivation: when set, Draw paints a cross just below this bar's
        /// bottom edge.
        /// </summary>
        public bool IsAddDeleteSign { get; set; }

        /// <summary>
        /// Nesting depth; only this class and subclasses may set it, through DoAddNestedActivation.
        /// </summary>
        public virtual int Level
        {
            get;
            protected set;
        } = DEFAULT_LEVEL;

        /// <summary>
        /// The base bar always reports Normal; GetIntersectedActivations uses this type to filter
        /// the lifeline's bars.
        /// </summary>
        public virtual ActivationType ActivationType { get => ActivationType.Normal; }

        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                // Lazily built so the inferer is bound to this instance once.
                if (m_infer == null) m_infer = new ActivationInferer(this);
                return m_infer;
            }
        }

        /// <summary>
        /// Null when the parent is a lifeline or anything other than an Activation.
        /// </summary>
        public virtual Activation ParentActivation => Parent as Activation;

        /// <summary>
        /// Recomputed on each access through GetMessages, so it is sorted by sequence number.
        /// </summary>
        public virtual List<Message.Message> Messages => GetMessages();

        public virtual bool IsNested => (Parent is Activation);

        /// <summary>
        /// Walks up the parent chain through shapes until it meets a Lifeline. If the chain reaches
        /// a non-shape or null before a Lifeline, the cast gives null. Example: a bar nested two
        /// deep (Activation → Activation → Lifeline) returns that Lifeline.
        /// </summary>
        public MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline Lifeline
        {
            get
            {
                IElement elem = Parent;
                while (true)
                {
                    IShape current = elem as IShape;
                    //遍历找到的自己,如果对应的当前parent不为Lifeline，则一直找
                    if (current != null && !(current is MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline))
                    {
                        elem = current.Parent;
                        continue;
                    }
                    //找的对象为Lifeline，则将结果赋给elem
                    break;
                }
                //返回找到当前元素对应的 Lifeline
                return elem as MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline;
            }
        }

        /// <summary>
        /// Only the bars attached directly to this one; grandchildren are reached through their own
        /// parent.
        /// </summary>
        public virtual List<Activation> NestedActivations => GetNestedActivations();

        /// <summary>
        /// Climbs ParentActivation until a bar has no Activation parent; a top-level bar returns
        /// itself. Used as the root when merging siblings after a nested change.
        /// </summary>
        public virtual Activation TopParentActivatoin
        {
            get
            {
                if (IsNested)
                {
                    Activation current = this;
                    while (true)
                    {
                        if (current.ParentActivation == null) return current;
                        current = current.ParentActivation;
                    }
                }
                return this;
            }
        }

        /// <summary>
        /// Generic shape behaviours are switched off because position and size are driven by
        /// attached messages and nesting rules rather than by the user dragging or resizing the
        /// bar.
        /// </summary>
        public Activation()
        {
            //默认不可移动
            base.AllowMove = false;
            //以当前控件对齐
            base.AllowAlignByElem = false;
            //以网格对齐
            base.AllowAlignByGrid = false;
            //是否显示优化面板，形状周围一圈的
            base.VisibleOptimalSize = false;
            // 当添加文本或某些操作后，当前组件大小改变时是否高亮
            base.AllowGotoMark = false;
            //是否允许在附着形状时拓展父形状大小
            AllowExpandParentWhenAttach = false;
            //当子子形状被添加时，是否允许拓展尺寸
            base.AllowExpandWhenChildAttach = false;
            //拖动时是否允许修改附着关系
            base.AllowChangeAttachIDWhenDrag = false;
            //编辑图元是否允许高亮
            base.VisibleSelectedMark = false;
            //TextMeta修改时是否允许改变当前对象尺寸
            base.AllowChangeBorderByTextChanged = false;
            //是否支持连续创建图元
            base.SupportContinueCreating = false;

            // Minimum 10 wide and 50 high; GetOptimalSize falls back to this size.
            base.MinSize = new Size(10, 50);
        }

        //是否可以移动
        private bool ret = false;

        /// <summary>
        /// Returns the Activation shapes attached to this bar, one level deep.
        /// </summary>
        public virtual List<Activation> GetNestedActivations()
        {
            return GetAttachElement<Activation>();
        }

        /// <summary>
        /// Ignores type and cwidth. With four corners and a width other than exactly 10, keeps the
        /// current height and forces width 10: corners x 100..120, y 200..320 give Size(10, 120).
        /// Otherwise, including a bar already 10 wide, MinSize is returned.
        /// </summary>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.All, double cwidth = 0.0)
        {
            Point[] scenePos = this.GetScenePos();
            if (scenePos.Length == 4 && !(scenePos[1].X - scenePos[0].X == 10.0))
            {
                return new Size(10.0, scenePos[2].Y - scenePos[1].Y);
            }
            return base.MinSize;
        }

        /// <summary>
        /// Anything in the current selection, whether this bar or one of its lines, never counts as
        /// intersecting, so bars carried along in a drag are not treated as obstacles; an empty
        /// rect also gives false.
        /// </summary>
        public virtual bool IsIntersectedWith(Rect rect)
        {
            IElement[] selections = Diagram.Selections;
            if (selections.Contains(this)) return false; 
            List<ILine> lines = GetLines();
            foreach (ILine line in lines)
            {
                if (selections.Contains(line)) return false;
            }
            return !rect.IsEmpty() && GetSceneRectangle().Intersects(rect);
        }

        /// <summary>
        /// Only siblings count: another bar under the same Parent whose scene rectangle overlaps
        /// this one; the bar itself never matches.
        /// </summary>
        public virtual bool IsIntersectedWith(Activation bar)
        {
            return bar != this && bar.Parent == Parent && GetSceneRectangle().Intersects(bar.GetSceneRectangle());
        }

        /// <summary>
        /// The delta is measured before SetTop changes Top, so it is the old top minus the new one:
        /// Top 200 and top 180 give 20. Messages and nested bars are shifted by that delta only
        /// when SetTop really changed the border and the delta is non-zero.
        /// </summary>
        public virtual bool ExpandTop(double top, bool isMandatory = false)
        {
            double deltaY = base.Top - top;
            //重新设置顶部边界
            if (SetTop(top, isMandatory))
            {
                double beta = deltaY;
                if (beta != 0.0)
                {
                    VerticallyMoveMessages(beta);
                    VerticallyMoveNestedActivations(beta);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each attached message moves itself by deltaY relative to this bar; a zero delta does
        /// nothing.
        /// </summary>
        public virtual void VerticallyMoveMessages(double deltaY)
        {
            if (deltaY != 0.0)
            {
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = GetMessages();
                foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages) item.MoveVertically(deltaY, this);
            }
        }

        /// <summary>
        /// Vertical-only wrapper over MoveNestedActivations.
        /// </summary>
        public virtual void VerticallyMoveNestedActivations(double deltaY)
        {
            MoveNestedActivations(new Point(0.0, deltaY));
        }

        /// <summary>
        /// Moves each directly nested bar by deltaPoint, and with it the first line on that nested
        /// bar that is both a RecursiveMessage and a MessageToSelf, if one exists. Deeper bars are
        /// not moved here.
        /// </summary>
        protected virtual void MoveNestedActivations(Point deltaPoint)
        {
            //点不为空
            if (!deltaPoint.IsEmpty())
            {
                List<Activation> nestedActivations = GetNestedActivations();
                if (nestedActivations.Count > 0)
                {
                    foreach (Activation item in nestedActivations)
                    {
                        item.MoveElement(deltaPoint);
                        // Null when the nested bar has no such line; the null-conditional call
                        // below then skips the move.
                        RecursiveMessage recursiveMessage = item.GetLines().FirstOrDefault((ILine s) => s is RecursiveMessage && s is MessageToSelf) as RecursiveMessage;
                        ((MelveRel.DiagramMap.Core.Model.BaseElement)recursiveMessage)?.MoveElement(deltaPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Without isMandatory the top can only move up (to a smaller y); a top equal to the
        /// current one is never applied. Only the first two corners are rewritten, so the bottom
        /// edge stays where it was.
        /// </summary>
        protected virtual bool SetTop(double top, bool isMandatory)
        {
            if ((isMandatory || top < Top) && top != Top)
            {
                Point[] pts = this.GetScenePos();
                //确保y坐标上移
                pts[0] = pts[0].WithY(top);
                pts[1] = pts[1].WithY(top);
                //将左上+右下左边，共四个坐标设置为Activation边界
                Diagram.UpdateBorderPoints(this, pts);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks from this bar up the parent chain. ExpandBottom always runs first because
        /// &amp;&amp; binds tighter than ||. With isMandatory true (the default) every ancestor is
        /// refitted; with false the walk stops at the first bar that did not change or whose bottom
        /// plus 10 still fits inside its parent. Afterwards the first overlapping sibling may be
        /// merged at the root bar.
        /// </summary>
        public virtual void ExpandBottomCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
        {
            Activation cur = this;
            while (cur != null)
            {
                // Reads as (ExpandBottom() && IsExpandParentBottom()) || isMandatory.
                if (cur.ExpandBottom() && cur.IsExpandParentBottom() || isMandatory)
                {
                    cur = cur.ParentActivation;
                    continue;
                }
                break;
            }

            if (mergeIntersected)
            {
                // Overlaps are looked up from this bar, but the merge is driven from the top-level
                // ancestor.
                Activation item = GetIntersectedActivation();
                if (item != null) TopParentActivatoin.MergeSibling(ref item);
            }
        }

        /// <summary>
        /// First of the location-sorted overlaps, or null when there are none.
        /// </summary>
        public virtual Activation GetIntersectedActivation()
        {
            return GetIntersectedActivations()?.FirstOrDefault();
        }

        /// <summary>
        /// Candidates are this bar's siblings under its parent bar, or, for a top-level bar, the
        /// lifeline's Normal bars. This bar is removed from the candidates, the rest are kept only
        /// if IsIntersectedWith(this) holds, and the result is sorted by location; no candidates
        /// give an empty list.
        /// </summary>
        public virtual List<Activation> GetIntersectedActivations()
        {
            //存储与它有直接父子关系的Activation
            List<Activation> list = new List<Activation>();
            //是否有父bar，如果有则按照直接父子关系存储到list中
            if (IsNested && ParentActivation != null)
            {
                //直接拿所有与它有直接父子关系的bar
                list = ParentActivation.NestedActivations;
            }
            //查找Activation类型的与Lifeline有附着关系的基本图形，将结果存储到list中
            else if (this.Lifeline != null)
            {
                list = this.Lifeline.GetActivations(ActivationType.Normal);
            }
            //移除当前bar
            list.Remove(this);
            //存在除当前活动框外的其他活动框，将与当前活动框有交叉的活动框返回
            if (list.IsNotEmpty()) return list.Where((Activation a) => a.IsIntersectedWith(this)).SortByLocation();
            return new List<Activation>();
        }

        //判断是否需要 expand Parent, in order to  不超出边界
        public virtual bool IsExpandParentBottom()
        {
            // Example: Bottom 300 with a parent bottom of 305 gives 310 > 305, so the parent must
            // grow; a top-level bar never asks.
            if (Parent is Activation parentActivation)
            {
                //设置 parentActivation 底部边界
                return GetOptimalParentBottom() > parentActivation.Bottom;
            }
            return false;
        }

        //获取父Activation最优底部纵坐标
        public virtual double GetOptimalParentBottom()
        {
            //底下增高10，以至于能存放嵌套的活动框
            return Bottom + 10.0;
        }

        /// <summary>
        /// Applies the fitted bottom with isMandatory true, so the bar may shrink as well as grow.
        /// </summary>
        public virtual bool ExpandBottom()
        {
            double optimalBottom = GetOptimalBottom();
            return ExpandBottom(optimalBottom, true);
        }

        /// <summary>
        /// -1 is the sentinel for nothing attached; the current Bottom is then returned, which
        /// makes ExpandBottom a no-op because SetBottom ignores an unchanged bottom.
        /// </summary>
        public virtual double GetOptimalBottom()
        {
            //-1表示没有操作，直接返回最原始的坐标
            double optimalBottom = GetOptimalBottom(GetLowermostMessages(), GetLowermostNestedActivations());
            if (!(-1.0 == optimalBottom)) return optimalBottom;
            return Bottom;
        }

        /// <summary>
        /// Takes the larger of the bottom the lowest messages need and the lowest nested bar's
        /// bottom plus 10. Example: messages need 280 and the nested bar ends at 290, giving
        /// max(280, 300) = 300. Returns -1 when both lists are empty.
        /// </summary>
        public virtual double GetOptimalBottom(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> lowermostMessages, List<Activation> lowermostNestedActivations)
        {
            if (lowermostMessages.Count > 0 && lowermostNestedActivations.Count > 0)
            {
                //获取Activation适应底下消息的高度
                double first = lowermostMessages.GetOptimalBottom(this);
                //获取嵌套消息最优底部Bottom和原始底部bottom比较返回一个更大的值
                double second = lowermostNestedActivations.First().GetOptimalParentBottom();
                // The lower edge wins so both the messages and the nested bar fit.
                return Math.Max(first, second);
            }
            if (lowermostMessages.Count > 0) return lowermostMessages.GetOptimalBottom(this);
            if (lowermostNestedActivations.Count > 0) return lowermostNestedActivations.First().GetOptimalParentBottom();
            return -1.0;
        }

        public List<Activation> GetLowermostNestedActivations()
        {
            // Sorts the attached bars top to bottom by ElementYComparer when there is more than
            // one.
            List<Activation> attachElement = GetAttachElement<Activation>();
            if (attachElement.Count > 1) attachElement.Sort(new ElementYComparer());
            // The lowest nested bars by GetLowermost, ordered by location.
            return GetAttachElement<Activation>().GetLowermost().SortByLocation();
        }

        /// <summary>
        /// Plain wrapper over SetBottom; returns whether the border was rewritten.
        /// </summary>
        public virtual bool ExpandBottom(double bottom, bool isMandatory = false)
        {
            bool changed = SetBottom(bottom, isMandatory);
            return changed;
        }

        /// <summary>
        /// Does nothing while the diagram holds a "StartBar" value. Otherwise mirrors SetTop for
        /// the bottom edge: without isMandatory it only moves down, an equal bottom is ignored, and
        /// only corners 2 and 3 are rewritten, which needs exactly four scene points.
        /// </summary>
        protected virtual bool SetBottom(double bottom, bool isMandatory)
        {
            if (Diagram.GetValue("StartBar") == null)
            {
                if ((isMandatory || bottom > Bottom) && bottom != Bottom)
                {
                    Point[] scenePos = this.GetScenePos();
                    if (scenePos.Length == 4)
                    {
                        scenePos[2] = scenePos[2].WithY(bottom);
                        scenePos[3] = scenePos[3].WithY(bottom);
                        Diagram.UpdateBorderPoints(this, scenePos);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sorts the messages with BarMsgSorter, takes the last one, and reads the y where it meets
        /// this bar (its start point if this bar is its source, else its end point). Every message
        /// whose start or end crossing point has exactly that y is returned, so ties at the same
        /// height all count, ordered by sequence number. No messages give an empty list.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetLowermostMessages()
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = GetMessages();
            if (messages.Count > 0)
            {
                double y;
                if (messages.Count > 1) messages.Sort(new BarMsgSorter(this));
                if (messages[messages.Count - 1].GetSourceElement() == this)
                    y = messages[messages.Count - 1].Start.GetCrossPoint().Y;
                else
                    y = messages[messages.Count - 1].End.GetCrossPoint().Y;

                return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(
                        messages.Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message s) => s.Start.GetCrossPoint().Y == y ||
                        s.End.GetCrossPoint().Y == y)).SortBySequenceNum(true);
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        public virtual double GetNestedActivationLeft()
        {
            // Nested bars sit 5 units right of this bar's left edge.
            return Left + 5.0;
        }

        public virtual double GetNestedActivationTop(double nestedActivationTop)
        {
            // Clamps to at least 10 below this bar's top: Top 100 and a request of 104 give 110,
            // while 150 stays 150.
            if (nestedActivationTop < Top + 10.0) nestedActivationTop = Top + 10.0;
            return nestedActivationTop;
        }

        /// <summary>
        /// Returns false and does nothing for null; otherwise the child is always adopted.
        /// </summary>
        public virtual bool AddNestedActivation(Activation nestedActivation)
        {
            if (nestedActivation != null)
            {
                DoAddNestedActivation(nestedActivation);
                return true;
            }
            return false;
        }

        protected virtual void DoAddNestedActivation(Activation nestedActivation)
        {
            // The child's current Top is read before reattaching so the clamped position is based
            // on where it was.
            double top = nestedActivation.Top;
            // Reattaches the child to this bar; SetLocation then places it in the nested column at
            // that top, clamped by GetNestedActivationTop.
            nestedActivation.SetAttachID(ID, nestedActivation.GetScenePos());
            Point nestedActivationLocation = GetNestedActivationLocation(top);
            ((IShape)nestedActivation).SetLocation(nestedActivationLocation);
            // Only the direct child's Level changes; bars nested inside it keep their old Level.
            nestedActivation.Level = Level + 1;
        }

        public virtual Point GetNestedActivationLocation(double nestedActivationTop)
        {
            return new Point(GetNestedActivationLeft(), GetNestedActivationTop(nestedActivationTop));
        }

        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetMessages(bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            // A null params array is treated as no exclusions.
            if (excluded == null) excluded = Array.Empty<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
            // Keeps only lines of type Message attached to this bar, minus the excluded ones.
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = base.GetLines<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>().Except(excluded).ToList();
            if (sort) return list.SortBySequenceNum(true);
            return list;
        }

        /// <summary>
        /// Messages for which this bar is the source element, minus excluded, sorted by sequence
        /// number unless sort is false.
        /// </summary>
        public List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetStartMessages(bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = base.GetLineWhenIsSrcElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>().Except(excluded).ToList();
            if (sort) return list.SortBySequenceNum(true);
            return list;
        }

        /// <summary>
        /// Messages for which this bar is the target element, minus excluded, sorted by sequence
        /// number unless sort is false.
        /// </summary>
        public List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetEndMessages(bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = base.GetLineWhenIsTrgElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>().Except(excluded).ToList();
            if (sort) return list.SortBySequenceNum(true);
            return list;
        }

        /// <summary>
        /// Merges only an overlapping sibling. The survivor is whichever sorts first under
        /// CompareTo (this bar on a tie), and it absorbs the other. The absorbed bar is deleted
        /// only if no lines remain on it. The ref argument is overwritten with the survivor so
        /// callers continue with the merged bar.
        /// </summary>
        public virtual bool MergeSibling(ref Activation sibling)
        {
            if (IsIntersectedWith(sibling))
            {
                Activation uc = this.CompareTo(sibling) <= 0 ? this : sibling;
                Activation other = (uc == this) ? sibling : this;
                uc.Merge(other);
                //当merge对象没有挂载任何线时直接删除
                if (other.GetLines().Count == 0) Diagram.RemoveElement(other);
                sibling = uc;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Grows this bar to cover bar's top (upward only) and bottom (downward only), then moves
        /// bar's messages and nested bars onto this one. bar itself is not removed here; callers
        /// decide that.
        /// </summary>
        public virtual void Merge(Activation bar)
        {
            if (bar != null && bar != this)
            {
                //更新最上层边界
                ExpandTop(bar.Top);
                //更新最底层边界
                SetBottom(bar.Bottom, false);

                //将bar在下面所有的messages附着给上面的bar
                MergeMessages(bar);
                AddNestedActivations(bar);
            }
        }

        /// <summary>
        /// Moves each bar nested in bar under this one through AddNestedActivation, which
        /// repositions it and sets its Level.
        /// </summary>
        public virtual void AddNestedActivations(Activation bar)
        {
            if (bar != this)
            {
                //嵌套消息
                List<Activation> nestedActivations = bar.GetNestedActivations();
                if (nestedActivations.Count > 0)
                {
                    foreach (Activation item in nestedActivations) AddNestedActivation(item);
                }
            }
        }

        /// <summary>
        /// Reattaches each of bar's messages to this bar; nothing happens when bar is this bar.
        /// </summary>
        public virtual void MergeMessages(Activation bar)
        {
            if (bar != this)
            {
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = bar.Messages;
                if (messages.Count > 0)
                {
                    foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages) MergeMessage(bar, item, 0.0);
                }
            }
        }

        /// <summary>
        /// A self message has both ends on the bar, so both ends must move. The &amp;&amp;
        /// short-circuits, so the target end is tried only after the source end moved. Other
        /// messages move just one end: the source end if it is on bar, otherwise the target end.
        /// </summary>
        public virtual bool MergeMessage(Activation bar, MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY = 0.0)
        {
            if (message is MessageToSelf)
            {
                return MergeSourceMessage(bar, message, deltaY) && MergeTargetMessage(bar, message, deltaY);
            }
            return MergeSourceMessage(bar, message, deltaY) || MergeTargetMessage(bar, message, deltaY);
        }

        /// <summary>
        /// Keeps the absolute height of the endpoint by expressing it as an offset from this bar's
        /// Top: a crossing at y 240 with Top 200 becomes offset 40 on the same border number.
        /// </summary>
        public virtual bool MergeSourceMessage(Activation bar, MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            if (bar == message.Start.AttachElem)
            {
                int borderNo = message.Start.BorderNo;
                double nextY = message.Start.GetCrossPoint().Y - Top;
                message.ChangedEndPoint(this, borderNo, nextY, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as MergeSourceMessage for the message's end point.
        /// </summary>
        public virtual bool MergeTargetMessage(Activation bar, MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            if (bar == message.End.AttachElem)
            {
                int borderNo = message.End.BorderNo;
                double nextY = message.End.GetCrossPoint().Y - Top;
                message.ChangedEndPoint(this, borderNo, nextY, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks, inclusively on both bounds, the y where each message meets this bar: its start
        /// point if the start is attached here, else its end point.
        /// </summary>
        public virtual bool ExistsMessagesBetween(double minY, double maxY, MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = Messages.Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message s) => s != excluded).ToList();
            foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in list)
            {
                double y = 0.0;
                if (item.Start.AttachElem == this) y = item.Start.GetCrossPoint().Y;
                else y = item.End.GetCrossPoint().Y;
                if (y >= minY && y <= maxY) return true;
            }
            return false;
        }

        //解压回去来记录状态
        protected SplittingInfo BuildSplittingInfo(double deltaY, List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> movableMessages, List<Activation> movableNestedActivations)
        {
            return new SplittingInfo
            {
                DeltaY = deltaY,
                OriginalTop = Top,
                OriginalBottom = Bottom,
                MovableMessages = movableMessages,
                MovableNestedActivations = movableNestedActivations,
                FixedMessages = GetFixedMessages(),
                FixedNestedActivations = GetFixedNestedActivations()
            };
        }
        /// <summary>
        /// Messages that stay put during the current move, unsorted.
        /// </summary>
        protected virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetFixedMessages()
        {
            return GetMessages(false).Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => !m.CouldBeMoved).ToList();
        }

        /// <summary>
        /// Nested bars that stay put during the current move.
        /// </summary>
        protected virtual List<Activation> GetFixedNestedActivations()
        {
            return NestedActivations.Where((Activation a) => !a.CouldBeMoved).ToList();
        }

        /// <summary>
        /// Returns a bar only when a new one was created; it returns null both when nothing was
        /// split off and when an existing bar took the messages.
        /// </summary>
        protected virtual Activation Split(SplittingInfo splittingInfo)
        {
            Activation result = null;
            // An empty rectangle means no split is needed.
            Rect newActivationRectangle = GetNewActivationRectangle(splittingInfo);
            //获取生成的区域是否为空
            if (!newActivationRectangle.IsEmpty())
            {
                //获取新的交叉活动框
                Activation newActivation = GetIntersectedActivation(newActivationRectangle, this);
                // An existing overlapping bar is reused unless it takes part in the fragment move
                // recorded in the diagram; then a fresh bar is created instead.
                if (newActivation == null || ActivationIsMoved(newActivation))
                {
                    newActivation = CreateNewActivation(newActivationRectangle);
                    result = newActivation;
                }
                else
                {
                    //不为空，则拓展该交叉活动框的边界
                    newActivation.ExpandTop(newActivationRectangle.Top);
                    // Reused bars only grow: both calls are non-mandatory.
                    newActivation.ExpandBottom(newActivationRectangle.Bottom);
                }
                if (newActivation != null)
                {
                    //迁移消息，将该活动框下的消息迁移到新的交叉活动框下
                    newActivation.MergeMessages(this, splittingInfo.MovableMessages, splittingInfo.DeltaY);
                    //吸收嵌套附着消息交叉活动框
                    newActivation.AddNestedActivations(splittingInfo.MovableNestedActivations);
                    // A reused bar is refitted and then merged with overlapping siblings, from its
                    // top-level ancestor when nested; a newly created bar only triggers a
                    // modification notice.
                    if (result == null)
                    {
                        //嵌套消息不为空
                        if (newActivation.IsNested)
                        {
                            newActivation.ExpandBottomCascadinglly(false);
                            if (newActivation.TopParentActivatoin.TryMergeSiblingOnMoving(out Activation merged))
                                merged.Diagram.NotifyModification(merged);
                        }
                        else
                        {
                            if (newActivation.TryMergeSiblingOnMoving(out Activation merged))
                                merged.Diagram.NotifyModification(merged);
                        }
                    }
                    else
                    {
                        Diagram.NotifyModification(newActivation);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A split is considered only for a non-zero move of a top-level bar with both movable and
        /// fixed messages, where each group's topmost message lies above its topmost nested bar,
        /// and no reply-message exception applies. When moving up, the new bar must end above the
        /// original top; when moving down, it must start below the original bottom. Example: delta
        /// -60, original top 200, moved messages fitted to 120..180 give a 10-wide rect from 120 to
        /// 180 at the lifeline's bar column.
        /// </summary>
        protected virtual Rect GetNewActivationRectangle(SplittingInfo splittingInfo)
        {
            if (!(splittingInfo.DeltaY != 0.0 && !IsNested && !splittingInfo.MovableMessages.IsEmpty<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>() &&
                !splittingInfo.FixedMessages.IsEmpty<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>() && IsMessagesUpper(splittingInfo.MovableMessages,
                splittingInfo.MovableNestedActivations) && IsMessagesUpper(splittingInfo.FixedMessages, splittingInfo.FixedNestedActivations)) || ExistReplyMsgNoSplit(splittingInfo) )//bar 涉及到回复消息 无需创建新的activation
                return ExtendClass.EmptyRect;
            double top;
            double bottom;
            if (splittingInfo.DeltaY < 0.0)
            {
                //将可移动消息resort，取得底层消息
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> lowermostMessages = splittingInfo.MovableMessages.GetLowermost(this);
                //获取可移动的嵌套消息中的底层那个
                List<Activation> lowermostNestedActivations = splittingInfo.MovableNestedActivations.GetLowermost();
                bottom = GetOptimalBottom(lowermostMessages, lowermostNestedActivations);
                // The movable group still touches the original bar, so no separate bar is needed.
                if (bottom == -1.0 || bottom >= splittingInfo.OriginalTop) return ExtendClass.EmptyRect;
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> uppermostMessages = splittingInfo.MovableMessages.GetUppermost(this);
                List<Activation> uppermostNestedActivations = splittingInfo.MovableNestedActivations.GetUppermost();
                top = GetOptimalTop(uppermostMessages, uppermostNestedActivations);
            }
            else
            {
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> uppermostMessages = splittingInfo.MovableMessages.GetUppermost(this);
                List<Activation> uppermostNestedActivations = splittingInfo.MovableNestedActivations.GetUppermost();
                top = GetOptimalTop(uppermostMessages, uppermostNestedActivations);
                // Mirror check for a downward move against the original bottom.
                if (top == -1.0 || top <= splittingInfo.OriginalBottom) return ExtendClass.EmptyRect;
                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> lowermostMessages = splittingInfo.MovableMessages.GetLowermost(this);
                List<Activation> lowermostNestedActivations = splittingInfo.MovableNestedActivations.GetLowermost();
                bottom = GetOptimalBottom(lowermostMessages, lowermostNestedActivations);
            }
            MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline lifeline = this.Lifeline;
            if (lifeline == null) return ExtendClass.EmptyRect;
            // The new bar is 10 wide at the lifeline's bar column, not under this bar.
            return new Rect(this.Lifeline.GetActivationLeft(), top, 10.0, bottom - top);
        }

        /// <summary>
        /// True when messages exist and there are no nested bars, or when the topmost y where a
        /// message meets this bar lies strictly above the topmost nested bar's Top. Example:
        /// messages at 220 and 260 with a nested bar at 240 give 220 &lt; 240, true. No messages
        /// give false. The nested list passed in is sorted in place.
        /// </summary>
        protected virtual bool IsMessagesUpper(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages, List<Activation> nestedActivations)
        {
            if (messages.IsNotEmpty())
            {
                if (nestedActivations.IsNotEmpty())
                {
                    List<double> ys = new List<double>();
                    foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages)
                    {
                        if (item.Start.AttachElem == this) ys.Add(item.Start.GetCrossPoint().Y);
                        else ys.Add(item.End.GetCrossPoint().Y);
                    }
                    if (ys.Count > 0) ys.Sort();
                    double uppermostMsgY = ys[0];
                    nestedActivations.Sort(new ElementYComparer());
                    double y = nestedActivations[0].Top;
                    return uppermostMsgY < y;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true only when this bar has a message whose DefaultMessageSort is Reply, the
        /// first movable reply's source is a bar attached directly to a lifeline, and that bar
        /// carries more than one line of more than one TypeID. A true result suppresses the split.
        /// </summary>
        private bool ExistReplyMsgNoSplit(SplittingInfo splittingInfo)
        {
            if (Messages.Exists(m => m.DefaultMessageSort == MessageSort.Reply))
            {
                ReplyMessage msg = splittingInfo.MovableMessages.FirstOrDefault(s => s.MessageSort == MessageSort.Reply) as ReplyMessage;
                Activation act;
                if (msg != null && (act = msg.GetSourceElement() as Activation) != null && act.AttachElem is MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline)
                {
                    //bar中除了回复消息还有其他消息，那么回复消息不用发生activaion的分裂
                    List<ILine> allMsg = new List<ILine>( act.GetLines());
                    if (allMsg.Count > 1 && allMsg.Select(s => s.TypeID).Distinct().Count() > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //查找交叉的activtaion
        public virtual Activation GetIntersectedActivation(Rect rect, params Activation[] excluded)
        {
            // First of the location-sorted matches, or null.
            return GetIntersectedActivations(rect, excluded)?.FirstOrDefault();
        }

        /// <summary>
        /// Candidates are the siblings under the parent bar, or all of the lifeline's bars with no
        /// type filter. The excluded bars are removed and the rest are kept if they overlap rect;
        /// bars in the selection never match. This bar stays a candidate unless it is passed in
        /// excluded.
        /// </summary>
        public virtual List<Activation> GetIntersectedActivations(Rect rect, params Activation[] excluded)
        {
            List<Activation> list = new List<Activation>();
            if (IsNested && ParentActivation != null) list = ParentActivation.NestedActivations;
            else if(this.Lifeline != null) list = this.Lifeline.GetActivations();
            if (list.IsNotEmpty()) return list.Except(excluded).Where((Activation s) => s.IsIntersectedWith(rect)).SortByLocation();
            return new List<Activation>();
        }

        //判断前面切割出的交叉Activation是否会被移动
        private bool ActivationIsMoved(Activation bar)
        {
            // The diagram's "FragmentMoveAndMsg" value, when it is a set of messages, lists the
            // messages moving with a fragment; a bar touching any of them counts as moved.
            if (Diagram.GetValue("FragmentMoveAndMsg") is HashSet<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages)
            {
                foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages)
                {
                    if (item.GetSourceElement() == bar || item.GetTargetElement() == bar) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The new bar is Invisible when every line on this bar shares one TypeID and the first is
        /// a ReplyMessage sourced from this bar; otherwise Normal. Returns null without a lifeline.
        /// </summary>
        protected virtual Activation CreateNewActivation(Rect rect)
        {
            //活动实例正常属性
            ActivationType type = ActivationType.Normal;
            //返回源线或目标线是当前元素的线集合
            List<ILine> lines = GetLines();
            //只含一种消息且为回复消息，并且是源消息时，将活动框属性设置为隐藏
            if (lines.Select(s => s.TypeID).Distinct().Count() == 1)
            {
                //查找第一个消息为回复消息，消息源元素为当前活动框
                if (lines[0] is ReplyMessage msg && msg.GetSourceElement() == this) type = ActivationType.Invisible;
            }
            if (this.Lifeline != null)
            {
                var activation = this.Lifeline.CreateActivation(type, rect, true);
                // The if guards only the attach call below; a null result is still returned.
                if(activation != null)
                //Diagram.UpdateValue 通过命令操作关联好附着的Lifeline
                Diagram.UpdateValue(activation, "AttachID", this.Lifeline.ID);
                return activation;
            }
            return null;
        }

        /// <summary>
        /// Reattaches each given message from activation to this bar, one end or both as
        /// MergeMessage decides.
        /// </summary>
        public virtual void MergeMessages(Activation activation, IEnumerable<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages, double deltaY = 0.0)
        {
            if (activation != this)
            {
                //将每条消息从交叉Activation中重新附着目标Activation
                foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages) MergeMessage(activation, item, deltaY);
            }
        }

        public virtual void AddNestedActivations(IEnumerable<Activation> activations)
        {
            //将交叉出来的交叉Activation嵌套附着到原先的Activation上
            //这样整体会有个隐式的加高尺寸的过程
            foreach (Activation activation in activations) AddNestedActivation(activation); 
        }

        /// <summary>
        /// The out value defaults to this bar. Nested bars never merge here. A bar whose only line
        /// is a recursive, non-self message targeting it is left alone. Only bars that are fixed or
        /// already moved are merge candidates. With a recursive non-self message as the sole
        /// selection, just the first candidate is tried; otherwise each is tried in turn, and true
        /// is returned whenever candidates existed, even if no merge succeeded.
        /// </summary>
        public virtual bool TryMergeSiblingOnMoving(out Activation upperActivation)
        {
            upperActivation = this;
            if (!IsNested)
            {
                List<ILine> lines = GetLines();
                if (lines.Count == 1 && lines[0] is RecursiveMessage && !(lines[0] is MessageToSelf) &&
                    lines[0].GetTargetElement() == this)
                    return false;
                if (Diagram.Selections.Length == 1 && Diagram.Selection is RecursiveMessage && !(Diagram.Selection is MessageToSelf))
                {
                    var bar = GetIntersectedActivations().Where(a => !a.CouldBeMoved || a.HasBeenMoved).FirstOrDefault();
                    if (bar is not null && MergeSibling(ref bar))
                    {
                        upperActivation = bar;
                        return true;
                    }
                }
                else
                {
                    //获取没有被移动并且已经被移动的元素对应的活动框
                    var selectableActivations = GetIntersectedActivations()
                                                    .Where(s => !s.CouldBeMoved || s.HasBeenMoved);
                    if (selectableActivations.Any())
                    {
                        foreach (var bar in selectableActivations)
                        {
                            Activation x = bar;
                            if (MergeSibling(ref x))
                            {
                                upperActivation = x;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null excluded counts every attached message.
        /// </summary>
        public virtual bool ExistsMessages(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> lines = base.GetLines<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
            if (excluded != null) lines.Remove(excluded);
            return lines.Count > 0;
        }

        /// <summary>
        /// True when at least one bar is attached directly to this one.
        /// </summary>
        public virtual bool ExistsNestedActivations()
        {
            return GetNestedActivations().IsNotEmpty();
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // The bar's text is hidden right after creation, through UpdateValue.
            dgm.UpdateValue(TextMeta, "Visible", false);
        }

        /// <summary>
        /// Centres the text's measured size in the bar's scene rectangle: a rect at x 100 and 10
        /// wide with text 30 wide puts the text at x 90.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Rect sceneRectangle = GetSceneRectangle();
            Size textMetaSize = txtElem.GetTextMetaSize(true);
            return new Rect(sceneRectangle.X + (sceneRectangle.Width - textMetaSize.Width) / 2.0, sceneRectangle.Y + (sceneRectangle.Height - textMetaSize.Height) / 2.0, textMetaSize.Width, textMetaSize.Height);
        }

        /// <summary>
        /// After this bar is deleted, a surviving parent bar is refitted up its chain and lifelines
        /// are relengthened. A delete bar directly under a surviving lifeline also clears that
        /// lifeline's frozen bottom, unless the lifeline is among the deleted elements.
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);
            if (Parent is Activation parentActivation)
            {
                if (!parentActivation.IsDeleted())
                {
                    parentActivation.ExpandBottomCascadinglly();
                    Diagram.LengthenLifelines();
                }
            }
            else if (Parent is MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline lifeline && !lifeline.IsDeleted())
            {
                if (IsDeleteActivation && !eles.Contains(this.Lifeline))
                        this.Lifeline?.ClearFrozenLineBottom(true);
                Diagram.LengthenLifelines();
            }
        }
        /// <summary>
        /// Set by CouldBeRemoved and AfterRemovingMessage; UndoCommand clears it when a delete is
        /// undone.
        /// </summary>
        public bool AboutToBeRemoved { get; protected set; }

        /// <summary>
        /// Marks whether this bar takes part in the current move; false by default.
        /// </summary>
        public virtual bool CouldBeMoved
        {
            get
            {
                return ret;
            }
            set
            {
                ret = value;
            }
        }

        /// <summary>
        /// Set by DoMove once this bar has shifted, so it is not moved twice in one pass.
        /// </summary>
        public virtual bool HasBeenMoved { get; set; }

        /// <summary>
        /// Pending means movable and not yet moved. The setter also clears HasBeenMoved, so
        /// assigning true starts a fresh move cycle for this bar.
        /// </summary>
        public virtual bool ShouldBeMoved
        {
            get => CouldBeMoved && !HasBeenMoved;
            set
            {
                CouldBeMoved = value;
                HasBeenMoved = false;
            }
        }

        //将消息附着在Activation上面的时候
        public virtual void AfterCreatingMessage(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message)
        {
            if (message.Start.AttachElem == this)
            {
                if (this.Lifeline != null && this.Lifeline.ExistsDeleteMessage)
                {
                    ExpandBottomCascadinglly();
                    var bar = this.Lifeline.GetActivations(true).FirstOrDefault(s => s is DeleteActivation) as DeleteActivation;
                    if (bar != null)
                    {
                        MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message movedMessage1 = bar.Messages.First();
                        bar.AfterCreatingMessage(movedMessage1);
                        ModifyBarHeightWhenLastBarIsDeleteBar(bar);
                    }
                }
                else
                {
                    if (!TryMergeSibling(out Activation upperActivation))
                        upperActivation.ExpandBottomCascadinglly();
                }
            }

        }

        //设置当前活动实例为最后的销毁状态
        private void ModifyBarHeightWhenLastBarIsDeleteBar(DeleteActivation deletedBar)
        {
            //与销毁消息有附着的活动框和销毁活动框有交叉
            if (deletedBar != null && deletedBar.GetSceneRectangle().Intersects(GetSceneRectangle()))
            {
                var pts1 = this.GetScenePos();
                var pts2 = deletedBar.GetScenePos();
                if (pts2.Length == 4)
                {
                    //当有销毁消息并且被销毁时，修改的活动框高度与销毁对象顶边一致
                    pts1[2] = pts1[2].WithY(pts2[0].Y);
                    pts1[3] = pts1[3].WithY(pts1[2].Y);
                    Diagram.UpdateBorderPoints(this, pts1);
                }
            }
        }

        /// <summary>
        /// Top-level bars only: merges with the first overlapping Normal bar on the lifeline, and
        /// the out value becomes the survivor. Returns false, with the out value equal to this bar,
        /// when nothing merged.
        /// </summary>
        public virtual bool TryMergeSibling(out Activation upperActivation)
        {
            upperActivation = this;
            if (!IsNested)
            {
                //获取所有相交的活动框，把第一个返回
                Activation bar = GetIntersectedActivation();
                if (bar != null && MergeSibling(ref bar))
                {
                    upperActivation = bar;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A moved endpoint can change either extreme, so the top is refitted first and then the
        /// bottom; each cascades to parents and merges overlaps.
        /// </summary>
        public virtual void AfterMovingMessage(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message)
        {
            ExpandTopCascadinglly();
            ExpandBottomCascadinglly();
        }

        /// <summary>
        /// Mirror of ExpandBottomCascadinglly for the top edge. ExpandTop always runs first. With
        /// isMandatory true the whole parent chain is refitted; otherwise the walk stops at the
        /// first bar whose top did not change or whose top minus 10 still lies inside its parent.
        /// </summary>
        public virtual void ExpandTopCascadinglly(bool mergeIntersected = true, bool isMandatory = true)
        {
            Activation cur = this;
            while (cur != null)
            {
                if (cur.ExpandTop() && cur.NeedToExpandParentTop() || isMandatory)
                {
                    cur = cur.ParentActivation;
                    continue;
                }
                break;
            }

            if (mergeIntersected)
            {
                Activation item = GetIntersectedActivation(this);
                if (item != null) TopParentActivatoin.MergeSibling(ref item);
            }
        }

        /// <summary>
        /// Applies the fitted top with isMandatory true, so the top may move down as well as up.
        /// </summary>
        public virtual bool ExpandTop()
        {
            double optimalTop = GetOptimalTop();
            return ExpandTop(optimalTop, true);
        }

        /// <summary>
        /// -1 means nothing attached, and the current Top is kept.
        /// </summary>
        public virtual double GetOptimalTop()
        {
            double optimalTop = GetOptimalTop(GetUppermostMessages(), GetUppermostNestedActivations());
            if (!(-1.0 == optimalTop)) return optimalTop;
            return Top;
        }

        /// <summary>
        /// Takes the smaller of the uppermost messages' upper point and the topmost nested bar's
        /// top minus 10. Example: a message upper point at 220 and a nested bar at 225 give
        /// min(220, 215) = 215. Returns -1 when both lists are empty.
        /// </summary>
        public virtual double GetOptimalTop(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> uppermostMessages, List<Activation> uppermostNestedActivations)
        {
            if (uppermostMessages.IsNotEmpty() && uppermostNestedActivations.IsNotEmpty())
            {
                //拿到message的顶部
                double first = uppermostMessages.Max((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => m.GetUpperPoint(this).Y);
                //拿到Activation的顶部
                double second = uppermostNestedActivations.First().GetOptimalParentTop();
                return Math.Min(first, second);
            }
            if (uppermostMessages.IsNotEmpty()) return uppermostMessages.Max((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => m.GetUpperPoint(this).Y);
            if (uppermostNestedActivations.IsNotEmpty()) return uppermostNestedActivations.First().GetOptimalParentTop();
            return -1.0;
        }

        /// <summary>
        /// Returns every message tying at the smallest y where a message meets this bar. It is
        /// judged by the endpoint actually attached here, and the result is unsorted; no messages
        /// give an empty list.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetUppermostMessages(params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            //排除参数后的消息
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = GetMessages(false, excluded);
            List<double> list;
            if (messages.IsNotEmpty())
            {
                list = new List<double>();
                foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message item in messages)
                {
                    //开始元素上边界是活动框，活动框始点位置赋值给list
                    if (item.Start.AttachElem == this) list.Add(item.Start.GetCrossPoint().Y);
                    //结束元素上边界是活动框，活动框结束点位置赋值给list
                    else list.Add(item.End.GetCrossPoint().Y);
                }
                if (list.Count > 0) list.Sort();
                double y = list[0];
                //过滤
                return messages.Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message s) => (s.Start.AttachElem == this && s.Start.GetCrossPoint().Y == y) ||
                                (s.End.AttachElem == this && s.End.GetCrossPoint().Y == y)).ToList();
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        /// <summary>
        /// Excluded bars are dropped before the topmost is chosen.
        /// </summary>
        public virtual List<Activation> GetUppermostNestedActivations(params Activation[] excluded)
        {
            //排除参数后取嵌套活动框中最上层的，再按照位置排序
            return GetNestedActivations().Except(excluded).GetUppermost().SortByLocation();
        }

        /// <summary>
        /// True when this bar's top minus 10 rises above its parent's top: Top 205 under a parent
        /// at 200 gives 195 &lt; 200, so the parent must grow.
        /// </summary>
        public virtual bool NeedToExpandParentTop()
        {
            //在整体上向上拓展父分支
            return IsNested && ParentActivation != null && GetOptimalParentTop() < ParentActivation.Top;
        }

        //获取最合理的活动框高度
        public virtual double GetOptimalParentTop()
        {
            //默认高度上增加10
            return Top - 10.0;
        }

        /// <summary>
        /// Called after a message leaves this bar. A bar already marked is removed. With no other
        /// messages, its nested bars are promoted and it is removed. One message and no nested bars
        /// lets that message handle it; several messages and no nested bars refit the bar. With
        /// nested bars, the bar is refitted if a remaining message still sits at or above the top
        /// nested bar minus 10; otherwise the top nested bar takes over this bar's place.
        /// </summary>
        public virtual void AfterRemovingMessage(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message)
        {
            if (AboutToBeRemoved)
            {
                Diagram.RemoveElement(this);
                Diagram.LengthenLifelines();
            }
            else
            {
                //获取排除该消息后的消息数量
                int countMessages = GetCountMessages(message);
                //消息数为0，当前Activation需要进行删除
                if (countMessages == 0)
                {
                    AboutToBeRemoved = true;
                    // Nested bars are moved out before removal so they survive this bar.
                    PromoteNestedActivations();
                    Diagram.RemoveElement(this);
                    Diagram.LengthenLifelines();
                }
                else
                {
                    int countNestedActivations = GetCountNestedActivations();
                    switch (countMessages)
                    {
                        // A single message with nested bars falls through to the default branch.
                        case 1 when countNestedActivations == 0:
                            Messages.First().OnExistsIndependentlyAfterRemovingOthers(this);
                            Diagram.LengthenLifelines();
                            break;
                        case > 1 when countNestedActivations == 0:
                            ExpandTop();
                            ExpandBottomCascadinglly();
                            Diagram.LengthenLifelines();
                            break;
                        default:
                            {
                                // Bottom is used as the value when no messages or no nested bars
                                // are found, so an empty side never wins the comparison.
                                double upperMessageY = Bottom;
                                double upperNestedTop = Bottom;
                                List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> uppermostMessages = GetUppermostMessages(message);
                                List<Activation> uppermostNestedActivations = GetUppermostNestedActivations();
                                if (uppermostMessages.IsNotEmpty()) upperMessageY = uppermostMessages.Max((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => m.GetUpperPoint(this).Y);
                                if (uppermostNestedActivations.IsNotEmpty()) upperNestedTop = uppermostNestedActivations.Max((Activation a) => a.Top);
                                double optimalParentTop = GetOptimalParentTop(upperNestedTop);
                                if (upperMessageY <= optimalParentTop || countNestedActivations <= 0)
                                {
                                    ExpandTop();
                                    ExpandBottomCascadinglly();
                                    Diagram.LengthenLifelines();
                                    break;
                                }
                                // The topmost nested bar is lifted one level, absorbs this bar's
                                // extent and messages, and replaces it. Other nested bars at the
                                // same top height are merged into it and removed.
                                Activation activation = uppermostNestedActivations.First();
                                activation.Promote();
                                activation.Merge(this);
                                Diagram.RemoveElement(this);
                                uppermostNestedActivations.Remove(activation);
                                if (uppermostNestedActivations.Count > 0)
                                {
                                    foreach (Activation item in uppermostNestedActivations)
                                    {
                                        activation.Merge(item);
                                        Diagram.RemoveElement(item);
                                    }
                                }
                                activation.ExpandTop();
                                // Merging is skipped here, so the promoted bar is only refitted.
                                activation.ExpandBottomCascadinglly(false);
                                Diagram.LengthenLifelines();
                                break;
                            }
                    }
                }
            }
        }

        public virtual int GetCountMessages(params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            // Counts only Message lines after exclusions; other line types attached to the bar are
            // ignored.
            List<ILine> lines = GetLines().Exclude(excluded);
            return lines.IsNotEmpty() ? lines.Count((ILine m) => m is MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message) : 0;
        }

        /// <summary>
        /// For a top-level bar, each nested bar is moved onto the lifeline, then each one still
        /// alive is merged with the first overlapping bar other than this one. For a nested bar,
        /// this bar first grows to cover its children with 10-unit margins up its chain, then the
        /// children are reattached to the grandparent.
        /// </summary>
        public virtual void PromoteNestedActivations()
        {
            //得到当前对象的嵌套活动框
            List<Activation> nestedActivations = NestedActivations;
            if (nestedActivations.IsNotEmpty())
            {
                if (!IsNested)
                {
                    if (this.Lifeline != null)
                    {
                        foreach (Activation nested in nestedActivations) nested.Promote(this.Lifeline);
                    }
                    foreach (Activation nested in nestedActivations)
                    {
                        Activation intersected;
                        // Bars already deleted or being deleted by an earlier merge in this loop
                        // are skipped.
                        if (nested.IsDeleted() || nested.IsDeleting()) continue;
                        if ((intersected = nested.GetIntersectedActivations().FirstOrDefault((Activation a) => a != this)) != null)
                            nested.MergeSibling(ref intersected);
                    }
                }
                else
                {
                    Activation activation = nestedActivations.GetUppermost().First();
                    double top = activation.GetOptimalParentTop();
                    ExpandTop(top);
                    ExpandTopCascadinglly();
                    Activation activation2 = nestedActivations.GetLowermost().First();
                    double optimalParentBottom = activation2.GetOptimalParentBottom();
                    SetBottom(optimalParentBottom, false);  
                    ExpandBottomCascadinglly();
                    if (ParentActivation != null) nestedActivations.Loop((Activation a) => a.Promote(ParentActivation));
                }
            }
        }

        //用于迁移
        public virtual void Promote(MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline lifeline)
        {
            double activationLeft = lifeline.GetActivationLeft();
            double top = Top;
            double deltaX = activationLeft - Left;
            Diagram.UpdateValue(this, "AttachID", lifeline.ID);
            ((IShape)this).SetLocation(new Point(activationLeft, top));
        }

        //用于迁移
        public virtual void Promote(Activation parentActivation)
        {
            double nestedLeft = parentActivation.GetNestedActivationLeft();
            double top = base.Top;
            double deltaX = nestedLeft - Left;
            if (parentActivation != null) Diagram.UpdateValue(this, "AttachID", parentActivation.ID);
            ((IShape)this).SetLocation(new Point(nestedLeft, top));
        }

        /// <summary>
        /// Returns the first overlapping sibling or lifeline bar, or null.
        /// </summary>
        public virtual Activation GetIntersectedActivation(params Activation[] excluded)
        {
            return GetIntersectedActivations()?.FirstOrDefault();
        }

        /// <summary>
        /// Counts attached Activation shapes after exclusions.
        /// </summary>
        public virtual int GetCountNestedActivations(params Activation[] excluded)
        {
            List<IShape> attachElement = GetAttachElement().Exclude(excluded);
            return attachElement.IsNotEmpty() ? attachElement.Count((IShape m) => m is Activation) : 0;
        }

        /// <summary>
        /// Same 10-unit margin as the parameterless GetOptimalParentTop, for an arbitrary top.
        /// </summary>
        public virtual double GetOptimalParentTop(double top)
        {
            return top - 10.0;
        }

        /// <summary>
        /// Moves this bar one nesting level up: a child of a nested bar goes to the grandparent
        /// bar; a child of a top-level bar, or a bar already on the lifeline, goes to the
        /// lifeline's bar column.
        /// </summary>
        public virtual void Promote()
        {
            //是活动框的情况
            if (Parent is Activation parentActivation)
            { 
                if (parentActivation.IsNested && parentActivation.ParentActivation != null) Promote(parentActivation.ParentActivation); 
                else if(this.Lifeline != null) Promote(this.Lifeline); 
            }
            //只是生命线附着的活动框的情况, 迁移到生命线上
            else if(this.Lifeline != null) Promote(this.Lifeline);
        }

        //用于判断当前消息删除后对应的活动框是否删除
        public void CouldBeRemoved(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message msg)
        {
            //消息将被删除且活动框为消息的始点或者终点  且  没有其他的消息或者子附着对象，则将活动框删除
            AboutToBeRemoved = msg != null && (msg.Start.AttachElem == this || msg.End.AttachElem == this) && msg.AboutToBeRemoved && !ExistsMessages(msg) && !ExistsNestedActivations();
        }

        /// <summary>
        /// With IsAddDeleteSign, the cross is centred 5 right of the left edge (the middle of a
        /// 10-wide bar) and 10 below the bottom, converted to diagram coordinates.
        /// </summary>
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            base.Draw(context, dgm);
            if(this.IsAddDeleteSign)
            {
                Point[] scenePos = this.GetScenePos();
                Point center = new Point((scenePos[0].X + 5.0), (scenePos[2].Y + 10.0));
                DrawDeleteSign(context, BorderPattern.Pen, dgm.GetDiagramPtByScenePt(center));
            }
        }

        /// <summary>
        /// Outline preview shifted by deltaPoint; a delete bar that is not nested also gets a cross
        /// in the middle.
        /// </summary>
        public virtual void DrawProfile(DrawingContext graphics, Pen pen, Point deltaPoint)
        {
            Rect rect = base.GetScreenRectangle().Move(deltaPoint);
            graphics.DrawRectangle(pen, rect);
            if (IsDeleteActivation) DrawDeleteSign(graphics, rect.Center);
        }

        protected virtual void DrawDeleteSign(DrawingContext graphics, Point center)
        {
            if (!IsNested && IsDeleteActivation)
            {
                DrawDeleteSign(graphics, base.BorderPattern.Pen, center);
            }
        }

        /// <summary>
        /// Two diagonals of a 20 by 20 square around center.
        /// </summary>
        protected virtual void DrawDeleteSign(DrawingContext graphics, Pen pen, Point center)
        {
            graphics.DrawLine(pen, new Point(center.X - 10.0, center.Y - 10.0), new Point(center.X + 10.0, center.Y + 10.0));
            graphics.DrawLine(pen, new Point(center.X - 10.0, center.Y + 10.0), new Point(center.X + 10.0, center.Y - 10.0));
        }

        /// <summary>
        /// Uses exact x equality. A start point exactly on Left reports Left, any other start
        /// reports Right; an end point exactly on Right reports Right, any other end reports Left.
        /// The start is checked first, so a self message reports its start side. Null or unattached
        /// messages give None.
        /// </summary>
        public virtual Borders GetBorder(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message)
        {
            if (message != null)
            {
                if (message.Start.AttachElem == this) return (message.Start.GetCrossPoint().X == base.Left) ? Borders.Left : Borders.Right;
                if (message.End.AttachElem == this) return (message.End.GetCrossPoint().X == base.Right) ? Borders.Right : Borders.Left;
            }
            return Borders.None;
        }

        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetMessages(Borders borders, bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = GetMessages(false, excluded);
            // Horizontal border bits are masked off before filtering.
            borders &= Borders.VerticalBorders;
            return GetMessages(messages, borders, sort);
        }

        /// <summary>
        /// None gives an empty list, both vertical borders return the input as it is, and Left or
        /// Right keep only messages whose attached endpoint lies exactly on that edge.
        /// </summary>
        protected virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetMessages(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages, Borders borders, bool sort)
        {
            if (borders != Borders.None)
            {
                if (Borders.VerticalBorders == borders) return messages;
                if (Borders.Left == borders)
                {
                    messages = GetLeftMessages(messages);
                    if(sort)
                        messages.SortBySequenceNum(true);
                    return messages;
                }
                if (Borders.Right == borders)
                {
                    messages = GetRightMessages(messages);
                    if (sort)
                        messages.SortBySequenceNum(true);
                    return messages;
                }
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        /// <summary>
        /// Keeps messages whose endpoint on this bar has x exactly equal to Left.
        /// </summary>
        protected virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetLeftMessages(IEnumerable<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages)
        {
            return messages.Filter((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) =>
            {
                if (m.Start.AttachElem == this && m.Start.GetCrossPoint().X == base.Left) return true;
                return m.End.AttachElem == this && m.End.GetCrossPoint().X == base.Left;
            });
        }

        /// <summary>
        /// Keeps messages whose endpoint on this bar has x exactly equal to Right.
        /// </summary>
        protected virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetRightMessages(IEnumerable<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages)
        {
            return messages.Filter((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) =>
            {
                if (m.Start.AttachElem == this && m.Start.GetCrossPoint().X == base.Right) return true;
                return m.End.AttachElem == this && m.End.GetCrossPoint().X == base.Right;
            });
        }

        /// <summary>
        /// Source messages of this bar filtered to the requested vertical border.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetSourceMessages(Borders borders, bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> sourceMessages = GetSourceMessages(false, excluded);
            borders &= Borders.VerticalBorders;
            return GetMessages(sourceMessages, borders, sort);
        }

        /// <summary>
        /// Target messages of this bar filtered to the requested vertical border.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetTargetMessages(Borders borders, bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> targetMessages = GetTargetMessages(false, excluded);
            borders &= Borders.VerticalBorders;
            return GetMessages(targetMessages, borders, sort);
        }

        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetSourceMessages(bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            // Every line whose source is this bar is cast to Message.
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = (from line in GetLines().Exclude(excluded)
                                                     where line.GetSourceElement() == this
                                                     select line into x
                                                     select (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message)x).ToList();
            if (sort) return list.SortBySequenceNum();
            return list;
        }

        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetTargetMessages(bool sort = true, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            // Every line whose target is this bar is cast to Message.
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = (from line in GetLines().Exclude(excluded)
                                                     where line.GetTargetElement() == this
                                                     select line into x
                                                     select (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message)x).ToList();
            if (sort) return list.SortBySequenceNum();
            return list;
        }

        /// <summary>
        /// The base bar ignores a bare vertical move; moves go through Move(message, deltaY).
        /// </summary>
        public virtual void Move(double deltaY)
        {
        }

        public virtual void Move(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            // Only a message still pending in the current move may drag this bar.
            if (!message.ShouldBeMoved) return;
            DoMove(deltaY);
        }

        /// <summary>
        /// Nothing happens unless a message or nested bar is movable. A pending bar hands the move
        /// to its parent when the parent is also pending, since the parent carries it along.
        /// Otherwise the whole bar shifts by deltaY, fixed messages and all nested bars shift back
        /// by -deltaY so they keep their absolute place, movable nested bars then move themselves,
        /// and the split or merge follows. A bar that stays only moves the ends of its movable
        /// messages.
        /// </summary>
        protected virtual void DoMove(double deltaY)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> movableMessages = GetMovableMessages();
            List<Activation> movableNestedActivations = GetMovableNestedActivations();
            if (movableMessages.IsNotEmpty() || movableNestedActivations.IsNotEmpty())
            {
                if (ShouldBeMoved)
                {
                    if (IsNested && ParentActivation != null && ParentActivation.ShouldBeMoved)
                    {
                        ParentActivation.DoMove(deltaY);
                        return;
                    }
                    this.MoveVertically(deltaY);
                    SplittingInfo splittingInfo = BuildSplittingInfo(deltaY, movableMessages, movableNestedActivations);
                    movableMessages.Loop((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) =>
                    {
                        // The ends attached here already moved with the bar, so they are only
                        // marked.
                        if (!m.SourceHasBeenMoved) m.SourceHasBeenMoved = m.Start.AttachElem == this;
                        if (!m.TargetHasBeenMoved) m.TargetHasBeenMoved = m.End.AttachElem == this;
                    });
                    List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> fixedMessages = GetFixedMessages();
                    // Example: deltaY 30 shifts the bar down 30, and a fixed message is shifted
                    // -30, a net 0.
                    if (fixedMessages.Count > 0) fixedMessages.MoveVertically(0.0 - deltaY, this);
                    List<Activation> nestedActivations = GetNestedActivations();
                    if (nestedActivations.Count > 0) nestedActivations.MoveVertically(0.0 - deltaY);
                    HasBeenMoved = true;
                    // All nested bars were shifted back above, so only the movable ones get their
                    // own move.
                    movableNestedActivations.Loop((Activation a) => a.DoMove(deltaY));
                    SplitOrMerge(splittingInfo);
                    return;
                }
                SplittingInfo splittingInfo2 = BuildSplittingInfo(deltaY, movableMessages, movableNestedActivations);
                movableMessages.Loop((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) =>
                {
                    // The endpoint is moved along the fixed bar, and the message records whether
                    // that succeeded.
                    if (!m.SourceHasBeenMoved) m.SourceHasBeenMoved = m.MoveSrcDistanceVer(deltaY, this);
                    if (!m.TargetHasBeenMoved) m.TargetHasBeenMoved = m.MoveTrgDistanceVer(deltaY, this);
                });
                movableNestedActivations.Loop((Activation a) => a.DoMove(deltaY));
                SplitOrMerge(splittingInfo2);
                // Afterwards the endpoint on this bar's side of every line is reset to EmptyPoint.
                foreach (ILine line in GetLines())
                {
                    if (line.GetTargetElement() == this) line.End.SetPoint(ExtendClass.EmptyPoint);
                    else line.Start.SetPoint(ExtendClass.EmptyPoint);
                }
            }
        }

        /// <summary>
        /// Messages still pending: movable and not yet moved, sorted by sequence number.
        /// </summary>
        protected virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetMovableMessages()
        {
            return GetMessages().Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => m.ShouldBeMoved).ToList();
        }

        /// <summary>
        /// Nested bars marked movable, whether or not they have moved yet.
        /// </summary>
        protected virtual List<Activation> GetMovableNestedActivations()
        {
            return GetNestedActivations().Where((Activation a) => a.CouldBeMoved).ToList();
        }

        /// <summary>
        /// Splits off the moved group, refits the top (mandatory) and the bottom chain without
        /// merging, then tries one sibling merge from the top-level ancestor; its result is not
        /// used.
        /// </summary>
        protected virtual void SplitOrMerge(SplittingInfo splittingInfo)
        {
            Split(splittingInfo);
            ExpandTop();
            ExpandBottomCascadinglly(mergeIntersected: false);
            if (TopParentActivatoin.TryMergeSiblingOnMoving(out Activation result))
            {
            }
        }

        /// <summary>
        /// The base bar leaves a bare delta unchanged.
        /// </summary>
        public virtual double Revise(double deltaY)
        {
            return deltaY;
        }

        /// <summary>
        /// Upward and downward moves are clamped separately; zero stays zero.
        /// </summary>
        public virtual double Revise(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            if (deltaY < 0.0) deltaY = ReviseMovingUpwards(message, deltaY); 
            else if (deltaY > 0.0) deltaY = ReviseMovingDownwards(message, deltaY);
            return deltaY;
        }

        /// <summary>
        /// A nested bar under a fixed parent cannot lift the message above the parent's top plus
        /// 10, or above 0 when the parent is selected. Example: parent top 100 gives 110; a message
        /// at 130 moving -40 is cut to -20. A top-level bar on a fixed lifeline is limited by the
        /// lifeline's MinAttachementTop.
        /// </summary>
        protected virtual double ReviseMovingUpwards(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            if (IsNested)
            {
                if (ParentActivation != null && !ParentActivation.CouldBeMoved)
                {
                    double top = ParentActivation.Selected ? 0.0 : ParentActivation.GetMinTopNestedActivation();
                    double y = message.GetUpperPoint(this).Y;
                    if (y + deltaY < top) deltaY = top - y;
                }
            }
            else if (this.Lifeline != null && !this.Lifeline.CouldBeMoved)
            {
                MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement.FragmentMovement ele = Diagram.GetMovement(MovementMode.Fragment) as MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement.FragmentMovement;
                double top2 = this.Lifeline.MinAttachementTop;
                double y2 = message.GetUpperPoint(this).Y;
                if (y2 + deltaY < top2) deltaY = top2 - y2;
            }
            return deltaY;
        }

        /// <summary>
        /// Nested bars must start at least 10 below this bar's top.
        /// </summary>
        public virtual double GetMinTopNestedActivation()
        {
            return Top + 10.0;
        }

        /// <summary>
        /// When this bar moves with the message, its top may not pass the fitted top of its
        /// unselected fixed nested bars unless a fixed message lies in between, and its bottom may
        /// not pass a fixed delete bar's ExclusiveLocation. When the bar stays, the message's
        /// fitted bottom is checked against that location instead. The result is never negative.
        /// Example: Bottom 300, Level 2 gives 310; ExclusiveLocation 340 cuts a delta of 50 to 30.
        /// </summary>
        protected virtual double ReviseMovingDownwards(MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message message, double deltaY)
        {
            if (CouldBeMoved)
            {
                //消息移动，下方移动消息
                List<Activation> list = GetFixedNestedActivations();
                if (list.IsNotEmpty())
                {
                    List<Activation> source = list.GetUppermost();
                    // If every uppermost fixed nested bar is selected, no top limit is applied.
                    if (source.FirstOrDefault((Activation s) => !s.Selected) == null)
                    {
                    }
                    else
                    {
                        double maxTop = GetOptimalTop(new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(), source);
                        List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messagesBetween = GetMessagesBetween(base.Top, true, maxTop, true, message);
                        // A fixed message between Top and the limit lets the bar move past the
                        // limit.
                        if (!messagesBetween.Exists((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => !m.CouldBeMoved) && Top + deltaY > maxTop)
                            deltaY = maxTop - Top;
                    }
                }
                if (this.Lifeline != null)
                {
                    DeleteActivation deleteActivation = this.Lifeline.GetDeleteActivation();
                    if (deleteActivation != null && !deleteActivation.CouldBeMoved)
                    {
                        double nextY = Bottom;
                        if (IsNested) nextY += (Level - 1) * 10;
                        if (deltaY > deleteActivation.ExclusiveLocation - nextY) deltaY = deleteActivation.ExclusiveLocation - nextY;
                    }
                }
            }
            else
            {
                if (this.Lifeline != null)
                {
                    //当前移动消息
                    DeleteActivation deleteActivation = this.Lifeline.GetDeleteActivation();
                    if (deleteActivation != null && !deleteActivation.CouldBeMoved)
                    {
                        double newY = message.GetOptimalBottom(this);
                        if (IsNested) newY += (Level - 1) * 10;
                        if (deltaY > deleteActivation.ExclusiveLocation - newY) deltaY = deleteActivation.ExclusiveLocation - newY;
                    }
                }
            }
            if (deltaY < 0.0) deltaY = 0.0;
            return deltaY;
        }

        //获取当前活动框在指定范围内的消息
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetMessagesBetween(double minY, bool includeMinY, double maxY, bool includeMaxY, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = Messages.Exclude(excluded);
            if (list.IsNotEmpty())
            {
                Tuple<Func<double, bool>, Func<double, bool>> tuple = Comparisions.BuildComparers(minY, includeMinY, maxY, includeMaxY);
                Func<double, bool> minComparer = tuple.Item1;
                Func<double, bool> maxComparer = tuple.Item2;
                //过滤前的判断
                return list.Filter((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => (m.Start.AttachElem == this && minComparer(m.Start.GetCrossPoint().Y) && maxComparer(m.Start.GetCrossPoint().Y)) ||
                        (m.End.AttachElem == this && minComparer(m.End.GetCrossPoint().Y) && maxComparer(m.End.GetCrossPoint().Y))).SortBySequenceNum();
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
            if (cmd is DeleteCommand)
            {
                // Undoing a delete clears the removal flag, so the restored bar is not treated as
                // pending removal.
                AboutToBeRemoved = false;
            }
        }

        /// <summary>
        /// After any border change, constraints tied to this bar's messages are recomputed and lost
        /// messages are shifted by the top-left corner's delta.
        /// </summary>
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> messages = GetMessages();
            DoProcessConstaints(messages);
            DoProcessLostOrFoundMsg(messages, newPs[0] - oldPs[0]);
        }

        /// <summary>
        /// For each message on this bar, a duration constraint starting at a message this bar
        /// sends, or ending at one it receives, is recomputed. A duration constraint touching the
        /// message at its other end is recomputed only when the message is first in sequence on
        /// this bar. A time constraint is recomputed when its MsgID is this message's ID. The
        /// message's endpoint position is cleared before each recomputation.
        /// </summary>
        private void DoProcessConstaints(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> msgs)
        {
            List<IElement> list = GetConstraint();
            foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message msg in msgs)
            {
                bool isSource = msg.GetSourceElement() == this;
                foreach (IElement item in list)
                {
                    if ((item is DurationConstraint dc))
                    {
                        if ((isSource && dc.GetSourceElement() == msg) || (!isSource && dc.GetTargetElement() == msg))
                        {
                            ((MelveRel.DiagramMap.Core.Model.BaseElement)msg).ClearEndPointPosition();
                            dc.SetBorderPoints();
                            continue;
                        }
                        if (dc.GetTargetElement() == msg || dc.GetSourceElement() == msg)
                        {
                            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> allMsg = GetMessages();
                            if (!allMsg.IsEmpty() && allMsg[0] == msg)
                            {
                                ((MelveRel.DiagramMap.Core.Model.BaseElement)msg).ClearEndPointPosition();
                                dc.SetBorderPoints();
                                continue;
                            }
                        }
                    }
                    else if (item is TimeConstraint tc && tc.MsgID == msg.ID)
                    {
                        ((MelveRel.DiagramMap.Core.Model.BaseElement)msg).ClearEndPointPosition();
                        tc.SetBorderPoints(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every element in the diagram and collects each time and duration constraint once.
        /// </summary>
        private List<IElement> GetConstraint()
        {
            List<IElement> list = new List<IElement>();
            List<IElement> elements = Diagram.GetAllElement();
            foreach (IElement item in elements)
            {
                if (item is TimeConstraint tc)
                {
                    if (!list.Contains(tc))
                    {
                        list.Add(tc);
                    }
                    continue;
                }
                if (item is DurationConstraint dc && !list.Contains(dc))
                {
                    list.Add(dc);
                }
            }
            return list;
        }

        /// <summary>
        /// Only LostMessage instances are adjusted; other messages follow the bar through their
        /// endpoints.
        /// </summary>
        private void DoProcessLostOrFoundMsg(List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> msgs, Point deltaPt)
        {
            foreach (MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message msg in msgs)
            {
                if (msg is LostMessage message)
                {
                    message.ModifyEndPoint(deltaPt);
                }
            }
        }

        /// <summary>
        /// For another shape the point is compared with the bar's horizontal midpoint: a bar at x
        /// 100..110 has midpoint 105, so a point at 120 gives Borders.Left and one at 90 gives
        /// Borders.Right. The bar itself uses the base rule, and missing points give -1.
        /// </summary>
        public override int GetBorderNo(IElement otherShape, Point point)
        {
            //获取开始点和结束点
            Point[] scenePos = this.GetScenePos();
            //如果为空或者长度为0
            if (scenePos == null || scenePos.Length == 0) return -1;
            else if (otherShape != this)
            {
                //拿到中间值
                double midX = (scenePos[0].X + scenePos[1].X) / 2.0;
                if (midX < point.X) return (int)Borders.Left;
                else return (int)Borders.Right;
            }
            else
            {
                return base.GetBorderNo(point);
            }
        }

        /// <summary>
        /// Copying is allowed only if, for each line, the element at its other end is among the
        /// copied shapes too; a line with no element at the other end is ignored.
        /// </summary>
        public override bool AllowCopyMapElement(IDiagram dgm, IShape[] shapes)
        {
            bool ret = true;
            foreach(ILine line in this.GetLines())
            {
                //锁定对象下连接消息的另一边不能没有复制
                IElement obj = line.GetSourceElement() == this ? line.GetTargetElement() : line.GetSourceElement();
                if (obj != null)
                {
                    if(!shapes.Contains(obj))
                    {
                        ret = false;
                        break;
                    }

                }
            }
            return ret; 
        }

        /// <summary>
        /// Horizontal space changes never move this bar, nor does any change when it carries a
        /// create message. Inside the range it may move. When space is added outside the range, it
        /// may move if it sends a delete message to a delete bar and the mouse lies above this
        /// bar's top but within the delete bar's vertical span.
        /// </summary>
        public override bool AllowIncOrDecSpaceMove(bool isVer, bool increaseSpace, Point mouseScenePt, bool currInRange)
        {
            if (!isVer)
            {
                return false;
            }
            if (GetLines().FirstOrDefault((ILine s) => s is CreateMessage) != null) { return false; }

            if (currInRange)
            {
                return true;
            }
            if (increaseSpace)
            {
                ILine line = GetLines().FirstOrDefault((ILine s) => s is DeleteMessage);
                if (line != null && line.GetTargetElement() is DeleteActivation bar)
                {
                    Point[] scenePos = this.GetScenePos();
                    Point[] scenePos2 = bar.GetScenePos();
                    if (mouseScenePt.Y < scenePos[0].Y && mouseScenePt.Y > scenePos2[0].Y && mouseScenePt.Y < scenePos2[3].Y)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool AllowIncOrDecSpaceMoveChildElemsWhenCross(IElement[] childElems, MoveDirectionType direction, bool increaseSpace, Point mouseScenePt)
        {
            return base.AllowIncOrDecSpaceMoveChildElemsWhenCross(childElems, direction, increaseSpace, mouseScenePt);
        }

        public override bool AllowIncOrDecSpaceMoveWhenCross(IElement parent, MoveDirectionType direction, bool increaseSpace, Point mouseScenePt)
        {
            // The parent element is not considered.
            return AllowIncOrDecSpaceMoveWhenCross(direction, increaseSpace, mouseScenePt);
        }

        /// <summary>
        /// Only Up and Down are restricted; other directions are allowed. A create message on this
        /// bar, or on a bar one message away, forbids the move. Otherwise the bar at the other end
        /// of the first line decides: a mouse inside its vertical span allows the move, and outside
        /// it the answer depends on the diagram's mouse operation and the direction.
        /// </summary>
        public override bool AllowIncOrDecSpaceMoveWhenCross(MoveDirectionType direction, bool increase, Point mouseScenePt)
        {
            //有创建消息时不允许
            if (GetLines().FirstOrDefault((ILine s) => s is CreateMessage) != null)
            {
                return false;
            }
            switch (direction)
            {
                case MoveDirectionType.Up:
                case MoveDirectionType.Down:
                    {
                        //获取当前对象的消息
                        List<ILine> lines = GetLines();
                        if (lines.Count > 0)
                        {
                            //判断这里的各类消息是否有创建消息
                            if (CurrentBarOrConnBarContainCreateMsg(lines)) return false;
                        }
                        // cb3 must be an Activation with at least one line; otherwise the switch
                        // breaks and the move is allowed.
                        if (lines.Count >= 1 && (lines[0].GetSourceElement() == this ? lines[0].GetTargetElement() : lines[0].GetSourceElement()) is Activation cb3 && cb3.GetLines().Count >= 1)
                        {
                            //cb3是第一条消息另一端的活动框
                            Point[] scenePos = cb3.GetScenePos();
                            //鼠标位置在该活动框的纵向范围内
                            if (mouseScenePt.Y > scenePos[0].Y && mouseScenePt.Y < scenePos[3].Y)
                            {
                                return true;
                            }
                            // MouseOper is read from the concrete Diagram class.
                            if (((MelveRel.DiagramMap.Core.Views.Diagram)Diagram).MouseOper == MouseOper.MoveLeftTop)
                            {
                                if (mouseScenePt.Y > scenePos[3].Y && direction == MoveDirectionType.Down)
                                {
                                    return false;
                                }
                                if (mouseScenePt.Y < scenePos[3].Y && this is DeleteActivation && direction == MoveDirectionType.Down)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (mouseScenePt.Y > scenePos[3].Y && direction == MoveDirectionType.Up)
                                {
                                    return true;
                                }
                                return this is DeleteActivation && direction == MoveDirectionType.Down;
                            }
                        }
                        break;
                    }
                default:
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Checks this bar's lines and, one hop away, the lines of each Activation at the other end
        /// of those lines.
        /// </summary>
        private bool CurrentBarOrConnBarContainCreateMsg(List<ILine> lines)
        {
            if (ContainCreateMsg(lines))
            {
                return true;
            }
            //判断连接的活动框上的消息是否有创建消息
            foreach (ILine item in lines)
            {
                Activation activation;
                //如果当前活动框为开始活动框，则得到结尾活动框
                if (item.GetSourceElement() == this)
                {
                    activation = item.GetTargetElement() as Activation;
                }
                else
                {
                    activation = item.GetSourceElement() as Activation;
                }
                if (activation != null && activation.ContainCreateMsg(activation.GetLines()))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ContainCreateMsg(List<ILine> lines)
        {
            return lines.FirstOrDefault((ILine s) => s is CreateMessage) != null;
        }

        /// <summary>
        /// Vertical only. The top cannot rise above the MinAttachementTop of the lifeline
        /// GetBottomLifeline picks. When moving down on a lifeline with a frozen bottom, a delete
        /// bar not itself being moved keeps this bar's bottom at least 50 above the delete bar's
        /// vertical middle. Example: delete bar y 400..420 gives 410; bottom 340 and delta 40 reach
        /// 430 &gt; 410, so delta becomes 20.
        /// </summary>
        public override double ReviseMoveDistaneWhenIncOrDecSpace(IElement[] movElems, double deltaValue, bool isVer)
        {
            if (isVer)
            {
                MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline bottomLifeline = GetBottomLifeline();
                if (bottomLifeline == null)
                {
                    return deltaValue;
                }
                if (bottomLifeline != null)
                {
                    Point[] scenePos = this.GetScenePos();
                    if (bottomLifeline.MinAttachementTop > scenePos[0].Y + deltaValue)
                    {
                        deltaValue = bottomLifeline.MinAttachementTop - scenePos[0].Y;
                    }
                    if (deltaValue > 0.0 && this.Lifeline != null)
                    {
                        if (this.Lifeline.HasFrozenLineBottom && !(this is DeleteActivation))
                        {
                            DeleteActivation bar = this.Lifeline.GetActivations(true).FirstOrDefault(s => s is DeleteActivation) as DeleteActivation;
                            if (bar != null && !movElems.Contains(bar))
                            {
                                Point[] scenePos2 = ((MelveRel.DiagramMap.Core.Model.BaseElement)bar).GetScenePos();
                                double val = (scenePos2[0].Y + scenePos2[3].Y) / 2.0;
                                if (scenePos[2].Y + deltaValue + 50.0 > val)
                                {
                                    deltaValue = val - scenePos[2].Y - 50.0;
                                }
                            }
                        }
                    }
                }
            }
            return deltaValue;
        }

        /// <summary>
        /// Gathers this bar's lifeline and the lifelines of bars at the other end of its lines.
        /// Among those with a create message, the first by ElementYComparer wins; if none has one,
        /// this bar's own lifeline is returned.
        /// </summary>
        private MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline GetBottomLifeline()
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline> list = new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline>
            {
                this.Lifeline
            };
            foreach (ILine item in GetLines())
            {
                if (item.GetSourceElement() == this)
                {
                    if (item.GetTargetElement() is Activation activation && activation.Lifeline != null && !list.Contains(activation.Lifeline))
                    {
                        list.Add(activation.Lifeline);
                    }
                }
                else if (item.GetSourceElement() is Activation activation2 && activation2.Lifeline != null && !list.Contains(activation2.Lifeline))
                {
                    list.Add(activation2.Lifeline);
                }
            }
            MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline result = null;
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline> createdLifelines = list.Where((MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline s) => s.ExistsCreateMessage).ToList();
            if (createdLifelines.Count > 0)
            {
                if (createdLifelines.Count > 1)
                {
                    createdLifelines.Sort(new ElementYComparer());
                }
                result = createdLifelines[0];
            }
            else
            {
                result = list[0];
            }
            return result;
        }

        public override void IncOrDecSpaceCompleted(MovedElement mov, IElement[] eles, Point deltaPoint)
        {
            // After a space change lifelines are relengthened, but only for a bar on a lifeline.
            if (this.Lifeline != null)
            {
                Diagram.LengthenLifelines();
            }
        }

        /// <summary>
        /// ID, business ID and text are read before the old bar is removed, then adopted by this
        /// bar without adding end points.
        /// </summary>
        public virtual void Replace(Activation oldBar)
        {
            string id = oldBar.ID;
            string businessID = oldBar.BusinessID;
            string text = oldBar.TextMeta.Text;
            Diagram.RemoveElement(oldBar);
            Replace(id, businessID, text, false);
        }

        /// <summary>
        /// Nothing happens for an empty id. Business ID and text are copied only when non-empty,
        /// through UpdateValue, and a modification notice follows.
        /// </summary>
        public virtual void Replace(string id, string businessId, string text, bool addEndPoints)
        {
            if (!string.IsNullOrEmpty(id))
            {
                ReplaceID(id, addEndPoints);
                if (!string.IsNullOrEmpty(businessId))
                {
                    Diagram.UpdateValue(this, "BusinessID", businessId);
                }
                if (!string.IsNullOrEmpty(text))
                {
                    Diagram.UpdateValue(TextMeta, "Text", text);
                }
                Diagram.NotifyModification(this);
            }
        }

        /// <summary>
        /// Matches by source and target element rather than by the attached endpoint, keeping
        /// messages whose endpoint y passes the maxY comparer, sorted by sequence number.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetUpperMessages(double maxY, bool includeMaxY, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = Messages.Exclude(excluded);
            if (list.IsNotEmpty())
            {
                Func<double, bool> maxComparer = Comparisions.BuildMaxComparer(maxY, includeMaxY);
                return list.Filter((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => (m.GetSourceElement() == this && maxComparer(m.Start.GetCrossPoint().Y)) || (m.GetTargetElement() == this && maxComparer(m.End.GetCrossPoint().Y))).SortBySequenceNum();
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        /// <summary>
        /// Nested bars count as upper by their Bottom against maxY.
        /// </summary>
        public virtual List<Activation> GetUpperNestedActivations(double maxY, bool includeMaxY, params Activation[] excluded)
        {
            List<Activation> activations = GetNestedActivations().Exclude(excluded);
            if (activations.IsNotEmpty())
            {
                Func<double, bool> maxComparer = Comparisions.BuildMaxComparer(maxY, includeMaxY);
                return activations.Filter((Activation a) => maxComparer(a.Bottom)).SortByLocation();
            }
            return new List<Activation>();
        }

        /// <summary>
        /// Messages whose endpoint on this bar passes the minY comparer, sorted by sequence number.
        /// </summary>
        public virtual List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> GetLowerMessages(double minY, bool includeMinY = false, params MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message[] excluded)
        {
            List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message> list = Messages.Exclude(excluded);
            if (list.IsNotEmpty())
            {
                Func<double, bool> minComparer = Comparisions.BuildMinComparer(minY, includeMinY);
                return list.Filter((MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message m) => (m.GetSourceElement() == this && minComparer(m.Start.GetCrossPoint().Y)) || (m.GetTargetElement() == this && minComparer(m.End.GetCrossPoint().Y))).SortBySequenceNum();
            }
            return new List<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>();
        }

        /// <summary>
        /// Nested bars count as lower by their Top against minY.
        /// </summary>
        public virtual List<Activation> GetLowerNestedActivations(double minY, bool includeMinY = false, params Activation[] excluded)
        {
            List<Activation> activations = GetNestedActivations().Exclude(excluded);
            if (activations.IsNotEmpty())
            {
                Func<double, bool> minComparer = Comparisions.BuildMinComparer(minY, includeMinY);
                return activations.Filter((Activation a) => minComparer(a.Top)).SortByLocation();
            }
            return new List<Activation>();
        }

        /// <summary>
        /// Explicit IElement implementation that forwards to the base SetTextVisible.
        /// </summary>
        void MelveRel.DiagramMap.Core.Interface.IElement.SetTextVisible(bool vis) => base.SetTextVisible(vis);
    }
}
