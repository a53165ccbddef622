using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement
{
  using Lifeline = MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline.Lifeline;
  using Activation = MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.Activation;
  using Fragment = MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment.Fragment;

  /// <summary>
  /// Drag behaviour for lifelines: they move only horizontally, together with the selected
  /// endpoints and their messages.
  /// </summary>
  public class LifelineMovement : AbstractElementMovement
  {
    public LifelineMovement(IDiagram diagram) : base(diagram) { }

    #region Memeted

    public override bool IsVerticalMovement => false;

    public override MovementMode MovementMode => MovementMode.Lifeline;

    /// <summary>
    /// Draws the profiles of a selected element when it is moved.
    /// </summary>
    /// <param name="graphics">The Graphics object used for drawing.</param>
    /// <param name="diagram">The diagram in which the element is located.</param>
    /// <param name="deltaPoint">The amount by which the element has been moved.</param>
    public override void DrawElementProfiles(DrawingContext graphics, IDiagram diagram, Point deltaPoint)
    {
      Pen pen = new Pen(Colors.DimGray.ToUInt32(), 2);

      // Draw the profiles of the endpoint. If the lifeline (m_mouseClickedElement) is moved, the 
      //   element at the ends of the lifeline will be moved accordingly. 
      DrawEndpoints(graphics, pen, deltaPoint);
    }

    protected virtual void DrawEndpoints(DrawingContext graphics, Pen pen, Point deltaPoint)
    {
      // An empty delta draws no outlines.
      if (!ExtendClass.IsEmpty(deltaPoint))
      {
        foreach (var endpoint in m_endpoints)
          DrawEndpoint(graphics, pen, deltaPoint, endpoint);
      }
    }

    /// <summary>
    /// Moves the element along the horizontal axis.
    /// </summary>
    /// <param name="deltaX">The amount by which the element should be moved on the horizontal axis.</param>
    public override void Move(double deltaX)
    {
      if (deltaX == 0)
        return;

      // This only flags the clicked element as moved; no coordinates change here.
      if (m_mouseClickedElement is IMovableElement movableElem)
        movableElem.HasBeenMoved = true;
    }

    /// <summary>
    /// Revises the move of the element along the x-axis.
    /// </summary>
    /// <param name="deltaX">The amount by which the element is currently being moved on the horizontal axis.</param>
    /// <returns>The revised amount of movement.</returns>
    public override double Revise(double deltaX)
    {
      // A revision is made only when there is something to move: either a clicked element with
      // gathered endpoints, or a non-empty selection.
      if (deltaX != 0 && (m_mouseClickedElement != null && m_endpoints.Count > 0 || m_diagram.Selections.Length != 0))
      {
        // Does not revise in case of moving toward the right.
        if (deltaX > 0)
          return deltaX;

        // Revises when the lifeline moves toward the left.
        foreach (var endpoint in m_endpoints)
        {
          var endpointRect = endpoint.GetSceneRectangle();
          // A leftward move is limited so that no endpoint's left edge goes below zero. For
          // example, with endpoint left edges of 40 and 15, a request of -30 is limited to -15.
          if (deltaX < -endpointRect.Left)
            deltaX = -endpointRect.Left;
        }

        return deltaX;
      }
      else
        return 0;
    }

    /// <summary>
    /// Sets the selected element as the clicked element.
    /// </summary>
    /// <param name="element">The currently selected element.</param>
    public override void SetMouseClickedElement(IElement element)
    {
      // A null element is ignored, which keeps the previous clicked element and the endpoints
      // already gathered.
      if (element != null)
      {
        m_mouseClickedElement = element;
        InitEndpointsAndMessages();
      }
    }

    protected virtual void InitEndpointsAndMessages()
    {
      IElement[] selections = m_diagram.Selections;
      if (selections.IsNotEmpty())
      {
        foreach (IElement item in selections)
        {
          // An activation counts only when its lifeline is selected as well, so a selected
          // activation on its own is not dragged sideways.
          if (item is Activation activation)
          {
            if (activation.Lifeline != null
              && selections.Contains(activation.Lifeline))
              InitEndpointsAndMessages(item);
          }
          else
            InitEndpointsAndMessages(item);
        }
      }
      else
      {
        // Without a multi-selection, the single selection is used instead.
        IElement? item = m_diagram.Selection;
        if (item != null)
          InitEndpointsAndMessages(item);
      }
    }

    protected virtual void InitEndpointsAndMessages(IElement element)
    {
      IMessageEndpoint? item = element as IMessageEndpoint;
      if (item != null)
      {
        DoAddEndpoint(item);
        
        // For a lifeline only the lifeline itself is recorded; its messages are not gathered here.
        if (item is Lifeline)
          return;

        var messages = item.GetMessages(true);
        DoAddMessages(messages);
      }
    }

    protected virtual void InitMessages(Lifeline lifeline)
    {
      var activations = lifeline.GetActivations(true);
      if (activations.IsNotEmpty())
      {
        foreach (Activation item in activations)
        {
        }
      }
    }

    protected virtual void InitMessages(Activation activation)
    {
      // A breadth-first walk that gathers the messages of the activation and of every activation
      // nested inside it.
      var activationQueue = new Queue<Activation>();

      activationQueue.Enqueue(activation);
      while (activationQueue.Count > 0)
      {
        Activation item = activationQueue.Dequeue();

        var messages = item.GetMessages(true);
        DoAddMessages(messages);

        var nestedActivations = item.GetNestedActivations();
        activationQueue.Enqueue(nestedActivations);
      }
    }

    protected virtual void InitMessages(Fragment fragment)
    {
      // A breadth-first walk through the fragment, then the fragments inside each of its regions,
      // gathering the messages of every level.
      var fragmetQueue = new Queue<Fragment>();
     
      fragmetQueue.Enqueue(fragment);
      while (fragmetQueue.Count > 0)
      {
        Fragment item = fragmetQueue.Dequeue();
        
        var messages = item.GetMessages(true);
        DoAddMessages(messages);

        if (item.HasRegions)
        {
          var regions = item.Regions;
          foreach (FragmentRegion region in regions)
          {
            var nestedFragments = region.GetFragments();
            fragmetQueue.Enqueue(nestedFragments);
          }
        }
      }
    }

    protected virtual void InitMessages(IMessageEndpoint messageEndpoint)
    {
      var messages = messageEndpoint.GetMessages(true);
      DoAddMessages(messages);
    }

    #endregion
  }
}
