using Fuml.Elbenix.Environment;
using Fuml.Elbenix.Repository.Model;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Activities;
using Fuml.Syntax.Classification;
using Fuml.Syntax.Values;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class FumlExecutionTests : EngineTestBase
    {
        private static T Node<T>(Activity activity, string id) where T : ActivityNode, new()
        {
            var node = new T();
            node.setXmiId(id);
            node.setName(id);
            activity.addNode(node);
            return node;
        }

        private static void Flow<T>(Activity activity, ActivityNode source, ActivityNode target, ValueSpecification guard = null) where T : ActivityEdge, new()
        {
            var edge = new T();
            edge.setXmiId(source.getXmiId() + "->" + target.getXmiId());
            edge.setSource(source);
            edge.setTarget(target);
            edge.setGuard(guard);
            activity.addEdge(edge);
        }

        private static T Pin<T>(string name) where T : Pin, new()
        {
            var pin = new T();
            pin.setXmiId(name);
            pin.setName(name);
            return pin;
        }

        [Fact]
        public void An_activity_runs_its_script_on_the_pin_values_and_returns_the_result_as_output_parameter()
        {
            var context = new JobContext { InstanceId = "fuml-i", ContextId = "ctx" };
            var calculation = new RecordingCalculation { Answer = key => new Dictionary<string, object> { { "y", 42 } } };
            JobManager.Initialize(calculation);
            var ends = new List<string>();
            NotificationEventHub.ExecuteStop += (instance, e) => ends.Add(e.Sender + ":" + e.State);

            var activity = new Activity();
            activity.setXmiId("act");
            activity.setName("Double");
            activity.ExecuteContext = context;
            var result = new Parameter();
            result.setName("result");
            result.setDirection(ParameterDirectionKind.out_);
            activity.addOwnedParameter(result);

            var initial = Node<InitialNode>(activity, "initial");
            var value = Node<ValueSpecificationAction>(activity, "value");
            value.setValue(new LiteralInteger { value = 21 });
            value.setResult(Pin<OutputPin>("v"));
            var script = Node<OpaqueAction>(activity, "script");
            script.addBody("y = x * 2");
            script.addInputValue(Pin<InputPin>("x"));
            script.addOutputValue(Pin<OutputPin>("y"));
            var output = Node<ActivityParameterNode>(activity, "out");
            output.setParameter(result);
            var final = Node<ActivityFinalNode>(activity, "final");
            Flow<ControlFlow>(activity, initial, value);
            Flow<ObjectFlow>(activity, value.result, script.input[0]);
            Flow<ObjectFlow>(activity, script.output[0], output);
            Flow<ControlFlow>(activity, script, final);

            var repository = new ActivityMemoryRepository("act", context);
            InMemoryRepositoryManage.GetInMemoryRepository(context).AddActivityMemoryRepository("ctx_act", repository);
            repository.Start();
            new ExecutionEnvironment(EnvironmentManager.GetEnvironment(context)).execute(activity);

            var call = Assert.Single(calculation.Calls);
            Assert.Equal("act_{language:SESL}{y = x * 2}", call.Key);
            Assert.Equal(21, call.Message.InputParameters["x"]);
            var outputs = activity.getOutputParameterValues();
            Assert.Equal(42, ((IntegerValue)Assert.Single(Assert.Single(outputs).values)).value);
            Assert.Contains("act:Completed", ends);
        }
    }
}
