/*
 * Base for sequence-diagram message creation parameters. It forces LineType to Straight in the
 * element properties and offers helpers that choose a vertical position for a new message.
 * GetLowermostMessage finds the message whose lower point lies furthest down. GetLocation supplies
 * a fallback Y derived from a lifeline or a fragment. Subclasses combine these helpers with
 * offsets such as MESSAGE_OFFSET to place a new message below existing content.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class BaseMessageParam : BaseLineParam<Message>
    {
        protected const int FIRST_ELEMENT_OFFSET = 32;
        protected const int MESSAGE_OFFSET = 96;
        protected const int SHAPE_OFFSET = 48;
        protected const int MESSAGE_TOP_OFFSET = 10;

        public virtual double EndpointY { get; set; }

        /// <summary>
        /// 获取下部的消息
        /// </summary>
        protected virtual Message GetLowermostMessage(IDiagram dgm)
        {
            // Returns null when the diagram has no messages. Larger Y is lower in Avalonia
            // coordinates, and the strict comparison keeps the earlier message on ties.
            Message message = null;
            List<Message> messages = dgm.GetMessages(true);
            if (messages.IsNotEmpty<Message>())
            {
                message = messages.First();
                for (int index = 1; index < messages.Count; index++)
                {
                    if (message.LowerPoint.Y < messages[index].LowerPoint.Y)
                    {
                        message = messages[index];
                    }
                }
            }
            return message;
        }


        protected virtual double GetLocation(IElement element)
        {
            if (element is Lifeline)
            {
                // For a lifeline, Y goes 32 below the bounding rect of every non-lifeline element
                // in the diagram. For example, a bottom of 200 gives 232.
                var elements = ((Lifeline)element).Diagram.GetAllElement(false).
                    Where(s => !(s is Lifeline)).ToArray();
                if (elements.Length != 0)
                {
                    double bottom = CommonFun.GetRect(elements).Bottom;
                    return bottom + FIRST_ELEMENT_OFFSET;
                }
                else
                    return ((Lifeline)element).MinAttachementTop + FIRST_ELEMENT_OFFSET;
            }
            else if (element is Fragment)
            {
                // For a fragment, the position is 10 below its top edge.
                return ((Fragment)element).Top + MESSAGE_TOP_OFFSET;
            }
            // Any other element type yields a fixed 32.
            return FIRST_ELEMENT_OFFSET;
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            base.AddElementProperty(dics);
            // The key is overwritten or added so LineType is Straight whatever the base put there.
            // A plain Add would throw if the base had already added the key.
            if (dics.ContainsKey("LineType"))
                dics["LineType"] = LineType.Straight;
            else
                dics.Add("LineType", LineType.Straight);
        }
    }
}
