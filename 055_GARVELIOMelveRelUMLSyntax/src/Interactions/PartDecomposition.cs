/*
 * An InteractionUse subtype with no members of its own, held by a Lifeline's decomposedAs field.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class PartDecomposition : InteractionUse
    {
    }

}
