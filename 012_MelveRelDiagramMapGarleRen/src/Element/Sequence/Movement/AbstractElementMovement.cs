/*
 * Base for sequence-diagram drag modes. It collects the message endpoints and messages that a drag
 * should carry, setting each one's ShouldBeMoved flag as it is added, and draws their outlines
 * shifted by the drag offset. Subclasses choose what is added in SetMouseClickedElement, correct a
 * vertical delta in Revise and apply it in Move. Clear resets the flag on every movable element in
 * the diagram and empties both sets, so flags from an earlier selection do not carry over.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;

/// <summary>
/// 抽象移动
/// </summary>
public abstract class AbstractElementMovement : IElementMovement
{
    protected readonly Core.Interface.IDiagram  m_diagram;
    /// <summary>
    /// Hash sets make repeated adds of the same endpoint or message harmless; the Do* helpers also
    /// check membership first.
    /// </summary>
    protected readonly HashSet<IMessageEndpoint> m_endpoints;
    protected readonly HashSet<Message.Message>  m_messages;
    protected Core.Interface.IElement? m_mouseClickedElement;

    public abstract bool IsVerticalMovement { get; }

    public abstract MovementMode MovementMode { get; }

    public Message.Message[] Messages => m_messages.ToArray();

    protected AbstractElementMovement(Core.Interface.IDiagram diagram)
    {
        m_diagram = diagram ?? throw new ArgumentNullException(nameof(diagram));
        m_endpoints = new();
        m_messages = new();
    }

    public override string ToString()
    {
        return $"{MovementMode}";
    }

    public virtual void Clear()
    {
        // Resets the flag on every IMovableElement the diagram returns, not just the ones held in
        // the sets, so flags set elsewhere are cleared as well.
        foreach (IMovableElement element in m_diagram.GetAllElement(false).Where(s => s is IMovableElement).Cast<IMovableElement>())
        {
            element.ShouldBeMoved = false;
        }

        m_mouseClickedElement = null;
        m_messages.Clear();
        m_endpoints.Clear();
    }

    public abstract void Move(double deltaY);

    public abstract double Revise(double deltaY);

    public abstract void SetMouseClickedElement(Core.Interface.IElement element);

    public abstract void DrawElementProfiles(Avalonia.Media.DrawingContext graphics, Core.Interface.IDiagram diagram, Avalonia.Point deltaPoint);

    protected void DoAddEndpoint(IMessageEndpoint endpoint)
    {
        // The flag is set only on the first add; a duplicate call does nothing.
        if (!m_endpoints.Contains(endpoint))
        {
            endpoint.ShouldBeMoved = true;
            m_endpoints.Add(endpoint);
        }
    }

    protected void DoAddMessage(Message.Message message)
    {
        if (!m_messages.Contains(message))
        {
            message.ShouldBeMoved = true;
            m_messages.Add(message);
        }
    }

    protected void DoAddMessages(List<Message.Message> messages)
    {
        if (messages.IsNotEmpty())
        {
            foreach (var message in messages) DoAddMessage(message);
        }
    }

    protected virtual void DrawEndpoint(Avalonia.Media.DrawingContext graphics, Avalonia.Media.Pen pen, Avalonia.Point deltaPoint, IMessageEndpoint? endpoint)
    {
        // The attach element may not be an IMessageEndpoint, in which case the cast gives null and
        // nothing is drawn; endpoints that report CouldBeMoved false are also skipped.
        if (endpoint != null && endpoint.CouldBeMoved)
            endpoint.DrawProfile(graphics, pen, deltaPoint);
    }

    protected virtual void DrawEndpoints(Avalonia.Media.DrawingContext graphics, Avalonia.Media.Pen pen, Avalonia.Point deltaPoint, Message.Message message)
    {
        DrawEndpoint(graphics, pen, deltaPoint, message.Start.AttachElem as IMessageEndpoint);

        DrawEndpoint(graphics, pen, deltaPoint, message.End.AttachElem as IMessageEndpoint);
    }

    protected virtual void DrawMessages(Avalonia.Media.DrawingContext graphics, Avalonia.Media.Pen pen, Avalonia.Point deltaPoint)
    {
        if (m_messages.Count > 0)
        {
            foreach (Message.Message message in m_messages)
            {
                Avalonia.Point[] ps = message.GetDiagramPos();

                for (int i = 0; i < ps.Length; i++)
                {
                    // Each diagram point is shifted by the drag offset so the outline follows the
                    // cursor.
                    ps[i] = ps[i] + deltaPoint;
                }

                // DrawLines needs at least two points; with fewer, the line is skipped but the
                // endpoints are still drawn.
                if (ps.Length >= 2)
                    graphics.DrawLines(pen, ps);

                DrawEndpoints(graphics, pen, deltaPoint, message);
            }
        }
    }
}
