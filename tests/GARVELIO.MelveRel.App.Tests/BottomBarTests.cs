/*
 * Checks that the bottom bar's controls follow the open tab: with a block definition diagram view
 * open, the zoom slider and the grid, fit and presentation buttons are enabled. After a dependency
 * matrix view is opened, only presentation stays enabled, while zoom and grid are disabled. Fit is
 * not checked for the matrix.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.DataService;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The bottom bar's zoom slider, 网格显示, 铺满 and 演示模式 follow the view whose tab is open.</summary>
public class BottomBarTests
{
    [AvaloniaFact]
    public async Task A_diagram_tab_enables_the_zoom_grid_fit_and_presentation_and_a_matrix_tab_its_presentation_only()
    {
        var root = await T.Start();
        var main = (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
        var bar = T.window.GetVisualDescendants().OfType<BottomMenuView>().Single();
        // Each button is found by its tooltip text, so each tip must match exactly one button in
        // the bar. IsEffectivelyEnabled also goes false when an ancestor control is disabled.
        bool Enabled(string tip) => bar.GetVisualDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == tip).IsEffectivelyEnabled;
        bool Zoom() => bar.GetVisualDescendants().OfType<Slider>().Single().IsEffectivelyEnabled;

        main.OpenForm(T.NewView(root, DiagramKindsTests.Bdd));
        // Queued UI jobs run here so the bar has reacted to the newly opened tab before its
        // controls are read.
        Dispatcher.UIThread.RunJobs();
        Assert.True(Zoom() && Enabled("网格显示") && Enabled("铺满") && Enabled("演示模式"));

        main.OpenForm(T.NewView(root, TableMatrixTests.DependencyMatrix));
        Dispatcher.UIThread.RunJobs();
        // The tuple is compared as a whole, so a mismatch reports all three states at once.
        Assert.Equal((false, false, true), (Zoom(), Enabled("网格显示"), Enabled("演示模式")));
    }
}
