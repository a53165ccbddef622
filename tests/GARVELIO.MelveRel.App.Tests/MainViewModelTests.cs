/*
 * Builds MainViewModel headless with two fresh dock containers and checks several behaviours. It
 * registers itself with GlobalInterfaceController, shows the welcome page only once, and folds the
 * bottom area when its last tab closes. A Gantt item opens in a GanttChartViewModel tab, while a
 * plain element opens none. NewMain gives each test its own view model. The controller and
 * CurrentWork are process-wide singletons, so each test sets the state it reads (project, schemas,
 * status bar) before acting.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class MainViewModelTests
{
    /// <summary>
    /// Status bar stub registered before OpenForm. Its members accept every call and do nothing.
    /// </summary>
    private class StatusBar : IBottomMenuOperate
    {
        public void ResetBtnEnable(ButtonType type, bool enable, bool isCanPresentation) { }
        public void ResetScaling(double value) { }
        public void RefreshError(string num) { }
    }

    /// <summary>
    /// Each container is the DataContext of a new AvaDockContainerView. The "as" cast gives null if
    /// that context is not an IDockContainer. Init runs only after both are assigned.
    /// </summary>
    private static MainViewModel NewMain()
    {
        // As MainView hands over its two dock areas.
        var vm = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        vm.Init();
        return vm;
    }

    [AvaloniaFact]
    public void The_main_view_registers_itself_and_shows_one_welcome_page_without_the_side_columns()
    {
        // The start page shows when no project is open.
        GARVELIO.MelveRel.DataService.DataStorageService.Instance().SetProjectInstance(null);
        var vm = NewMain();
        // Init registers the view model as MainViewOperate, so the most recently built one is the
        // registered one.
        Assert.Same(vm, GlobalInterfaceController.Instance().MainViewOperate);

        // Called twice to show that a second call adds no second welcome tab.
        vm.ShowWelcomePage();
        vm.ShowWelcomePage();

        Assert.Single(vm.TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)));
        // While the welcome page shows, both side columns have zero width.
        Assert.Equal(0, vm.LeftColumnWidth.Value);
        Assert.Equal(0, vm.RightColumnWidth.Value);

        vm.CloseWelcomePage();
        Assert.Empty(vm.TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)));
    }

    [AvaloniaFact]
    public void The_bottom_area_opens_with_the_validation_results_and_folds_away_when_they_close()
    {
        var vm = NewMain();

        // AppResult puts the validation results in the bottom container and gives the bottom row a
        // height above zero.
        vm.ShowOperateArea(OperateAreaType.AppResult);
        Assert.True(vm.IsBottomPanelVisible);
        Assert.True(vm.BottomRowHeight.Value > 0);
        Assert.Single(vm.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel)));

        // The user closes the results tab.
        vm.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel))[0].Close();
        // The close takes effect through queued UI jobs, so they are run before the folded state
        // is checked.
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(vm.BottomTabContainer.FindAllBaseChildForm());
        Assert.False(vm.IsBottomPanelVisible);
        Assert.Equal(0, vm.BottomRowHeight.Value);
    }

    [AvaloniaFact]
    public void A_Gantt_chart_opens_once_in_its_own_view_model_and_an_element_opens_nothing()
    {
        // Schemas for a diagram, for a Gantt diagram that names app-diagram, and for a block. The
        // DiagramGantt entry added next ties the Gantt schema's customization id to a diagram.
        ModelFixture.Schemas(("app-diagram", "Diagram", Array.Empty<string>()),
            ("app-gantt", "GanttDiagram", new[] { "app-diagram" }),
            ("app-block", "Block", Array.Empty<string>()));
        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Add(new DiagramGantt { Id = ModelFixture.Customization("app-gantt"), Caption = "甘特图" });
        var gantt = ModelFixture.Item("g1", "app-gantt", "计划");
        var block = ModelFixture.Item("b1", "app-block", "部件");
        ModelFixture.Load(gantt, block);
        var vm = NewMain();
        // The menu and status bar that MainView holds beside the document area.
        _ = new MenuView();
        GlobalInterfaceController.Instance().BottomMenuOperate = new StatusBar();

        // Opening the Gantt item twice must leave one tab, and opening the block must add none, as
        // the Assert.Single below checks.
        vm.OpenForm(gantt);
        vm.OpenForm(gantt);
        vm.OpenForm(block);

        var form = Assert.Single(vm.TabContainer.FindAllBaseChildForm());
        Assert.IsType<GanttChartViewModel>(form);
        Assert.Equal("g1", form.ID);
        Assert.Equal("计划", form.Caption);
        // FindTableMatrixFormBy also finds the Gantt form and returns the same instance that was
        // opened.
        Assert.Same(form, vm.FindTableMatrixFormBy(gantt));

        vm.CloseForm(gantt);
        Assert.Empty(vm.TabContainer.FindAllBaseChildForm());
    }

    [AvaloniaFact]
    public void The_main_view_opens_with_its_view_model_registered_and_the_welcome_page_shown()
    {
        // Building MainView alone, with no manual Init, creates and registers its view model and
        // the function and menu operators, and shows the welcome page.
        var view = new MainView();

        var vm = Assert.IsType<MainViewModel>(view.DataContext);
        Assert.Same(vm, GlobalInterfaceController.Instance().MainViewOperate);
        Assert.NotNull(GlobalInterfaceController.Instance().MainFuncOperate);
        Assert.IsType<MenuView>(GlobalInterfaceController.Instance().MenuViewOperate);
        Assert.Single(vm.TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)));
    }
}
