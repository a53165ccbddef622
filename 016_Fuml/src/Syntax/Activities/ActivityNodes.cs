using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonStructure;

namespace Fuml.Syntax.Activities
{
    public abstract class ExecutableNode : ActivityNode
    {
    }

    public abstract class ControlNode : ActivityNode
    {
    }

    /// <summary>A node that holds object tokens, of a type.</summary>
    public abstract class ObjectNode : ActivityNode
    {
        public Fuml.Syntax.CommonStructure.Type type = null;

        public void setType(Fuml.Syntax.CommonStructure.Type type)
        {
            this.type = type;
        }
    }

    public class InitialNode : ControlNode
    {
    }

    public abstract class FinalNode : ControlNode
    {
    }

    /// <summary>Ends the whole activity when a token reaches it.</summary>
    public class ActivityFinalNode : FinalNode
    {
    }

    /// <summary>Ends only the flow that reaches it.</summary>
    public class FlowFinalNode : FinalNode
    {
    }

    public class ForkNode : ControlNode
    {
    }

    public class JoinNode : ControlNode
    {
    }

    public class MergeNode : ControlNode
    {
    }

    public class DecisionNode : ControlNode
    {
        public Fuml.Syntax.CommonBehavior.Behavior decisionInput = null;
        public ObjectFlow decisionInputFlow = null;

        public void setDecisionInput(Fuml.Syntax.CommonBehavior.Behavior decisionInput)
        {
            this.decisionInput = decisionInput;
        }

        public void setDecisionInputFlow(ObjectFlow decisionInputFlow)
        {
            this.decisionInputFlow = decisionInputFlow;
        }
    }

    /// <summary>The node through which a parameter of its activity passes values in or out.</summary>
    public class ActivityParameterNode : ObjectNode
    {
        public Parameter parameter = null;

        public void setParameter(Parameter parameter)
        {
            this.parameter = parameter;
        }
    }

    public class CentralBufferNode : ObjectNode
    {
    }

    public class DataStoreNode : CentralBufferNode
    {
    }
}
