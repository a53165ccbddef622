using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;

namespace GARVELIO.MelveRel.UMLSyntax.Deployments
{
    public class Artifact : DeployedArtifact
    {

        /**
         * The name of a file that holds the manifested elements.
         */
       
        public string fileName = String.Empty; //Holds the manifested elements
       
        public void setFileName(string name)
        {
            fileName = name;
        }

        /**
         * References a Manifestation relationship between this Artifact and a PackageableElement.
         */
      
        public List<Manifestation> manifestation = new List<Manifestation>();
        /**
         * Setter for {@link #getManifestation manifestation}
         * @generated
         */
        public void addManifestation(Manifestation manife)
        {
            manifestation.Add(manife);
        }
       
        public void setManifestation(List<Manifestation> manifestations)
        {
            manifestation = manifestations;
        }

        /**
         * References the nested artifacts of an Artifact.
         */
      
        public List<Artifact> nestedArtifact = new List<Artifact>();
        /**
         * Setter for {@link #getNestedArtifact nestedArtifact}
         * @generated
         */
        public void addNestedArtifact(Artifact artifact)
        {
            nestedArtifact.Add(artifact);
        }
       
        public void setNestedArtifact(List<Artifact> artifacts)
        {
            nestedArtifact = artifacts;
        }

        /**
         * References the ownedAttributes of the Artifact than an be used to assign values to attributes of a DeploymentSpecification.
         */
      
        public List<Property> ownedAttribute = new List<Property>();
        /**
         * Setter for {@link #getOwnedAttribute ownedAttribute}
         * @generated
         */
        public void addOwnedAttribute(Property property)
        {
            ownedAttribute.Add(property);
        }
       
        public void setOwnedAttribute(List<Property> properties)
        {
            ownedAttribute = properties;
        }

        /**
         * References the Operations owned by the Artifact.
         */
       
        public List<Operation> ownedOperation = new List<Operation>();
        /**
         * Setter for {@link #getOwnedOperation ownedOperation}
         * @generated
         */
        public void addOwnedOperation(Operation operation)
        {
            ownedOperation.Add(operation);
        }
       
        public void setOwnedOperation(List<Operation> operations)
        {
            ownedOperation = operations;
        }

        /**
          * Specifies each attribute of the Artifact.  (Subsets)
          */
       
        [OutputRemark(false)]
        public List<Property> attribute = new List<Property>();
        /**
         * Setter for {@link #getAttribute attribute}
         * @generated
         */
        public void addAttribute(Property attribute)
        {
            this.attribute.Add(attribute);
        }
       
        public void setAttribute(List<Property> properties)
        {
            attribute = properties;
        }

        /**
          * References the CollaborationUses owned by the Classifier.
          */
       
        public List<CollaborationUse> collaborationUse = new List<CollaborationUse>();
        /**
         * Setter for {@link #getCollaborationUse collaborationUse}
         * @generated
         */
        public void addCollaborationUse(CollaborationUse collaboration)
        {
            collaborationUse.Add(collaboration);
        }
        public void setCollaborationUse(List<CollaborationUse> collaborations)
        {
            collaborationUse = collaborations;
        }

        /**
         * Designates the features of the Artifact.  (Subsets)
         */
       
        [OutputRemark(false)]
        public List<Feature> feature = new List<Feature>();
        /**
         * Setter for {@link #getFeature feature}
         * @generated
         */
        public void addFeature(Feature feature)
        {
            this.feature.Add(feature);
        }
        public void setFeature(List<Feature> features)
        {
            feature = features;
        }

        /**
         * References the general Classifiers that are directly (not indirectly) related to the Artifact.  (Subsets)
         */
       
        [OutputRemark(false)]
        public List<Classifier> general = new List<Classifier>();
        /**
         * Setter for {@link #getGeneral general}
         * @generated
         */
        public void addGeneral(Classifier classifier)
        {
            general.Add(classifier);
        }
       
        public void setGeneral(List<Classifier> classifiers)
        {
            general = classifiers;
        }

        /**
         * The Generalization relationships for this Classifier. These Generalizations navigate to more general Classifiers in the generalization hierarchy
         */
       
        public List<Generalization> generalization = new List<Generalization>();
        /**
         * Setter for {@link #getGeneralization generalization}
         * @generated
         */
        public void addGeneralization(Generalization generalization)
        {
            this.generalization.Add(generalization);
        }
       
        public void setGeneralization(List<Generalization> generalizations)
        {
            this.generalization = generalizations;
        }

        /**
         * References the NamedElements that a Classifier inherits from its general Classifiers.
         */
        [OutputRemark(false)]
        public List<NamedElement> inheritedMember = new List<NamedElement>();
        /**
         * Setter for {@link #getInheritedMember inheritedMember}
         * @generated
         */
        public void addInheritedMember(NamedElement element)
        {
            inheritedMember.Add(element);
        }
       
        public void setInheritedMember(List<NamedElement> elements)
        {
            inheritedMember = elements;
        }

        /**
         * If true, the Classifier does not provide a complete declaration and can typically not be instantiated.
         */
       
        public Boolean isAbstract = false;
       
        public void setIsAbstract(Boolean isAbstract)
        {
            this.isAbstract = isAbstract;
        }

        /**
         * If true, the Classifier cannot be specialized by generalization. Applies to all Features to prevent them from being redefined.
         */
       
        public Boolean isFinalSpecialization = false;
       
        public void setIsFinalSpecialization(Boolean isFinalSpecialization)
        {
            this.isFinalSpecialization = isFinalSpecialization;
        }

        /**
         * References the Classifier Templates and Template signatures owned by the Classifier.
         */
       
        public List<RedefinableTemplateSignature> ownedTemplateSignature = new List<RedefinableTemplateSignature>();
        /**
         * Setter for {@link #getOwnedTemplateSignature ownedTemplateSignature}
         * @generated
         */
        public void addOwnedTemplateSignature(RedefinableTemplateSignature templateSignature)
        {
            ownedTemplateSignature.Add(templateSignature);
        }
        public void setOwnedTemplateSignature(List<RedefinableTemplateSignature> templateSignatures)
        {
            ownedTemplateSignature = templateSignatures;
        }

        /**
         * References the UseCases owned by the Classifier.
         */
       
        public List<UseCase> ownedUseCase = new List<UseCase>();
        /**
         * Setter for {@link #getOwnedUseCase ownedUseCase}
         * @generated
         */
        public void addOwnedUseCase(UseCase useCase)
        {
            ownedUseCase.Add(useCase);
        }
       
        public void setOwnedUseCase(List<UseCase> useCases)
        {
            ownedUseCase = useCases;
        }

        /**
         * References the Classifier that are redefined by this Artifact.
         */
       
        public List<Classifier> redefinedClassifier = new List<Classifier>();
        /**
         * Setter for {@link #getRedefinedClassifier redefinedClassifier}
         * @generated
         */
        public void addRedefinedClassifier(Classifier classifier)
        {
            redefinedClassifier.Add(classifier);
        }
        
        public void setRedefinedClassifier(List<Classifier> classifiers)
        {
            redefinedClassifier = classifiers;
        }

        /**
         * References the GeneralizationSet of which this Classifier is a power type.
         */
       
        public GeneralizationSet powertypeExtent = null;
        /**
         * Setter for {@link #getPowertypeExtent powertypeExtent}
         * @generated
         */
        public void setPowertypeExtent(GeneralizationSet generalizationSet)
        {
            powertypeExtent = generalizationSet;
        }

        /**
         * References the CollaborationUse typing the Artifact.
         */
      
        public CollaborationUse representation = null;
        /**
         * Setter for {@link #getRepresentation representation}
         * @generated
         */
        public void setRepresentation(CollaborationUse collaborationUse)
        {
            representation = collaborationUse;
        }

        /**
         * The Substitutions owned by this Classifier.
         */
       
        public List<Substitution> substitution = new List<Substitution>();
        /**
         * Setter for {@link #getSubstitution substitution}
         * @generated
         */
        public void addSubstitution(Substitution stitution)
        {
            substitution.Add(stitution);
        }
        
        public void setSubstitution(List<Substitution> substitutions)
        {
            this.substitution = substitutions;
        }

        /**
         * References the ClassifierTemplateTemplateParameter that exposed this Classifier as a formal TemplateParameter.
         */
      
        public ClassifierTemplateParameter templateParameter = null;
        /**
         * Setter for {@link #getTemplateParameter templateParameter}
         * @generated
         */
        public void setTemplateParameter(ClassifierTemplateParameter classifierTemplate)
        {
            templateParameter = classifierTemplate;
        }

        /**
         * Specifies the set of UseCases for which the Classifier is the subject.  (Subsets)
         */
       
        [OutputRemark(false)]
        public List<UseCase> useCase = new List<UseCase>();
        /**
         * Setter for {@link #getUseCase useCase}
         * @generated
         */
        public void addUseCase(UseCase useCase)
        {
            this.useCase.Add(useCase);
        }
        
        public void setUseCase(List<UseCase> useCases)
        {
            useCase = useCases;
        }

        /**
         * References the Constraints owned by this Artifact.
         */
       
        public List<Constraint> ownedRule = new List<Constraint>();

        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }

        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }

        /**
         * The optional TemplateBinding from this classifier to another templated classifier.
         */
        
        public List<TemplateBinding> templateBinding = new List<TemplateBinding>();

        public void addTemplateBinding(TemplateBinding binding)
        {
            templateBinding.Add(binding);
        }

        public void setTemplateBinding(List<TemplateBinding> bindings)
        {
            templateBinding = bindings;
        }
    }

}
