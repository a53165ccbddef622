/*
 * Tests SolverFactory. CreateSolver picks a solver type from the model's Language, AddSolver
 * registers it and Build prepares it; Run then finds a solver by instance, context and key and
 * returns its results by key. The tests cover JavaScript constraints, the fallback when no solver
 * has the requested context, the null result for an unknown key or instance, and the empty results
 * of MATLAB and Modelica solvers when their engines are absent.
 */
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.ScriptSolver;
using Xunit;

namespace MelveRel.Sim.Tests;

public class SolverFactoryTests
{
    /// <summary>
    /// The script also serves as the key, so Run looks a solver up by the script text.
    /// </summary>
    static CalculationModel Constraint(string language, string script, string context = "ctx") => new()
    {
        Key = script, Language = language, Script = script, InstanceKey = "inst", ContextKey = context,
        InputPinParameters = { new ContextParameter { Id = "p1", Name = "speed", ConvertName = "speed", RuntimeValue = 0 } }
    };

    static CalculationMessage Speed(double speed) => new()
    {
        CalculationMessageType = CalculationMessageType.Constraint,
        InputParameters = new() { { "speed", speed } }
    };

    /// <summary>
    /// Every model passed in must build, or the test fails here.
    /// </summary>
    static SolverFactory Factory(params CalculationModel[] models)
    {
        var factory = new SolverFactory();
        foreach (var model in models)
            factory.AddSolver(factory.CreateSolver(model));
        Assert.True(factory.Build());
        return factory;
    }

    [Fact]
    public void A_javascript_constraint_is_evaluated_by_the_solver_matched_on_instance_context_and_key()
    {
        var factory = Factory(Constraint("JavaScript", "speed > 10"));

        Assert.Equal(true, factory.Run("inst", "ctx", "speed > 10", Speed(12))["speed > 10"]);
        // Keys are compared without whitespace.
        Assert.Equal(false, factory.Run("inst", "ctx", "speed>10", Speed(3))["speed > 10"]);
    }

    [Fact]
    public void Without_a_solver_of_that_context_the_one_of_the_instance_and_key_answers()
    {
        var factory = Factory(Constraint("JavaScript", "speed < 5", context: "other"));

        // The only solver has context "other", yet a Run asking for ctx still gets its result.
        Assert.Equal(true, factory.Run("inst", "ctx", "speed < 5", Speed(1))["speed < 5"]);
    }

    [Fact]
    public void A_key_no_solver_holds_gives_no_result()
    {
        var factory = Factory(Constraint("JavaScript", "speed > 10"));

        // Run returns null, not an empty dictionary, when no solver matches the key or the
        // instance.
        Assert.Null(factory.Run("inst", "ctx", "speed > 99", Speed(1)));
        Assert.Null(factory.Run("other-instance", "ctx", "speed > 10", Speed(1)));
    }

    [Fact]
    public void A_matlab_calculation_without_a_matlab_engine_on_the_machine_gives_an_empty_result()
    {
        var model = Constraint("matlab", "y = speed * 2");
        var factory = new SolverFactory();
        var solver = factory.CreateSolver(model);
        Assert.IsType<MATLABSolver>(solver);
        factory.AddSolver(solver);

        // Build is never called in this test, and Run still gives an empty result rather than
        // null.
        Assert.Empty(factory.Run("inst", "ctx", "y = speed * 2", Speed(2)));
    }

    [Fact]
    public void A_modelica_calculation_without_openmodelica_on_the_machine_gives_an_empty_result()
    {
        var factory = new SolverFactory();
        var solver = factory.CreateSolver(Constraint("modelica", "Modelica"));
        Assert.IsType<ModelicaSolver>(solver);
        factory.AddSolver(solver);

        Assert.Empty(factory.Run("inst", "ctx", "Modelica", Speed(2)));
    }
}
