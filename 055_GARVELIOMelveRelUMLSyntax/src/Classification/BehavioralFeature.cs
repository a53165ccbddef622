using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// Abstract base for features with behavior. Every list field starts empty, so add methods work
    /// without setup. Set methods store the caller's list itself, not a copy, so later changes
    /// through either reference are shared. Passing null to a set method makes the next add on that
    /// field throw NullReferenceException.
    /// </summary>
    public abstract class BehavioralFeature : Feature
    {
        public bool isAbstract = false;
        public List<Behavior> method = new List<Behavior>();

        /// <summary>
        /// Until setConcurrency is called this holds default(CallConcurrencyKind), the enum member
        /// whose value is 0.
        /// </summary>
        public CallConcurrencyKind concurrency;

        /// The parameters owned by the BehavioralFeature.
        public List<Parameter> ownedParameter = new List<Parameter>();

        /// The ParameterSets owned by this BehavioralFeature.
        public List<ParameterSet> ownedParameterSet = new List<ParameterSet>();

        /// An optional Type representing exceptions that may be raised during an invocation of the BehavioralFeature.
        public Type raisedException = null;

        public List<ElementImport> elementImport = new List<ElementImport>();

        /// References the PackageableElements that are members of this Namespace as a result of either PackageImports or ElementImports.
        [OutputRemark(false)]
        public List<PackageableElement> importedMember = new List<PackageableElement>();

        /// A collection of NamedElements identifiable within the Namespace, either by being owned or by being introduced by importing or inheritance.
        [OutputRemark(false)]
        public List<NamedElement> member = new List<NamedElement>();

        /// A collection of NamedElements owned by the Namespace.
        [OutputRemark(false)]
        public List<NamedElement> ownedMember = new List<NamedElement>();

        /// Specifies a set of Constraints owned by this Namespace.
        public List<Constraint> ownedRule = new List<Constraint>();

        /// References the PackageImports owned by the Namespace.
        public List<PackageImport> packageImport = new List<PackageImport>();
        public void setConcurrency(CallConcurrencyKind kind)
        {
            concurrency = kind;
        }

        public void setIsAbstract(bool isAbstract)
        {
            this.isAbstract = isAbstract;
        }

        /// <summary>
        /// List.Add does no checking, so null and duplicate behaviors are both kept. The method is
        /// virtual, so a subclass may change how methods are attached.
        /// </summary>
        public virtual void addMethod(Behavior behavior)
        {
            method.Add(behavior);
        }

        /// <summary>
        /// The given list becomes the field. After setMethod(null), addMethod throws.
        /// </summary>
        public virtual void setMethod(List<Behavior> behaviors)
        {
            method = behaviors;
        }

        public virtual void addOwnedParameter(Parameter ownedParameter)
        {
            this.ownedParameter.Add(ownedParameter);
        }

        public virtual void setOwnedParameter(List<Parameter> parameters)
        {
            ownedParameter = parameters;
        }

        
        public void addOwnedParameterSet(ParameterSet parameterSet)
        {
            ownedParameterSet.Add(parameterSet);
        }
        
        public void setOwnedParameterSet(List<ParameterSet> parameterSets)
        {
            ownedParameterSet = parameterSets;
        }

        
        /// <summary>
        /// raisedException is a single Type, unlike the list that Operation keeps. Setting it
        /// replaces any earlier value, and null clears it.
        /// </summary>
        public void setRaisedException(Type type)
        {
            raisedException = type;
        }

        public void addElementImport(ElementImport element)
        {
            elementImport.Add(element);
        }

        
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

        
        /// <summary>
        /// member, importedMember and ownedMember are stored independently. Adding an owned or
        /// imported member does not add it to member, so callers must keep these collections
        /// consistent themselves.
        /// </summary>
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
    }

}
