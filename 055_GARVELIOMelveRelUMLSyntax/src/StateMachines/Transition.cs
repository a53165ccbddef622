/*
 * Models a state machine transition: its container region, source and target vertices, triggers,
 * guard, effect, kind and redefinition links. It also holds namespace-style lists of imports,
 * members and rules. Single links start null and every list starts empty. setKind turns a string
 * into a TransitionKind, and each other setter stores one value or appends one item. Linking a
 * transition to vertices here does not touch their incoming or outgoing lists.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class Transition : RedefinableElement
    {
        public Region? container;
        public Behavior? effect;
        public Constraint? guard;
        /// <summary>
        /// kind holds the enum's default value until setKind runs.
        /// </summary>
        public TransitionKind kind;        
        public Transition? redefinedTransition;
        public Classifier? redefinitionContext;
        public Vertex? source;
        public Vertex? target;

    public List<Trigger> trigger = new List<Trigger>();

    public List<ElementImport> elementImport = new List<ElementImport>();
    /// <summary>
    /// Among these lists, OutputRemark(false) marks only importedMember, member and ownedMember.
    /// </summary>
    [OutputRemark(false)]
    public List<PackageableElement> importedMember = new List<PackageableElement>();
    [OutputRemark(false)]
    public List<NamedElement> member = new List<NamedElement>();
    [OutputRemark(false)]
    public List<NamedElement> ownedMember = new List<NamedElement>();
    public List<Constraint> ownedRule = new List<Constraint>();
    public List<PackageImport> packageImport = new List<PackageImport>();

        public void setContainer(Region region) {
            this.container = region;
        }

        public void addElementImport(ElementImport element) {
            this.elementImport.Add(element);
        }

        public void setElementImport(List<ElementImport> elements) {
            this.elementImport = elements;
        }

        public void addImportedMember(PackageableElement importedMember) {
            this.importedMember.Add(importedMember);
        }

        public void setImportedMember(List<PackageableElement> packageables) {
            this.importedMember = packageables;
        }

        /// <summary>
        /// member and ownedMember are filled separately, so adding to ownedMember does not add to
        /// member.
        /// </summary>
        public void addMember(NamedElement member) {
            this.member.Add(member);
        }

        public void setMember(List<NamedElement> elements) {
            this.member = elements;
        }

        public void addOwnedMember(NamedElement ownedMember) {
            this.ownedMember.Add(ownedMember);
        }

        public void setOwnedMember(List<NamedElement> elements) {
            this.ownedMember = elements;
        }

        public void addOwnedRule(Constraint constraint) {
            this.ownedRule.Add(constraint);
        }

        public void setOwnedRule(List<Constraint> constraints) {
            this.ownedRule = constraints;
        }

        public void addPackageImport(PackageImport packageImport) {
            this.packageImport.Add(packageImport);
        }

        public void setPackageImport(List<PackageImport> imports) {
            this.packageImport = imports;
        }

        public void setEffect(Behavior behavior) {
            this.effect = behavior;
        }

        public void setGuard(Constraint constraint) {
            this.guard = constraint;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "internal" gives internal_, "local" gives local,
        /// and any other input, such as "external", "Local", an empty string or null, falls through
        /// to external. So setKind("Internal") sets external.
        /// </summary>
        public void setKind(string kindValue) {
            if (kindValue == "internal") {
                this.kind = TransitionKind.internal_;
            } else if (kindValue == "local") {
                this.kind = TransitionKind.local;
            } else {
                this.kind = TransitionKind.external;
            }
        }

        public void setRedefinedTransition(Transition transition) {
            this.redefinedTransition = transition;
        }

        public void setRedefinitionContext(Classifier classifier) {
            this.redefinitionContext = classifier;
        }

        /// <summary>
        /// source and target are set independently and may be the same vertex. The vertex's own
        /// lists need addOutcoming or addIncoming called separately.
        /// </summary>
        public void setSource(Vertex vertex) {
            this.source = vertex;
        }

        public void setTarget(Vertex vertex) {
            this.target = vertex;
        }

        /// <summary>
        /// Appends the trigger to the current list; after setTrigger, that list is the caller's
        /// own.
        /// </summary>
        public void addTrigger(Trigger trigger) {
            this.trigger.Add(trigger);
        }

        public void setTrigger(List<Trigger> triggers)
        {
            this.trigger = triggers;
        }

        
    }
}
