/*
 * Abstract layer between Class_ and concrete behaviours such as Activity and Interaction, adding
 * no members.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class Behavior : Class_
    {
    }
}
