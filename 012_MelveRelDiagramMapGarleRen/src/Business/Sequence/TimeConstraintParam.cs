/*
 * Creates a time constraint shape tied to an existing message. CreateElement looks up MessageId
 * and sets the center to the crossing point of the message's start or end, as AttacheToSourceEnd
 * selects. It builds the shape through the base path, then has the constraint take its location
 * and border points from that message. The message ID and end choice also go into the initial
 * properties.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    /// <summary>
    /// 参数类
    /// </summary>
    public class TimeConstraintParam : BaseShapeParam<TimeConstraint>
    {
        /// <summary>
        /// 前消息ID
        /// </summary>
        public virtual string MessageId { get; set; }

        /// <summary>
        /// 标注约束依附起点       /通用(务勿删除)
        /// </summary>
        public virtual bool AttacheToSourceEnd { get; set; } = true;

        /// <summary>
        /// 创建元素
        /// </summary>
        public override TimeConstraint CreateElement(IDiagram dgm)
        {
            Message message;

            // A missing ID, or one that names no Message, returns null before anything is created;
            // the assignment inside the condition keeps the message that was found.
            if (string.IsNullOrEmpty(MessageId) || (message = dgm.GetElement(MessageId) as Message) == null)
            {
                return null;
            }

            Center = AttacheToSourceEnd ? message.Start.GetCrossPoint(false, false) : message.End.GetCrossPoint(false, false);

            var tc = base.CreateElement(dgm);
            if (tc is not null)
            {
                tc.SetLocMsgEndPonit(message);
                tc.SetBorderPoints(message);
            }

            return tc;
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            base.AddElementProperty(dics);

            if (!string.IsNullOrEmpty(MessageId))
            {
                dics.Add("MsgID", MessageId);
            }
            // LocMsgStart is always added, while MsgID is added only when an ID is set.
            dics.Add("LocMsgStart", AttacheToSourceEnd);
        }
    }
}
