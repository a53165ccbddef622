/*
 * Implements a sequence-diagram combined fragment: a rectangle with a name tab at its top-left
 * corner that holds stacked regions and is bound to lifelines by id. Its width is kept wide enough
 * to cover every bound lifeline plus a margin. A mouse press picks a movement mode from the
 * current selection. During a drag, CorrectMovedDeltaPoint clamps the offset against nested
 * fragments, lifelines and attached messages; on release, MoveComplete hands the delta to the
 * diagram's movement object. The CouldBeMoved and HasBeenMoved flags stop a fragment or message
 * end from being shifted twice in one move. Type, name, lifeline ids and title size are saved and
 * restored through entity definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Common;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment
{
    /// <summary>
    /// 片段，支持嵌套。有宽度，两侧生命线方框伸长要与片段一致，片段延长要带动生命线。
    /// _attachElem只到一个生命线，至少到一个生命线，用id跟踪
    /// </summary>
    public class Fragment : RegionizedRectangle, ILifelineAssociation, IFontPropertyNotify,
        IMessageEndpoint, IMovableElement
    {
        /// <summary>
        /// Created on first use by EndPointPostionInfer and reused for the life of the instance.
        /// </summary>
        private IElementEndPointPositionInfer m_infer;
        /// <summary>
        /// Vertical gap kept between message endpoints and the top or bottom border. ReviseMessage
        /// uses it when clamping drags, and ExpandBorderByMessageLocation uses it when growing the
        /// frame.
        /// </summary>
        public int MESSAGE_OFFSET = 10;
        /// <summary>
        /// Horizontal margin between a bound lifeline's line and the fragment edge. For a lifeline
        /// at X=200, GetLeft gives 180 and GetRight gives 220.
        /// </summary>
        public int Max_Distance_To_Lifeline = 20;
        /// <summary>
        /// Assigned directly only here and in ReadValueFrom; going through the FragmentType
        /// property also resets the name.
        /// </summary>
        private FragmentType m_frameType = FragmentType.Alternatives;
        /// <summary>
        /// Cached rendering of FragmentName. It is reset when the name or type changes and rebuilt
        /// lazily by the FormattedText getter.
        /// </summary>
        private FormattedText m_formattedText = null;
        /// <summary>
        /// Bound lifeline ids in insertion order, not in X order. GetLeftOrRightLifeline sorts the
        /// resolved lifelines itself, while ReviseSelf simply takes the first id.
        /// </summary>
        private List<string> m_lifelineIds = new List<string>();
        private string m_fragmentName = string.Empty;

        protected override string RegionTypeId => "2401";

        /// <summary>
        /// 第一个region是否显示分区线，若显示，最好再添加line之类的元素
        /// </summary>
        protected override bool ShowBorderOfFirstRegion => false;

        /// <summary>
        ///主文字不显示在自己，而是显示在region，true不显示 
        /// </summary>
        protected virtual bool HideMainText { get; set; }

        /// <summary>
        /// Name shown in the top-left tab. The setter only acts when the value differs, stores null
        /// as an empty string, and drops the cached text so the next draw measures the new name.
        /// </summary>
        public virtual string FragmentName
        {
            get
            {
                return m_fragmentName;
            }
            protected set
            {
                if (m_fragmentName != value)
                {
                    m_fragmentName = value ?? string.Empty;
                    m_formattedText = null;
                }
            }
        }

        /// <summary>
        /// 片段类型
        /// </summary>
        public virtual FragmentType FragmentType
        {
            // Changing the type replaces any custom name with the type's default keyword. Setting
            // Loop, for example, leaves the name as "loop". UpdateName writes the name again after
            // the type for this reason.
            get { return m_frameType; }
            set
            {
                if (m_frameType != value)
                {
					m_frameType = value;
					FragmentName = GetDefaultName(m_frameType);// （对象初始化时不可执行此方法），片段名称用片段类型当前默认的就好
					m_formattedText = null;
                }
            }
        }

        /// <summary>
        /// When true, BindLifeline widens the frame so a newly bound lifeline falls inside it.
        /// </summary>
        public virtual bool AutoExtendWidthOnBindingLifeline { get; set; } = true;

        /// <summary>
        /// Builds the tab text from the TextMeta font name, style, size and brush, with normal
        /// weight and stretch, invariant culture and left-to-right flow. The result stays cached
        /// until the name or type changes.
        /// </summary>
        private FormattedText FormattedText
        {
            get
            {
                if (m_formattedText == null)
                {
                    if (FragmentName == null)
                    {
                        FragmentName = GetDefaultName(m_frameType);
                    }
                    if (FragmentName != null)
                    {
                        Typeface typeface = new Typeface(base.TextMeta.FontPattern.FontName,
                            base.TextMeta.FontPattern.FontStyle, FontWeight.Normal, FontStretch.Normal);
                        m_formattedText = new FormattedText(FragmentName, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, base.TextMeta.FontPattern.FontSize,
                            base.TextMeta.FontPattern.FontBrush);
                    }
                }
                return m_formattedText;
            }
        }

        /// <summary>
        /// The getter returns the live list, and the setter stores the given reference.
        /// BindLifeline and UnbindLifeline build a new list and hand it to dgm.UpdateValue instead
        /// of editing this one in place.
        /// </summary>
        public List<string> LifelineIds
        {
            get
            {
                return m_lifelineIds;
            }
            set
            {
                m_lifelineIds = value;
            }
        }

        /// <summary>
        /// Resolves the ids on every call. Ids that no longer resolve to a Lifeline are skipped, so
        /// the result can be shorter than LifelineIds.
        /// </summary>
        public List<Lifeline.Lifeline> Lifelines
        {
            get
            {
                var ls = new List<Lifeline.Lifeline>();
                foreach (var id in m_lifelineIds)
                {
                    var life = Diagram.GetElement(id) as Lifeline.Lifeline;
                    if (life != null)
                    {
                        ls.Add(life);
                    }
                }
                return ls;
            }
        }

        
        /// <summary>
        /// Sets the defaults: cascaded compression on, the main text hidden because the name is
        /// drawn in the tab, go-to marks off and grid alignment on.
        /// </summary>
        public Fragment()
        {
            CascadedCompression = true;
            HideMainText = true;

			AllowGotoMark = false;

            AllowAlignByGrid = true;
        }

        /// <summary>
        /// Lazily creates the FragmentInferer that works out where message endpoints meet this
        /// fragment.
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (m_infer is null)
                    m_infer = new FragmentInferer(this);
                return m_infer;
            }
        }

        /// <summary>
        /// Maps each type to its keyword. GetFragmentTypeByName reverses this for most names, but
        /// "ref" is not mapped back and falls to Alternatives. The default branch returns null, and
        /// the FragmentName setter turns that into an empty string.
        /// </summary>
        protected string GetDefaultName(FragmentType segmentType)
        {
            switch (segmentType)
            {
                case FragmentType.Alternatives:
                    return "alt";
                case FragmentType.Loop:
                    return "loop";
                case FragmentType.Option:
                    return "opt";
                case FragmentType.Parallel:
                    return "par";
                case FragmentType.Break:
                    return "break";
                case FragmentType.Negative:
                    return "neg";
                case FragmentType.CriticalRegion:
                    return "critical";
                case FragmentType.Consider:
                    return "consider";
                case FragmentType.Ignore:
                    return "ignore";
                case FragmentType.WeakSequencing:
                    return "seq";
                case FragmentType.StrickSequencing:
                    return "strict";
                case FragmentType.Assertion:
                    return "assert";
                case FragmentType.InteractionUse:
                    return "ref";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The tab is drawn after the base border so it sits over the frame lines.
        /// </summary>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            base.DrawBorder(context, dgm, screenPs);
            DrawTextBorder(context, dgm);
        }

        /// <summary>
        /// 绘制fragment左上角文字的边框，也就是片段名称的边框
        /// 该片段名称边框边为|_|形状。TextVisible true代表该字符集不做显示/绘制 
        /// </summary>
        private void DrawTextBorder(DrawingContext context, IDiagram dgm)
        {
            // Without text settings there is no font to measure the name, so nothing is drawn.
            if (TextMeta is null)
                return;

            if (FragmentName == null)
                FragmentName = GetDefaultName(m_frameType);
            var fName = FragmentName;
            if (string.IsNullOrEmpty(fName))
                return;

            // Traces the tab outline from a point on the left edge, right along the text, up a
            // 5-unit diagonal, then up to the top edge. For a top-left corner at (100,50) and a
            // text size of 30×16, the points are (100,66), (130,66), (135,61) and (135,50).
            var f_size = GetLeftTopTextSize(dgm, fName);
            var scenePs = GetScenePos();
            var p1 = new Point(scenePs[0].X, scenePs[0].Y + f_size.Height);
            var p2 = new Point(p1.X + f_size.Width, p1.Y);
            var p3 = new Point(p2.X + 5, p2.Y - 5);
            var p4 = new Point(p3.X, scenePs[0].Y);

            // The title size is recorded on every draw. WriteValueTo saves these values as "tw"
            // and "th", so they reflect the last draw.
            TitleWidth = f_size.Width;
            TitleHeight = f_size.Height;

            // The four scene points are converted to diagram coordinates and drawn as one polyline
            // with the border pen.
            context.DrawLines(BorderPattern.Pen, dgm.GetDiagramPtsByScenePts(p1, p2, p3, p4));
            if (FormattedText != null)
            {
                // The text is inset one scene unit from the frame corner so it does not touch the
                // border lines.
                Point textPoint = dgm.GetDiagramPtByScenePt(new Point(scenePs[0].X + 1, scenePs[0].Y + 1));
                context.DrawText(FormattedText, textPoint);
            }
        }

        /// <summary>
        /// Marks each bound lifeline where its line crosses the fragment's top edge with a
        /// white-filled circle. Ids that no longer resolve to a Lifeline are skipped.
        /// </summary>
        private void DrawCrossPoint(DrawingContext context, IDiagram dgm)
        {
            if (m_lifelineIds.Count > 0)
            {
                var y = Top;
                foreach (var id in m_lifelineIds)
                {
                    var life = dgm.GetElement(id) as Lifeline.Lifeline;
                    if (life != null)
                    {
                        var pc = new Point(life.LineX, y);
                        var crect = dgm.GetDiagramRectangle(pc.GetRect());
                        context.DrawEllipse(Brushes.White, BorderPattern.Pen, crect);
                    }
                }
            }
        }

        /// <summary>
        /// A fragment can only be attached into a FragmentRegion, which is how nesting inside
        /// another fragment is represented.
        /// </summary>
        public override bool AllowAttachTo(IShape trgShape)
        {
            return trgShape is FragmentRegion;
        }

        /// <summary>
        /// Adds 2 to the measured height as padding below the name in the tab.
        /// </summary>
        protected Size GetLeftTopTextSize(IDiagram dgm, string leftTopText)
        {
            var siz = dgm.MeasureString(TextMeta, leftTopText);
            return new Size(siz.Width, siz.Height + 2);
        }


        /// <summary>
        /// While this fragment is the clicked element and the whole shape is being dragged, the
        /// active movement draws the outlines of everything it will move. The offset is the drag
        /// distance between the screen and diagram positions of the first corner.
        /// </summary>
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            //把扩展的InferredBorderFrame给消除掉，要不然框很大
            
            if (dgm.GetMouseClickElement() == this && mov.IsMoveShape())
            {
                var pt = screenPs[0] - GetDiagramPos()[0];

                IElementMovement movement = null;
                var mode = Diagram.GetMovementMode();
                // Only these three modes have a movement whose profiles are drawn; any other mode
                // leaves movement null.
                if (mode == MovementMode.Fragment || mode == MovementMode.Lifeline || mode == MovementMode.MultipleElements)
                {
                    movement = Diagram.GetMovement(mode);
                }
                var deltaX = pt.X;
                var deltaY = pt.Y;
                // Fragment and MultipleElements drags are vertical, so X is zeroed. Lifeline drags
                // are horizontal, so Y is zeroed.
                switch (mode)
                {
                    case MovementMode.Fragment:
                    case MovementMode.MultipleElements:
                        deltaX = 0;//强制0
                        break;
                    case MovementMode.Lifeline:
                        deltaY = 0;//强制0
                        break;
                    default:
                        deltaX = deltaY = 0;
                        movement = null;
                        break;
                }

                if (movement != null)
                    movement.DrawElementProfiles(context, dgm, new Point(deltaX, deltaY));
            }

            // The base frame is always drawn, whether or not profiles were drawn.
            base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
        }

        /// <summary>
        /// The lifeline crossing circles are drawn after everything else so other elements do not
        /// cover them.
        /// </summary>
        public override void DrawAttachMarkAfterAllDrawed(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            base.DrawAttachMarkAfterAllDrawed(context, dgm, screenPs);
            DrawCrossPoint(context, dgm);
        }

        /// <summary>
        /// Picks the movement mode from the selection. A single selection moves as a fragment.
        /// Several selected elements move as lifelines when the diagram reports lifelines selected,
        /// and as multiple elements otherwise.
        /// </summary>
        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            base.OnMouseDown(e);
            // An InteractionUse shown in an interaction overview starts no sequence movement.
            if (this is InteractionUse interactionUse && interactionUse.IsInteractionOverview)
                return;

            if (Diagram.Selections.Length <= 1)
                Diagram.InitMovement(MovementMode.Fragment, this);
            else if (Diagram.IsLifelinesSelected())
                Diagram.InitMovement(MovementMode.Lifeline, this);
            else
                Diagram.InitMovement(MovementMode.MultipleElements, this);
        }

        /// <summary>
        /// Clears the movement state set up in OnMouseDown so the next drag starts from scratch.
        /// </summary>
        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            base.OnMouseUp(e);
            MovementToolkit.Clear(Diagram);
        }

        /// <summary>
        /// A whole-shape move is corrected through GetDeltaPoint. Resizing by a border handle goes
        /// through MovingBorderPoint.
        /// </summary>
        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movElem, Point deltaPoint)
        {
            if (movElem.IsMoveShape())
                return GetDeltaPoint(movElem, deltaPoint);
            else
                return MovingBorderPoint(movElem, deltaPoint);//拉伸情况
        }

        /// <summary>
        /// Gathers this fragment and every attached fragment, asks each for its own corrected
        /// delta, and keeps the smallest magnitude per axis, using the sign of the requested delta.
        /// For a request of (0,-40), where this fragment allows -40 and a nested one allows -15,
        /// the result is (0,-15).
        /// </summary>
        protected Point GetDeltaPoint(MovedElement movElem, Point deltaPoint)
        {
            var frs = new List<Fragment>();
            var allFrs = GetAttachAllElement().Where(s => s is Fragment);
            foreach (Fragment fr in allFrs)
            {
                frs.Add(fr);
            }
            // Placing this fragment first lets its own result seed deltaP before the nested
            // fragments narrow it.
            frs.Insert(0, this);
            var deltaP = ExtendClass.EmptyPoint;
            for (int i = 0; i < frs.Count; i++)
            {
                var p = frs[i].MovingShape(movElem, deltaPoint);
                if (i == 0)
                {
                    deltaP = p;
                }
                else
                {
                    //周围元素的方向移动时，语义矫正要用最接近0的偏
                    var x = Math.Min(Math.Abs(deltaP.X), Math.Abs(p.X));
                    var y = Math.Min(Math.Abs(deltaP.Y), Math.Abs(p.Y));
                    x = deltaPoint.X < 0 ? -x : x;
                    y = deltaPoint.Y < 0 ? -y : y;
                    deltaP = new Point(x, y);
                }
            }

            //让最左侧距离标尺左边距离大于0 
            var ps = this.GetScenePos();
            // Keeps the left edge from crossing scene X 0. With the left edge at 12 and a delta X
            // of -30, the delta becomes -12.
            if (ps[0].X + deltaP.X < 0)
                deltaP = deltaP.WithX(-ps[0].X);

            return deltaP;
        }

        /// <summary>
        /// 移动片段
        /// </summary>
        /// <param name="movedElem"></param>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        protected virtual Point MovingShape(MovedElement movedElem, Point deltaPoint)
        {
            // Returns EmptyPoint when no movement exists for the current mode. Otherwise vertical
            // movements revise Y through the movement object, and horizontal ones revise X and
            // zero Y.
            var mode = Diagram.GetMovementMode();
            var movement = Diagram.GetMovement(mode);
            var pt = deltaPoint;
            if (movement != null)
            {
                var deltaX = pt.X;
                var deltaY = pt.Y;
                if (movement.IsVerticalMovement)
                {
                    //垂直移动情况下，如果Fragment禁止左右移动，则输出偏X为0，这是为了不要给引导线偏引起干扰
                    if (mode == MovementMode.Fragment || mode == MovementMode.MultipleElements)
                        deltaX = MovingShapeHorizontally(movedElem, deltaX);
                    else
                        deltaX = 0;
                    deltaY = movement.Revise(deltaY);
                }
                else
                {
                    deltaX = movement.Revise(deltaX);
                    deltaY = 0;
                }

                return new Point(deltaX, deltaY);
            }
            else return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 偏移量跳变判断
        /// </summary>
        /// <param name="movedElem"></param>
        /// <param name="deltaX"></param>
        /// <returns></returns>
        protected virtual double MovingShapeHorizontally(MovedElement movedElem, double deltaX)
        {
            // Limits a sideways drag so the bound lifelines stay inside the frame. Moving right,
            // the left edge may get no closer than the margin to the leftmost lifeline: with Left
            // 100, that lifeline at 200 and a margin of 20, the limit is 80, so 95 becomes 80.
            // Moving left, the right edge is bounded by the rightmost lifeline: with Right 300 and
            // that lifeline at 250, the limit is -30, so -50 becomes -30. With no bound lifeline
            // the delta is unchanged.
            if (deltaX > 0)
            {
                var life = GetLeftOrRightLifeline(true);
                if (life != null)
                {
                    var maxX = life.LineX - Max_Distance_To_Lifeline - Left;
                    if (deltaX >= maxX)
                        deltaX = maxX;
                }
            }
            else if (deltaX < 0)
            {
                var life = GetLeftOrRightLifeline(false);
                if (life != null)
                {
                    var maxX = GetRight(life) - Right;
                    if (deltaX <= maxX)
                        deltaX = maxX;
                }
            }
            return deltaX;
        }

        /// <summary>
        /// Only the clicked fragment applies the move. Other fragments taking part in the same drag
        /// return after the base handling so the movement is not applied again.
        /// </summary>
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);

            if (!(Diagram.GetMouseClickElement() == this))
                return;

            if (movElem.IsMoveShape())
                MoveShape(movElem);
        }

        /// <summary>
        /// 移动片段和与相交片段（不限于竖线隶属）
        /// 正数，竖向是往下，横向是往右
        /// </summary>
        /// <param name="movedElem"></param>
        protected virtual void MoveShape(MovedElement movedElem)
        {
            // Fragment and MultipleElements moves apply the Y distance, and Lifeline moves apply
            // the X distance. Any other mode moves nothing.
            double delta;
            var mode = Diagram.GetMovementMode();
            var movement = Diagram.GetMovement(mode);
            switch (mode)
            {
                case MovementMode.Fragment:
                    delta = movedElem.GetDeltaY();
                    break;
                case MovementMode.Lifeline:
                    delta = movedElem.GetDeltaX();
                    break;
                case MovementMode.MultipleElements:
                    delta = movedElem.GetDeltaY();
                    break;
                default:
                    delta = 0;
                    movement = null;
                    break;
            }

            if (delta != 0 && movement != null)
            {
                // Nested elements are marked as moved first. This turns their ShouldBeMoved false,
                // so the Move overloads that check that flag skip them when movement.Move runs.
                SetNestedFragmentMovingState();
                movement.Move(delta);
                // Runs after the move so the delete message is checked against the fragment's
                // final position.
                MoveDeleteMsg();
            }
        }

        /// <summary>
        /// Walks every region, sets HasBeenMoved on each attached endpoint that was due to move,
        /// and recurses into nested fragments. The whole nesting tree is marked this way.
        /// </summary>
        protected virtual void SetNestedFragmentMovingState()
        {
            if (HasRegions)
            {
                foreach (var r in Regions)
                {
                    var eles = r.GetAttachElement();
                    foreach (var ele in eles)
                    {
                        if (ele is IMessageEndpoint mg)
                        {
                            if (mg.ShouldBeMoved)
                                mg.HasBeenMoved = true;
                            if (mg is Fragment fr)
                                fr.SetNestedFragmentMovingState();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 移动中和移动完成都要搜索满足要求的deleteMessage，但是有时候长度为30（侵入生命线约20+片段边界和消息距离约10），
        /// 有时候不是30，因为底部消息可能片段边界和消息距离不是20，而是15，所以要以2者生命中最大加10，因为标准中都有至少10距离约束
        /// </summary>
        protected void MoveDeleteMsg()
        {
            // Collects the distinct messages of all bound lifelines and takes the first
            // DeleteMessage. If any other message has an end inside the fragment rectangle,
            // nothing changes. Otherwise the delete message is pushed down so it starts 30 below
            // the bottom edge: with the bottom at 400 and the message at 415, the delta is 15 and
            // the message ends up at 430.
            if (m_lifelineIds.Count == 0)
                return;
            var mgs = new List<Message.Message>();
            foreach (var id in m_lifelineIds)
            {
                var life = Diagram.GetElement(id) as Lifeline.Lifeline;
                if (life != null)
                {
                    var lifeMgs = life.GetAllMessage();
                    foreach (var mg in lifeMgs)
                    {
                        if (!mgs.Contains(mg))
                            mgs.Add(mg);
                    }
                }
            }

            var deleteMg = mgs.FirstOrDefault(s => s is DeleteMessage);
            if (deleteMg is null)
                return;

            var rc = GetSceneRectangle();
            var isInsideMg = mgs.FirstOrDefault(s =>
            {
                if (!(s is DeleteMessage))
                {
                    var ps = s.GetScenePos();
                    return rc.Contains(ps[0]) || rc.Contains(ps[ps.Length - 1]);
                }
                else return false;
            });

            //有其他消息时段，则deleteMg不要调整
            if (isInsideMg is not null)
                return;

            var mgEndPoints = deleteMg.GetScenePos();

            if (rc.Bottom + 30 > mgEndPoints[0].Y)
            {
                var delta = rc.Bottom + 30 - mgEndPoints[0].Y;
                // The delete activation and the source activation are flagged so they move along
                // with the message in the same Move call.
                if (deleteMg.GetTargetElement() is DeleteActivation del)
                    del.ShouldBeMoved = true;
                if (deleteMg.GetSourceElement() is Activation.Activation act)
                    act.ShouldBeMoved = true;
                deleteMg.ShouldBeMoved = true;
                deleteMg.Move(delta);
                // Lifelines are lengthened afterwards so they still reach the moved delete
                // message.
                Diagram.LengthenLifelines();
            }
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Routes sequence-specific updates to their handlers. Every update except BackColor
            // and Name_Vis then also goes to the base class.
            long type = content.UpdateType;
            switch (type)
            {
                case (long)SeqUpateType.Seq_FragmentName:
                    UpdateName(dgm, textMetas, content);
                    break;
                case (long)SeqUpateType.Seq_Region:
                    UpdateRegions(dgm, textMetas, content);
                    break;
                case (long)SeqUpateType.Seq_FragmentLifeline:
                    UpdateLifeline(dgm, textMetas, content);
                    break;
                default:
                    break;
            }
            if (content.UpdateType != (long)PropertyUpdateType.BackColor && content.UpdateType != (long)PropertyUpdateType.Name_Vis)
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        /// <summary>
        /// 左上角片段名称片段类型更新
        /// </summary>
        protected void UpdateName(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
			// Only the first item is read, and only a Set operation acts. The text is trimmed, and
			// null or empty becomes an empty name.
			PropertyItem props = content.Items[0];
            if (props != null
                && OperType.Set == props.OperType
                )
            {
                var fName = string.IsNullOrEmpty(props.Text) ? string.Empty : props.Text.Trim();
                dgm.UpdateValue(this, "FragmentName", fName);
                
                //同步枚举更新
                var type = GetFragmentTypeByName(fName);
                // The name is written again after the type because the FragmentType setter
                // overwrites it with the default keyword.
                if (this.FragmentType != type)
                {
                    dgm.UpdateValue(this, "FragmentType", type);
                    dgm.UpdateValue(this, "FragmentName", fName);
                }

                // With more than one region, the last region's else label follows the type. For
                // Alternatives, an empty label becomes "else"; for any other type, an "else" label
                // is cleared. The text frame is reset after either change.
                if (Regions.Length > 1 && Regions[Regions.Length - 1] is FragmentRegion r)
                {
                    if (type == FragmentType.Alternatives)
                    {
                        if (string.IsNullOrEmpty(r.TextMeta.Text))
                        {
                            r.SetIsElse(true);
                            r.TextMeta.ResetFormBorderPoints();
                        }
                    }
                    else
                    {
                        if (r.TextMeta.Text == "else")
                        {
                            r.SetIsElse(false);
                            r.TextMeta.ResetFormBorderPoints();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses GetDefaultName for the listed keywords. Any other text falls back to
        /// Alternatives, including "ref" and custom names such as "retry".
        /// </summary>
        private FragmentType GetFragmentTypeByName(string text)
        {
            switch (text)
            {
                case "seq":
                    return FragmentType.WeakSequencing;
                case "alt":
                    return FragmentType.Alternatives;
                case "opt":
                    return FragmentType.Option;
                case "break":
                    return FragmentType.Break;
                case "par":
                    return FragmentType.Parallel;
                case "strict":
                    return FragmentType.StrickSequencing;
                case "loop":
                    return FragmentType.Loop;
                case "critical":
                    return FragmentType.CriticalRegion;
                case "neg":
                    return FragmentType.Negative;
                case "assert":
                    return FragmentType.Assertion;
                case "ignore":
                    return FragmentType.Ignore;
                case "consider":
                    return FragmentType.Consider;
                default:
                    return FragmentType.Alternatives;
            }
        }

        /// <summary>
        /// 更新绑定的生命线，新增则绑定，删除则解绑
        /// </summary>
        protected void UpdateLifeline(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Handles every item in order. Insert binds and Delete unbinds, items without a
            // business id are skipped, and the diagram is notified after each change.
            var items = content.Items;
            foreach (var item in items)
            {
                switch (item.OperType)
                {
                    case OperType.Insert:
                        if (item.BusinessID != null)
                        {
                            BindLifeline(dgm, item.BusinessID);
                            dgm.NotifyModification(this);
                        }
                        break;
                    case OperType.Delete:
                        if (item.BusinessID != null)
                        {
                            UnbindLifeline(dgm, item.BusinessID);
                            dgm.NotifyModification(this);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Ids that do not resolve and ids already bound are ignored. The new list goes through
        /// dgm.UpdateValue, lifelines are lengthened, and then the frame is widened if
        /// AutoExtendWidthOnBindingLifeline is on.
        /// </summary>
        public virtual void BindLifeline(IDiagram dgm, string lifelineId)
        {
            var ele = dgm.GetElement(lifelineId);
            if (ele != null)
            {
                if (!LifelineIds.Contains(lifelineId))
                {
                    var ls = new List<string>(this.LifelineIds) { ele.ID };
                    dgm.UpdateValue(this, "LifelineIds", ls);
                    Diagram.LengthenLifelines();

                    if (AutoExtendWidthOnBindingLifeline)
                    {
                        ExtendWidth();
                    }
                }
            }
        }

        /// <summary>
        /// When a border has moved, the regions are laid out again to the new width and the diagram
        /// is redrawn.
        /// </summary>
        public virtual void ExtendWidth()
        {
            if (ExtendLeftBorder() || ExtendRightBorder())
            {
                UpdateLocationRegions();
                Diagram.Invalidate();
            }
        }

        /// <summary>
        /// Stacks the regions from the top of the first region downward, each keeping its own
        /// height. For a start at 70 and heights of 40 and 60, the regions span 70–110 and 110–170.
        /// The width is the region width plus deltaX, or the span of mainPs when four main points
        /// are given.
        /// </summary>
        public void UpdateLocationRegions(int deltaX = 0, Point[] mainPs = null)
        {
            if (HasRegions)
            {
                var width = GetRegionWidth() + deltaX;//左边减少或增加的宽度
                //如果片段的宽度从最左侧生命线到最右侧生命线不是直接计算出来，而是根据已经存在的值计算，如手工编辑
                if (mainPs is not null && mainPs.Length == 4)
                    width = mainPs[1].X - mainPs[0].X;

                var top = GetTopOfFirstRegion();//上侧标题栏的高度

                for (Region region = FirstRegion; region != null; region = region.Next)
                {
                    var ps = GetBorderPointsOfRegion(top, width, region.Size.Height);
                    // Border points are only pushed to the diagram when they actually differ. Text
                    // points are cleared every time so labels are placed again.
                    if (!ps.IsEqual(region.GetScenePos()))
                    {
                        region.Diagram.UpdateBorderPoints(region, ps);
                    }
                    region.ClearTextPoints();
                    top += region.Size.Height;
                }
            }
        }

        protected virtual bool ExtendLeftBorder()
        {
            // Returns false when no bound lifeline resolves, so nothing is widened.
            var life = GetLeftOrRightLifeline(true);
            //刚开始构造时lifeline可能为空
            return life != null ? ExtendLeftBorder(life) : false;
        }

        /// <summary>
        /// 获取片段左侧或者右侧的生命线
        /// </summary>
        /// <param name="isLeft"></param>
        /// <returns></returns>
        protected Lifeline.Lifeline GetLeftOrRightLifeline(bool isLeft)
        {
            // Resolves the bound ids and sorts them with ElementXComparer. The first entry is
            // taken as the left lifeline and the last as the right one, so a single lifeline is
            // both.
            if (LifelineIds.Count > 0)
            {
                var ls = new List<Lifeline.Lifeline>();
                foreach (var id in m_lifelineIds)
                {
                    var life = Diagram.GetElement(id) as Lifeline.Lifeline;
                    if (life != null)
                        ls.Add(life);
                }
                if (ls.Count > 1)
                    ls.Sort(new ElementXComparer());
                if (ls.Count > 0)
                {
                    if (isLeft)
                        return ls[0];
                    else
                        return ls[ls.Count - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Corners 0 and 3 form the left side, in the order top-left, top-right, bottom-right,
        /// bottom-left. Only those two X values move.
        /// </summary>
        protected bool ExtendLeftBorder(Lifeline.Lifeline lifeline)
        {
            if (ShouldExtendLeftBorder(lifeline))
            {
                var x = GetLeft(lifeline);
                var ps = this.GetScenePos();
                ps[0] = ps[0].WithX(x);
                ps[3] = ps[3].WithX(x);
                Diagram.UpdateBorderPoints(this, ps);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only grows the frame leftward; a frame already wider than needed is never shrunk.
        /// </summary>
        protected bool ShouldExtendLeftBorder(Lifeline.Lifeline lifeline)
        {
            return GetLeft(lifeline) < Left;
        }

        /// <summary>
        /// The left limit is the lifeline line minus the margin.
        /// </summary>
        protected virtual double GetLeft(Lifeline.Lifeline lifeline)
        {
                return lifeline.LineX - Max_Distance_To_Lifeline;
        }

        protected virtual bool ExtendRightBorder()
        {
            var life = GetLeftOrRightLifeline(false);
            //刚开始构造时lifeline可能为空
            return life != null ? ExtendRightBorder(life) : false;
        }

        /// <summary>
        /// Moves corners 1 and 2, the right side, out to the lifeline line plus the margin.
        /// </summary>
        protected virtual bool ExtendRightBorder(Lifeline.Lifeline lifeline)
        {
            if (ShouldExtendRightBorder(lifeline))
            {
                var x = GetRight(lifeline);
                var ps = this.GetScenePos();
                ps[1] = ps[1].WithX(x);
                ps[2] = ps[2].WithX(x);
                Diagram.UpdateBorderPoints(this, ps);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only grows the frame rightward; the right side is never pulled in.
        /// </summary>
        protected virtual bool ShouldExtendRightBorder(Lifeline.Lifeline lifeline)
        {
            return GetRight(lifeline) > Right;
        }

        protected virtual double GetRight(Lifeline.Lifeline lifeline)
        {
            return lifeline.LineX + Max_Distance_To_Lifeline;
        }

        /// <summary>
        /// Removes the id through dgm.UpdateValue and lengthens lifelines. The frame width is left
        /// as it is.
        /// </summary>
        public virtual void UnbindLifeline(IDiagram dgm, string lifelineId)
        {
            var ele = dgm.GetElement(lifelineId);
            if (ele != null)
            {
                var lis = LifelineIds.ToList();
                lis.Remove(ele.ID);
                dgm.UpdateValue(this, "LifelineIds", lis);
                Diagram.LengthenLifelines();
            }
        }

        /// <summary>
        /// 更新区域，如操作单元更新内容为新增片段类，则创建区域对象附属到本对象
        /// </summary>
        protected virtual void UpdateRegions(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Items without a business id are skipped. An Insert named "else" creates an else
            // region, and any other Insert creates a plain region. Delete items are not handled
            // here.
            if (content.Items.Count == 0)
                return;
            foreach (var item in content.Items)
            {
                if (string.IsNullOrEmpty(item?.BusinessID))
                    continue;
                switch (item.OperType)
                {
                    case OperType.Insert:
                        if (item.Name != null && item.Name == "else")
                            CreateElseRegion(item.BusinessID);
                        else
                            CreateRegion(item.BusinessID);
                        break;
                    case OperType.Delete:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 创建else分支
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual Region CreateElseRegion(string businessId = null,
            string id = null, string name = null, string text = null)
        {
            // If the created region is not a FragmentRegion, it is removed from the diagram again
            // and null is returned.
            var region = CreatePureRegion(businessId, true, id, name, text);
            if (region != null)
            {
                if (region is FragmentRegion r)
                {
                    AddElseRegion(r);
                    return r;
                }
                else
                    Diagram.RemoveElement(region);
            }
            return null;
        }

        /// <summary>
        /// 加入else区域，这个之前画布要么带一个region，要么为空
        /// </summary>
        /// <param name="region"></param>
        public virtual void AddElseRegion(Region region)
        {
            // The else flag is set before AddRegion, which then clears the flag on earlier
            // regions. Only the newest region keeps the else label.
            if (region is FragmentRegion r)
            {
                r.SetIsElse(true);
                AddRegion(r);
            }
        }

        public override Region CreateRegion(string businessId = null, string id = null,
            string name = null, string text = null)
        {
            // As in CreateElseRegion, a non-FragmentRegion result is removed. In that case r is
            // null, so null is returned after the redraw.
            var region = CreatePureRegion(businessId, true, id, name, text);
            if (region != null)
            {
                var r = region as FragmentRegion;
                if (r != null)
                    AddRegion(r);
                else
                    Diagram.RemoveElement(region);
                Diagram.Invalidate();
                return r;
            }
            else
                return null;
        }

        /// <summary>
        /// Regions that are not FragmentRegions are ignored. Added regions compress at the bottom
        /// but not at the top.
        /// </summary>
        public override void AddRegion(Region region)
        {
            if (region is FragmentRegion r)
            {
                base.AddRegion(r);
                ClearPrevElseRegions(region);
                region.CompressTop = false;
                region.CompressBottom = true;
            }
        }

        /// <summary>
        /// 清理前面的else分支
        /// </summary>
        /// <param name="lastRegion"></param>
        protected virtual void ClearPrevElseRegions(Region lastRegion)
        {
            // Walks from the head up to, but not including, the given region and clears every else
            // flag found. The cast relies on AddRegion admitting only FragmentRegions.
            for (Region r = lastRegion.Head; r != null && lastRegion != r; r = r.Next)
            {
                var region = (FragmentRegion)r;
                if (region.IsElse)
                {
                    region.SetIsElse(false);
                }
            }
        }


        /// <summary>
        /// Lifelines under the new frame are bound automatically, except when the diagram holds an
        /// "importFrame" value.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (dgm.GetValue("importFrame") is null)
            {
                this.BindIntersectedLifelines(dgm); 
            }
        }

        /// <summary>
        /// 根据相交生命线自动绑定
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        protected virtual void BindIntersectedLifelines(IDiagram dgm)
        {
            // Binds every lifeline the frame spans and notifies the diagram. When none are spanned
            // but ids are already bound, the diagram is still notified so attached messages are
            // corrected.
            List<Lifeline.Lifeline> ls = this.GetIntersectedLifelines();
            if (ls.IsNotEmpty())
            {
                foreach (var life in ls)
                {
                    this.BindLifeline(dgm, life.ID);
                }
                Diagram.LengthenLifelines();
                dgm.NotifyModification(this);
            }
            else
            {
                //这里是优化纠正片段范围，通知消息粘附到规范的片段区域中
                if (m_lifelineIds.Count > 0)
                    dgm.NotifyModification(this);
            }
        }

        protected virtual List<Lifeline.Lifeline> GetIntersectedLifelines()
        {
            return Diagram.GetLifelines().Where(s => IsIntersectedWith(s)).ToList();
        }

        /// <summary>
        /// A lifeline counts as intersected when its line X lies between the left and right edges,
        /// both ends included.
        /// </summary>
        protected virtual bool IsIntersectedWith(Lifeline.Lifeline lifeline)
        {
            var ps = this.GetScenePos();
            return ps[0].X <= lifeline.LineX && ps[1].X >= lifeline.LineX;
        }

        public override Size GetOptimalSize(Core.Common.OptimalSizeType type = Core.Common.OptimalSizeType.Default, double cwidth = 0)
        {
            return base.GetOptimalSize(type, cwidth);
        }

        /// <summary>
        /// 消息创建完成后，若消息超出片段范围，则扩展片段边框
        /// </summary>
        /// <param name="message"></param>
        public virtual void AfterCreatingMessage(Message.Message message)
        {
            // Grows the top or bottom border when the new message lies outside it.
            ExpandBorderByMessageLocation(message);
        }

        /// <summary>
        /// 消息移动完成后，若消息超出片段范围，则扩展片段边框
        /// </summary>
        /// <param name="message"></param>
        public virtual void AfterMovingMessage(Message.Message message)
        {
            ExpandBorderByMessageLocation(message);
        }

        /// <summary>
        /// 消息删除后
        /// </summary>
        /// <param name="message"></param>
        public virtual void AfterRemovingMessage(Message.Message message)
        {
        }

        /// <summary>
        /// 消息删除前
        /// </summary>
        /// <param name="aboutToBeRemoved"></param>
        public virtual void CouldBeRemoved(Message.Message aboutToBeRemoved)
        {
            
        }

        /// <summary>
        /// 绘制框体
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="pen"></param>
        /// <param name="deltaPoint"></param>
        public virtual void DrawProfile(DrawingContext graphics, Pen pen, Point deltaPoint)
        {
            // Draws the frame outline shifted by the drag offset; used for movement previews.
            var rc = GetScreenRectangle().Move(deltaPoint);
            graphics.DrawRectangle(pen, rc);
        }

        /// <summary>
        /// 获取消息出自左边还是右边还是其他
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual Borders GetBorder(Message.Message message)
        {
            // For a message starting on this fragment, the side is Left when the start crossing X
            // equals Left exactly, and Right otherwise. For a message ending here, it is Right
            // when X equals Right, and Left otherwise. The start is checked first.
            if (message is null)
                return Borders.None;
            if (message.Start.AttachElem == this)
                return (message.Start.GetCrossPoint(false, false).X == Left) ? Borders.Left : Borders.Right;
            if (message.End.AttachElem == this)
                return (message.End.GetCrossPoint(false, false).X == Right) ? Borders.Right : Borders.Left;
            return Borders.None;
        }

        /// <summary>
        /// 获取出自左边或者右边或者全部的消息
        /// </summary>
        /// <returns></returns>
        public virtual List<Message.Message> GetMessages(Borders borders, bool sort = true,
            params Message.Message[] excluded)
        {
            // Messages are fetched unsorted, and the requested borders are masked down to the
            // vertical ones before filtering and optional sorting.
            var messages = GetMessages(false, excluded);
            borders = Borders.VerticalBorders & borders;
            return GetMessages(messages, borders, sort);
        }

        public virtual List<Message.Message> GetMessages(bool sort = true, params Message.Message[] excluded)
        {
            // The LINQ Except call also removes duplicate entries from the attached lines, not
            // only the excluded messages.
            var messages = GetLines<Message.Message>().Except(excluded).ToList(); 
            return sort ? messages.SortBySequenceNum(true) : messages;
        }

        /// <summary>
        /// 获取出自左边或者右边或者全部的右侧源点消息
        /// </summary>
        /// <returns></returns>
        public virtual List<Message.Message> GetSourceMessages(Borders borders, bool sort = true,
            params Message.Message[] excluded)
        {
            var messages = GetSourceMessages(false, excluded);
            borders = Borders.VerticalBorders & borders;
            return GetMessages(messages, borders, sort);
        }

        /// <summary>
        /// 获取出自左边或者右边或者全部的右侧终点消息
        /// </summary>
        /// <returns></returns>
        public virtual List<Message.Message> GetTargetMessages(Borders borders, bool sort = true,
            params Message.Message[] excluded)
        {
            var messages = GetTargetMessages(false, excluded);
            borders = Borders.VerticalBorders & borders;
            return GetMessages(messages, borders, sort);
        }

        public virtual List<Message.Message> GetSourceMessages(bool sort = true, params Message.Message[] excluded)
        {
            // Keeps only lines whose source element is this fragment and casts them to messages.
            var messages = GetLines()
                .Exclude(excluded)
                .Filter(line => line.GetSourceElement() == this)
                .SelectAs<Message.Message, ILine>();
            return sort ? messages.SortBySequenceNum(true) : messages;
        }

        public virtual List<Message.Message> GetTargetMessages(bool sort = true, params Message.Message[] excluded)
        {
            var messages = GetLines()
                .Exclude(excluded)
                .Filter(line => line.GetTargetElement() == this)
                .SelectAs<Message.Message, ILine>();
            return sort ? messages.SortBySequenceNum(true) : messages;
        }

        /// <summary>
        /// 移动,并处理消息区域
        /// </summary>
        /// <param name="deltaY"></param>
        public virtual void Move(double deltaY)
        {
            // A zero delta does nothing. The fragment moves itself at most once per move, then
            // marks each attached end of every still-movable message as already moved, so the
            // message code does not shift those ends again.
            if (deltaY == 0)
                return;
            if (ShouldBeMoved)
            {
                this.MoveVertically(deltaY);
                HasBeenMoved = true;
            }
            var messages = GetMessages(false);
            foreach (var message in messages)
            {
                if (!message.ShouldBeMoved)
                    continue;
                if (message.SourceHasBeenMoved == false && message.Start.AttachElem == this)
                    message.SourceHasBeenMoved = true;
                if (message.TargetHasBeenMoved == false && message.End.AttachElem == this)
                    message.TargetHasBeenMoved = true;
            }
        }

        /// <summary>
        /// 根据message移动，避免错误触发
        /// 正数，竖向是往下，横向是往右
        /// </summary>
        /// <param name="deltaY"></param>
        public virtual void Move(Message.Message message, double deltaY)
        {
            // A move triggered by a message. When this fragment can move, it moves itself.
            // Otherwise only the ends attached here are shifted, and only when CouldBeMoved is
            // false; either way they are marked as moved.
            if (!message.ShouldBeMoved)
                return;
            if (ShouldBeMoved && Moveable())
            {
                this.MoveVertically(deltaY);
                HasBeenMoved = true;
            }
            else
            {
                if (message.SourceHasBeenMoved == false && message.Start.AttachElem == this)
                {
                    if (!CouldBeMoved)
                        message.MoveSrcDistanceVer(deltaY);
                    message.SourceHasBeenMoved = true;
                }
                if (message.TargetHasBeenMoved == false && message.End.AttachElem == this)
                {
                    if (!CouldBeMoved)
                        message.MoveTrgDistanceVer(deltaY);
                    message.TargetHasBeenMoved = true;
                }
            }
        }

        /// <summary>
        /// An unselected InteractionUse that has a parent is not moved here, since the callback may
        /// come from a move of another element.
        /// </summary>
        private bool Moveable()
        {
            if (this is InteractionUse && !Selected)
            {
                //引用交互回调的时候，可能不是移动本片段
                if (Parent != null)
                    return false;
            }
            return true;
        }

        #region deltaY 边界约束

        /// <summary>
        /// 移动ShouldBeMoved，边界约束
        /// </summary>
        /// <param name="deltaY"></param>
        /// <returns></returns>
        public virtual double Revise(double deltaY)
        {
            // Applies the lifeline limit first, then bounds the delta by the non-movable message
            // nearest the edge being approached: the uppermost for upward moves and the lowermost
            // for downward ones.
            deltaY = ReviseSelf(deltaY);
            Message.Message message = null;
            if (deltaY < 0)
            {
                message = GetMessages(true)
                    ?.Where(s => !s.CouldBeMoved)
                    ?.GetUppermost(this)
                    ?.FirstOrDefault();
            }
            else if (deltaY > 0)
            {
                message = GetMessages(true)
                    ?.Where(s => !s.CouldBeMoved)
                    ?.GetLowermost(this)
                    ?.FirstOrDefault();
            }
            if (message != null)
                deltaY = ReviseMessage(message, deltaY);
            return deltaY;
        }

        /// <summary>
        /// 移动ShouldBeMoved，边界约束
        /// </summary>
        /// <param name="deltaY"></param>
        /// <returns></returns>
        public virtual double Revise(Message.Message message, double deltaY)
        {
            // A fragment that is itself moving uses its full revision. Otherwise only the given
            // message's end limits the delta.
            if (ShouldBeMoved)
                deltaY = Revise(deltaY);
            else
                deltaY = ReviseMessage(message, deltaY);
            return deltaY;
        }

        /// <summary>
        /// 通过消息的变化检测容器尺寸的变化，如果尺寸扩大，则调整自身尺寸以适应新尺寸
        /// </summary>
        /// <param name="message"></param>
        protected virtual void ExpandBorderByMessageLocation(Message.Message message)
        {
            // An upper point above Top lowers the top edge by the overshoot plus MESSAGE_OFFSET.
            // For Top 100 and a point at 90, the delta is -20 and the new top is 80. The bottom
            // works the same way: Bottom 300 and a point at 310 give +20. Regions follow the
            // frame's top or bottom and are laid out again.
            if (message.Start.AttachElem == this || message.End.AttachElem == this)
            {
                if (message.Start.AttachElem == this || message.End.AttachElem == this)
                {
                    var upPoint = message.GetUpperPoint(this);
                    if (upPoint.Y < Top)
                    {
                        var delta = upPoint.Y - Top - MESSAGE_OFFSET;
                        this.MoveBorder(1, delta);//上侧纵向扩展
                        if (HasRegions)
                        {
                            if (FirstRegion != null)
                            {
                                FirstRegion.MoveBorder(1, delta);
                                UpdateLocationRegions();//因为片段进行了调整，所以region上侧边也要跟着调整
                            }
                        }
                    }
                    var lowPoint = message.GetLowerPoint(this);
                    if (lowPoint.Y > Bottom)
                    {
                        var delta = lowPoint.Y - Bottom + MESSAGE_OFFSET;
                        this.MoveBorder(3, delta);
                        if (HasRegions)
                        {
                            if (LastRegion != null)
                            {
                                LastRegion.MoveBorder(3, delta);
                                UpdateLocationRegions();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An end counts as on the left only when its crossing X equals Left exactly.
        /// </summary>
        protected virtual List<Message.Message> GetLeftMessages(IEnumerable<Message.Message> messages)
        {
            return messages.Filter(m =>
            {
                if (m.Start.AttachElem == this && m.Start.GetCrossPoint(false, false).X == Left)
                    return true;
                else if (m.End.AttachElem == this && m.End.GetCrossPoint(false, false).X == Left)
                    return true;
                else
                    return false;
            });
        }

        /// <summary>
        /// None returns an empty list, VerticalBorders returns the input as is, and Left or Right
        /// filters by the matching side.
        /// </summary>
        protected virtual List<Message.Message> GetMessages(List<Message.Message> messages, Borders borders, bool sort)
        {
            if (borders != Borders.None)
            {
                if (borders == Borders.VerticalBorders)
                    return messages;
                if (borders == Borders.Left)
                {
                    messages = GetLeftMessages(messages);
                    if (sort)
                        messages.SortBySequenceNum(true);
                    return messages;
                }
                if (borders == Borders.Right)
                {
                    messages = GetRightMessages(messages);
                    if (sort)
                        messages.SortBySequenceNum(true);
                    return messages;
                }
            }
            return new List<Message.Message>();
        }

        protected virtual List<Message.Message> GetMovableMessages()
        {
            // Messages whose CouldBeMoved flag is set, in sequence order.
            return GetMessages()
                .Filter(m => m.CouldBeMoved);
        }

        protected virtual List<Message.Message> GetRightMessages(IEnumerable<Message.Message> messages)
        {
            return messages.Filter(m =>
            {
                if (m.Start.AttachElem == this && m.Start.GetCrossPoint(false, false).X == Right)
                    return true;
                else if (m.End.AttachElem == this && m.End.GetCrossPoint(false, false).X == Right)
                    return true;
                else
                    return false;
            });
        }

        /// <summary>
        /// Keeps attached message ends at least MESSAGE_OFFSET inside the frame. Moving up with Top
        /// 100 and an end at 130, the limit is 110 − 130 = −20, so −50 becomes −20. Moving down,
        /// the limit is Bottom minus the offset, measured from the lower point for a self message
        /// and from the attached end otherwise.
        /// </summary>
        protected virtual double ReviseMessage(Message.Message message, double deltaY)
        {
            var start = message.Start.AttachElem;
            var end = message.End.AttachElem;
            if (deltaY < 0)
            {
                var top = Top + MESSAGE_OFFSET;
                if (start == this && end == this)
                {
                    if (deltaY < top - message.Start.GetCrossPoint(false, false).Y)
                        deltaY = top - message.Start.GetCrossPoint(false, false).Y;
                }
                else if (start == this)
                {
                    if (deltaY < top - message.Start.GetCrossPoint(false, false).Y)
                        deltaY = top - message.Start.GetCrossPoint(false, false).Y;
                }
                else if (end == this)
                {
                    if (deltaY < top - message.End.GetCrossPoint(false, false).Y)
                        deltaY = top - message.End.GetCrossPoint(false, false).Y;
                }
            }
            else if (deltaY > 0)
            {
                var bottom = Bottom - MESSAGE_OFFSET;
                if (start == this && end == this)
                {
                    if (deltaY > bottom - message.LowerPoint.Y)
                        deltaY = bottom - message.LowerPoint.Y;
                }
                else if (start == this)
                {
                    if (deltaY > bottom - message.Start.GetCrossPoint(false, false).Y)
                        deltaY = bottom - message.Start.GetCrossPoint(false, false).Y;
                }
                else if (end == this)
                {
                    if (deltaY > bottom - message.End.GetCrossPoint(false, false).Y)
                        deltaY = bottom - message.End.GetCrossPoint(false, false).Y;
                }
            }
            return deltaY;
        }

        /// <summary>
        /// Upward moves are limited by the first bound lifeline's MinAttachementTop. With Top 100
        /// and a minimum of 80, a delta of -30 becomes -20. Downward moves are not limited here.
        /// </summary>
        protected virtual double ReviseSelf(double deltaY)
        {
            //上移动
            if (deltaY < 0 && m_lifelineIds.Count > 0)
            {
                var life_1 = Diagram.GetElement(m_lifelineIds[0]) as Lifeline.Lifeline;
                if (life_1 != null)
                {
                    if (deltaY < life_1.MinAttachementTop - Top)
                        deltaY = life_1.MinAttachementTop - Top;
                }
            }
            return deltaY;
        }

        #endregion

        /// <summary>
        /// 获取位于片段中的消息
        /// </summary>
        public virtual List<Message.Message> GetInnerMessages()
        {
            // A message counts as inner when either crossing point lies inside the frame
            // rectangle. The result is an empty list when there are none.
            var mgs = Diagram.GetMessages(true);
            if (mgs.IsNotEmpty())
            {
                var ms = new List<Message.Message>();
                var rc = GetSceneRectangle();

                foreach (var ms_0 in mgs)
                {
                    if (rc.Contains(ms_0.Start.GetCrossPoint(false, false)) || rc.Contains(ms_0.End.GetCrossPoint(false, false)))
                        ms.Add(ms_0);
                }
                if (ms.Count > 0)
                    return ms;
            }
            return new List<Message.Message>();
        }

        /// <summary>
        /// Lifelines are lengthened only when a bottom corner has moved down. Shrinking the frame
        /// leaves them as they are.
        /// </summary>
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            //只扩大，不做收缩
            if (oldPs.Length == 4 && newPs.Length == 4)
            {
                if (oldPs[2].Y < newPs[2].Y || oldPs[3].Y < newPs[3].Y)
                {
                    this.Diagram.LengthenLifelines();
                }
            }
        }

        /// <summary>
        /// The area size is the display size minus 100, plus this element's rank in order of its
        /// own size (the visual area would ask each fragment for this again, without end).
        /// This gives each fragment or region a distinct size. For example, rank 3 gives width -
        /// 97. If the element is not in the list, IndexOf gives -1.
        /// </summary>
        public override Size GetAreaSize()
        {
            // Without a diagram the size falls back to 100 by 100.
            if (this.Diagram != null)
            {
                var width = this.Diagram.DisplayWidth;
                var height = this.Diagram.DisplayHeight;

                var eles = this.Diagram.GetAllElement().Where(s => s is Fragment || s is Region).ToList();
                var ls = new List<IShape>(eles.Count);
                foreach (IShape item in eles)
                {
                    ls.Add(item);
                }
                if (ls.Count > 0)
                {
                    // ElementAreaComparer orders the fragments and regions, and this fragment's
                    // index in that order becomes the offset.
                    ls.Sort(new ElementAreaComparer(false));
                    var dis = ls.IndexOf(this);
                    return new Size(width - 100 + dis, height - 100 + dis);
                }
            }
            return new Size(100, 100);
        }


		/// <summary>
		/// Saves the type as its integer value, the name when it is not empty, and the lifeline ids
		/// as children numbered from "lifeline0". The last recorded title size is saved too.
		/// </summary>
		public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
			base.WriteValueTo(entities, isTemplate);

			entities.Add(new EntityDefinition("fragmentType", ((int)m_frameType).ToString()));
			if (!string.IsNullOrEmpty(FragmentName))
                entities.Add(new EntityDefinition("fragmentType", FragmentName));
			if (m_lifelineIds.Count > 0)
            {
                var d = new EntityDefinition("lifelines", "lifelines");
                entities.Add(d);
                for (int i = 0; i < m_lifelineIds.Count; i++)
                {
                    var def = new EntityDefinition("lifeline" + i, m_lifelineIds[i]);
                    d.Entities.Add(def);
                }
            }
            entities.Write("tw", TitleWidth.ToString());
            entities.Write("th", TitleHeight.ToString());

            // For each resolved lifeline with more than four scene points, the X of its last point
            // is collected, and the values are saved as one comma-separated "csp" string with the
            // trailing comma removed.
            if (this.Diagram != null && m_lifelineIds.IsNotEmpty())
            {
                string prds = null;
                foreach (var id in m_lifelineIds)
                {
                    var ls = this.Diagram.GetElement(id) as Lifeline.Lifeline;
                    if (ls is not null)
                    {
                        //这个点位是右侧贴边线
                        var ps = ls.GetScenePos();
                        if (ps.Length > 4)
                            prds += ps[ps.Length - 1].X.ToString() + ",";
                    }
                }
                if (!string.IsNullOrEmpty(prds))
                {
                    var cstr = prds.Substring(0, prds.Length - 1);
                    entities.Write("csp", cstr);
                }
            }
        }

		/// <summary>
		/// The type is assigned to the field, not the property, so reading it does not overwrite
		/// the name. The text "loop" or "par" forces the matching type, and the name then defaults
		/// to the type's keyword.
		/// </summary>
		public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
			base.ReadValueFrom(entities, isTemplate);

            entities.ReadValueFrom("fragmentType", ed =>
			{
				if (int.TryParse(ed.Value, out int a))
					m_frameType = (FragmentType)a;
			}, !isTemplate);

			if (base.Text.Trim() == "loop" && m_frameType != FragmentType.Loop)
			{
				m_frameType = FragmentType.Loop;
			}
			else if (base.Text.Trim() == "par" && m_frameType != FragmentType.Parallel)
			{
				m_frameType = FragmentType.Parallel;
			}

			FragmentName = EntityDefinitionExtend.ReadString(entities, "fragmentType", isTemplate, GetDefaultName(m_frameType));
			
            // Replaces any bound ids with those read; empty ids are dropped.
            entities.ReadValueFrom("lifelines", ed =>
            {
                m_lifelineIds.Clear();

                foreach (EntityDefinition ld in ed.Entities)
                {
                    var id = ld.Value;
                    if (!string.IsNullOrEmpty(id))
                    {
                        m_lifelineIds.Add(id);
                    }
                }
            }, !isTemplate);
        }

        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
        }

        /// <summary>
        /// Messages inside the frame that are not already in the deleted set are removed as well.
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);

            var mgs = GetInnerMessages();
            if (mgs.Count > 0)
            {
                var nadds = new List<IElement>();
                foreach (var m in mgs)
                {
                    if (!eles.Contains(m))
                        nadds.Add(m);
                }
                Diagram.RemoveElement(nadds.ToArray());
            }
        }

        #region IElement的成员

        void IElement.SetTextVisible(bool vis) => base.SetTextVisible(vis);


        /// <summary>
        /// When a lifeline is among the copied elements, the copy point is on the right.
        /// </summary>
        public override CopyPointType GetCopyPointType(IElement[] eles)
        {
            return eles.FirstOrDefault(s => s is Lifeline.Lifeline) != null ? CopyPointType.Right : base.GetCopyPointType(eles);
        }

        #endregion


        public virtual bool AboutToBeRemoved => false;

        /// <summary>
        /// Set for the duration of a move. Moveable returning false keeps the fragment from moving
        /// even when this flag is set.
        /// </summary>
        public virtual bool CouldBeMoved { get; set; }//是否可以移动标记，其中Moveable返回为假时一定不可以移动

        public virtual bool HasBeenMoved { get; set; }//是否已经被移动标记

        /// <summary>
        /// True only while the element may move and has not moved yet. Setting it also resets
        /// HasBeenMoved, so setting true gives ShouldBeMoved true until Move sets HasBeenMoved.
        /// </summary>
        public virtual bool ShouldBeMoved//是否需要动标记
        {
            get { return CouldBeMoved && !HasBeenMoved; }
            set { CouldBeMoved = value; HasBeenMoved = false; }
        }

        /// <summary>
        /// Title size from the last DrawTextBorder call, saved by WriteValueTo.
        /// </summary>
        protected virtual double TitleHeight { get; set; }
        protected virtual double TitleWidth { get; set; }
    }
}
