/*
 * Computes the frame bounds for a fragment before creating it, then lengthens the diagram's
 * lifelines once the fragment exists. The horizontal extent comes from the covered lifelines,
 * padded by 20 on each side. The vertical extent comes from the listed messages' bounding box, and
 * the frame widens where messages stick out. SetFrameRectY then fills defaults for a missing Y, X
 * or height. Size and Center are written by both SetFrameRectY and SetFrameRect with the same
 * rect. LifelineIds are stored in the element properties.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;


namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class FragmentParam : BaseShapeParam<Fragment>
    {
        /// <summary>
        /// IDs of the Messages.
        /// </summary>
        public List<string> MessageIds { get; set; } = new();

        /// <summary>
        /// The IDs of the coveraged lifeline ids.
        /// </summary>
        public List<string> LifelineIds { get; set; } = new();

        /// <summary>
        /// The vertical distance between message edges and the fraemwork of a fragment container. Unit:px.
        /// </summary>
        protected const int MESSAGE_MARGIN = 10;
        /// <summary>
        /// The minimum horizontal distance between a fragment container and its coveraged lifelines. Unit:px.
        /// </summary>
        public const int MIN_HORIZONTAL_OFFSET_TO_LIFELINE = 20;

        public override Fragment CreateElement(IDiagram dgm)
        {
            // This must run before base.CreateElement so that Size and Center are already set when
            // the fragment is built.
            SetFrameRect(dgm);

            Fragment fragment = base.CreateElement(dgm);
            if (fragment != null)
            {
                //延长生命线。
                dgm.LengthenLifelines();
            }
            return fragment;
        }

        private void SetFrameRect(IDiagram dgm)
        {
            var lifelines = GetLifelines(dgm);
            Rect rectangle = SetFrameRectByParam(dgm, lifelines);
            rectangle = SetFrameRectY(dgm, lifelines, rectangle);
            if (rectangle != ExtendClass.EmptyRect)
            {
                // A zero width or height leaves Size unchanged, but Center still moves.
                if (rectangle.Width != 0 && rectangle.Height != 0)
                    this.Size = rectangle.Size;
                this.Center = rectangle.Center;
            }
        }

        private Rect SetFrameRectByParam(IDiagram dgm, List<Lifeline> lifelines)
        {
            Rect rectangle = ExtendClass.EmptyRect;
            if (lifelines.IsNotEmpty<Lifeline>())
            {
                // For example, lifelines spanning X 100 to 300 give a frame X of 80 and a width of
                // 240.
                Rect rect = CommonFun.GetRect(lifelines.ToArray());
                rectangle = rectangle.WithX(rect.X - MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                rectangle = rectangle.WithWidth(rect.Width + 2 * MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
            }
            if (this.MessageIds.IsNotEmpty<string>())
            {
                // The message rect is already inflated by 10. For example, messages spanning Y 200
                // to 260 become 190 to 270, so the frame gets Y 170 and height 120.
                var rc = GetMessagesRectangle(dgm);

                rectangle = rectangle.WithY(rc.Y - MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                rectangle = rectangle.WithHeight(rc.Height + 2 * MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                // If the messages start left of the frame, the left edge moves to 20 before them
                // while the right edge stays fixed.
                if (rectangle.X > rc.X)
                {
                    var right = rectangle.Right;
                    rectangle = rectangle.WithX(rc.X - MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                    rectangle = rectangle.WithWidth(right - rectangle.X);
                }
                if (rectangle.Right < rc.Right)
                {
                    // The right edge is extended to 20 past the rightmost message point.
                    rectangle = rectangle.WithWidth(rc.Right - rectangle.X + MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                }
            }
            return rectangle;
        }

        private Rect SetFrameRectY(IDiagram dgm, List<Lifeline> lifelines, Rect rc)
        {
            //没有Y坐标
            if (rc.Y == 0)
            {
                var lls = lifelines.ToList();
                if (lls.IsEmpty())
                    lls.AddRange(dgm.GetAllElement<Lifeline>(false).Cast<Lifeline>());

                List<IElement> eles = [];
                lls.ForEach(s => eles.AddRange(s.GetAttachElement(false)));
                if (eles.IsNotEmpty())
                {
                    Rect rect = CommonFun.GetRect(eles.ToArray());
                    // The frame goes 20 below the bottom of all elements attached to those
                    // lifelines, whenever their top is below the current Y.
                    if (rect.Y > rc.Y)
                        rc = rc.WithY(rect.Bottom + MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                }
                else
                {
                    if (lls.IsNotEmpty())
                    {
                        // With no attached elements, the frame goes 20 below the Y of the first
                        // lifeline's fourth scene point.
                        rc = rc.WithY(lls[0].GetScenePos(false)[3].Y + MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                    }
                }
            }
            if (rc.X == 0)
            {
                // An X of 0 defaults to 50, and a zero height defaults to 100 below.
                rc = rc.WithX(50);
            }
            if (rc.Height == 0)
            {
                rc = rc.WithHeight(100);
            }
            if (rc != ExtendClass.EmptyRect)
            {
                // A zero width still skips setting Size here.
                if (rc.Width != 0 && rc.Height != 0)
                    this.Size = rc.Size;
                this.Center = rc.Center;
            }
            return rc;
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            base.AddElementProperty(dics);
            if (LifelineIds.IsNotEmpty<string>())
            {
                dics.Add("LifelineIds", this.LifelineIds);
            }
        }

        protected virtual List<Lifeline> GetLifelines(IDiagram dgm)
        {
            if (LifelineIds.IsNotEmpty<string>())
            {
                List<Lifeline> lifelines = new List<Lifeline>();
                foreach (string id in LifelineIds)
                {

                    // IDs that do not resolve to a Lifeline are skipped.
                    if (dgm.GetElement(id) is Lifeline lifeline)
                    {
                        lifelines.Add(lifeline);
                    }
                }
                return lifelines;
            }
            return new List<Lifeline>();
        }

        protected virtual Rect GetMessagesRectangle(IDiagram dgm)
        {
            var messages = GetMessages(dgm, this.MessageIds);
            if (messages.IsNotEmpty<Message>())
            {
                List<Point> points = new();
                foreach (Message message in messages)
                {
                    points.AddRange(message.GetScenePos(false));
                }
                Rect rc = GeoToolkit.GetRect(points.ToArray());
                // The bounding box of every message's scene points is grown by 10 on all sides.
                return rc.Inflate(MESSAGE_MARGIN);
            }
            // If no ID resolves to a Message, the rect is empty, and the frame's Y and height are
            // taken from it.
            return ExtendClass.EmptyRect;
        }

        protected virtual List<Message> GetMessages(IDiagram dgm, List<string> messageIds)
        {
            if (messageIds.IsNotEmpty<string>())
            {
                List<Message> msgs = new();
                foreach (string id in messageIds)
                {
                    if (dgm.GetElement(id) is Message msg)
                    {
                        msgs.Add(msg);
                    }
                }
                return msgs;
            }
            return new List<Message>();
        }
    }
}
