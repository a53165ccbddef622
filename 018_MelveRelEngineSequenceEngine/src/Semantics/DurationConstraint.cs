/*
 * Duration constraint whose bounds are a DurationInterval of text values, plus a helper that finds
 * the earliest message among the constrained elements. SequenceExecuteEngine compares that
 * message's id with each message's id to decide where the constraint's activation runs.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class DurationConstraint : IntervalConstraint
    {
        public bool firstEvent = false;
        /// <summary>
        /// Hides the specification fields of IntervalConstraint and Constraint; setSpecification
        /// here fills only this one.
        /// </summary>
        public DurationInterval specification = null;

        public void setFirstEvent(bool isEvent)
        {
            firstEvent = isEvent;
        }
        public void setSpecification(DurationInterval duration)
        {
            specification = duration;
        }

        /// <summary>
        /// Scans constrainedElement for Message items and keeps the one with the lowest SortIndex,
        /// skipping non-messages; ties keep the first one seen, and the result is null when no
        /// message has a SortIndex below 1000. Example: messages with SortIndex 7 and 3 yield the
        /// one with 3.
        /// </summary>
        public Message GetStartMessage()
        {
            Message minMessage = null;
            int min = 1000;
            foreach (Element element in this.constrainedElement)
            {
                if (element is Message message)
                {
                    if (message.SortIndex < min)
                    {
                        min = message.SortIndex;
                        minMessage = message;
                    }
                }
            }
            return minMessage;
        }
    }
}
