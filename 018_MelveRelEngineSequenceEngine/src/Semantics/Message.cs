/*
 * Named element describing one message: its argument values, kind and sort, owning interaction,
 * and the send and receive ends it joins. Each setter just stores its argument, so
 * MessageEnd.setMessage must be called separately for an end to point back here.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Message:NamedElement
    {
        public List<ValueSpecification> argument = new List<ValueSpecification>();
        public Interaction interaction = null;
        /// <summary>
        /// Left unset this is complete, and messageSort is synchCall, the zero members.
        /// </summary>
        public MessageKind messageKind;
        public MessageEnd receiveEvent = null;
        public MessageEnd sendEvent = null;
        /// <summary>
        /// Typed Element while setSignature takes NamedElement, which converts implicitly because
        /// NamedElement derives from Element.
        /// </summary>
        public Element signature = null;
        public MessageSort messageSort;
        public int SortIndex=0;
        public void addArgument(ValueSpecification specification)
        {
            argument.Add(specification);
        }
        public void setArgument(List<ValueSpecification> valueSpecifications)
        {
            argument = valueSpecifications;
        }
        public void setInteraction(Interaction interac)
        {
            interaction = interac;
        }
        public void setMessageKind(MessageKind kind)
        {
            messageKind = kind;
        }
        public void setMessageSort(MessageSort sort)
        {
            messageSort = sort;
        }
        public void setReceiveEvent(MessageEnd messageEnd)
        {
            receiveEvent = messageEnd;
        }
        public void setSendEvent(MessageEnd messageEnd)
        {
            sendEvent = messageEnd;
        }
        public void setSignature(NamedElement element)
        {
            signature = element;
        }
    }
}
