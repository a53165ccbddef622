/*
 * Exercises the parameter execution engine and the random-number step against the shared data
 * center. Build wires two models in a chain: A computes y from x, and B computes z from y2. A
 * connection line binds y to y2. Build seeds the four parameters into the data center and hands
 * the engine both models and both solvers in consumer-first order. The tests then check run order,
 * value copying, reruns after an input changes, validation reporting and the spread of drawn
 * random values, reading each result back through Value.
 */
using MelveRel.Engine.CalculateEngine;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class ParameterExecutionEngineTests : EngineTestBase
    {
        private const string Instance = "inst";
        private const string Scope = "S";

        /// <summary>
        /// Every parameter shares scope S and the Real type, and its FullName joins scope and id
        /// with @, for example S@x.
        /// </summary>
        private static SolutionParameter Par(string id, DirectionEnum direction) =>
            new SolutionParameter { DataId = id, Name = id, ActionScope = Scope, Direction = direction, Type = "Real", FullName = Scope + "@" + id };

        /// <summary>
        /// A: y = 2x and B: z = y2 + 1, with y bound to y2. The models are given consumer first.
        /// </summary>
        private (ParameterExecutionEngine Engine, FuncSolver A, FuncSolver B) Build(ScriptExpressType bType = ScriptExpressType.General)
        {
            var x = Par("x", DirectionEnum.In);
            var y = Par("y", DirectionEnum.Out);
            var y2 = Par("y2", DirectionEnum.In);
            var z = Par("z", DirectionEnum.Out);
            var a = new SolutionModel { Id = "A", DataId = "A", Key = "A", Pid = "root", Name = "A", ActionScope = Scope, ScriptExpress = "y=2*x", Parameters = { x, y } };
            var b = new SolutionModel { Id = "B", DataId = "B", Key = "B", Pid = "root", Name = "B", ActionScope = Scope, ScriptExpress = "z=y2+1", ExpressType = bType, Parameters = { y2, z } };
            b.ConnectionLines.Add(new ConnectionLine { SourceParameter = y, TargetParameter = y2 });
            // x starts at 3 and the rest at 0, so a correct run gives y = 6, then y2 = 6 after the
            // binding copy, then z = 6 + 1 = 7.
            foreach (var (id, value) in new[] { ("x", 3d), ("y", 0d), ("y2", 0d), ("z", 0d) })
                AddParameter(Instance, "ctx_root", id, Scope, value);
            // solverA doubles its input like A's script, while solverB adds one and carries bType
            // as its script type, so passing Validation makes B a validation model.
            var solverA = new FuncSolver(new CalculationModel { Key = "A", ActionScope = Scope, InstanceKey = Instance, FullName = "S@A", Script = a.ScriptExpress }, Scope, "x", "y", v => 2 * v);
            var solverB = new FuncSolver(new CalculationModel { Key = "B", ActionScope = Scope, InstanceKey = Instance, FullName = "S@B", Script = b.ScriptExpress, ScriptType = (int)bType, ParaIdList = { "y2", "z" } }, Scope, "y2", "z", v => v + 1);
            // Both lists put B ahead of A, so a passing run shows the engine orders models by the
            // y-to-y2 binding and not by list position.
            var engine = new ParameterExecutionEngine
            {
                Key = "root",
                ExecuteContext = new JobContext { InstanceId = Instance, ContextId = "ctx" },
                ContextData = new List<SolutionModel> { b, a },
                Solvers = new List<ISolver> { solverB, solverA }
            };
            return (engine, solverA, solverB);
        }

        /// <summary>
        /// Reads the runtime value stored for an id in scope S of the test instance.
        /// </summary>
        private static object Value(string id) => DataCenter.Instance.GetDataByParameterId(Instance, id, Scope).RuntimeValue;

        [Fact]
        public void Models_run_in_dependency_order_with_bound_values_copied_between_them()
        {
            var (engine, _, _) = Build();
            var completed = false;
            engine.CalculateCompleted += () => completed = true;

            // Build must succeed and leave the engine Ready before Start, and completed is already
            // true when Start returns.
            Assert.True(engine.Build());
            Assert.Equal(RunningStates.Ready, engine.RunningState);
            engine.Start();

            Assert.True(completed);
            Assert.Equal(6d, Value("y2"));
            Assert.Equal(7d, Value("z"));
        }

        [Fact]
        public void A_changed_input_reruns_the_calculation_while_running()
        {
            var (engine, solverA, _) = Build();
            engine.Build();
            engine.Start();

            // While the engine runs, changing x to 5 reruns the chain: A runs a second time and z
            // becomes 2 * 5 + 1 = 11.
            DataCenter.Instance.UpdateDataByParameterId(Instance, "x", Scope, 5d);

            Assert.Equal(2, solverA.Runs);
            Assert.Equal(11d, Value("z"));

            // With value-change events switched off, setting x to 1 triggers no rerun, so z stays
            // 11 instead of becoming 3.
            SchedulingMQ.FireValueChangeEvent = false;
            DataCenter.Instance.UpdateDataByParameterId(Instance, "x", Scope, 1d);
            Assert.Equal(11d, Value("z"));
        }

        [Fact]
        public void A_validation_model_reports_its_result_with_the_slot_index()
        {
            var (engine, _, _) = Build(ScriptExpressType.Validation);
            ExecuteMessageEventArg validated = null;
            // ExecuteValidate is a static hub event, and this handler keeps the last argument it
            // receives.
            NotificationEventHub.ExecuteValidate += (i, e) => validated = e;

            engine.Build();
            engine.Start();

            Assert.NotNull(validated);
            // Cond carries the slot index as text, 0 here, and ParAnimationMsg maps output ids to
            // their values, so z = 7.
            Assert.Equal("0", validated.Message.Cond);
            Assert.Equal(7d, validated.Message.ParAnimationMsg["z"]);
        }

        [Fact]
        public void A_region_parameter_draws_a_value_inside_its_range()
        {
            AddParameter(Instance, "ctx_root", "r", Scope, 0d);
            // Kind 3 with min and max marks of 5 and 6 must leave a value between them after one
            // Execute.
            var step = new RandomNumStep
            {
                InstanceKey = Instance,
                Parameter = new SolutionParameter { DataId = "r", ActionScope = Scope, ParameterKind = 3, Mark = new Dictionary<string, object> { { "min", "5" }, { "max", "6" } } }
            };

            step.Execute();

            var value = (double)Value("r");
            Assert.InRange(value, 5d, 6d);
        }

        [Fact]
        public void A_normal_parameter_draws_values_with_the_configured_standard_deviation()
        {
            AddParameter(Instance, "ctx_root", "n", Scope, 0d);
            var step = new RandomNumStep
            {
                InstanceKey = Instance,
                Parameter = new SolutionParameter { DataId = "n", ActionScope = Scope, ParameterKind = 2, Mark = new Dictionary<string, object> { { "mean", "100" }, { "standardDeviation", "10" } } }
            };

            var values = new List<double>();
            // From 2000 draws with mean 100 and deviation 10, the sample deviation, computed with
            // the n - 1 divisor, must land between 8 and 12.
            for (int i = 0; i < 2000; i++)
            {
                step.Execute();
                values.Add((double)Value("n"));
            }

            var mean = values.Average();
            var deviation = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
            Assert.InRange(deviation, 8d, 12d);
        }
    }
}
