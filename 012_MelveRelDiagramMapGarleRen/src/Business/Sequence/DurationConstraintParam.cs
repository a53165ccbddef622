/*
 * Builds a duration constraint spanning two existing messages. Each end attaches to either the
 * start or the end of its message, chosen by the two flags. The result is null when either ID is
 * empty or does not resolve to a Message.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class DurationConstraintParam : BaseLineParam<DurationConstraint>
    {
        public string FirstMessageId { get; set; }

        public virtual bool AttacheToFirstMessageSource { get; set; }

        public string SecondMessageId { get; set; }

        public virtual bool AttacheToSecondMessageIdSource { get; set; }

        public override DurationConstraint CreateElement(IDiagram dgm)
        {
            if (string.IsNullOrEmpty(FirstMessageId) || string.IsNullOrEmpty(SecondMessageId))
            {
                return null;
            }
            Message first = dgm.GetElement(FirstMessageId) as Message;
            if (first == null)
            {
                return null;
            }
            Message second = dgm.GetElement(SecondMessageId) as Message;
            if (second == null)
            {
                return null;
            }
            // A flag of true anchors at the message's Start, false at its End. The point comes
            // from GetCrossPoint on that endpoint.
            Point start = (AttacheToFirstMessageSource ? first.Start : first.End).GetCrossPoint(false, false);
            Point end = (AttacheToSecondMessageIdSource ? second.Start : second.End).GetCrossPoint(false, false);
            this.Points = [start, end];
            // Source and target IDs are overwritten with the two message IDs before base creation,
            // replacing any earlier values.
            this.SrcID = FirstMessageId;
            this.TrgID = SecondMessageId;
            return base.CreateElement(dgm);
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            base.AddElementProperty(dics);
            // Both flags are stored with the element. Dictionary.Add throws if the base has
            // already added either key.
            dics.Add("SrcIsSrc", this.AttacheToFirstMessageSource);
            dics.Add("TrgIsSrc", this.AttacheToSecondMessageIdSource);
        }
    }
}
