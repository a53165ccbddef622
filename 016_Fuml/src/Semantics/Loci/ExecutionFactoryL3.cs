/*
 * Maps each syntax element to a fresh semantic visitor object. ExecutionFactory.createExecution
 * uses it for non-opaque behaviors and expects an Execution back. ActivityExecution.addActivation
 * uses it for every node and pin and keeps only ActivityNodeActivation results. Every case builds
 * a new object, so no two executions share an activation.
 */
using Fuml.Semantics.Actions;
using Fuml.Semantics.Activities;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Activities;

namespace Fuml.Semantics.Loci.LociL3
{
    /// <summary>Gives each syntax element the semantic visitor that runs it.</summary>
    public class ExecutionFactoryL3 : ExecutionFactory
    {
        public override object instantiateVisitor(Fuml.Syntax.CommonStructure.Element element)
        {
            switch (element)
            {
                // An Activity yields the ActivityExecution that createExecution casts to Execution
                // and then runs.
                case Activity _: return new ActivityExecution();
                case InitialNode _: return new InitialNodeActivation();
                case ActivityFinalNode _: return new ActivityFinalNodeActivation();
                case FlowFinalNode _: return new FlowFinalNodeActivation();
                case ForkNode _: return new ForkNodeActivation();
                case JoinNode _: return new JoinNodeActivation();
                case MergeNode _: return new MergeNodeActivation();
                case DecisionNode _: return new DecisionNodeActivation();
                case ActivityParameterNode _: return new ActivityParameterNodeActivation();
                case InputPin _: return new InputPinActivation();
                case OutputPin _: return new OutputPinActivation();
                case CentralBufferNode _: return new CentralBufferNodeActivation();
                case CallBehaviorAction _: return new CallBehaviorActionActivation();
                case AddStructuralFeatureValueAction _: return new AddStructuralFeatureValueActionActivation();
                case AcceptEventAction _: return new AcceptEventActionActivation();
                case OpaqueAction _: return new OpaqueActionActivation();
                case SendSignalAction _: return new SendSignalActionActivation();
                case ValueSpecificationAction _: return new ValueSpecificationActionActivation();
                case ReadSelfAction _: return new ReadSelfActionActivation();
                // Kept after the specific action cases: a switch takes the first matching case, so
                // any other action gets the generic ActionActivation.
                case AdAction _: return new ActionActivation();
                // Unlisted elements get null, so addActivation skips them and execute drops every
                // edge that touches them.
                default: return null;
            }
        }
    }
}
