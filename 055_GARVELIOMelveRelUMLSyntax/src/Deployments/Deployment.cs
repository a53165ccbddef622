using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class Deployment : Dependency
    {

        /**
         * References the set of DeploymentSpecifications for the Deployment.
         */
       
        public List<DeploymentSpecification> configuration = new List<DeploymentSpecification>();
        /**
         * Setter for {@link #getConfiguration configuration}
         * @generated
         */
        public void addConfiguration(DeploymentSpecification specification)
        {
            configuration.Add(specification);
        }
        
        public void setConfiguration(List<DeploymentSpecification> specifications)
        {
            configuration = specifications;
        }

        /**
         * References the model of a deployed artifact.
         */
       
        public DeployedArtifact deployedArtifact = null;
        /**
         * Setter for {@link #getDeployedArtifact deployedArtifact}
         * @generated
         */
        public void setDeployedArtifact(DeployedArtifact artifact)
        {
            deployedArtifact = artifact;
        }

        /**
         * References the DeploymentTargetin which the DeployedArtifacts are deployed.
         */
       
        public DeploymentTarget location = null;
        /**
         * Setter for {@link #getLocation location}
         * @generated
         */
        public void setLocation(DeploymentTarget target)
        {
            location = target;
        }
    }

}
