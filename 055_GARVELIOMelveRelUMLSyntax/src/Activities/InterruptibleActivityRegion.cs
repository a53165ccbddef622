/*
 * An activity group listing its interrupting edges and its nodes; both lists start empty and grow
 * through addInterruptingEdge and addNode.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class InterruptibleActivityRegion : ActivityGroup {

        public System.Collections.Generic.List<ActivityEdge> interruptingEdge = new System.Collections.Generic.List<ActivityEdge>();
        public System.Collections.Generic.List<ActivityNode> node = new System.Collections.Generic.List<ActivityNode>();

        public void addInterruptingEdge(ActivityEdge activityEdge) {
            interruptingEdge.Add(activityEdge);
        }

        /// <summary>
        /// Takes the caller's list as is, with no copy, so edges added through either reference
        /// appear in both; setNode behaves the same, and a null list makes the next add throw
        /// NullReferenceException.
        /// </summary>
        public void setInterruptingEdge(System.Collections.Generic.List<ActivityEdge> activityEdges) {
            interruptingEdge = activityEdges;
        }

        public void addNode(ActivityNode activityNode) {
            node.Add(activityNode);
        }

        public void setNode(System.Collections.Generic.List<ActivityNode> activityNodes) {
            node = activityNodes;
        }
    }
}
