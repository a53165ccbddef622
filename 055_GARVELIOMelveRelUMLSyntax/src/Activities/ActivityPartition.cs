/*
 * Partition group with its own edge and node lists, dimension and external flags, the element it
 * represents, and a subpartition tree. Its edge and node lists are separate fields from the
 * inherited containedEdge and containedNode, and no add method here updates the inherited ones.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
namespace GARVELIO.MelveRel.UMLSyntax.Activities
{

    /// <summary>
    /// ActivityPartition is a kind of ActivityGroup identifying activity edges and nodes that have
    /// some characteristic in common.
	/// 
	/// (UML Superstructure V2.4.1 p.330)
    /// </summary>
    public class ActivityPartition : ActivityGroup
    {
		public List<ActivityEdge> edge = new List<ActivityEdge>();
        public bool isDimension = false;
        public bool isExternal = false;
        public List<ActivityNode> node = new List<ActivityNode>();
        public Element represents = null;
        public List<ActivityPartition> subpartition = new List<ActivityPartition>();
        [OutputRemark(false)]
        public ActivityPartition superPartition = null;

        /// <summary>
        /// Appends to this partition's own edge list only; the edge's inPartition list is left as
        /// it was.
        /// </summary>
        public void addEdge(ActivityEdge activityEdge)
        {
            edge.Add(activityEdge);
        }

        public void setEdge(List<ActivityEdge> activityEdges)
        {
            this.edge = activityEdges;
        }

        /// <summary>
        /// Plain overwrite of the flag; nothing else in the partition reacts to it.
        /// </summary>
        public void setIsDimension(bool bvalue)
        {
            isDimension = bvalue;
        }

        public void setIsExternal(bool bvalue)
        {
            isExternal = bvalue;
        }

        public void addNode(ActivityNode activityNode)
        {
            node.Add(activityNode);
        }
        public void setNode(List<ActivityNode> activityNodes)
        {
            this.node = activityNodes;
        }

        /// <summary>
        /// represents starts null and takes any Element, with no check on its kind.
        /// </summary>
        public void setRepresents(Element element)
        {
            represents = element;
        }

        /// <summary>
        /// Adds the child without setting its superPartition, so each direction needs its own call.
        /// </summary>
        public void addSubpartition(ActivityPartition partition)
        {
            subpartition.Add(partition);
        }

        public void setSubpartition(List<ActivityPartition> partitions)
        {
            subpartition = partitions;
        }

        public void setSuperPartition(ActivityPartition partition)
        {
            superPartition = partition;
        }
    }
}
