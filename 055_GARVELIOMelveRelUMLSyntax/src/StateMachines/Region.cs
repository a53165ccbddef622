/*
 * Models a region as a redefinable element that owns vertices and transitions. It also carries
 * namespace-style lists of imports, members and rules, and references the state or state machine
 * that contains it. Each list starts empty and pairs an add method that appends with a set method
 * that replaces the whole list by reference. Setters write only this side of a link: setState does
 * not add the region to that state's region list, so the caller must update both ends.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class Region : RedefinableElement
    {
        public List<ElementImport> elementImport = new List<ElementImport>();
        /// <summary>
        /// importedMember, member and ownedMember are marked OutputRemark(false). They fill only
        /// through their own add or set calls, and none is computed here from elementImport,
        /// packageImport or subvertex.
        /// </summary>
        [OutputRemark(false)]
        public List<PackageableElement> importedMember = new List<PackageableElement>();
        [OutputRemark(false)]
        public List<NamedElement> member = new List<NamedElement>();
        [OutputRemark(false)]
        public List<NamedElement> ownedMember = new List<NamedElement>();
        public List<Constraint> ownedRule = new List<Constraint>();
        public List<PackageImport> packageImport = new List<PackageImport>();

        /// <summary>
        /// extendedRegion, redefinitionContext, state and stateMachine start null and stay null
        /// until their setters run.
        /// </summary>
        public Region extendedRegion = null;
        public Classification.Classifier redefinitionContext = null;
        public State state = null;
        public StateMachine stateMachine = null;
        public List<Vertex> subvertex = new List<Vertex>();
        public List<Transition> transition = new List<Transition>();

        public void addElementImport(ElementImport element)
        {
            elementImport.Add(element);
        }
        /// <summary>
        /// Like every set method here, this stores the caller's instance, so later adds through
        /// this region also appear in the caller's list. A null argument makes the next add throw
        /// NullReferenceException.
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

        public void setExtendedRegion(Region region)
        {
            extendedRegion = region;
        }
        public void setRedefinitionContext(Classification.Classifier classifier)
        {
            redefinitionContext = classifier;
        }
        public void setState(State state)
        {
            this.state = state;
        }
        public void setStateMachine(StateMachine machine)
        {
            stateMachine = machine;
        }
        /// <summary>
        /// addSubvertex accepts null and duplicates, so a vertex added twice is listed twice.
        /// </summary>
        public void addSubvertex(Vertex vertex)
        {
            subvertex.Add(vertex);
        }
        public void setSubvertex(List<Vertex> vertices)
        {
            subvertex = vertices;
        }

        /// <summary>
        /// Transitions keep insertion order, and nothing checks that their source or target
        /// vertices are in subvertex.
        /// </summary>
        public void addTransition(Transition transition)
        {
            this.transition.Add(transition);
        }
        public void setTransition(List<Transition> transitions)
        {
            transition = transitions;
        }
    }
}
