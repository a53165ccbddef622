/*
 * Checks that the background diagram opener does nothing while IsOpening is set, and otherwise
 * asks the main view for the diagram's canvas. The main view is a Recorder proxy that records each
 * call.
 */
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.Command.Tests;

public class HideOpenDiagramTests
{
    [Fact]
    public void A_background_load_is_skipped_while_opening_and_for_a_diagram_the_main_view_already_shows()
    {
        var (mainView, calls) = Recorder<IMainViewOperate>.Create();
        var (canvas, _) = Recorder<IDiagramOperate>.Create();
        calls.Result = canvas;
        GlobalInterfaceController.Instance().MainViewOperate = mainView;
        var service = HideOpenDiagramService.Instance();

        service.IsOpening = true;
        service.OpenDiagram("d1");
        Assert.Empty(calls.Calls);

        service.IsOpening = false;
        // FindCanvasFormBy returns the canvas proxy, so d1 counts as already shown and that lookup
        // is the only call made.
        service.OpenDiagram("d1");
        Assert.Equal(new[] { "FindCanvasFormBy(d1)" }, calls.Calls);
    }
}
