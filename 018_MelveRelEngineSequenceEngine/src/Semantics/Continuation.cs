/*
 * Interaction fragment carrying a single flag, setting, which is false unless assigned.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Continuation : InteractionFragment
    {
        public bool setting = false;
    }
}
