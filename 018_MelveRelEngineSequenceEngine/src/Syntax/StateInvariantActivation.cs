/*
 * Wraps a StateInvariant as an activation with the usual key properties; Execute returns without
 * doing anything, so running it sends no events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class StateInvariantActivation : IActivation
    {
        public StateInvariantActivation(StateInvariant state)
        {
            stateInvariant = state;
        }
        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private StateInvariant stateInvariant;
        public void Execute()
        {
        }
    }
}
