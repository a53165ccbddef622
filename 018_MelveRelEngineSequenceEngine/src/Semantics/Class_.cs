/*
 * NamedElement subtype with no members of its own; Behavior and its subtypes derive from it.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class Class_ : NamedElement
    {
    }
}
