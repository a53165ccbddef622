/*
 * Provides test doubles and setup shared by the engine tests. FuncSolver reads one parameter from
 * DataCenter, applies a function and writes the result back. RecordingCalculation logs each Run
 * call and answers from a replaceable function. ManualJob only changes its RunningState when told
 * to, and it reports completion only when Finish posts a Completed message to SchedulingMQ. Wait
 * polls a condition. EngineTestBase clears JobManager, DataCenter, the hub and the SchedulingMQ
 * settings both on construction and on Dispose; xUnit creates one test-class instance per test and
 * disposes it afterwards.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using Xunit;

// The scheduler, data center and hub are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveRel.Engine.Tests
{
    /// <summary>A solver computing one output from one input through a function, over the data center.</summary>
    internal sealed class FuncSolver : ISolver
    {
        private readonly string _input;
        private readonly string _output;
        private readonly string _scope;
        /// <summary>
        /// Maps the input value to the output value.
        /// </summary>
        private readonly Func<double, double> _f;

        public FuncSolver(CalculationModel model, string scope, string input, string output, Func<double, double> f)
        {
            Calculate = model;
            _scope = scope;
            _input = input;
            _output = output;
            _f = f;
        }

        public CalculationModel Calculate { get; set; }

        public int Runs { get; private set; }

        public bool Build() => true;

        public Dictionary<string, object> Run(CalculationMessage msg)
        {
            // Runs counts the calls, so tests can check how often the solver was run.
            Runs++;
            var x = Convert.ToDouble(DataCenter.Instance.GetDataByParameterId(Calculate.InstanceKey, _input, _scope).RuntimeValue);
            var y = _f(x);
            // y is written back to DataCenter as well as returned, so readers of the data center
            // see the new value.
            DataCenter.Instance.UpdateDataByParameterId(Calculate.InstanceKey, _output, _scope, y);
            return new Dictionary<string, object> { { _output, y } };
        }

        public void Interrupt()
        {
        }
    }

    /// <summary>A calculation job that answers every script with a fixed result and records the calls.</summary>
    internal sealed class RecordingCalculation : ICalculationJob
    {
        /// <summary>
        /// Each Run call is recorded in arrival order, together with its instance, context, key and
        /// message.
        /// </summary>
        public List<(string Instance, string Context, string Key, CalculationMessage Message)> Calls { get; } = new();

        /// <summary>
        /// By default every key answers with a dictionary mapping that key to true; tests can
        /// replace Answer.
        /// </summary>
        public Func<string, Dictionary<string, object>> Answer { get; set; } = key => new Dictionary<string, object> { { key, true } };

        public string Key => "calc";

        public string Caller => null;

        public object ContextData { get; set; }

        public void AddSolver(ISolver solver)
        {
        }

        /// <summary>
        /// Returns no solver, so nothing is built per model.
        /// </summary>
        public ISolver CreateSolver(CalculationModel calculation) => null;

        public bool Build() => true;

        public Dictionary<string, object> Run(string instanceKey, string contextKey, string key, CalculationMessage msg)
        {
            Calls.Add((instanceKey, contextKey, key, msg));
            return Answer(key);
        }

        public void Interrupt()
        {
        }

        public void Clear()
        {
        }
    }

    /// <summary>A job that ends when told to, reporting its end through the queue.</summary>
    internal sealed class ManualJob : IExecutionJob
    {
        public ManualJob(string key, JobContext context)
        {
            Key = key;
            ExecuteContext = context;
        }

        public int Starts { get; private set; }

        public int Stops { get; private set; }

        /// <summary>
        /// Reports itself as synchronized.
        /// </summary>
        public bool IsSynchronized => true;

        public RunningStates RunningState { get; private set; } = RunningStates.Created;

        public JobContext ExecuteContext { get; set; }

        public JobKinds JobKind => JobKinds.Activity;

        public string Key { get; }

        public string PreCondition { get; set; }

        public string PostCondition { get; set; }

        public object PreData { get; set; }

        public object ContextData { get; set; }

        public bool Build()
        {
            RunningState = RunningStates.Ready;
            return true;
        }

        public void Start()
        {
            // Starts and Stops count calls, so tests can check how often the scheduler started or
            // stopped the job.
            Starts++;
            RunningState = RunningStates.Running;
        }

        /// <summary>Reports the end of the job, as a behaviour does when it completes.</summary>
        public void Finish()
        {
            // Finish leaves RunningState unchanged. The end reaches the scheduler only through
            // this message, routed by instance id, with the job key as sender and the context id
            // attached.
            SchedulingMQ.SendMessage(ExecuteContext.InstanceId, new ExecuteMessageEventArg
            {
                Sender = Key,
                Context = ExecuteContext.ContextId,
                State = ExecuteState.Completed
            });
        }

        public void Pause() => RunningState = RunningStates.Pause;

        public void Continue() => RunningState = RunningStates.Running;

        public void Stop()
        {
            Stops++;
            RunningState = RunningStates.Stop;
        }

        public void RunStep()
        {
        }

        public void Unsubscribe()
        {
        }
    }

    internal static class Wait
    {
        /// <summary>Polls until the condition holds or the time is up.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 20000)
        {
            // The deadline is fixed once; the default allows 20 seconds.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                // Polls every 10 ms.
                Thread.Sleep(10);
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return condition();
        }
    }

    /// <summary>Resets the process-wide scheduler state around a test.</summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected EngineTestBase()
        {
            // Reset runs before each test as well as after it, so leftover state from an earlier
            // test cannot leak in.
            Reset();
        }

        public void Dispose()
        {
            Reset();
        }

        private static void Reset()
        {
            JobManager.Dispose();
            DataCenter.Instance.Clear();
            NotificationEventHub.Dispose();
            // Restores the defaults: no duration mode, value-change events on, and one run.
            SchedulingMQ.DurationMode = null;
            SchedulingMQ.FireValueChangeEvent = true;
            JobManager.NumberOfRuns = 1;
        }

        /// <summary>
        /// The id also serves as the parameter name, and the type defaults to "Real".
        /// </summary>
        protected static void AddParameter(string instance, string scene, string id, string scope, object value, string type = "Real")
        {
            DataCenter.Instance.AddData(new DataCenterModel
            {
                InstanceId = instance,
                sceneId = scene,
                Parameter = new ContextParameter { Id = id, Name = id, ActionScope = scope, Type = type, RuntimeValue = value }
            });
        }
    }
}
