/*
 * Abstract base for points in an activity graph. It holds the owning activity and the groups,
 * partitions, interruptible regions and structured node it belongs to, along with its incoming and
 * outgoing edges and the nodes it redefines. The activity, structured-node, edge and redefinition
 * methods are virtual so subclasses can override them; the group, region and partition methods are
 * not. No method here links both ends: adding an edge to incoming or outgoing leaves that edge's
 * target or source untouched.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Activities

{

    /// <summary>
    /// ActivityNode==>Abstarct
    /// An activity node is an abstract class for points in the flow of an activity connected by
    /// edges.
	/// 
	/// ActivityNodes are a generalization of executable nodes that include control and data flow nodes. Shared aspects of
    /// ExecutableNodes and control and data flow nodes are defined.
    /// 
    /// (UML Superstructure V2.1.2 p.317)
    /// </summary>
    public abstract class ActivityNode : RedefinableElement
    {

		[OutputRemark(false)]
		public Activity activity = null;
		[OutputRemark(false)]
		public List<ActivityGroup> inGroup = new List<ActivityGroup>();
		public List<InterruptibleActivityRegion> inInterruptibleRegion = new List<InterruptibleActivityRegion>();
		public List<ActivityPartition> inPartition = new List<ActivityPartition>();
		[OutputRemark(false)]
		public StructuredActivityNode inStructuredNode = null;
		[OutputRemark(false)]
		public List<ActivityEdge> incoming = new List<ActivityEdge>();
		[OutputRemark(false)]
		public List<ActivityEdge> outgoing = new List<ActivityEdge>();
		public List<ActivityNode> redefinedNode = new List<ActivityNode>();

        /// <summary>
        /// Virtual so a subclass can extend it. The base only stores the reference and does not add
        /// this node to the activity's node list.
        /// </summary>
        public virtual void setActivity(Activity activity)
        {
            this.activity = activity;
        }

        public void addInGroup(ActivityGroup activityGroup)
        {
            inGroup.Add(activityGroup);
        }

        public void setInGroup(List<ActivityGroup> activityGroups)
        {
            this.inGroup = activityGroups;
        }

        public void addInInterruptibleRegion(InterruptibleActivityRegion region)
        {
            inInterruptibleRegion.Add(region);
        }

        public void setInInterruptibleRegion(List<InterruptibleActivityRegion> regions)
        {
            this.inInterruptibleRegion = regions;
        }

        public void addInPartition(ActivityPartition partition)
        {
            inPartition.Add(partition);
        }

        public void setInPartition(List<ActivityPartition> partitions)
        {
            this.inPartition = partitions;
        }

        public virtual void setInStructuredNode(StructuredActivityNode inStructuredNode)
        {
            this.inStructuredNode = inStructuredNode;
        }

        /// <summary>
        /// Appends with no duplicate check, so adding one edge twice lists it twice; the edge's own
        /// target is not set here.
        /// </summary>
        public virtual void addIncoming(ActivityEdge incoming)
        {
            this.incoming.Add(incoming);
        }

        public virtual void setIncoming(List<ActivityEdge> edges)
        {
            this.incoming = edges;
        }

        public virtual void addOutgoing(ActivityEdge outgoing)
        {
            this.outgoing.Add(outgoing);
        }

        /// <summary>
        /// Replaces outgoing with the caller's list object itself, so edits through either
        /// reference are shared. Passing null makes a later addOutgoing throw
        /// NullReferenceException.
        /// </summary>
        public virtual void setdOutgoing(List<ActivityEdge> edges)
        {
            this.outgoing = edges;
        }

        public virtual void addRedefinedNode(ActivityNode node)
        {
            redefinedNode.Add(node);
        }

        public virtual void setRedefinedNode(List<ActivityNode> nodes)
        {
            this.redefinedNode = nodes;
        }

		
    }
}
