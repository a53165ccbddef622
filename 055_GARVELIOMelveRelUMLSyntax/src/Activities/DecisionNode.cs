using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// Decisionnode==>ControlNode
    /// A decision node is a control node that chooses between outgoing edges.
    /// 
    /// Each outgoing edge has a guard effect to check in order to determine flow. The first edge whose guard is true
    /// accepts the control object or data from the object flow edge. There is an optional decision input behavior.
    /// Its result is used in addition to the edge guards to determine the outgoing edge to traverse. If a decision input is present,
    /// multiple guards may be true as long as the decision input behavior selects one such edge; otherwise an exception is raised. Typically decision input behaviors are used in combination with object nodes so that and objects or data may be accepted at a decision. (UML Superstructure V2.1.2 pp.327-328)
    /// </summary>

    public class DecisionNode : ControlNode
    {
        /// <summary>
        /// decisionInput and decisionInputFlow are optional and set independently. Both may be
        /// null, and neither setter checks that the flow ends at this node.
        /// </summary>
        public Behavior decisionInput = null;
        public ObjectFlow decisionInputFlow = null;
        public void setDecisionInput(Behavior decisionInput)
        {
            this.decisionInput = decisionInput;
        }

        public void setDecisionInputFlow(ObjectFlow decisionInputFlow)
        {
            this.decisionInputFlow = decisionInputFlow;
        }



    }
}
