using Avalonia.Headless.XUnit;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UI.Services;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class SimulationRunTests
{
    /// <summary>
    /// 编译仿真 on an activity builds its simulation instance (SimInstanceService, as the simulation area does
    /// before it loads the jobs) from the kinds of the shipped schema, with the activity diagram to animate.
    /// </summary>
    [AvaloniaFact]
    public async Task An_activity_with_its_diagram_gives_an_activity_simulation_instance()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Simulation");
        var activity = ValidationRunTests.Create("Activity", root.Id);
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLActivityDiagram).CreateNew(activity.Id, "");
        Assert.NotNull(diagram);

        var instance = new SimInstanceService().GenerateSimInstance(activity, true);

        Assert.NotNull(instance);
        Assert.Equal(ExecutionType.Activity, instance!.Type);
        Assert.Same(activity, instance.Element);
        Assert.NotNull(instance.MapSetModel);
    }
}
