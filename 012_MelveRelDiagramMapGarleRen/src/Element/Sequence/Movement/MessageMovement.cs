/*
 * Drags one clicked message vertically together with the messages and endpoints that must follow
 * it. SetMouseClickedElement starts a recursive collection. InitDependentMessages picks an
 * InitSourceEndpoint overload by what the message's start is attached to, and each overload adds
 * the message, chosen endpoints and lower sibling messages. InitTargetEndpoint handles the far end
 * and can call back into InitDependentMessages. The diagram's message-move property decides
 * whether dependents are gathered broadly or only endpoints that hold nothing else. Revise then
 * clamps a requested offset against every collected message, and Move applies it, re-sorts
 * messages and lengthens lifelines.
 */
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.Core.Model.Shape;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using System;
using MelveRel.DiagramMap.Core.Model.Line;
using System.Collections.Generic;
using MelveRel.DiagramMap.GarleRen.Element.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement
{
    /// <summary>
    /// Message movement
    /// </summary>
    public class MessageMovement : AbstractElementMovement
    {
        public MessageMovement(IDiagram diagram)
            : base(diagram)
        { 
        }

        public override bool IsVerticalMovement
        {
            get { return true; }
        }

        public override MovementMode MovementMode
        {
            get { return MovementMode.Message; }
        }

        /// <summary>
        /// Read from the diagram on each access. True selects the branches that also collect
        /// top-aligned bars, lower siblings and the messages hanging below a target bar.
        /// </summary>
        protected virtual bool IsMoveDependentMessaegs
        {
            get { return m_diagram.GetMsgMoveProperty(); }
        }

        /// <summary>
        /// Get the message selected by mouse clicked
        /// </summary>
        public virtual Message.Message Message
        {
            // Null when nothing has been clicked or the clicked element is not a message.
            get { return m_mouseClickedElement as Message.Message; }
        }

        #region Override
        public override void DrawElementProfiles(DrawingContext graphics, IDiagram diagram, Point deltaPoint)
        {
            // A dim-gray pen two units wide outlines the drag preview, and deltaPoint is passed on
            // to DrawMessages.
            Pen pen = new Pen(Brushes.DimGray, 2, null, PenLineCap.Flat, PenLineJoin.Round, 10);

            DrawMessages(graphics, pen, deltaPoint);
        }

        public override void Move(double deltaY)
        {
            // Nothing happens for a zero offset or when no message was collected, for example
            // after clicking an element that is not a message.
            if (deltaY == 0 || m_messages.Count == 0)
                return;

            // This stays false while messages move and is restored in the finally block, so it is
            // true again even if a message throws.
            m_diagram.IsSetSelectedWhenCreated = false;

            try
            {
                foreach (Message.Message message in m_messages)
                    message.Move(deltaY);

                // Sorting runs once, after every message has moved, so the order reflects the
                // final positions; lifelines are lengthened on the sorted diagram.
                m_diagram.SortMessagesByLocation();

                m_diagram.LengthenLifelines();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                m_diagram.IsSetSelectedWhenCreated = true;
            }
        }

        public override double Revise(double deltaY)
        {
            // Returns the offset the whole group can take: each message reports how far it can go,
            // and the smallest magnitude wins with the sign of the request. Example: deltaY = -10
            // gives min 10 and sign -1; if the messages return -6 and 4, min becomes 4 and the
            // result is -4. With no clicked element or no messages the result is 0.
            if (deltaY != 0d && m_mouseClickedElement != null
                && m_messages.Count > 0)
            {
                double min = Math.Abs(deltaY);
                double sign = deltaY / min;
                foreach (Message.Message message in m_messages)
                {
                    double realMin = message.Revise(deltaY);
                    min = Math.Min(Math.Abs(realMin), min);
                }
                return sign * min;
            }

            return 0;
        }

        public override void SetMouseClickedElement(IElement element)
        {
            // Elements that are not messages are ignored, leaving the clicked element and the
            // collected sets unchanged.
            Message.Message message = element as Message.Message;
            if (message != null)
            {
                m_mouseClickedElement = element;
                InitDependentMessages(message);
            }
        }
        #endregion

        #region virtual
        /// <summary>
        /// Filter the messages, which are dependent on, from the diagram
        /// </summary>
        /// <param name="msg">Selected message</param>
        protected virtual void InitDependentMessages(Message.Message msg)
        {
            // The Contains check stops the recursion: InitTargetEndpoint calls back here for
            // messages on a target bar, and a message already collected is not walked again. The
            // start attachment is tried first as Activation, then as any other IMessageEndpoint,
            // then as Canvas; any other attachment adds nothing.
            if (!m_messages.Contains(msg))
            {
                Activation.Activation srcBar = msg.Start.AttachElem as Activation.Activation;
                if (srcBar != null)
                    InitSourceEndpoint(msg, srcBar);
                else
                {
                    IMessageEndpoint srcEp = msg.Start.AttachElem as IMessageEndpoint;
                    if (srcEp != null)
                        InitSourceEndpoint(msg, srcEp);
                    else
                    {
                        Canvas srcCanvas = msg.Start.AttachElem as Canvas;
                        if (srcCanvas != null)
                            InitSourceEndpoint(msg, srcCanvas);
                    }
                }
            }
        }

        protected virtual void InitSourceEndpoint(Message.Message msg, Activation.Activation srcBar)
        {
            DoAddMessage(msg);

            // the target endpoint
            IMessageEndpoint endpoint;

            // In dependent mode the bar is added only when msg is top-aligned with it, and the
            // assignment just stores srcBar in endpoint. Then the target end and every start
            // message at or below msg on the bar are pulled in.
            if (IsMoveDependentMessaegs)
            {
                // the source endpoint
                if (msg.IsTopAligned(srcBar) && (endpoint = srcBar) != null)
                    DoAddEndpoint(endpoint);

                InitTargetEndpoint(msg);

                // find other dependent elements
                List<Message.Message> siblings = GetLowerSiblings(msg, srcBar);
                if (siblings.IsNotEmpty())
                {
                    DoAddMessages(siblings);
                    foreach (Message.Message sibling in siblings)
                        InitTargetEndpoint(sibling);
                }
            }
            else
            {
                // other messages or nested activations
                if (!srcBar.ExistsMessages(msg) && !srcBar.ExistsNestedActivations()
                    // single recursive message
                    || msg is RecursiveMessage && srcBar.GetLines().Count == 1)
                {
                    // for self moving
                    if (msg is RecursiveMessage)
                        ((IMovableElement)srcBar).CouldBeMoved = true;

                    if (srcBar != null)
                        DoAddEndpoint(srcBar);
                }

                // The target end is still processed in this mode; InitTargetEndpoint then adds
                // only endpoints that carry nothing else.
                InitTargetEndpoint(msg);
            }
        }

        protected virtual void InitTargetEndpoint(Message.Message msg)
        {
            // Only IMessageEndpoint targets are handled, so a message ending on anything else
            // contributes no target endpoint.
            IMessageEndpoint endpoint = msg.End.AttachElem as IMessageEndpoint;
            if (endpoint != null)
            {
                // Targets that are not bars are added only when they are a CircleEndpoint or a
                // Lifeline.
                Activation.Activation tgtBar = endpoint as Activation.Activation;
                if (tgtBar != null)
                {
                    // In dependent mode a top-aligned target bar is added, and each
                    // not-yet-collected message from tgtBar.GetMessages(true) goes through
                    // InitDependentMessages, which can reach further bars in turn. A bar that is
                    // not top-aligned is added only when it is an invisible or delete activation.
                    if (IsMoveDependentMessaegs)
                    {
                        // align the bottom border of the message with the top bar
                        if (msg.IsTopAligned(tgtBar) && (endpoint = tgtBar) != null)
                        {
                            DoAddEndpoint(endpoint);
                            // target endpoint's messages lower than msg
                            List<Message.Message> destDependentMsgs = tgtBar.GetMessages(true)
                                .Where(s => !m_messages.Contains(s)).ToList();

                            foreach (Message.Message message in destDependentMsgs)
                                InitDependentMessages(message);
                        }
                        // for bar with certain height
                        else if (tgtBar is InvisibleActivation || tgtBar is DeleteActivation)
                            DoAddEndpoint(endpoint);
                    }
                    else
                    {
                        // other messages
                        if (!tgtBar.ExistsMessages(msg) && !tgtBar.ExistsNestedActivations())
                            DoAddEndpoint(endpoint);
                    }
                }
                else
                    // Circle or Lifeline
                    if (endpoint is CircleEndpoint || endpoint is Lifeline.Lifeline)
                        DoAddEndpoint(endpoint);
            }
        }

        /// <summary>
        /// Get message's lower sibling messages
        /// </summary>
        /// <param name="msg">Message that has been sorted</param>
        /// <param name="srcBar">Source bar</param>
        /// <returns>Lower sibling messages</returns>
        protected virtual List<Message.Message> GetLowerSiblings(Message.Message msg, Activation.Activation srcBar)
        {
            // Keeps the start messages of srcBar whose upper point is at or below msg's, and the
            // collected messages are passed along to GetStartMessages. Example: with minY 120,
            // messages at 120 and 150 are kept and one at 100 is dropped.
            double minY = msg.GetUpperPoint(srcBar).Y;
            return srcBar.GetStartMessages(true, m_messages.ToArray())
                .Where(s => s.GetUpperPoint(srcBar).Y >= minY)
                .ToList();
        }

        protected virtual void InitSourceEndpoint(Message.Message msg, IMessageEndpoint srcEp)
        {
            // Bars are routed to the Activation overload, so the rest of this method deals with
            // other endpoint kinds. Of those, only a CircleEndpoint is itself added so that it
            // moves with the message.
            Activation.Activation bar = srcEp as Activation.Activation;
            if (bar != null)
                InitSourceEndpoint(msg, bar);
            else
            {
                DoAddMessage(msg);
                // for self movement
                if (srcEp is CircleEndpoint)
                    DoAddEndpoint(srcEp);

                InitTargetEndpoint(msg);

                if (IsMoveDependentMessaegs)
                {
                    // Siblings come from the same border of srcEp as msg and leave out messages
                    // already collected. They are further limited to messages that start at srcEp
                    // at or below msg's upper point, and each sibling's target end is then
                    // processed.
                    double minY = msg.GetUpperPoint(srcEp).Y;
                    Borders border = srcEp.GetBorder(msg);
                    List<Message.Message> siblings = srcEp.GetMessages(border, true).Exclude(m_messages)
                        .Filter(m => m.Start.AttachElem == srcEp && m.GetUpperPoint(srcEp).Y >= minY);
                    if (siblings.IsNotEmpty())
                    {
                        DoAddMessages(siblings);
                        foreach (Message.Message sibling in siblings)
                            InitTargetEndpoint(sibling);
                    }
                }
            }
        }

        protected virtual void InitSourceEndpoint(Message.Message msg, Canvas sourceCanvas)
        {
            // A canvas source is never added as an endpoint. Only msg, its target end and, in
            // dependent mode, lower siblings starting on the same canvas border are collected,
            // using the CanvasEndpoint helpers.
            DoAddMessage(msg);

            InitTargetEndpoint(msg);

            if (IsMoveDependentMessaegs)
            {
                double minY = msg.GetUpperPoint(sourceCanvas).Y;
                Borders border = CanvasEndpoint.GetBorder(sourceCanvas, msg);
                List<Message.Message> siblings = CanvasEndpoint.GetMessages(sourceCanvas, border, true).Exclude(m_messages)
                    .Filter(m => m.Start.AttachElem == sourceCanvas && m.GetUpperPoint(sourceCanvas).Y >= minY);
                if (siblings.IsNotEmpty())
                {
                    DoAddMessages(siblings);
                    foreach (Message.Message sibling in siblings)
                        InitTargetEndpoint(sibling);
                }
            }
        }
        #endregion
    }
}
