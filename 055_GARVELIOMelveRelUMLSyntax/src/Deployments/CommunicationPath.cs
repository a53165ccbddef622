/*
 * An Association subtype that adds no fields or methods of its own.
 */
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class CommunicationPath : Association
    {
    }

}
