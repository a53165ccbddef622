using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BelreVan.ScriptExcute;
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

    /// <summary>
    /// A script's question (CustomizeFunctions.ConditionalSelection) asked on the UI thread opens a 是/否 box
    /// and returns the answer.
    /// </summary>
    [AvaloniaFact]
    public void A_script_question_asked_on_the_ui_thread_gets_the_users_answer()
    {
        _ = new SimulationContainerView();
        using var answer = Window.WindowOpenedEvent.AddClassHandler<Window>((box, _) => Dispatcher.UIThread.Post(() =>
            box.GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "是").RaiseEvent(new RoutedEventArgs(Button.ClickEvent))));
        // Without a box the question would wait for ever; a job that throws ends the wait.
        using var noBox = DispatcherTimer.RunOnce(() => Dispatcher.UIThread.Post(() => throw new TimeoutException("no question box")), TimeSpan.FromSeconds(10));

        Assert.True(CustomizeFunctions.ConditionalSelection("继续？"));
    }
}
