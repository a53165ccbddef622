/*
 * Tests the singleton SimulationUiOperateService, which passes build, start, stop and close on to
 * registered windows, and checks aliases in the ExecutionType enum. A recording Window double logs
 * each call it receives. Because the service is one process-wide instance, each test empties it
 * with Dispose before use and disposes it again at the end. The ExecutionType tests check that
 * each listed pair of names is equal and that the run kinds are all distinct values.
 */
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.Interfaces.Services;
using Xunit;

namespace MelveRel.Sim.Tests;

public class SimulationUiOperateServiceTests
{
    /// <summary>
    /// Records each call by name so that tests can see which windows received which operations.
    /// BuildResult sets what Build reports.
    /// </summary>
    sealed class Window : ISimulationUiOperate
    {
        public string Key { get; set; }
        public bool BuildResult = true;
        public List<string> Calls = new();
        public bool Build() { Calls.Add("Build"); return BuildResult; }
        public void Start() => Calls.Add("Start");
        public void Pause() => Calls.Add("Pause");
        public void Continue() => Calls.Add("Continue");
        public void Stop() => Calls.Add("Stop");
        public void CloseWindow() => Calls.Add("Close");
    }

    /// <summary>
    /// Dispose empties the registry, so this returns the shared instance with no windows left over
    /// from earlier tests.
    /// </summary>
    static SimulationUiOperateService Fresh()
    {
        var s = SimulationUiOperateService.Instance;
        s.Dispose();
        return s;
    }

    [Fact]
    public void Build_builds_every_window_and_fails_if_any_fails()
    {
        var s = Fresh();
        // With no windows registered, Build succeeds.
        Assert.True(s.Build());
        var a = new Window { Key = "a", BuildResult = false };
        var b = new Window { Key = "b" };
        s.AddSubscriber(a);
        s.AddSubscriber(b);
        // Window a fails, yet b's Build is still checked to have run, so one failure does not skip
        // the remaining windows.
        Assert.False(s.Build());
        Assert.Contains("Build", b.Calls);
        s.Dispose();
    }

    [Fact]
    public void Registry_ignores_keyless_windows_replaces_by_key_and_removes_by_key()
    {
        var s = Fresh();
        var keyless = new Window { Key = "" };
        var first = new Window { Key = "k" };
        var second = new Window { Key = "k" };
        var other = new Window { Key = "o" };
        // Null and empty-key windows are ignored, second replaces first under key k, and o is
        // removed, so only second receives Start.
        s.AddSubscriber(null);
        s.AddSubscriber(keyless);
        s.AddSubscriber(first);
        s.AddSubscriber(second);
        s.AddSubscriber(other);
        s.RemoveSubscriber("o");
        s.Start();
        Assert.Empty(keyless.Calls);
        Assert.Empty(first.Calls);
        Assert.Equal(new[] { "Start" }, second.Calls);
        Assert.Empty(other.Calls);
        s.Dispose();
    }

    [Fact]
    public void Dispose_closes_every_window_and_empties_the_registry()
    {
        var s = Fresh();
        var a = new Window { Key = "a" };
        s.AddSubscriber(a);
        s.Dispose();
        // After Dispose, Stop reaches no window, so the only call a records is the Close made by
        // Dispose.
        s.Stop();
        Assert.Equal(new[] { "Close" }, a.Calls);
    }
}

public class ExecutionTypeTests
{
    // The instance service sets the first name; the container and the session tree read the second.
    [Theory]
    [InlineData(ExecutionType.Activity, ExecutionType.ActivitySimulation)]
    [InlineData(ExecutionType.StateMachine, ExecutionType.StateMachineSimulation)]
    [InlineData(ExecutionType.Interaction, ExecutionType.InteractionSimulation)]
    [InlineData(ExecutionType.ParametricSolveMaster, ExecutionType.ParameterSimulation)]
    [InlineData(ExecutionType.SimulationConfig, ExecutionType.SimulationConfigSimulation)]
    [InlineData(ExecutionType.SimulationConfig, ExecutionType.ExecutionTarget)]
    [InlineData(ExecutionType.InstanceSpecificationTable, ExecutionType.AggregationSimulation)]
    [InlineData(ExecutionType.InstanceSpecificationTable, ExecutionType.VirtualParent)]
    [InlineData(ExecutionType.UI, ExecutionType.SimulationUi)]
    [InlineData(ExecutionType.CompositeStructure, ExecutionType.ComponentSimulation)]
    public void Set_kind_is_the_kind_read_by_the_run(ExecutionType set, ExecutionType read)
        => Assert.Equal(read, set);

    [Fact]
    public void Run_kinds_stay_apart()
    {
        var kinds = new[] { ExecutionType.ActivitySimulation, ExecutionType.StateMachineSimulation, ExecutionType.InteractionSimulation,
            ExecutionType.ParameterSimulation, ExecutionType.ComponentSimulation, ExecutionType.BlockSimulation,
            ExecutionType.ConstraintSimulation, ExecutionType.AggregationSimulation, ExecutionType.SimulationConfigSimulation,
            ExecutionType.SimulationUi, ExecutionType.OpaqueBehavior, ExecutionType.Virtual, ExecutionType.SubInstance,
            ExecutionType.SubTarget, ExecutionType.InterfaceRealize };
        // The distinct count equals the array length only if no two of these names share an
        // underlying value.
        Assert.Equal(kinds.Length, kinds.Distinct().Count());
    }
}
