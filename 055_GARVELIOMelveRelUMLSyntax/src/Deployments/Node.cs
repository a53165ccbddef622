/*
 * Class_ subclass for deployment nodes that can nest other nodes and hold deployed elements and
 * deployments. It does not derive from DeploymentTarget, so it repeats that class's
 * deployedElement and deployment lists and methods with the same behavior. Nested nodes are
 * appended as given, so duplicates are kept.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class Node : StructuredClassifiers.Class_
    {
        public List<Node> nestedNode = new List<Node>();

        public void addNestedNode(Node node)
        {
            nestedNode.Add(node);
        }

        public void setNestedNode(List<Node> nodes)
        {
            nestedNode = nodes;
        }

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
