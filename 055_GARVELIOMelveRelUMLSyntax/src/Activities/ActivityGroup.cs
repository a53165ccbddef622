/*
 * Abstract named group that records which edges and nodes it holds, the activity it sits in, and
 * its place in a group tree through subgroup and superGroup. All five links are public fields
 * whose add or set methods only touch this object.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{

    /// <summary>
    /// ActivityGroup==>Abstarct
    /// ActivityGroup is an abstract class for defining arbitrary groups of ActivityNodes and ActivityEdges.
	/// 
	/// (UML Superstructure V2.1.2 p.320)
    /// </summary>
    public abstract class ActivityGroup : NamedElement
    {
		[OutputRemark(false)]
		public List<ActivityEdge> containedEdge = new List<ActivityEdge>();
        [OutputRemark(false)]
        public List<ActivityNode> containedNode = new List<ActivityNode>();
        [OutputRemark(false)]
        public Activity inActivity = null;
        [OutputRemark(false)]
        public List<ActivityGroup> subgroup = new List<ActivityGroup>();
        [OutputRemark(false)]
        public ActivityGroup superGroup = null;

        public void addContainedEdge(ActivityEdge activityEdge)
        {
            containedEdge.Add(activityEdge);
        }

        /// <summary>
        /// Stores the given list itself, so later edits to it show up here; a null argument makes
        /// addContainedEdge throw afterwards.
        /// </summary>
        public void setContainedEdge(List<ActivityEdge> activityEdges)
        {
            this.containedEdge = activityEdges;
        }

        public void addContainedNode(ActivityNode activityNode)
        {
            containedNode.Add(activityNode);
        }

        public void setContainedNode(List<ActivityNode> activityNodes)
        {
            this.containedNode = activityNodes;
        }

        public void setInActivity(Activity activity)
        {
            this.inActivity = activity;
        }

        /// <summary>
        /// Appending a subgroup does not set that group's superGroup, so the tree stays consistent
        /// only when setSuperGroup is also called on the child.
        /// </summary>
        public void addSubgroup(ActivityGroup group)
        {
            subgroup.Add(group);
        }

        public void setSubgroup(List<ActivityGroup> groups)
        {
            subgroup = groups;
        }

        public void setSuperGroup(ActivityGroup group)
        {
            superGroup = group;
        }
    }
}
