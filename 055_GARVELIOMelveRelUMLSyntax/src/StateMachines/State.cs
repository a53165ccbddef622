/*
 * Models a state vertex: entry, exit and do-activity behaviors, deferrable triggers, connection
 * points, nested regions, an optional submachine and an invariant. It also has the same namespace
 * membership lists that Region carries. Each list pairs an add method that appends without checks
 * with a set method that adopts the caller's list by reference. The four kind flags are plain
 * fields with no setters, and nothing here derives them from the region list or the submachine.
 * Links are one-sided: setting a submachine does not add this state to that machine's
 * submachineState list.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public class State : Vertex
    {
        /// <summary>
        /// connection holds ConnectionPointReference objects, while connectionPoint holds the
        /// pseudostates this state exposes. The two lists are separate, and neither is updated from
        /// the other.
        /// </summary>
        public List<ConnectionPointReference> connection = new List<ConnectionPointReference>();
        public List<Pseudostate> connectionPoint = new List<Pseudostate>();
        public List<CommonBehavior.Trigger> deferrableTrigger = new List<CommonBehavior.Trigger>();
        /// <summary>
        /// doActivity, entry and exit start null, meaning no behavior until a setter assigns one.
        /// </summary>
        public CommonBehavior.Behavior doActivity = null;
        public CommonBehavior.Behavior entry = null;
        public CommonBehavior.Behavior exit = null;

        public List<CommonStructure.ElementImport> elementImport = new List<CommonStructure.ElementImport>();
        [OutputRemark(false)]
        public List<CommonStructure.PackageableElement> importedMember = new List<CommonStructure.PackageableElement>();
        [OutputRemark(false)]
        public List<CommonStructure.NamedElement> member = new List<CommonStructure.NamedElement>();
        [OutputRemark(false)]
        public List<CommonStructure.NamedElement> ownedMember = new List<CommonStructure.NamedElement>();
        public List<CommonStructure.Constraint> ownedRule = new List<CommonStructure.Constraint>();
        public List<CommonStructure.PackageImport> packageImport = new List<CommonStructure.PackageImport>();

        /// <summary>
        /// The defaults describe a state with no regions and no submachine: isSimple true, the
        /// others false. addRegion and setSubmachine leave these flags alone. For example, a state
        /// given two regions still reports isComposite false and isOrthogonal false until the
        /// caller writes the fields directly.
        /// </summary>
        public bool isComposite = false;
        public bool isOrthogonal = false;
        public bool isSimple = true;
        public bool isSubmachineState = false;
        public List<Region> region = new List<Region>();
        public CommonStructure.Constraint stateInvariant = null;
        public StateMachine submachine = null;

        public void addElementImport(CommonStructure.ElementImport element)
        {
            elementImport.Add(element);
        }
        /// <summary>
        /// The passed list becomes the field itself, so a later addElementImport changes the
        /// caller's list. Passing null makes that add throw NullReferenceException.
        /// </summary>
        public void setElementImport(List<CommonStructure.ElementImport> elements)
        {
            elementImport = elements;
        }
        public void addImportedMember(CommonStructure.PackageableElement importedMember)
        {
            this.importedMember.Add(importedMember);
        }
        public void setImportedMember(List<CommonStructure.PackageableElement> packageables)
        {
            importedMember = packageables;
        }
        public void addMember(CommonStructure.NamedElement member)
        {
            this.member.Add(member);
        }
        public void setMember(List<CommonStructure.NamedElement> elements)
        {
            member = elements;
        }
        public void addOwnedMember(CommonStructure.NamedElement ownedMember)
        {
            this.ownedMember.Add(ownedMember);
        }
        public void setOwnedMember(List<CommonStructure.NamedElement> elements)
        {
            ownedMember = elements;
        }
        public void addOwnedRule(CommonStructure.Constraint constraint)
        {
            ownedRule.Add(constraint);
        }
        public void setOwnedRule(List<CommonStructure.Constraint> constraints)
        {
            ownedRule = constraints;
        }
        public void addPackageImport(CommonStructure.PackageImport packageImport)
        {
            this.packageImport.Add(packageImport);
        }
        public void setPackageImport(List<CommonStructure.PackageImport> imports)
        {
            packageImport = imports;
        }
        public void addConnection(ConnectionPointReference pointReference)
        {
            connection.Add(pointReference);
        }
        public void setConnection(List<ConnectionPointReference> pointReferences)
        {
            connection = pointReferences;
        }
        public void addConnectionPoint(Pseudostate pseudostate)
        {
            connectionPoint.Add(pseudostate);
        }
        public void setConnectionPoint(List<Pseudostate> pseudostates)
        {
            connectionPoint = pseudostates;
        }
        /// <summary>
        /// Triggers are appended in call order, and duplicates are kept.
        /// </summary>
        public void addDeferrableTrigger(CommonBehavior.Trigger trigger)
        {
            deferrableTrigger.Add(trigger);
        }
        public void setDeferrableTrigger(List<CommonBehavior.Trigger> triggers)
        {
            deferrableTrigger = triggers;
        }
        public void setDoActivity(CommonBehavior.Behavior behavior)
        {
            doActivity = behavior;
        }
        public void setEntry(CommonBehavior.Behavior behavior)
        {
            entry = behavior;
        }
        public void setExit(CommonBehavior.Behavior behavior)
        {
            exit = behavior;
        }
        /// <summary>
        /// addRegion does not set the region's state field to this state, so Region.setState needs
        /// its own call.
        /// </summary>
        public void addRegion(Region reg)
        {
            region.Add(reg);
        }
        public void setRegion(List<Region> regions)
        {
            region = regions;
        }
        public void setStateInvariant(CommonStructure.Constraint constraint)
        {
            stateInvariant = constraint;
        }
        /// <summary>
        /// Stores the reference only: isSubmachineState stays as it was and the machine's
        /// submachineState list is not touched.
        /// </summary>
        public void setSubmachine(StateMachine machine)
        {
            submachine = machine;
        }


    }
}
