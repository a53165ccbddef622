/*
 * Adds a DataType string and an untyped Tag to DeploymentTarget.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using DeploymentTarget = Deployments.DeploymentTarget;
public class TEMPDeploymentTarget : DeploymentTarget
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
