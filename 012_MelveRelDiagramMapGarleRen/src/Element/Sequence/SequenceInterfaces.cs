/*
 * Interfaces for vertical moves in a sequence diagram. Message endpoints and movements share two
 * steps: Revise takes a vertical delta and returns the amount that is allowed, and Move applies a
 * delta. IMovableElement holds the flags for whether an element may move, must move or has moved.
 * Endpoints also report their messages by border, take part in deleting messages and draw an
 * outline while dragged.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    /// <summary>
    /// 可随消息或其他元素一起移动的元素
    /// </summary>
    public interface IMovableElement
    {
        /// <summary>
        /// 是否可以移动
        /// </summary>
        bool CouldBeMoved { get; set; }

        /// <summary>
        /// 是否已经移动
        /// </summary>
        bool HasBeenMoved { get; set; }

        /// <summary>
        /// 是否需要移动
        /// </summary>
        bool ShouldBeMoved { get; set; }
    }

    /// <summary>
    /// 消息的端点（生命线、激活条、组合片段、圆形端点）
    /// </summary>
    public interface IMessageEndpoint : IShape, IMovableElement
    {
        /// <summary>
        /// 是否将随消息一起被删除
        /// </summary>
        bool AboutToBeRemoved { get; }

        /// <summary>
        /// Called once a message has been connected to this endpoint.
        /// </summary>
        void AfterCreatingMessage(Message.Message message);

        /// <summary>
        /// Called once a message on this endpoint has been removed.
        /// </summary>
        void AfterRemovingMessage(Message.Message message);

        /// <summary>
        /// 消息将被删除时，判断端点是否随之删除
        /// </summary>
        void CouldBeRemoved(Message.Message message);

        /// <summary>
        /// 绘制移动时的轮廓
        /// </summary>
        void DrawProfile(DrawingContext graphics, Pen pen, Point deltaPoint);

        /// <summary>
        /// 消息连接在端点的哪一边
        /// </summary>
        Borders GetBorder(Message.Message message);

        /// <summary>
        /// Returns the messages on the given borders, leaving out those in excluded; sort says
        /// whether the list is ordered.
        /// </summary>
        List<Message.Message> GetMessages(Borders borders, bool sort = true, params Message.Message[] excluded);

        void Move(double deltaY);

        /// <summary>
        /// Moves the endpoint vertically for one of its messages rather than as a whole.
        /// </summary>
        void Move(Message.Message message, double deltaY);

        /// <summary>
        /// 修正纵向移动量，返回允许的移动量
        /// </summary>
        double Revise(double deltaY);

        /// <summary>
        /// Gives the allowed vertical move when the move comes from one of the endpoint's messages.
        /// </summary>
        double Revise(Message.Message message, double deltaY);
    }

    /// <summary>
    /// 顺序图中的一次移动（消息、生命线、组合片段或多选元素）
    /// </summary>
    public interface IElementMovement
    {
        /// <summary>
        /// True when the movement is vertical.
        /// </summary>
        bool IsVerticalMovement { get; }

        /// <summary>
        /// Says which kind of element the movement drives.
        /// </summary>
        MovementMode MovementMode { get; }

        /// <summary>
        /// The messages that take part in this movement.
        /// </summary>
        Message.Message[] Messages { get; }

        /// <summary>
        /// Resets the movement's state.
        /// </summary>
        void Clear();

        void Move(double deltaY);

        double Revise(double deltaY);

        /// <summary>
        /// Records the element the mouse was pressed on.
        /// </summary>
        void SetMouseClickedElement(IElement element);

        /// <summary>
        /// Draws the outlines of the moving elements, offset by deltaPoint.
        /// </summary>
        void DrawElementProfiles(DrawingContext graphics, IDiagram diagram, Point deltaPoint);
    }

    /// <summary>
    /// 与生命线关联（覆盖生命线）的元素
    /// </summary>
    public interface ILifelineAssociation : IShape
    {
        /// <summary>
        /// 关联的生命线ID
        /// </summary>
        List<string> LifelineIds { get; }

        /// <summary>
        /// 按关联的生命线扩展宽度
        /// </summary>
        void ExtendWidth();
    }

    /// <summary>
    /// 附着在生命线上的元素
    /// </summary>
    public interface ILifelineAttachement : IShape
    {
    }
}
