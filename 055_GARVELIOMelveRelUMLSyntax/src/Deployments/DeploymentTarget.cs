/*
 * Named element listing deployed elements and deployments, each list with an appender and a
 * whole-list setter. Adding a deployment does not add anything to deployedElement; the two lists
 * are filled separately.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class DeploymentTarget : NamedElement
    {
        public List<PackageableElement> deployedElement = new List<PackageableElement>();

        public void addDeployedElement(PackageableElement element)
        {
            deployedElement.Add(element);
        }

        public void setDeployedElement(List<PackageableElement> elements)
        {
            deployedElement = elements;
        }

        public List<Deployment> deployment = new List<Deployment>();

        public void addDeployment(Deployment dep)
        {
            deployment.Add(dep);
        }

        public void setDeployment(List<Deployment> deployments)
        {
            deployment = deployments;
        }
    }
}
