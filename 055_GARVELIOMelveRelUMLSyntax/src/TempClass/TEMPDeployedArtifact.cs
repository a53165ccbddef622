/*
 * Adds a DataType string and an untyped Tag to DeployedArtifact.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using DeployedArtifact= Deployments.DeployedArtifact;
public class TEMPDeployedArtifact : DeployedArtifact
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
