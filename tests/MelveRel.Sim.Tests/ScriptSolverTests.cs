/*
 * Tests that a JavaScriptSolver built from a CalculationModel evaluates its script against the
 * message's inputs, can call the print hook, treats an Else script as true, and writes a result
 * back only into the data center entry whose action scope matches the solver's key.
 */
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.ScriptSolver;
using Xunit;

namespace MelveRel.Sim.Tests;

public class JavaScriptSolverTests
{
    /// <summary>
    /// Builds a solver whose result is keyed "guard", with one input pin named speed holding 1.
    /// Build must run before Run. A scriptType of 1 is what the Else test passes.
    /// </summary>
    static JavaScriptSolver Solver(string script, int scriptType = 0)
    {
        var solver = new JavaScriptSolver
        {
            Calculate = new CalculationModel
            {
                Key = "guard", InstanceKey = "js-test", ContextKey = "js-test", Script = script, ScriptType = scriptType,
                InputPinParameters = { new ContextParameter { Id = "p1", Name = "speed", ConvertName = "speed", RuntimeValue = 1 } }
            }
        };
        solver.Build();
        return solver;
    }

    [Fact]
    public void Condition_reads_the_input_value_carried_by_the_message()
    {
        var msg = new CalculationMessage { InputParameters = new() { { "speed", 12 } } };

        // The message carries speed 12, so the first script is true and the second false. The
        // pin's own value of 1 would make both false.
        Assert.Equal(true, Solver("speed > 10").Run(msg)["guard"]);
        Assert.Equal(false, Solver("speed > 100").Run(msg)["guard"]);
    }

    [Fact]
    public void Script_can_call_the_builtin_print()
    {
        var printed = new List<object>();
        BelreVan.ScriptExcute.CustomizeFunctions.Logger_Output = printed.Add;

        // The message has no inputs, so the printed text takes the pin's value of 1.
        Solver("print('speed ' + speed); true").Run(new CalculationMessage { InputParameters = new() });

        Assert.Equal(new object[] { "speed 1" }, printed);
    }

    [Fact]
    public void Else_condition_holds_without_running_a_script()
    {
        Assert.Equal(true, Solver(" Else ", scriptType: 1).Run(null)["guard"]);
    }

    [Fact]
    public void A_part_script_writes_its_result_only_to_the_parameter_its_own_model_owns()
    {
        // Both entries share the instance and parameter id but differ in action scope and owner.
        // The solver key PartA and SolverPid m1 match only the first, and the second assertion
        // checks that the other entry stays 0.
        DataCenter.Instance.AddData(new DataCenterModel { InstanceId = "js-owner", sceneId = "js-owner_js-owner",
            Parameter = new ContextParameter { Id = "p", Name = "p", Type = "Real", ActionScope = "PartA", OwnerId = "m1", RuntimeValue = 0d } });
        DataCenter.Instance.AddData(new DataCenterModel { InstanceId = "js-owner", sceneId = "other",
            Parameter = new ContextParameter { Id = "p", Name = "p", Type = "Real", ActionScope = "All", OwnerId = "m2", RuntimeValue = 0d } });
        var solver = new JavaScriptSolver
        {
            Calculate = new CalculationModel { Key = "PartA", InstanceKey = "js-owner", ContextKey = "js-owner", SolverPid = "m1", Script = "p = 5;", ParaIdList = { "p" } }
        };
        solver.Build();

        solver.Run(new CalculationMessage());

        Assert.Equal(5d, Convert.ToDouble(DataCenter.Instance.GetDataByParameterId("js-owner", "p", "PartA").RuntimeValue));
        Assert.Equal(0d, Convert.ToDouble(DataCenter.Instance.GetDataByParameterId("js-owner", "p", "All").RuntimeValue));
    }
}
