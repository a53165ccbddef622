/*
 * Represents the UML Classifier metaclass as a plain data holder: public fields start as empty
 * lists, false or null, and each add method appends to a list while each set method replaces the
 * whole value. No Classifier method validates input or works out derived properties, so lists such
 * as member, inheritedMember, general and feature contain only what callers put there.
 * ClassifierList wraps List<Classifier> with index-based accessors.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// Abstract and derived from Type. Its fields are public, so reading or assigning them directly
    /// has the same effect as the setters, which only assign.
    /// </summary>
    public abstract class Classifier : Type
    {
        /// <summary>
        /// In UML attribute and feature are derived, but nothing here fills them: addAttribute does
        /// not also add the Property to feature, so a caller who wants both must call both.
        /// </summary>
        [OutputRemark(false)]
        public List<Property> attribute = new List<Property>();
        public List<CollaborationUse> collaborationUse = new List<CollaborationUse>();
        [OutputRemark(false)]
        public List<Feature> feature = new List<Feature>();

        /// The general classifiers from which this classifier inherits.
        [OutputRemark(false)]
        public List<Classifier> general = new List<Classifier>();
        public List<Generalization> generalization = new List<Generalization>();

        /// A collection of NamedElements identifiable within the Namespace, either by being owned or by being introduced
        /// by importing or inheritance.
        [OutputRemark(false)]
        public List<NamedElement> inheritedMember = new List<NamedElement>();
        /// <summary>
        /// This flag, isFinalSpecialization and isLeaf all start false, so a new classifier counts
        /// as concrete and open to specialization until a setter changes it.
        /// </summary>
        public bool isAbstract = false;
        public bool isFinalSpecialization = false;
        public List<RedefinableTemplateSignature> ownedTemplateSignature = new List<RedefinableTemplateSignature>();

        /// Where appropriate, specifies the ownedUseCase ownedUseCases defined in the classifier.
        public List<UseCase> ownedUseCase = new List<UseCase>();

        /// Specifies the GeneralizationSet that a classifier that is the power type of the GeneralizationSet.
        public GeneralizationSet powertypeExtent = null;

        public List<Classifier> redefinedClassifier = new List<Classifier>();
        
        /// <summary>
        /// A single reference, separate from the collaborationUse list; setRepresentation does not
        /// add the CollaborationUse to that list.
        /// </summary>
        public CollaborationUse representation = null;
        public List<Substitution> substitution = new List<Substitution>();
        public ClassifierTemplateParameter templateParameter = null;
        public List<UseCase> useCase = new List<UseCase>();

        /// <summary>
        /// Namespace-style collections with the same add/set pairs that BehavioralFeature declares,
        /// repeated directly on Classifier.
        /// </summary>
        public List<ElementImport> elementImport = new List<ElementImport>();
        [OutputRemark(false)]
        public List<PackageableElement> importedMember = new List<PackageableElement>();
        [OutputRemark(false)]
        public List<NamedElement> member = new List<NamedElement>();
        [OutputRemark(false)]
        public List<NamedElement> ownedMember = new List<NamedElement>();
        public List<Constraint> ownedRule = new List<Constraint>();
        public List<PackageImport> packageImport = new List<PackageImport>();
        public List<TemplateBinding> templateBinding = new List<TemplateBinding>();

        public bool isLeaf = false;
        /// <summary>
        /// redefinedElement and redefinitionContext have add methods but no setters, so they keep
        /// the list created here unless the field is assigned directly.
        /// </summary>
        [OutputRemark(false)]
        public List<RedefinableElement> redefinedElement = new List<RedefinableElement>();
        [OutputRemark(false)]
        public List<Classifier> redefinitionContext = new List<Classifier>();

        /// <summary>
        /// Appends with no null or duplicate check; adding the same element twice leaves two
        /// entries.
        /// </summary>
        public void addElementImport(ElementImport element)
        {
            elementImport.Add(element);
        }


        /// <summary>
        /// Stores the caller's list reference instead of a copy, so later changes made through
        /// either reference show up in both. Passing null makes the next addElementImport throw
        /// NullReferenceException; the other setters behave the same way.
        /// </summary>
        public void setElementImport(List<ElementImport> elements)
        {
            elementImport = elements;
        }


        public void addImportedMember(PackageableElement importedMember)
        {
            this.importedMember.Add(importedMember);
        }


        public void setImportedMember(List<PackageableElement> packageables)
        {
            importedMember = packageables;
        }


        public void addMember(NamedElement member)
        {
            this.member.Add(member);
        }


        public void setMember(List<NamedElement> elements)
        {
            member = elements;
        }


        public void addOwnedMember(NamedElement ownedMember)
        {
            this.ownedMember.Add(ownedMember);
        }
        public void setOwnedMember(List<NamedElement> elements)
        {
            ownedMember = elements;
        }

        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }

        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }

        public void addPackageImport(PackageImport packageImport)
        {
            this.packageImport.Add(packageImport);
        }

        public void setPackageImport(List<PackageImport> imports)
        {
            packageImport = imports;
        }

        public void addTemplateBinding(TemplateBinding binding)
        {
            templateBinding.Add(binding);
        }

        public void setTemplateBinding(List<TemplateBinding> bindings)
        {
            templateBinding = bindings;
        }

        public void setIsLeaf(bool isLeaf)
        {
            this.isLeaf = isLeaf;
        }

        public void addRedefinedElement(RedefinableElement redefinedElement)
        {
            this.redefinedElement.Add(redefinedElement);
        }

        public void addRedefinitionContext(Classifier redefinitionContext)
        {
            this.redefinitionContext.Add(redefinitionContext);
        }



        public void addAttribute(Property attribute)
        {
            this.attribute.Add(attribute);
        }


        public void setAttribute(List<Property> properties)
        {
            attribute = properties;
        }


        public void addCollaborationUse(CollaborationUse collaboration)
        {
            collaborationUse.Add(collaboration);
        }


        public void setCollaborationUse(List<CollaborationUse> collaborations)
        {
            collaborationUse = collaborations;
        }


        public void addFeature(Feature feature)
        {
            this.feature.Add(feature);
        }


        public void setFeature(List<Feature> features)
        {
            feature = features;
        }


        /// <summary>
        /// Does not reject the classifier itself or a cycle of generals.
        /// </summary>
        public void addGeneral(Classifier classifier)
        {
            general.Add(classifier);
        }


        public void setGeneral(List<Classifier> classifiers)
        {
            general = classifiers;
        }


        public void addGeneralization(Generalization generalization)
        {
            this.generalization.Add(generalization);
        }


        public void setGeneralization(List<Generalization> generalizations)
        {
            generalization = generalizations;
        }


        public void addInheritedMember(NamedElement element)
        {
            inheritedMember.Add(element);
        }


        public void setInheritedMember(List<NamedElement> elements)
        {
            inheritedMember = elements;
        }


        public void setIsAbstract(bool isAbstract)
        {
            this.isAbstract = isAbstract;
        }


        public void setIsFinalSpecialization(bool isFinalSpecialization)
        {
            this.isFinalSpecialization = isFinalSpecialization;
        }


        public void addOwnedTemplateSignature(RedefinableTemplateSignature templateSignature)
        {
            ownedTemplateSignature.Add(templateSignature);
        }


        public void setOwnedTemplateSignature(List<RedefinableTemplateSignature> templateSignatures)
        {
            ownedTemplateSignature = templateSignatures;
        }


        public void addOwnedUseCase(UseCase useCase)
        {
            ownedUseCase.Add(useCase);
        }


        public void setOwnedUseCase(List<UseCase> useCases)
        {
            ownedUseCase = useCases;
        }


        public void addRedefinedClassifier(Classifier classifier)
        {
            redefinedClassifier.Add(classifier);
        }


        public void setRedefinedClassifier(List<Classifier> classifiers)
        {
            redefinedClassifier = classifiers;
        }


        /// <summary>
        /// One-way link: the GeneralizationSet's powertype field is not set to this classifier.
        /// </summary>
        public void setPowertypeExtent(GeneralizationSet generalizationSet)
        {
            powertypeExtent = generalizationSet;
        }


        public void setRepresentation(CollaborationUse collaborationUse)
        {
            representation = collaborationUse;
        }


        public void addSubstitution(Substitution stitution)
        {
            substitution.Add(stitution);
        }


        public void setSubstitution(List<Substitution> substitutions)
        {
            substitution = substitutions;
        }


        /// <summary>
        /// One-way link: the parameter's parameteredElement is not pointed back at this classifier.
        /// </summary>
        public void setTemplateParameter(ClassifierTemplateParameter classifierTemplate)
        {
            templateParameter = classifierTemplate;
        }


        public void addUseCase(UseCase useCase)
        {
            this.useCase.Add(useCase);
        }


        public void setUseCase(List<UseCase> useCases)
        {
            useCase = useCases;
        }

    }

    /// <summary>
    /// Thin wrapper over List&lt;Classifier&gt;; getValue, setValue and removeValue throw
    /// ArgumentOutOfRangeException when i is outside 0 to Count-1.
    /// </summary>
    public class ClassifierList : List<Classifier>
    {
        public ClassifierList() : base()
        {
        }

        public Classifier getValue(int i)
        {
            return this[i];
        }

        public void addValue(Classifier v)
        {
            this.Add(v);
        }

        /// <summary>
        /// Inserts before position i and shifts later items up, and i may equal Count to append.
        /// With [A,B], addValue(1,C) gives [A,C,B], while addValue(3,C) throws.
        /// </summary>
        public void addValue(int i, Classifier v)
        {
            this.Insert(i, v);
        }

        /// <summary>
        /// Overwrites an existing slot, so i must be below Count, unlike the insert overload above.
        /// </summary>
        public void setValue(int i, Classifier v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            this.RemoveAt(i);
        }
    }
}
