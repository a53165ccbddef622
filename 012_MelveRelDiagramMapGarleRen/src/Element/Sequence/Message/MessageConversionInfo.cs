/*
 * Records a message as it was before conversion to another message type (the message, its sort and
 * its start and end attached elements) next to the values the converted message should take. The
 * constructor seeds the converted source, target and points from the same message, so both sides
 * start equal. The converted side's elements and points stay settable so a converter can redirect
 * them, as CreateMessage.BuildConversionInfo does.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message
{
    public class MessageConversionInfo
    {
        /// <summary>
        /// 转换前的消息对象。
        /// </summary>
        public virtual Message OriginalMessage { get; }

        /// <summary>
        /// 转换前的消息类型。
        /// </summary>
        public virtual MessageSort OriginalMessageSort { get; }

        /// <summary>
        /// 转换前消息的源图元。
        /// </summary>
        public virtual IElement OriginalSourceElement { get; }

        /// <summary>
        /// 转换前消息的目标图元。
        /// </summary>
        public virtual IElement OriginalTargetElement { get; }

        /// <summary>
        /// 转换后的消息类型ID。
        /// </summary>
        public virtual string MessageTypeId { get; }

        /// <summary>
        /// 转换后的消息类型。
        /// </summary>
        public virtual MessageSort MessageSort { get; }

        /// <summary>
        /// 转换后消息的源图元。
        /// </summary>
        public virtual IElement SourceElement { get; set; }

        /// <summary>
        /// Read from SourceElement on each access, so it follows any later reassignment and is null
        /// while SourceElement is null.
        /// </summary>
        public virtual string SourceElementId => SourceElement?.ID;

        /// <summary>
        /// 转换后消息的起始点。
        /// </summary>
        public virtual Avalonia.Point SourcePoint { get; set; }

        /// <summary>
        /// 转换后消息的目标图元。
        /// </summary>
        public virtual IElement TargetElement { get; set; }

        public virtual string TargetElementId => TargetElement?.ID;

        /// <summary>
        /// 转换后消息的结束点。
        /// </summary>
        public virtual Avalonia.Point TargetPoint { get; set; }

        /// <summary>
        /// Dereferences message, message.Start and message.End, so all three must be non-null. The
        /// points come from each endpoint's cross point at construction time and do not track later
        /// moves.
        /// </summary>
        public MessageConversionInfo(Message message, string messageTypeId, MessageSort messageSort)
        {
            OriginalMessage = message;
            OriginalMessageSort = message.MessageSort;
            OriginalSourceElement = message.Start.AttachElem;
            OriginalTargetElement = message.End.AttachElem;
            MessageTypeId = messageTypeId;
            MessageSort = messageSort;
            SourceElement = message.Start.AttachElem;
            SourcePoint = message.Start.GetCrossPoint();
            TargetElement = message.End.AttachElem;
            TargetPoint = message.End.GetCrossPoint();
        }
    }
}
