/*
 * Wraps a DurationInterval as an activation with the usual key properties; Execute returns without
 * doing anything, so running it sends no events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    internal class DurationIntervalActivation : IActivation
    {
        public DurationIntervalActivation(DurationInterval duration)
        {
            durationInterval = duration;
        }
        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private DurationInterval durationInterval;
        public void Execute()
        {
        }
    }
}
