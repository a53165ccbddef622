using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class DeploymentSpecification : Artifact
    {

        /**
         * References the Deployment to which this DeploymentSpecification applies.
         */
       
        public Deployment deployment = null;
        /**
         * Setter for {@link #getDeployment deployment}
         * @generated
         */
        public void setDeployment(Deployment dep)
        {
            deployment = dep;
        }

        /**
         * References the location of the deployed file in the target environment.
         */
      
        public List<string> deploymentLocation = new List<string>();
        /**
         * Setter for {@link #getDeploymentLocation deploymentLocation}
         * @generated
         */
        public void addDeploymentLocation(String location)
        {
            deploymentLocation.Add(location);
        }
       
        public void setDeploymentLocation(List<String> lst)
        {
            deploymentLocation = lst;
        }

        /**
         * The string value of an attribute of the execution environment used when the execution specifications are started.
         */
      
        public List<String> executionLocation = new List<String>();
        /**
         * Setter for {@link #getExecutionLocation executionLocation}
         * @generated
         */
        public void addExecutionLocation(String location)
        {
            executionLocation.Add(location);
        }
       
        public void setExecutionLocation(List<String> lst)
        {
            executionLocation = lst;
        }
    }

}
