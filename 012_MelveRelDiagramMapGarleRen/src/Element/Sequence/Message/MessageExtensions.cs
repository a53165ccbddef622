/*
 * Ordering, selection and notification helpers for sequence-diagram messages. The comparers order
 * messages by sequence number or by on-screen position of their start point.
 * SortMessagesByLocation uses the position comparer to renumber a diagram's messages. GetLowermost
 * and GetUppermost pick the messages whose endpoint is lowest or highest on a shape.
 * IsUppermostMessageOnTargetLifeline uses the private GetUppermostMessageY overloads to decide
 * whether a message is the topmost one reaching its target lifeline, skipping activations and
 * messages the caller has already changed and messages flagged as about to be removed.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message
{
    public static class MessageExtensions
    {
        /// <summary>
        /// 按升序比较消息对象
        /// </summary>
        public static int CompareAscendingly(Message a, Message b)
        {
            // A null counts as smaller than any message, so nulls sort first when ascending.
            if (a != null && b != null)
                return a.SequenceNum.CompareTo(b.SequenceNum);
            if (a != null)
                return 1;
            if (b != null)
                return -1;
            return 0;
        }

        /// <summary>
        /// 按降序比较消息对象
        /// </summary>
        public static int CompareDescendingly(Message a, Message b)
        {
            // Negating the comparison reverses the order, and here nulls sort last.
            if (a != null && b != null)
                return -1 * a.SequenceNum.CompareTo(b.SequenceNum);
            if (a != null)
                return -1;
            if (b != null)
                return 1;
            return 0;
        }

        /// <summary>
        /// 比较消息对象是否在画面具有相同的位置
        /// </summary>
        public static int CompareLocation(Message a, Message b)
        {
            // Orders by the start cross point: top to bottom first, then left to right for equal
            // Y. Nulls sort first.
            if (a != null && b != null)
            {
                var ptA = a.Start.GetCrossPoint();
                var ptB = b.Start.GetCrossPoint();
                var order = ptA.Y.CompareTo(ptB.Y);
                if (order == 0)
                    order = ptA.X.CompareTo(ptB.X);
                return order;
            }

            if (a != null)
                return 1;
            if (b != null)
                return -1;
            return 0;
        }

        /// <summary>
        /// 根据图元顺序重新生成序列图的消息序列号
        /// </summary>
        public static List<Message> SortMessagesByLocation(this IDiagram diagram)
        {
            // Passing an empty exclusion array means every message in the diagram is renumbered.
            return SortMessagesByLocation(diagram, Array.Empty<Message>());
        }

        /// <summary>
        /// 根据图元顺序重新生成序列图的消息序列号
        /// </summary>
        public static List<Message> SortMessagesByLocation(this IDiagram diagram, params Message[] exceptMsg)
        {
            // Messages are read unsorted because they are re-sorted by position next. Excluded
            // messages keep their old SequenceNum. Example: start points (50,120), (10,80) and
            // (40,80) sort to (10,80), (40,80), (50,120) and get numbers 1, 2 and 3.
            var messages = diagram.GetMessages(false).Except(exceptMsg).ToList();
            if (messages.IsNotEmpty())
            {
                //根据图元的顺序重新生成一个序列图中消息的序列号
                SortByLocation(messages);
                //从统一重新生成消息的序列号
                for (var index = 0; index < messages.Count; ++index)
                    messages[index].SequenceNum = index + 1;
            }

            return messages;
        }

        /// <summary>
        /// 获取序列图中的所有消息，并按序列号排序
        /// </summary>
        public static List<Message> GetMessages(this IDiagram dgm, bool sort = true)
        {
            // With sort true, the list is ordered ascending by SequenceNum.
            var messages = dgm.GetAllElement<Message>();
            if (sort) messages.SortBySequenceNum();
            return messages;
        }

        /// <summary>
        /// 根据消息的图元顺序进行排序
        /// </summary>
        public static List<Message> SortByLocation(this List<Message> messages)
        {
            // Sorts the list in place and returns the same instance for chaining.
            if (messages.IsNotEmpty())
                messages.Sort(CompareLocation);
            return messages;
        }

        /// <summary>
        /// 根据消息的序列号进行排序
        /// </summary>
        public static List<Message> SortBySequenceNum(this List<Message> messages, bool ascending = true)
        {
            if (messages.IsNotEmpty())
            {
                if (ascending)
                    messages.Sort(CompareAscendingly);
                else
                    messages.Sort(CompareDescendingly);
            }

            return messages;
        }

        public static bool IsLongSourceActivation(this MessageSort messageSort)
        {
            return messageSort == MessageSort.SynchCall;
        }

        /// <summary>
        /// A bottom-aligned message wins outright, taking the first one found. Otherwise the
        /// deepest value any message asks for is used. With no messages the activation keeps its
        /// current Bottom.
        /// </summary>
        public static double GetOptimalBottom(this List<Message> lowermostMessages, Activation.Activation activation)
        {
            if (lowermostMessages.IsNotEmpty())
            {
                var message = lowermostMessages.FirstOrDefault(m => m.IsBottomAligned(activation));
                if (message != null)
                    return message.GetOptimalBottom(activation);
                return lowermostMessages.Max(m => m.GetOptimalBottom(activation));
            }

            return activation.Bottom;
        }

        /// <summary>
        /// For each message, the Y of the endpoint attached to shape is collected, checking End
        /// before Start. Sorting makes the last entry the maximum.
        /// </summary>
        public static List<Message> GetLowermost(this IEnumerable<Message> messages, IShape shape)
        {
            if (shape != null)
            {
                var ys = new List<double>();
                foreach (var msg in messages)
                {
                    if (msg.End.AttachElem == shape)
                        ys.Add(msg.End.GetCrossPoint().Y);
                    else if (msg.Start.AttachElem == shape) ys.Add(msg.Start.GetCrossPoint().Y);
                }

                if (ys.Count > 1) ys.Sort();
                if (ys.Count > 0)
                {
                    var maxY = ys[ys.Count - 1];
                    // The filter matches either endpoint against maxY by exact double equality, so
                    // every message with an endpoint at that height is returned.
                    return messages.Where(s => s.End.GetCrossPoint().Y == maxY || s.Start.GetCrossPoint().Y == maxY)
                        .ToList();
                }
            }

            // An empty list when shape is null or no message touches shape.
            return new List<Message>();
        }

        public static List<Message> GetUppermost(this IEnumerable<Message> messages, IShape shape)
        {
            // Mirrors GetLowermost, but checks Start before End and keeps the smallest Y.
            if (messages != null && shape != null)
            {
                var ys = new List<double>();
                foreach (var msg in messages)
                {
                    if (msg.Start.AttachElem == shape)
                        ys.Add(msg.Start.GetCrossPoint().Y);
                    else if (msg.End.AttachElem == shape) ys.Add(msg.End.GetCrossPoint().Y);
                }

                if (ys.Count > 1) ys.Sort();
                if (ys.Count > 0)
                {
                    var minY = ys[0];
                    return messages.Where(s => s.Start.GetCrossPoint().Y == minY || s.End.GetCrossPoint().Y == minY)
                        .ToList();
                }
            }

            return new List<Message>();
        }

        public static List<Message> GetMessages(this IShape shape, bool sort = true)
        {
            var messages = shape.GetLines<Message>();
            if (sort) messages.SortBySequenceNum();
            return messages;
        }

        /// <summary>
        /// Forwards to OnModifySeqElement only when at least one element is given.
        /// </summary>
        public static void NotifyModification(this IDiagram dgm, params IElement[] eles)
        {
            if (eles.IsNotEmpty()) dgm.OnModifySeqElement(eles);
        }

        public static void NotifyModification(this IDiagram dgm, Message msg)
        {
            var list = new List<IElement>();
            // Only activations at either end are reported. If neither end is an activation, the
            // array is empty and nothing is notified.
            if (msg.Start.AttachElem is Activation.Activation sourceBar) list.Add(sourceBar);
            if (msg.End.AttachElem is Activation.Activation targetBar) list.Add(targetBar);
            dgm.NotifyModification(list.ToArray());
        }

        /// <summary>
        /// 检测指定的消息是否为目标生命线上的最上面修改的消息。
        /// </summary>
        /// <param name="excludedActivations">
        /// 已经被修改的激活块，在计算“目标生命线上的最上面的消息”的过程中可以
        /// 被排除，使计算返回的消息可以是排除的激活块连接的消息。
        /// </param>
        /// <param name="excludedMessages">
        /// 已经被修改的消息对象，在计算“目标生命线上的最上面的消息”的过程中可以
        /// 被排除。
        /// </param>
        public static bool IsUppermostMessageOnTargetLifeline(this Message message,
            ICollection<Activation.Activation> excludedActivations = null, ICollection<Message> excludedMessages = null)
        {
            // The message is looked up again by ID in its diagram. If the result is not a Message,
            // the answer is false.
            if (message == null) return false;
            message = message.Diagram.GetElement(message.ID) as Message;
            if (message != null)
            {
                if (message.GetTargetElement() is Lifeline.Lifeline lifeline)
                {
                    var uppermostY = lifeline.GetUppermostMessageY(excludedActivations, excludedMessages);
                    // A result of 0 means no qualifying message was found, so this message counts
                    // as uppermost. Otherwise its end point must be at or above that Y.
                    return uppermostY == 0 || message.End.GetCrossPoint().Y <= uppermostY;
                }

                // A nested target activation falls through and returns false. Otherwise the target
                // activation must be among its lifeline's uppermost activations, and the message
                // must be among that activation's uppermost messages.
                if (message.GetTargetElement() is Activation.Activation activation && !activation.IsNested)
                {
                    //目标激活块必须在所在生命线上是最上面的激活块。
                    var uppermostActivations = activation.Lifeline.GetUppermostActivations(excludedActivations?.ToArray());
                    if (uppermostActivations.IsNotEmpty() && uppermostActivations.Contains(activation))
                    {
                        //目标激活块的消息必须是最上面的消息。
                        var uppermostMessages = activation.GetUppermostMessages(excludedMessages?.ToArray());
                        return uppermostMessages != null && uppermostMessages.Contains(message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 用于计算生命线上面最上面的消息对象的纵坐标。
        /// </summary>
        /// <param name="excludedActivations">
        /// 已经被修改的激活块，在计算“目标生命线上的最上面的消息”的过程中可以
        /// 被排除，使计算返回的消息可以是排除的激活块连接的消息。
        /// </param>
        /// <param name="excludedMessages">
        /// 已经被修改的消息对象，在计算“目标生命线上的最上面的消息”的过程中可以
        /// 被排除。
        /// </param>
        private static int GetUppermostMessageY(this Lifeline.Lifeline lifeline,
            ICollection<Activation.Activation> excludedActivations = null, ICollection<Message> excludedMessages = null)
        {
            // Each uppermost activation reports its topmost message Y. Non-positive results mean
            // none and are dropped. The largest remaining Y is returned. Example: activations
            // reporting 140, 0 and 160 give 160. If nothing remains, the result is 0.
            var activations = lifeline.GetUppermostActivations(excludedActivations?.ToArray());
            if (activations.IsNotEmpty())
            {
                var messageYs = activations.SelectAs(a => a.GetUppermostMessageY(excludedMessages)).Filter(y => y > 0);
                if (messageYs.IsNotEmpty()) return messageYs.Max(y => y);
            }

            return 0;
        }

        /// <summary>
        /// 从连接激活块的所有消息对象当中，计算所有消息止点当中纵向位置最上面的消息。如果不存在，返回0。
        /// </summary>
        /// <param name="excluded">
        /// 已经被修改的消息对象，在计算“目标生命线上的最上面的消息”的过程中可以被排除。
        /// </param>
        private static int GetUppermostMessageY(this Activation.Activation activation,
            ICollection<Message> excluded = null)
        {
            //排除正在被删除的消息对象。
            var toBeRemoved = activation.Messages.Filter(m => m.AboutToBeRemoved);
            // Messages flagged AboutToBeRemoved are added to the exclusions. Union removes
            // duplicates. Only the local reference is reassigned, so the caller's collection is
            // not modified.
            if (toBeRemoved.IsNotEmpty())
            {
                if (excluded != null && excluded.Count > 0)
                    excluded = excluded.Union(toBeRemoved).ToList();
                else excluded = toBeRemoved;
            }

            // The smallest upper-point Y is cast to int, which truncates it; for example, 120.7
            // becomes 120. The result is 0 when no message remains.
            var messages = activation.GetUppermostMessages(excluded?.ToArray());
            //返回纵向位置最上面的消息的纵坐标。
            if (messages.IsNotEmpty())
                return (int)messages.Min(m => m.GetUpperPoint(activation).Y);
            return 0;
        }
    }
}
