using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Values;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// ActivityEdge==>Abstarct
    /// Activity edges are the path along which tokens traverse the activity graph during execution.
    /// 
    /// Edges are directed edges. Weights can be associated with ActivityEdges (such as incoming to outgoing edges) by
    /// specifying some evaluation that computes the weight value. Unless otherwise specified, the default weight is 1. Control
    /// edges and object edges have the same semantics in UML; only the notation and use distinguish
    /// them. (UML Superstructure V2.1.2 p.338)
    /// </summary>

    public abstract class ActivityEdge : RedefinableElement
    {
		#region Property
		public Activity activity = null;
		/// <summary>
		/// source and target are set on their own; neither setter adds this edge to the node's
		/// outgoing or incoming list.
		/// </summary>
		public ActivityNode source = null;
		public ActivityNode target = null;
		public ValueSpecification guard = null;
		public StructuredActivityNode inStructuredNode = null;
		public List<ActivityGroup> inGroup = new List<ActivityGroup>();
		public List<ActivityPartition> inPartition = new List<ActivityPartition>();
		public InterruptibleActivityRegion interrupts = null;
		public List<ActivityEdge> redefinedEdge = new List<ActivityEdge>();
		/// <summary>
		/// Stays null until setWeight is called; no weight is computed in this class.
		/// </summary>
		public ValueSpecification weight = null;
		#endregion

		#region Methodverwaltung

		/// <summary>
		/// Sets the owner field only; the activity's edge list is not updated, so callers add the
		/// edge there too.
		/// </summary>
		public void setActivity(Activity act)
        {
            this.activity = act;
        }

        public void setTarget(ActivityNode target)
        {
            this.target = target;
        }

        public void setSource(ActivityNode source)
        {
            this.source = source;
        }

        public void setGuard(ValueSpecification guard)
        {
            this.guard = guard;
        }

        public void setInStructuredNode(StructuredActivityNode inStructuredNode)
        {
            this.inStructuredNode = inStructuredNode;
        }

        public void addInGroup(ActivityGroup group)
        {
            inGroup.Add(group);
        }

        /// <summary>
        /// Each set method here stores the caller's list itself; a null list makes the matching add
        /// method throw on its next call.
        /// </summary>
        public void setInGroup(List<ActivityGroup> groups)
        {
            this.inGroup = groups;
        }

        public void addInPartition(ActivityPartition partition)
        {
            inPartition.Add(partition);
        }

        public void setInPartition(List<ActivityPartition> partitions)
        {
            this.inPartition = partitions;
        }

        public void setInterrupts(InterruptibleActivityRegion interruptible)
        {
            this.interrupts = interruptible;
        }

        public void addRedefinedEdge(ActivityEdge edge)
        {
            redefinedEdge.Add(edge);
        }

        public void setRedefinedEdge(List<ActivityEdge> edges)
        {
            this.redefinedEdge = edges;
        }

        public void setWeight(ValueSpecification specification)
        {
            this.weight = specification;
        }

		
        #endregion Methodverwaltung
    }
}
