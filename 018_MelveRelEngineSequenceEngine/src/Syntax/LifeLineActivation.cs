/*
 * Wraps a Lifeline as an activation with the usual key properties; Execute returns without doing
 * anything and sends no events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class LifeLineActivation : IActivation
    {
        public LifeLineActivation(Lifeline life)
        {
            lifeline = life;
        }

        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private Lifeline lifeline;
        public void Execute()
        {
        }
    }
}
