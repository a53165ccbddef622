/*
 * Holds an activity's content as public lists of nodes, structured nodes, edges, groups,
 * partitions, variables and events, plus two flags. Each add method appends to its list with no
 * duplicate or null check. Each set method replaces the whole list with the caller's own instance
 * rather than a copy. Nothing here links back: adding a node or edge leaves that element's own
 * activity field unchanged.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// Activity is a specification of an executable flow of control and data.
	/// 
	/// An activity is specified in terms of actions, control flows, object flows and control and data
	/// nodes that connect these actions.
	/// 
	/// (UML V2.4.1 p.217)
    /// </summary>

    public class Activity : Behavior
    {
        [OutputRemark(false)]
        public List<StructuredActivityNode> structuredNode = new List<StructuredActivityNode>();

		/// <summary>
		/// Kept apart from structuredNode: addNode writes only here and addStructuredNode only
		/// there, so a node placed in one list is not seen in the other.
		/// </summary>
		public List<ActivityNode> node = new List<ActivityNode>();
        #region property

        /// <summary>
        /// Both flags start false and change only through their setters or direct field writes.
        /// </summary>
        public bool isReadOnly = false;
        public bool isSingleExecution = false;
        public List<ActivityEdge> edge = new List<ActivityEdge>();
        public List<ActivityGroup> group = new List<ActivityGroup>();
        public List<ActivityPartition> partition = new List<ActivityPartition>();
        public List<Variable> variable = new List<Variable>();
        public List<Event> events = new List<Event>();
        #endregion property

        public void addEvent(Event addData)
        {
            this.events.Add(addData);
        }

        public void setEvent(List<Event> lstData)
        {
            // After this call the field and the caller's list are the same object, so a later
            // change through either is seen by both. A null argument makes the next addEvent throw
            // NullReferenceException.
            this.events = lstData;
        }

        public void setIsReadOnly(bool isReadOnly)
        {
            this.isReadOnly = isReadOnly;
        }

        public void setIsSingleExecution(bool bvalue)
        {
            this.isSingleExecution = bvalue;
        }

        public void addVariable(Variable variable)
        {
            this.variable.Add(variable);
        }

        public void setVariable(List<Variable> variables)
        {
            this.variable = variables;
        }

        public void addNode(ActivityNode node)
        {
            this.node.Add(node);
        }

        public void setNode(List<ActivityNode> nodes)
        {
            this.node = nodes;
        }

        public void addStructuredNode(StructuredActivityNode node)
        {
            this.structuredNode.Add(node);
        }

        public void setStructuredNode(List<StructuredActivityNode> nodes)
        {
            this.structuredNode = nodes;
        }

        public void addGroup(ActivityGroup group)
        {
            this.group.Add(group);
        }

        public void setGroup(List<ActivityGroup> groups)
        {
            this.group = groups;
        }

        public void addEdge(ActivityEdge edge)
        {
            this.edge.Add(edge);
        }

        public void setEdge(List<ActivityEdge> edges)
        {
            this.edge = edges;
        }

        public void addPartition(ActivityPartition partition)
        {
            this.partition.Add(partition);
        }

        public void setPartition(List<ActivityPartition> partitions)
        {
            this.partition = partitions;
        }
    }
}
