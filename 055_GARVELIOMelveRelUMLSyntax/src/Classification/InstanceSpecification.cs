using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// An instance specification is a model element that represents an instance in a modeled system.
    /// </summary>
    public class InstanceSpecification : PackageableElement
    {
        /// Specifies the classifier (or classifiers) of the represented instance. If multiple classifiers are listed,
        /// the instance is classified by all of them.
        public List<Classifier> classifier = new List<Classifier>();

        /// Specifies the structural features (i.e., attributes) of the represented instance in terms of instance specifications
        /// that act as value specifications. A slot specifies the value or values for a particular structural feature.
        public List<Slot> slot = new List<Slot>();

        /// Specifies a value in a textual form, or by reference to another element, or by some computation, or by simply stating a
        /// literal value.
        public ValueSpecification specification = null;

        /// The NamedElement instantiated by this InstanceSpecification. For example, an InstanceSpecification “in” a
        /// Deployment instantiates a DeployedArtifact to indicate that that DeployedArtifact is deployed on some node.
        public List<PackageableElement> deployedElement = new List<PackageableElement>();

        /// The Deployments for which this InstanceSpecification provides location.
        public List<Deployment> deployment =new List<Deployment>();

        /// <summary>
        /// An empty classifier list means no classifier is recorded. A Classifier added twice
        /// appears twice.
        /// </summary>
        public void addClassifier(Classifier classifier)
        {
            this.classifier.Add(classifier);
        }


        /// <summary>
        /// Slots are only appended. Nothing here checks that a Slot's feature belongs to one of the
        /// classifiers.
        /// </summary>
        public void addSlot(Slot slot)
        {
            this.slot.Add(slot);
        }


        /// <summary>
        /// The given list becomes the field itself, so later changes the caller makes show here.
        /// Passing null makes later addClassifier calls throw.
        /// </summary>
        public void setClassifier(List<Classifier> classifiers)
        {
            classifier = classifiers;
        }


        public void setSlot(List<Slot> slots)
        {
            slot = slots;
        }


        /// <summary>
        /// Optional: null means no value specification.
        /// </summary>
        public void setSpecification(ValueSpecification valueSpecification)
        {
            specification = valueSpecification;
        }


        /// <summary>
        /// deployedElement and deployment are independent lists. Adding to one touches neither the
        /// other nor the Deployment's own links.
        /// </summary>
        public void addDeployedElement(PackageableElement element)
        {
            deployedElement.Add(element);
        }


        public void setDeployedElement(List<PackageableElement> elements)
        {
            deployedElement = elements;
        }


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
