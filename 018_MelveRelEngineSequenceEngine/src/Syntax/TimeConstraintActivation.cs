/*
 * Wraps a TimeConstraint as an activation with the usual key properties; Execute returns without
 * doing anything, so running it sends no events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class TimeConstraintActivation : IActivation
    {
        public TimeConstraintActivation(TimeConstraint time)
        {
            timeConstraint = time;
        }
        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private TimeConstraint timeConstraint;
        public void Execute()
        {
        }
    }
}
