/*
 * A zero-height marker bound by ID to one sequence message, drawn as a horizontal line WIDTH long
 * beside one end of that message, with its main text placed outside the line. On creation it binds
 * to the message under the mouse if it has none, picks the message end nearer its center, and
 * snaps its border points to that end. After a drag, MoveCompleteIsValid finds the nearest end of
 * another message, and MoveComplete rebinds to it and snaps again. MsgID and LocMsgStart are saved
 * and loaded with the element, and Msg looks the ID up in the diagram on every read.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap
{
    public class TimeConstraint : Core.Model.Shape.Rectangle
    {
        /// <summary>
        /// Zero height: all four border points share one Y, so the shape is a line.
        /// </summary>
        protected const int HEIGHT = 0;
        protected const int WIDTH = 60;
        protected const int MIN_TEXT_WIDTH = 30;
        protected const int TEXT_OFFSET = 10;
        protected bool m_isTextRightAligned;

        #region 属性

        /// <summary>
        /// 绑定的消息ID
        /// </summary>
        private string m_msgID = null;

        /// <summary>
        /// 绑定的消息ID
        /// </summary>
        public string MsgID
        {
            get { return m_msgID; }
            set { m_msgID = value; }
        }

        /// <summary>
        /// 定位消息的起点还是终点
        /// </summary>
        private bool m_locMsgStart = true;

        /// <summary>
        /// 定位消息的起点还是终点
        /// </summary>
        public bool LocMsgStart
        {
            get { return m_locMsgStart; }
            set
            {
                if (m_locMsgStart != value)
                    m_locMsgStart = value;
            }
        }

        /// <summary>
        /// 依赖消息
        /// </summary>
        public Message.Message? Msg
        {
            get
            {
                // A null or empty ID, or an ID whose element is not a Message, gives null.
                if (!string.IsNullOrEmpty(m_msgID))
                    return Diagram.GetElement(m_msgID) as Message.Message;

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Set by MoveCompleteIsValid and read by MoveComplete; it is reset at the start of every
        /// validity check.
        /// </summary>
        private Message.Message? m_attachMsg = null;

        public TimeConstraint()
        {
            AllowPointMove = false;
            VisibleOptimalSize = false;
            AllowGotoMark = false;
            AllowAlignByGrid = false;
            AllowChangeBorderByTextChanged = false;
        }

        protected override void DrawBorder(DrawingContext context, Core.Interface.IDiagram dgm, Point[] screenPs)
        {
            // Points 1 and 2 share a Y after SetLocation, so the line is drawn at the message
            // end's height from the X of point 0 to the X of point 1.
            Point startPoint = new Point(screenPs[0].X, (screenPs[1].Y + screenPs[2].Y) / 2);
            Point endPoint = new Point(screenPs[1].X, (screenPs[1].Y + screenPs[2].Y) / 2);
            context.DrawLine(BorderPattern.Pen!, startPoint, endPoint);
        }

        public override void CreatedMainTextMeta(Core.Interface.ITextMeta mainTextMeta)
        {
            mainTextMeta.SetTextFix("{", "}");
        }

        public override void CreatedElement(Core.Interface.IDiagram dgm)
        {
            base.CreatedElement(dgm);
            TextMeta.AllowMove = true;

            Message.Message? msg = null;
            // Msg is null when unbound or when the stored ID no longer resolves; in both cases the
            // marker tries the message under the mouse.
            if (Msg == null)
            {
                msg = FindMessageCountAttachTo();
                if (msg != null)
                {
                    dgm.UpdateValue(this, nameof(MsgID), msg.ID, false);
                }
            }
            else
            {
                msg = Msg;
            }

            if (msg != null)
            {
                // SetBorderPoints reads LocMsgStart, so the nearer end is chosen before snapping.
                SetLocMsgEndPonit(msg);
                SetBorderPoints(msg);
            }
        }

        protected Message.Message? FindMessageCountAttachTo()
        {
            List<Message.Message> messages = Diagram.GetMessages(true);

            if (messages.IsNotEmpty())
            {
                // The first message in the returned order that passes CouldAttachTo wins.
                foreach (Message.Message message in messages)
                {
                    if (CouldAttachTo(message))
                        return message;
                }
            }

            return null;
        }

        protected virtual bool CouldAttachTo(Message.Message msg)
        {
            Point[] msgPoints = msg.GetScenePos();
            // The mouse position is converted to scene coordinates so it can be compared with the
            // message's scene points.
            Point mousePt = Diagram!.GetScenePtByDiagramPt(Diagram.DgmMousePostion);

            return Core.Common.GeoToolkit.PtInLine(mousePt, msgPoints, false, 0.5f);
        }

        public void SetLocMsgEndPonit(Message.Message msg)
        {
            Point thisCenter = Center;
            Point[] ps = msg.GetScenePos();
            // True only when the center is strictly nearer the first point; a tie picks the end.
            // Example: center (100,50), start (90,50), end (300,50) gives 10 < 200, so true.
            bool result = Core.Common.GeoToolkit.GetDistance(thisCenter, ps[0]) < Core.Common.GeoToolkit.GetDistance(thisCenter, ps[ps.Length - 1]);

            // UpdateValue is called only when the value actually changes.
            if (LocMsgStart != result)
            {
                Diagram.UpdateValue(this, nameof(LocMsgStart), result, false);
            }
        }

        public void SetBorderPoints(Message.Message msg)
        {
            GetLocation(msg, out var location, out var isLeft);
            SetLocation(location, isLeft);
        }

        private void GetLocation(Message.Message msg, out Point standardPt, out bool isLocLeft)
        {
            Point thisCenter = Center;
            Point[] ps = msg.GetScenePos();
            Point headPoint = ps[0];
            Point endPoint = ps[ps.Length - 1];

            // A recursive message always puts the marker on the left of the chosen point.
            if (msg is RecursiveMessage)
            {
                if (LocMsgStart)
                {
                    standardPt = headPoint;
                    isLocLeft = true;
                }
                else
                {
                    standardPt = endPoint;
                    isLocLeft = true;
                }
            }
            else
            {
                if (LocMsgStart)
                {
                    standardPt = headPoint;
                    // The marker goes on the left when the chosen end is the leftmost one, so it
                    // sits outside the message span. Example: head X=100, end X=300 gives left,
                    // spanning 40..100; choosing the end gives 300 < 100 false, so right, spanning
                    // 300..360.
                    isLocLeft = headPoint.X < endPoint.X;
                }
                else
                {
                    standardPt = endPoint;
                    isLocLeft = endPoint.X < headPoint.X;
                }
            }
        }

        private void SetLocation(Point standardPt, bool isLeft)
        {
            Point[] newPoints = new Point[4];

            if (isLeft)
            {
                newPoints[0] = new Point(standardPt.X - WIDTH, standardPt.Y);
                newPoints[1] = new Point(standardPt.X, standardPt.Y);
                // Points 2 and 3 repeat points 1 and 0, which keeps the rectangle at zero height.
                newPoints[2] = newPoints[1];
                newPoints[3] = newPoints[0];
            }
            else
            {
                newPoints[0] = standardPt;
                newPoints[1] = new Point(standardPt.X + WIDTH, standardPt.Y);
                newPoints[2] = newPoints[1];
                newPoints[3] = newPoints[0];
            }

            Diagram.UpdateBorderPoints(this, newPoints);
        }

        public override bool AllowAttachTo(Core.Interface.IShape trgShape) => false;

        public override bool AllowSplitLine(Core.Interface.ILine line)
        {
            return false;
        }

        public override bool AllowSelfAloneExist() => false;

        public override Size GetAreaSize() => new Size(0, 0);

        public override Size GetOptimalSize(Core.Common.OptimalSizeType type = Core.Common.OptimalSizeType.TextOptimal, double cwidth = 0)
        {
            return new Size(WIDTH, HEIGHT);
        }

        public override bool AllowMoveByKey(Core.Interface.IElement[] eles, Core.Common.KeyType type)
        {
            return false;
        }

        public override Rect GetTextMetaRectangle(Core.Interface.IDiagram dgm, Core.Interface.ITextMeta txtElem)
        {
            if (txtElem.IsMainText)
            {
                Size size = txtElem.GetTextMetaSize(true);

                // The text is at least 30 wide and 16 high.
                size = size.WithWidth(Math.Max(MIN_TEXT_WIDTH, size.Width));
                size = size.WithHeight(Math.Max(16d, size.Height));

                if (!string.IsNullOrEmpty(MsgID) && dgm.GetElement(MsgID) is Message.Message msg)
                {
                    GetLocation(msg, out _, out var isLeft);

                    // The text sits TEXT_OFFSET outside the line on the side given by GetLocation,
                    // clamped at 0. Example: Left=40 with width 30 gives 40-10-30=0.
                    double locLeft = isLeft ? (Left - TEXT_OFFSET - size.Width) : (Right + TEXT_OFFSET);

                    if (locLeft < 0)
                        locLeft = 0;

                    // Top equals the line's Y, so subtracting half the height centers the text
                    // vertically on the line.
                    return new(locLeft, Top - size.Height / 2, size.Width, size.Height);
                }

                // With no resolvable bound message, the main text gets an empty rectangle.
                return Core.Common.ExtendClass.EmptyRect;
            }
            else
            {
                return base.GetTextMetaRectangle(dgm, txtElem);
            }
        }

        public override Point CorrectMovedDeltaPoint(Core.Interface.IDiagram dgm, Core.Common.MovedElement movEle, Point deltaPoint)
        {
            deltaPoint = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
            // Horizontal drag is zeroed, so the marker only moves vertically before it re-snaps.
            deltaPoint = deltaPoint.WithX(0);
            return deltaPoint;
        }

        public override bool MoveCompleteIsValid(Core.Common.MovedElement movElem)
        {
            m_attachMsg = null;

            Point[] ps = movElem.NewPoints.ToArray();
            // The test point is the middle of the line, halfway between points 0 and 1 at point
            // 1's Y.
            Point pt = new Point((ps[0].X + ps[1].X) / 2, ps[1].Y);
            double minDist = double.MaxValue;
            List<Message.Message> msgs = Diagram.GetMessages(true);
            if (msgs.IsNotEmpty())
            {
                Message.Message? selfMsg = Msg;

                // The currently bound message is left out, so only other messages can be picked.
                if (selfMsg != null)
                    msgs.Remove(selfMsg);

                foreach (Message.Message msg in msgs)
                {
                    Point msg1 = msg.Start.GetCrossPoint(false, false);
                    Point msg2 = msg.End.GetCrossPoint(false, false);
                    double d1 = Core.Common.GeoToolkit.GetDistance(pt, msg1);
                    double d2 = Core.Common.GeoToolkit.GetDistance(pt, msg2);

                    // Both ends of each message are compared; a strict < keeps the earlier
                    // candidate on ties.
                    if (d1 < minDist)
                    {
                        minDist = d1;
                        m_attachMsg = msg;
                    }

                    if (d2 < minDist)
                    {
                        minDist = d2;
                        m_attachMsg = msg;
                    }
                }

                // Integer WIDTH / 2 + 5 is 35, so the nearest end must lie within 35 units of the
                // line's middle.
                if (m_attachMsg is not null && minDist < WIDTH / 2 + 5)
                {
                    return true;
                }
            }

            return false;
        }

        // 移动完成，检测绑定的消息是否需要改变，是否需要调整位置
        public override void MoveComplete(Core.Common.MovedElement movElem)
        {
            base.MoveComplete(movElem);

            if (m_attachMsg != null)
            {
                // Rebinds first, then chooses the nearer end, then snaps; SetBorderPoints depends
                // on the LocMsgStart that SetLocMsgEndPonit sets.
                Diagram.UpdateValue(this, nameof(MsgID), m_attachMsg.ID, false);

                SetLocMsgEndPonit(m_attachMsg);
                SetBorderPoints(m_attachMsg);
            }
        }

        public override void WriteValueTo(Core.Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);

            // MsgID is written only when set, while LocMsgStart is always written, as text that
            // bool.TryParse reads back.
            if (!string.IsNullOrEmpty(MsgID))
            {
                entities.Add(new Core.Common.EntityDefinition(nameof(MsgID), MsgID));
            }

            entities.Add(new Core.Common.EntityDefinition(nameof(LocMsgStart), LocMsgStart.ToString()));
        }

        public override void ReadValueFrom(Core.Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);

            Core.Common.CommonFun.ReadValueFrom(entities, nameof(MsgID), (ed) =>
            {
                // The ID is assigned to the field directly, without going through UpdateValue.
                m_msgID = ed.Value;
            }, isUpdateTextMeta: !isTemplate);

            Core.Common.CommonFun.ReadValueFrom(entities, nameof(LocMsgStart), (ed) =>
            {
                // An unparseable value leaves the current setting, which is true by default.
                if (bool.TryParse(ed.Value, out bool result))
                {
                    m_locMsgStart = result;
                }
            }, isUpdateTextMeta: !isTemplate);
        }
    }
}
