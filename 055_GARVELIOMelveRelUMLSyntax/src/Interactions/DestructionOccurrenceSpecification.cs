/*
 * A destruction occurrence specification that adds nothing to its message occurrence base.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class DestructionOccurrenceSpecification : MessageOccurrenceSpecification
    { }
}
