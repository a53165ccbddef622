/*
 * Builds an activity in a new studio project with flows from the initial node to a C# opaque
 * action, then to a JavaScript opaque action, then to the final node. It compiles once while the
 * C# body is broken, corrects the body, and compiles and starts the run in the same studio. The
 * simulation log cache is read after each step, so the assertions see messages from both compiles
 * and the run.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.Sim.DataService;
using System.Reactive.Linq;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class ScriptCorrectionTests
{
    /// <summary>
    /// An activity whose C# action is first entered without its closing `);`: 模型编译 fails; once corrected,
    /// 编译仿真 + 模型编译 + 开始 in the same studio runs the corrected C# action and the JavaScript one.
    /// </summary>
    [AvaloniaFact]
    public async Task A_corrected_action_script_runs_after_a_failed_compile()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("ScriptCorrection");
        var main = SimulationMenusTests.Main();
        var activity = ValidationRunTests.Create("Activity", root.Id);
        DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "");
        var initial = ValidationRunTests.Create("InitialNode", activity.Id);
        var csharp = ValidationRunTests.Create("OpaqueAction", activity.Id);
        ValidationRunTests.SetProperty(csharp, "language", "CSharp");
        // The body has no closing ");", so the first compile must fail.
        ValidationRunTests.SetProperty(csharp, "body", "CustomizeFunctions.Logger_Output(\"CS \" + (13*17)");
        var javascript = ValidationRunTests.Create("OpaqueAction", activity.Id);
        ValidationRunTests.SetProperty(javascript, "language", "JavaScript");
        ValidationRunTests.SetProperty(javascript, "body", "print(\"JS \" + (6*19));");
        var final = ValidationRunTests.Create("ActivityFinalNode", activity.Id);
        SimulationRunTests.Flow(activity, initial, csharp);
        SimulationRunTests.Flow(activity, csharp, javascript);
        SimulationRunTests.Flow(activity, javascript, final);
        var logs = SimulationLogCache.Instance.Logs;

        await SimulationMenusTests.Compile(main, activity);
        Assert.Contains(logs, l => l.msg.EndsWith("编译失败:"));

        ValidationRunTests.SetProperty(csharp, "body", "CustomizeFunctions.Logger_Output(\"CS \" + (13*17));");
        // This compile returns the simulation area, whose tool starts the run.
        var area = await SimulationMenusTests.Compile(main, activity);
        await area.SimulationTool.StartPauseCommand.Execute();
        await SimulationMenusTests.Until(() => logs.Any(l => l.msg.EndsWith("JS 114")));

        // 13*17 = 221 and 6*19 = 114; m[^6..] keeps the last six characters, "CS 221" and "JS
        // 114". The expected order shows the C# action ran before the JavaScript one, as the flows
        // require.
        Assert.Equal(new[] { "CS 221", "JS 114" }, logs.Select(l => l.msg).Where(m => m.EndsWith(" 221") || m.EndsWith(" 114")).Select(m => m[^6..]));
    }
}
