/*
 * Wraps a CombinedFragment as an activation with the same key properties as the others; Execute
 * returns without doing anything, so running it sends no events.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Syntax
{
    public class CombinedFragmentActivation : IActivation
    {
        public CombinedFragmentActivation(CombinedFragment fragment)
        {
            combinedFragment = fragment;
        }
        public string InstanceKey { get; set; }
        public string ContextKey { get; set; }
        public string Key { get; set; }
        private CombinedFragment combinedFragment;
        public void Execute()
        {
        }
    }
}
