/*
 * Concrete Behavior subtype that adds no members of its own and uses only inherited state.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Activity : Behavior
    {
    }
}
