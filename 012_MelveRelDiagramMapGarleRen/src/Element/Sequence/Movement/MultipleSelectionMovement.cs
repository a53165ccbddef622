/*
 * Moves a multi-element selection vertically as one group. SetMouseClickedElement seeds the group
 * with the clicked endpoint or message, and the two AddMovableElement overloads call each other.
 * An endpoint pulls in its messages, plus a fragment's inner messages. A message pulls in its
 * start and end endpoints through AddEndpoint, which keeps only normal, top-aligned activations.
 * Revise clamps a requested offset against both collected messages and endpoints, Move applies it
 * to all of them, and DrawElementProfiles previews both.
 */
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using System.Collections.Generic;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using System;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement
{
    public class MultipleSelectionMovement : AbstractElementMovement
    {
        public MultipleSelectionMovement(IDiagram diagram)
            : base(diagram)
        { }

        public override bool IsVerticalMovement
        {
            get { return true; }
        }

        public override MovementMode MovementMode
        {
            get { return MovementMode.MultipleElements; }
        }



        #region Override
        public override void DrawElementProfiles(DrawingContext graphics, IDiagram diagram, Point deltaPoint)
        {
            // The same dim-gray pen outlines both messages and endpoints, so the preview shows the
            // whole group.
            Pen pen = new Pen(Colors.DimGray.ToUInt32(), 2, null, PenLineCap.Flat, PenLineJoin.Round, 10);
            DrawMessages(graphics, pen, deltaPoint);
            DrawOtherElements(graphics, pen, deltaPoint);
        }

        /// <summary>
        /// Set the mouse clicked element to map the target selected movement instance.
        /// </summary>
        /// <param name="element">Selected element</param>
        public override void SetMouseClickedElement(IElement element)
        {
            // The clicked element is stored even when it is neither an endpoint nor a message, in
            // which case nothing is collected; elements collected earlier are not cleared here.
            m_mouseClickedElement = element;

            IMessageEndpoint endpoint = element as IMessageEndpoint;
            if (endpoint != null)
                AddMovableElement(endpoint);
            else
            {
                Message.Message message = element as Message.Message;
                if (message != null)
                    AddMovableElement(message);
            }
        }

        private void AddMovableElement(IMessageEndpoint endpoint)
        {
            // The Contains checks in both overloads end the mutual recursion when a message and an
            // endpoint refer back to each other.
            if (!m_endpoints.Contains(endpoint))
            {
                DoAddEndpoint(endpoint);

                // The endpoint is cast to IShape, so an endpoint that is not an IShape throws
                // InvalidCastException here.
                List<Message.Message> list = ((IShape)endpoint).GetMessages(false);
                foreach (var message in list)
                    AddMovableElement(message);

                // Fragments also bring along their inner messages, each of which then adds its own
                // endpoints.
                Fragment.Fragment fragment = endpoint as Fragment.Fragment;
                if (fragment != null)
                {
                    var messages = fragment.GetInnerMessages();
                    foreach (var message in messages)
                        AddMovableElement(message);
                }
            }
        }

        public void AddMovableElement(Message.Message message)
        {
            // add to cache
            if (!m_messages.Contains(message))
            {
                // Both ends go through AddEndpoint, which filters activations before anything is
                // added.
                DoAddMessage(message);
                // add the endpoints
                IMessageEndpoint Endpoint = message.Start.AttachElem as IMessageEndpoint;
                if (Endpoint != null)
                    AddEndpoint(message, Endpoint);

                Endpoint = message.End.AttachElem as IMessageEndpoint;
                if (Endpoint != null)
                    AddEndpoint(message, Endpoint);
            }
        }

        /// <summary>
        /// Move selected movable elements
        /// <param name="deltaY">the delta of vertical movement</param>
        /// </summary>
        public override void Move(double deltaY)
        {
            if (deltaY == 0 || (m_messages.Count == 0 && m_endpoints.Count == 0))
                return;

            m_diagram.IsSetSelectedWhenCreated = false;
            try
            {
                // Only a clicked endpoint is flagged HasBeenMoved; a clicked message sets no flag.
                IMessageEndpoint ep = m_mouseClickedElement as IMessageEndpoint;
                if (ep != null)
                    ep.HasBeenMoved = true;

                // Messages move before endpoints, and sorting and lifeline lengthening run once
                // after both. IsSetSelectedWhenCreated is restored in the finally block even when
                // a move throws.
                foreach (Message.Message message in m_messages)
                {
                    message.Move(deltaY);
                }
                // move other elements
                foreach (IMessageEndpoint endpoint in m_endpoints)
                {
                    endpoint.Move(deltaY);
                }

                // sort lifeline's messages
                m_diagram.SortMessagesByLocation();

                // lengthen lifelines
                m_diagram.LengthenLifelines();
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                m_diagram.IsSetSelectedWhenCreated = true;
            }
        }

        /// <summary>
        /// Revise movable elements for deltaY, and then get the result.
        /// </summary>
        /// <param name="deltaY">the delta of vertical movement</param>
        /// <returns>The revised delta</returns>
        public override double Revise(double deltaY)
        {
            // Endpoints limit the offset as well as messages. Example: deltaY = 12, a message
            // allows 12 and an endpoint allows 5, so the result is 5; a request of -12 would give
            // -5. With no clicked element, or nothing collected, the result is 0.
            if (deltaY != 0d && m_mouseClickedElement != null
                && (m_messages.Count > 0 || m_endpoints.Count > 0))
            {
                double min = Math.Abs(deltaY);
                double sign = deltaY / min;
                foreach (Message.Message message in m_messages)
                {
                    double realMin = message.Revise(deltaY);
                    min = Math.Min(Math.Abs(realMin), min);
                }

                foreach (IMessageEndpoint endpoint in m_endpoints)
                {
                    double realMin = endpoint.Revise(deltaY);
                    min = Math.Min(Math.Abs(realMin), min);
                }

                return sign * min;
            }

            return 0;
        }
        #endregion

        #region virtual

        protected virtual void DrawOtherElements(DrawingContext graphics, Pen pen, Point deltaPoint)
        {
            // Each collected endpoint draws its own profile, receiving the same deltaPoint as the
            // messages.
            if (m_endpoints.Count > 0)
            {
                foreach (IMessageEndpoint endpoint in m_endpoints)
                    endpoint.DrawProfile(graphics, pen, deltaPoint);
            }
        }

        protected virtual void AddEndpoint(Message.Message message, IMessageEndpoint endpoint)
        {
            if (endpoint != null)
            {
                // Activations of any other type, and normal ones not top-aligned with the message,
                // are left out. Endpoints that are not activations are always added and then bring
                // their own messages.
                Activation.Activation actvition = endpoint as Activation.Activation;
                if (actvition != null)
                {
                    // normal activation
                    if (actvition.ActivationType == ActivationType.Normal)
                        // move aligned endpoint
                        if (message.IsTopAligned(actvition))
                            AddMovableElement(actvition);
                }
                else
                    AddMovableElement(endpoint);
            }
        }

        protected virtual List<IMovableElement> GetSelectedMovableElements()
        {
            // Keeps only selected elements that implement IMovableElement, in selection order.
            return this.m_diagram.Selections.Where(s => s is IMovableElement).Cast<IMovableElement>().ToList();
        }

        protected virtual void ResetShouldBeMoved()
        {
            // Sets ShouldBeMoved to true on every collected message and endpoint.
            if (m_messages.Count > 0)
            {
                foreach (Message.Message message in m_messages)
                    message.ShouldBeMoved = true;
            }

            if (m_endpoints.Count > 0)
            {
                foreach (var endpoint in m_endpoints)
                    endpoint.ShouldBeMoved = true;
            }
        }
        #endregion
    }
}
