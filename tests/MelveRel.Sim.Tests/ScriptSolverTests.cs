using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.ScriptSolver;
using Xunit;

namespace MelveRel.Sim.Tests;

public class JavaScriptSolverTests
{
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

        Assert.Equal(true, Solver("speed > 10").Run(msg)["guard"]);
        Assert.Equal(false, Solver("speed > 100").Run(msg)["guard"]);
    }

    [Fact]
    public void Script_can_call_the_builtin_print()
    {
        var printed = new List<object>();
        BelreVan.ScriptExcute.CustomizeFunctions.Logger_Output = printed.Add;

        Solver("print('speed ' + speed); true").Run(new CalculationMessage { InputParameters = new() });

        Assert.Equal(new object[] { "speed 1" }, printed);
    }

    [Fact]
    public void Else_condition_holds_without_running_a_script()
    {
        Assert.Equal(true, Solver(" Else ", scriptType: 1).Run(null)["guard"]);
    }
}
