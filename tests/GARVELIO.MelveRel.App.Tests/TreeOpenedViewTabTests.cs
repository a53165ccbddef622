using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Model.Core;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Views opened by a double-click in the 工程模型 tree, and a renamed diagram's tab.</summary>
public class TreeOpenedViewTabTests
{
    private static IDockable? Tab(string id) =>
        ((MainViewModel)GlobalInterfaceController.Instance().MainViewOperate).TabContainer.FindBaseChildForm(id) as IDockable;

    /// <summary>A diagram, a 需求表, a matrix, a relation map and a Gantt chart each open as a tab; a package opens none.</summary>
    [AvaloniaFact]
    public async Task A_double_click_in_the_model_tree_opens_each_kind_of_view_and_no_tab_for_a_package()
    {
        var root = await T.Start();
        // The Gantt chart's wizard (GanttChartCreateWizardView) finished with 完成 once it shows.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        timer.Tick += (_, _) =>
        {
            if (T.window.OwnedWindows.OfType<GanttChartCreateWizardView>().FirstOrDefault() is not { } wizard) return;
            timer.Stop();
            Assert.True(wizard.ViewModel!.BtnFinishSaveData());
            wizard.Close(Ursa.Controls.DialogResult.OK);
        };
        timer.Start();
        var views = new[] { DiagramKindsTests.Bdd, T.RequirementTable, TableMatrixTests.DependencyMatrix, T.RelationMap, T.Gantt }
            .Select(kind => T.NewView(root, kind)).ToList();
        var package = T.Create(root, "包");
        // Each view opened in its tab when it was made.
        GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
        Assert.All(views, v => Assert.Null(Tab(v.Id)));

        foreach (var data in views.Append(package))
        {
            T.Click(data.Id);
            T.Click(data.Id);
        }
        Assert.All(views, v => Assert.Equal(v.Value, Tab(v.Id)?.Title));
        Assert.Null(Tab(package.Id));
    }

    /// <summary>F2 on an open diagram's node in the tree and a new name: its tab shows the new name at once.</summary>
    [AvaloniaFact]
    public async Task Renaming_an_open_diagram_with_F2_in_the_tree_renames_its_tab()
    {
        var root = await T.Start();
        // A new diagram opens in its tab.
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        T.Click(diagram.Id);

        T.window.KeyPressQwerty(PhysicalKey.F2, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        T.window.GetVisualDescendants().OfType<TextBox>().Single(b => b.IsFocused).SelectAll();
        T.window.KeyTextInput("卫星结构");
        T.window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();

        Assert.Equal("卫星结构", Tab(diagram.Id)?.Title);
    }
}
