/*
 * Abstract NamedElement base for Artifact, the type held by Deployment's deployedArtifact field.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public abstract class DeployedArtifact : NamedElement
    {
    }

}
