/*
 * Message occurrence subtype with no members beyond those it inherits.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class DestructionOccurrenceSpecification : MessageOccurrenceSpecification
    {
    }
}
