using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.Values;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace Fuml.Syntax.Activities
{
    /// <summary>
    /// An activity: a graph of nodes connected by edges. ExecuteContext is the scheduler job the
    /// activity runs in.
    /// </summary>
    public class Activity : Behavior
    {
        public ActivityNodeList node = new ActivityNodeList();
        public ActivityEdgeList edge = new ActivityEdgeList();
        public bool isReadOnly = false;

        public JobContext ExecuteContext { get; set; }

        /// <summary>Structured nodes of the activity (StructuredActivityNode and its kinds).</summary>
        public List<Fuml.Syntax.Actions.StructuredActivityNode> structuredNode = new List<Fuml.Syntax.Actions.StructuredActivityNode>();

        /// <summary>The output parameter values of the activity's last completed execution.</summary>
        public List<Fuml.Semantics.CommonBehavior.ParameterValue> OutputParameterValues { get; set; }

        public List<Fuml.Semantics.CommonBehavior.ParameterValue> getOutputParameterValues()
        {
            return OutputParameterValues;
        }

        public void addStructuredNode(Fuml.Syntax.Actions.StructuredActivityNode structuredNode)
        {
            addNode(structuredNode);
            this.structuredNode.Add(structuredNode);
        }

        public void setIsReadOnly(bool isReadOnly)
        {
            this.isReadOnly = isReadOnly;
        }

        public void addNode(ActivityNode node)
        {
            addOwnedElement(node);
            this.node.addValue(node);
            node._setActivity(this);
        }

        public void addEdge(ActivityEdge edge)
        {
            addOwnedElement(edge);
            this.edge.addValue(edge);
            edge._setActivity(this);
        }
    }

    /// <summary>
    /// A node of an activity, with the edges coming in and going out, and the interval
    /// constraints (durations) that start at it.
    /// </summary>
    public abstract class ActivityNode : RedefinableElement
    {
        public Activity activity = null;
        public ActivityEdgeList incoming = new ActivityEdgeList();
        public ActivityEdgeList outgoing = new ActivityEdgeList();

        public List<Constraint> Constraints { get; } = new List<Constraint>();

        public void _setActivity(Activity activity)
        {
            this.activity = activity;
        }

        public void _addIncoming(ActivityEdge incoming)
        {
            this.incoming.addValue(incoming);
        }

        public void _addOutgoing(ActivityEdge outgoing)
        {
            this.outgoing.addValue(outgoing);
        }
    }

    /// <summary>A directed connection from a source node to a target node, passed when its guard holds.</summary>
    public abstract class ActivityEdge : RedefinableElement
    {
        public Activity activity = null;
        public ActivityNode source = null;
        public ActivityNode target = null;
        public ValueSpecification guard = null;

        public void _setActivity(Activity activity)
        {
            this.activity = activity;
        }

        public void setSource(ActivityNode source)
        {
            this.source = source;
            source._addOutgoing(this);
        }

        public void setTarget(ActivityNode target)
        {
            this.target = target;
            target._addIncoming(this);
        }

        public void setGuard(ValueSpecification guard)
        {
            this.guard = guard;
        }
    }

    /// <summary>An edge that passes control only.</summary>
    public class ControlFlow : ActivityEdge
    {
    }

    /// <summary>An edge that passes object tokens.</summary>
    public class ObjectFlow : ActivityEdge
    {
    }

    public class ActivityNodeList : List<ActivityNode>
    {
        public ActivityNode getValue(int i) => this[i];

        public void addValue(ActivityNode v) => Add(v);
    }

    public class ActivityEdgeList : List<ActivityEdge>
    {
        public ActivityEdge getValue(int i) => this[i];

        public void addValue(ActivityEdge v) => Add(v);
    }
}
