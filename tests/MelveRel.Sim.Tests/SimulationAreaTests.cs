using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.Sim.DataService;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.UI.Views;
using Xunit;

namespace MelveRel.Sim.Tests;

public class SimulationAreaTests
{
    /// <summary>
    /// The studio's simulation commands (menu, diagram and table) show the simulation area and then
    /// call SimulationDiagramService.SimulationInitHandel with the chosen element; the area's view
    /// is what sets that handler.
    /// </summary>
    [AvaloniaFact]
    public void The_simulation_area_takes_over_the_start_of_a_simulation_from_the_studio()
    {
        SimulationDiagramService.Instance.SimulationInitHandel = null;

        var view = new SimulationContainerView();

        var vm = Assert.IsType<SimulationContainerViewModel>(view.DataContext);
        Assert.NotNull(SimulationDiagramService.Instance.SimulationInitHandel);
        Assert.Same(vm, SimoxController.Instance().SimulationContainer);
    }
}
