/*
 * Runs fUML activities through the execution environment and the scheduler, with JobManager
 * initialized on a RecordingCalculation that records each call and answers it with a fixed
 * dictionary. Each test gives its activity a JobContext, registers an ActivityMemoryRepository
 * under the context id joined to the activity id, and starts that repository before executing.
 * Opaque-action bodies and string guards reach the calculation as calls keyed by activity id, a
 * SESL language tag and the text. Their answers flow back into output pins and guards. Completion
 * is observed through the ExecuteStop event as sender:state.
 */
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
using System.Text;
using Fuml;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class FumlExecutionTests : EngineTestBase
    {
        /// <summary>
        /// Creates a node of type T whose xmi id and name are both id, and adds it to the activity.
        /// </summary>
        private static T Node<T>(Activity activity, string id) where T : ActivityNode, new()
        {
            var node = new T();
            node.setXmiId(id);
            node.setName(id);
            activity.addNode(node);
            return node;
        }

        /// <summary>
        /// Builds an edge of type T from source to target with the id source-&gt;target, sets the
        /// optional guard and adds the edge to the activity.
        /// </summary>
        private static void Flow<T>(Activity activity, ActivityNode source, ActivityNode target, ValueSpecification guard = null) where T : ActivityEdge, new()
        {
            var edge = new T();
            edge.setXmiId(source.getXmiId() + "->" + target.getXmiId());
            edge.setSource(source);
            edge.setTarget(target);
            edge.setGuard(guard);
            activity.addEdge(edge);
        }

        /// <summary>
        /// Unlike Node, a pin is only created and named here, and the caller attaches it to an
        /// action.
        /// </summary>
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
            // Every call is answered with y = 42, and output pin y passes that value on to the
            // result parameter.
            var calculation = new RecordingCalculation { Answer = key => new Dictionary<string, object> { { "y", 42 } } };
            JobManager.Initialize(calculation);
            var ends = new List<string>();
            NotificationEventHub.ExecuteStop += (instance, e) => ends.Add(e.Sender + ":" + e.State);

            var activity = new Activity();
            activity.setXmiId("act");
            activity.setName("Double");
            activity.ExecuteContext = context;
            // This out parameter is what getOutputParameterValues reports after the run.
            var result = new Parameter();
            result.setName("result");
            result.setDirection(ParameterDirectionKind.out_);
            activity.addOwnedParameter(result);

            var initial = Node<InitialNode>(activity, "initial");
            var value = Node<ValueSpecificationAction>(activity, "value");
            // The literal 21 travels from pin v over the object flow into script input x.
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
            // Only the script has a control flow to the final node, so the activity ends after the
            // script action.
            Flow<ControlFlow>(activity, script, final);

            // The repository is registered under ctx_act, the context id plus the activity id, and
            // started before execute runs the activity.
            var repository = new ActivityMemoryRepository("act", context);
            InMemoryRepositoryManage.GetInMemoryRepository(context).AddActivityMemoryRepository("ctx_act", repository);
            repository.Start();
            new ExecutionEnvironment(EnvironmentManager.GetEnvironment(context)).execute(activity);

            // Exactly one call is made, keyed by activity id, the SESL tag and the body text, with
            // x = 21 as its input.
            var call = Assert.Single(calculation.Calls);
            Assert.Equal("act_{language:SESL}{y = x * 2}", call.Key);
            Assert.Equal(21, call.Message.InputParameters["x"]);
            // There is one output parameter holding one integer, the 42 from the calculation
            // answer.
            var outputs = activity.getOutputParameterValues();
            Assert.Equal(42, ((IntegerValue)Assert.Single(Assert.Single(outputs).values)).value);
            Assert.Contains("act:Completed", ends);
        }

        /// <summary>
        /// The same activity as above as an XMI document, named act_Double, with a string guard x
        /// &gt; 1 on the edge to the final node.
        /// </summary>
        private const string Xmi = @"<?xml version=""1.0"" encoding=""utf-8""?>
<xmi:XMI xmlns:xmi=""http://www.omg.org/spec/XMI/20131001"" xmlns:uml=""http://www.omg.org/spec/UML/20131001"">
  <uml:Model xmi:id=""model"" name=""Model"">
    <packagedElement xmi:type=""uml:Activity"" xmi:id=""act"" name=""act_Double"" visibility=""public"">
      <ownedParameter xmi:type=""uml:Parameter"" xmi:id=""p"" name=""result"" direction=""out"" type=""Integer"" />
      <node xmi:type=""uml:InitialNode"" xmi:id=""initial"" name=""initial"" />
      <node xmi:type=""uml:ValueSpecificationAction"" xmi:id=""value"" name=""value"">
        <value xmi:type=""uml:LiteralInteger"" xmi:id=""lit"" value=""21"" />
        <result xmi:type=""uml:OutputPin"" xmi:id=""v"" name=""v"" />
      </node>
      <node xmi:type=""uml:OpaqueAction"" xmi:id=""script"" name=""script"">
        <body>y = x * 2</body>
        <inputValue xmi:type=""uml:InputPin"" xmi:id=""x"" name=""x"" />
        <outputValue xmi:type=""uml:OutputPin"" xmi:id=""y"" name=""y"" />
      </node>
      <node xmi:type=""uml:ActivityParameterNode"" xmi:id=""out"" name=""out"" parameter=""p"" />
      <node xmi:type=""uml:ActivityFinalNode"" xmi:id=""final"" name=""final"" />
      <edge xmi:type=""uml:ControlFlow"" xmi:id=""e1"" source=""initial"" target=""value"" />
      <edge xmi:type=""uml:ObjectFlow"" xmi:id=""e2"" source=""v"" target=""x"" />
      <edge xmi:type=""uml:ObjectFlow"" xmi:id=""e3"" source=""y"" target=""out"" />
      <edge xmi:type=""uml:ControlFlow"" xmi:id=""e4"" source=""script"" target=""final"">
        <guard xmi:type=""uml:LiteralString"" xmi:id=""g"" value=""x &gt; 1"" />
      </edge>
    </packagedElement>
  </uml:Model>
</xmi:XMI>";

        [Fact]
        public void The_executor_reads_an_activity_from_xmi_and_runs_it_through_the_scheduler()
        {
            var context = new JobContext { InstanceId = "fuml-xmi", ContextId = "ctx" };
            // Besides y = 42, each answer maps its own call key to true, so the guard call comes
            // back true and the activity can reach its final node.
            var calculation = new RecordingCalculation { Answer = key => new Dictionary<string, object> { { "y", 42 }, { key, true } } };
            JobManager.Initialize(calculation);
            var ends = new List<string>();
            NotificationEventHub.ExecuteStop += (instance, e) => ends.Add(e.Sender + ":" + e.State);

            // The executor gets activity id act and name Double and reads the model from the
            // stream, and the loaded activity is then found in the environment as act_Double.
            var executor = new FUMLExecutor("act", "Double", new MemoryStream(Encoding.UTF8.GetBytes(Xmi)), context);
            executor.Start();

            var activity = (Activity)EnvironmentManager.GetEnvironment(context).findBehavior("act_Double");
            // Qualified names read from this XMI join model and activity names with a dot.
            Assert.Equal("Model.act_Double", activity.qualifiedName);
            Assert.Equal(ParameterDirectionKind.out_, activity.ownedParameter[0].direction);
            // Two calls arrive in order: the script body first, then the guard text as its own
            // SESL call.
            Assert.Equal(new[] { "act_{language:SESL}{y = x * 2}", "act_{language:SESL}{x > 1}" }, calculation.Calls.Select(c => c.Key));
            Assert.Equal(21, calculation.Calls[0].Message.InputParameters["x"]);
            Assert.Equal(42, ((IntegerValue)activity.getOutputParameterValues()[0].values[0]).value);
            Assert.Contains("act:Completed", ends);
        }

        [Fact]
        public void An_executor_for_a_missing_model_file_fails_instead_of_being_built_without_its_activity()
        {
            var context = new JobContext { InstanceId = "fuml-missing", ContextId = "ctx" };
            // A fresh random file name in the temp folder, so no such file exists.
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xmi");

            // The constructor itself throws instead of returning an executor with no activity.
            Assert.Throws<FileNotFoundException>(() => new FUMLExecutor("act", "Double", fileName, context));
        }

        [Fact]
        public void An_accept_event_action_waits_for_its_signal_and_the_final_node_ends_the_activity()
        {
            var context = new JobContext { InstanceId = "fuml-signal", ContextId = "ctx" };
            var ends = new List<string>();
            NotificationEventHub.ExecuteStop += (instance, e) => ends.Add(e.Sender + ":" + e.State);
            // The accept action is triggered by a signal event for signal S.
            var signal = new global::Fuml.Syntax.SimpleClassifiers.Signal();
            signal.setXmiId("S");
            var signalEvent = new global::Fuml.Syntax.CommonBehavior.SignalEvent();
            signalEvent.setSignal(signal);
            var trigger = new global::Fuml.Syntax.CommonBehavior.Trigger();
            trigger.setEvent(signalEvent);

            var activity = new Activity();
            activity.setXmiId("wait");
            activity.ExecuteContext = context;
            var accept = Node<AcceptEventAction>(activity, "accept");
            accept.addTrigger(trigger);
            var final = Node<ActivityFinalNode>(activity, "final");
            Flow<ControlFlow>(activity, accept, final);
            var repository = new ActivityMemoryRepository("wait", context);
            InMemoryRepositoryManage.GetInMemoryRepository(context).AddActivityMemoryRepository("ctx_wait", repository);
            repository.Start();

            // execute blocks while the accept action waits, so it runs on a worker task, and the
            // test first waits until the repository reports it is not stop-checked.
            var run = Task.Run(() => new ExecutionEnvironment(EnvironmentManager.GetEnvironment(context)).execute(activity));
            Assert.True(Wait.Until(() => !repository.IsStopChecked()));
            // A signal named other does not match S, so the activity is still running 200 ms
            // later.
            repository.FireSignalEvent("other", null, null);
            Assert.False(run.Wait(200));

            // A SignalMessage with id S matches the trigger, and the run finishes within three
            // seconds and reports wait:Completed.
            repository.FireSignalEvent(new SignalMessage { Id = "S" });
            Assert.True(run.Wait(3000));
            Assert.Contains("wait:Completed", ends);
        }
    }
}
