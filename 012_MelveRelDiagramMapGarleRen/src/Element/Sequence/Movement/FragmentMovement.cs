using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement
{
  using Fragment = MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment.Fragment;
  using Activation = MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation;
  using Message = MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message;

  /// <summary>
  /// Drag behaviour for a fragment: it moves only vertically, together with the messages, endpoints
  /// and nested fragments gathered when the drag starts.
  /// </summary>
  public class FragmentMovement : AbstractElementMovement, IElementMovement
  {
    public FragmentMovement(IDiagram diagram) : base(diagram) { }

    #region Memeted

    public virtual Fragment Fragment => m_mouseClickedElement as Fragment;

    public override bool IsVerticalMovement => true;

    public override MovementMode MovementMode => MovementMode.Fragment;

    /// <summary>
    /// Draws the profiles of a selected element when it is moved.
    /// </summary>
    /// <param name="graphics">The Graphics object used for drawing.</param>
    /// <param name="diagram">The diagram in which the element is located.</param>
    /// <param name="deltaPoint">The amount by which the element has been moved.</param>
    public override void DrawElementProfiles(DrawingContext graphics, IDiagram diagram, Point deltaPoint)
    {
      Pen pen = new Pen(Colors.DimGray.ToUInt32(), 2);

      // The inner messages of the fragment.
      DrawMessages(graphics, pen, deltaPoint);
    }

    /// <summary>
    /// Moves the element along the vertical axis.
    /// </summary>
    /// <param name="deltaY">The amount by which the element should be moved on the vertical axis.</param>
    public override void Move(double deltaY)
    {
      // A zero delta or a clicked element that is not a fragment leaves the diagram untouched.
      if (deltaY == 0 || Fragment == null)
        return;

      // Turned off while the move runs and restored in the finally block, so it is reset even when
      // a move throws.
      m_diagram.IsSetSelectedWhenCreated = false;

      try
      {
        // Move messages that have appeared during the move of a fragment.
        Fragment.HasBeenMoved = true;
        Fragment.Move(deltaY);

        if (m_messages.Count > 0)
        {
          // The gathered messages stay published under this key only while they are being moved,
          // and the key is cleared to null afterwards.
          m_diagram.AddKeyValue("FragmentMoveAndMsg", m_messages);
          foreach (var message in m_messages)
          {
            // A recursive message also gets a direct element shift before its own Move call, so it
            // receives both.
            if (message.ShouldBeMoved && message is RecursiveMessage)
              message.MoveElement(0, deltaY);

            message.Move(deltaY);
          }

          m_diagram.AddKeyValue("FragmentMoveAndMsg", null);
        }

        // Moving messages can change their vertical order, so the diagram list is sorted again
        // before the lifelines are lengthened.
        m_diagram.SortMessagesByLocation();
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        m_diagram.IsSetSelectedWhenCreated = true;
      }

      m_diagram.LengthenLifelines();
    }

    /// <summary>
    /// Revises the move of the element along the vertical axis.
    /// </summary>
    /// <param name="deltaY">The amount by which the element is currently being moved on the vertical axis.</param>
    /// <returns>The revised amount of movement.</returns>
    public override double Revise(double deltaY)
    {
      if (deltaY != 0 && m_mouseClickedElement != null && this.Fragment != null)
      {
        double absDeltaY = Math.Abs(deltaY);
        // Only the sign is kept here; the magnitude is reduced below to the smallest limit. For
        // example, -30 gives a sign of -1.
        double signOfDeltaY = deltaY / absDeltaY;

        // Revise the move of element (Fragment is located below IMessageEndpoint).
        double fragmentDeltaY = this.Fragment.Revise(deltaY);
        // The fragment and every gathered message may each limit the move, and the smallest
        // magnitude wins. For example, with a request of 30 and limits of 20 and 12, the result is
        // 12.
        absDeltaY = Math.Min(Math.Abs(fragmentDeltaY), absDeltaY);
        
        // Revise the move of element and its connected messages.
        foreach (Message message in m_messages)
        {
          double msgDeltaY = message.Revise(deltaY);
          absDeltaY = Math.Min(Math.Abs(msgDeltaY), absDeltaY);
        }

        // The original direction is restored, so a limit returned with the opposite sign can only
        // shorten the move, never reverse it.
        return signOfDeltaY * absDeltaY;
      }
      else
        return 0;
    }

    /// <summary>
    /// Sets the selected element as the clicked element and adds its connected & inner messages.
    /// </summary>
    /// <param name="element">The currently selected element.</param>
    public override void SetMouseClickedElement(IElement element)
    {
      m_mouseClickedElement = element;

      // Gathering happens only when a fragment is clicked, so dragging any other element moves no
      // messages.
      if (element is Fragment fragment)
      {
        fragment.ShouldBeMoved = true;

        // Connected messages are gathered before inner ones, and AddMessage skips duplicates, so a
        // message reached both ways is kept once.
        AddConnectedMessages();
        AddInnerMessages();
      }
    }

    #endregion

    #region The information of fragment, endpoints and messages

    private void AddConnectedMessages()
    {
      if (this.Fragment != null)
      {
        List<Message> connectedMsgs = this.Fragment.GetMessages(false);
        if (connectedMsgs.IsNotEmpty())
        {
          foreach (Message message in connectedMsgs)
            AddMessage(message);
        }
      }
    }

    /// <summary>
    /// Adds the endpoint and its connected messages.
    /// </summary>
    /// <param name="message">The target message.</param>
    /// <param name="endpoint">The endpoint of the target message.</param>
    private void AddEndpoint(Message message, IMessageEndpoint endpoint)
    {
      // Checking the fragment itself and the endpoints already gathered stops endless recursion
      // between endpoints and messages that refer back to each other.
      if (endpoint != null && this.Fragment != endpoint && !m_endpoints.Contains(endpoint))
      {
        if (endpoint is Activation activation)
          AddEndpoint(message, activation);
        else if (endpoint is CircleEndpoint circleEndpoint)
          AddEndpoint(message, circleEndpoint);
        else if (endpoint is Fragment fragment)
          AddEndpoint(message, fragment);
      }
    }

    /// <summary>
    /// Adds the activation and its connected messages.
    /// </summary>
    /// <param name="message">The target message.</param>
    /// <param name="activation">The activation of the target message.</param>
    private void AddEndpoint(Message message, Activation activation)
    {
      // A normal activation follows the fragment only when the message is aligned with its top.
      // Other activation types are always taken along.
      if (activation.ActivationType == ActivationType.Normal)
      {
        if (message.IsTopAligned(activation))
        {
          DoAddEndpoint(activation);

          // The activation's other messages are gathered too, which can bring in further endpoints
          // through AddMessage.
          List<Message> connectedMsgs = activation.GetMessages(false, message);
          if (connectedMsgs.IsNotEmpty())
          {
            foreach (Message item in connectedMsgs)
              AddMessage(item);
          }
        }
      }
      else
        DoAddEndpoint(activation);
    }

    private void AddEndpoint(Message message, CircleEndpoint circleEndpoint)
    {
    }

    /// <summary>
    /// Adds the target fragment if this fragment contains the target fragment.
    /// </summary>
    /// <param name="message">The target message.</param>
    /// <param name="fragment">The fragment of the target message.</param>
    private void AddEndpoint(Message message, Fragment fragment)
    {
      // Another fragment is taken along only when it lies completely inside this fragment's scene
      // rectangle.
      if (this.Fragment != null
        && this.Fragment.GetSceneRectangle().Contains(fragment.GetSceneRectangle()))
        DoAddEndpoint(fragment);
    }

    /// <summary>
    /// Adds the inner messages and their endpoints and connected messages.
    /// </summary>
    private void AddInnerMessages()
    {
      if (this.Fragment != null)
      {
        List<Message> innerMsgs = this.Fragment.GetInnerMessages();
        if (innerMsgs.IsNotEmpty())
        {
          foreach (Message message in innerMsgs)
            AddMessage(message);
        }
      }
    }

    private void AddMessage(Message message)
    {
      // Because the message is recorded before its endpoints are visited, a chain that leads back
      // to it stops here.
      if (!m_messages.Contains(message))
      {
        DoAddMessage(message);
        
        // Add the endpoint which the start endpoint is attatched to.
        IMessageEndpoint? start = message.Start.AttachElem as IMessageEndpoint;
        if (start != null)
          AddEndpoint(message, start);

        // Add the endpoint which the end endpoint is attatched to.
        IMessageEndpoint? end = message.End.AttachElem as IMessageEndpoint;
        if (end != null)
          AddEndpoint(message, end);
      }
    }

    #endregion
  }
}
