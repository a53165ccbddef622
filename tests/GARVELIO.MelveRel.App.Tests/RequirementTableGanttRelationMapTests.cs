/*
 * Checks three studio views on a project built with TreeTablesAndChartsTests' Start, Create and
 * NewView helpers: a relation map's 从视图移除, a requirement table's 从模型删除 of a parent that has a
 * child, and a Gantt chart's toolbar. Each view is opened through the main view model, changed
 * through its view model or toolbar commands, and then the project is saved, closed and reopened
 * by SaveCloseOpen before the reopened view is checked. All tests share the main window, the main
 * view model reached through GlobalInterfaceController, and the DataStorageService singleton.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.GanttChart.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using System.Reactive.Linq;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 需求表's delete of a parent with a child, the 甘特图's toolbar, and the 关系图's 从视图移除 kept on reopening.</summary>
public class RequirementTableGanttRelationMapTests
{
    /// <summary>
    /// The cast throws if MainViewOperate holds another type.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>
    /// Opens the view in the tab container and asserts that the form registered under the view's Id
    /// is a T1; IsType fails on any other type or on null.
    /// </summary>
    private static T1 Opened<T1>(DataItem view) where T1 : class
    {
        Main.OpenForm(view);
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<T1>(Main.TabContainer.FindBaseChildForm(view.Id));
    }

    /// <summary>保存 as the menu runs it, 关闭, and 打开 of the same file.</summary>
    private static async Task SaveCloseOpen()
    {
        // The menu view model is the DataContext of the single MenuView in the main window; Single
        // throws if there is not exactly one.
        var menu = (MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
        menu.SaveCommand.Execute().Subscribe();
        // The file path is read before the project is closed, so the same file can be opened again
        // afterwards.
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        // After opening, the project is set to local mode and the trees are loaded again, as after
        // creating a project.
        Assert.True(DataStorageService.Instance().OpenProject(path));
        DataStorageService.Instance().ResetProjectMode(GARVELIO.MelveRel.CommonClass.ProjectMode.Local);
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
    }

    /// <summary>
    /// Pkg17 with requirements 速度, 重量, 续航, blocks 电机 and 电池, 电机 满足 速度: on its 关系图, 重量 and 续航 taken off with
    /// 从视图移除 stay hidden after 保存, 关闭 and 打开, and the others stay shown.
    /// </summary>
    [AvaloniaFact]
    public async Task Elements_removed_from_a_relation_map_stay_hidden_after_reopening()
    {
        var root = await T.Start();
        var package = T.Create(root, "包");
        var (speed, weight, range) = (T.Create(package, "需求"), T.Create(package, "需求"), T.Create(package, "需求"));
        var (motor, battery) = (T.Create(package, "模块"), T.Create(package, "模块"));
        // A Satisfy relation from 电机 to 速度 gives the map a link between a block and a requirement.
        DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(package.Id, motor.Id, speed.Id);
        var map = T.NewView(package, T.RelationMap);
        var vm = Opened<RelationMapViewModel>(map);
        // The set of business ids of the relation nodes the diagram holds, so two maps can be
        // compared by the items they show.
        HashSet<string> Shown(RelationMapViewModel m) => m.relationDiagram.GetAllElement().OfType<RelationNode>().Select(n => n.BusinessID).ToHashSet();
        foreach (var hidden in new[] { weight, range })
        {
            // Each node is selected on its own before 从视图移除, so each command removes just that one
            // element.
            vm.relationDiagram.SetElementSelected(vm.relationDiagram.GetAllElement().OfType<RelationNode>().Single(n => n.BusinessID == hidden.Id));
            vm.RemoveFromViewCommand.Execute().Subscribe();
        }
        // Views are closed before saving, so the map checked after reopening is a new view model
        // built from the saved file.
        Main.CloseAllView();
        await SaveCloseOpen();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(map.Id, out var reopened));
        var shown = Shown(Opened<RelationMapViewModel>(reopened!));

        // Superset checks that the shown set holds only the package, 速度, 电机 and 电池; it does not
        // require all four to be shown.
        Assert.Superset(new HashSet<string> { package.Id, speed.Id, motor.Id, battery.Id }, shown);
        Assert.DoesNotContain(weight.Id, shown);
        Assert.DoesNotContain(range.Id, shown);
    }

    /// <summary>
    /// A 需求表 of Pkg17: 末尾新建 a requirement, 新建子级 under it, then 从模型删除 of the parent: neither comes back after
    /// 刷新 or after 保存, 关闭 and 打开.
    /// </summary>
    [AvaloniaFact]
    public async Task A_requirement_deleted_from_a_table_does_not_bring_back_its_child()
    {
        var root = await T.Start();
        var package = T.Create(root, "包");
        T.Create(package, "需求");
        var table = T.NewView(package, T.RequirementTable);
        var vm = Opened<TableViewModel>(table);
        List<string> Rows(TableViewModel m) => m.BaseTable.GetAllTableRows().Select(r => r.DataId).ToList();
        // Runs the single item under the context-menu group with this header, passing that item's
        // own parameter; Single fails if the group holds more or fewer items.
        void New(string group)
        {
            var menu = vm.GetCreateContextMenu().Items.OfType<MenuItem>().Single(m => (string?)m.Header == group);
            menu.Items.OfType<MenuItem>().Single().Command!.Execute(menu.Items.OfType<MenuItem>().Single().CommandParameter);
            Dispatcher.UIThread.RunJobs();
        }
        // The table is filled asynchronously, so this waits for the row of the requirement created
        // earlier.
        await SimulationMenusTests.Until(() => Rows(vm).Count == 1);
        var before = Rows(vm);
        New("末尾新建");
        // The new requirement is the one row that was not there before 末尾新建.
        var parent = Assert.Single(Rows(vm).Except(before));
        vm.BaseTable.SelectedRow = vm.BaseTable.GetAllTableRows().Single(r => r.DataId == parent);
        New("新建子级");
        // The child is found through the parent as its owner, and Assert.Single requires exactly
        // one.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(parent, out List<DataItem> children));
        var child = Assert.Single(children).Id;
        vm.BaseTable.SelectedRow = vm.BaseTable.GetAllTableRows().Single(r => r.DataId == parent);
        var menu = new ContextMenu();
        vm.FillDataItemMenu(menu, false);
        menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == "从模型删除").Command!.Execute(null);
        // The command's result is itself a task, so the second await waits for the refresh to
        // finish.
        await await vm.RefreshCommand.Execute();
        // The first requirement stays, so at least one row marks the end of the refresh.
        await SimulationMenusTests.Until(() => Rows(vm).Count >= 1);
        Assert.DoesNotContain(Rows(vm), r => r == parent || r == child);

        Main.CloseAllView();
        await SaveCloseOpen();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(table.Id, out var reopened));
        var again = Opened<TableViewModel>(reopened!);
        await SimulationMenusTests.Until(() => Rows(again).Count >= 1);
        Assert.DoesNotContain(Rows(again), r => r == parent || r == child);
    }

    /// <summary>
    /// A 甘特图 made by its wizard with rows 速度 and 续航 shows its toolbar, whose 刷新 keeps both rows; 新建元素's 需求
    /// adds a third, 从视图删除 takes the clicked row off and 显示设置区域 shows the settings, both kept after
    /// 保存, 关闭 and 打开.
    /// </summary>
    [AvaloniaFact]
    public async Task A_gantt_chart_shows_its_toolbar()
    {
        var root = await T.Start();
        var requirements = new[] { T.Create(root, "需求"), T.Create(root, "需求") };
        // The wizard (GanttChartCreateWizardView): both requirements added on its second page, then 完成.
        IEnumerable<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> All(IEnumerable<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>? nodes) => nodes?.SelectMany(n => All(n.SubNodes).Prepend(n)) ?? [];
        // The timer is started before the chart is created, so its ticks can answer the creation
        // wizard that NewView opens.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        timer.Tick += (_, _) =>
        {
            // The wizard is answered only once its phase picker is a MultiSelectionViewModel whose
            // tree already lists both requirements.
            if (T.window.OwnedWindows.OfType<GARVELIO.MelveRel.PubControl.GanttChartCreateWizardView>().FirstOrDefault() is { } wizard
                && wizard.ViewModel?.UcSelectPhasesView?.DataContext is GARVELIO.MelveRel.PubControl.ViewModels.MultiSelectionViewModel picker
                && requirements.All(r => All(picker.SingleSelectionVM.TreeDataSource).Any(n => n.DataId == r.Id)))
            {
                // Stopped first so that later ticks do not answer the wizard a second time.
                timer.Stop();
                foreach (var requirement in requirements)
                {
                    picker.SingleSelectionVM.SelectedEntity = All(picker.SingleSelectionVM.TreeDataSource).First(n => n.DataId == requirement.Id);
                    picker.AddCommand.Execute().Subscribe();
                }
                wizard.ViewModel!.BtnFinishSaveData();
                wizard.Close(Ursa.Controls.DialogResult.OK);
            }
        };
        timer.Start();
        var gantt = T.NewView(root, T.Gantt);
        (GanttChartViewModel, GanttChartView, Window) Show(DataItem chart)
        {
            // Each call builds a new view model from the chart item and hosts the view in its own
            // 900 × 600 window; InitUI runs after the window is shown.
            var vm = new GanttChartViewModel();
            vm.InitData(chart, false);
            var view = new GanttChartView { DataContext = vm };
            var window = new Window { Content = view, Width = 900, Height = 600 };
            window.Show();
            view.InitUI();
            Dispatcher.UIThread.RunJobs();
            return (vm, view, window);
        }
        var (vm, view, window) = Show(gantt);
        // Toolbar buttons are found by their tooltip text, and Single requires exactly one match.
        Button Tool(GanttChartView v, string tip) => v.GetVisualDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == tip);
        // Row IDs are made distinct and sorted, so they can be compared with a sorted id list
        // whatever the table's row order.
        IEnumerable<string> Rows(GanttChartViewModel m) => m.MelveRelGanttPliot.TableGrid.GetAllRows().Select(r => r.ID).Distinct().Order();

        var refresh = Tool(view, "刷新");
        Assert.True(refresh.IsEffectivelyVisible);
        refresh.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(requirements.Select(r => r.Id).Order(), Rows(vm));

        Assert.True(Tool(view, "新建元素").IsEffectivelyEnabled);
        var create = vm.GetCreateContextMenu().Items.OfType<MenuItem>().First(m => (string?)m.Header == "需求");
        create.Command!.Execute(create.CommandParameter);
        Dispatcher.UIThread.RunJobs();
        var entries = vm.BaseGanttChart.EntryData.ToList();
        // The two requirements from the wizard plus the one made through 新建元素 give three entries.
        Assert.Equal(3, entries.Count);
        Assert.Equal(entries.Order(), Rows(vm));
        var show = Tool(view, "显示设置区域");
        Assert.True(show.IsEffectivelyEnabled);
        show.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(vm.IsVisibleHead);
        // A click on the first row selects it for the toolbar's 从视图删除.
        var at = vm.MelveRelGanttPliot.TableGrid.TranslatePoint(new Avalonia.Point(30, 75), window)!.Value;
        window.MouseDown(at, Avalonia.Input.MouseButton.Left);
        window.MouseUp(at, Avalonia.Input.MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        // Exactly one row must be selected after the click; its ID is the one 从视图删除 should take
        // off.
        var removed = Assert.Single(vm.MelveRelGanttPliot.TableGrid.GetAllRows(), r => r.IsSelected).ID;
        var remove = Tool(view, "从视图删除");
        Assert.True(remove.IsEffectivelyVisible && remove.IsEffectivelyEnabled);
        remove.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        var kept = entries.Where(id => id != removed).ToList();
        Assert.Equal(kept, vm.BaseGanttChart.EntryData); // the rows it rebuilds from (the table's AllRows keeps old rows)

        // The chart's own window is closed and every view is closed before saving, so the chart
        // checked afterwards is rebuilt from the file.
        window.Close();
        Main.CloseAllView();
        await SaveCloseOpen();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(gantt.Id, out var reopened));
        var (again, _, _) = Show(reopened!);
        // After reopening, the rows must be the entries that were kept, and the settings area must
        // still be shown.
        Assert.Equal(kept.Order(), Rows(again));
        Assert.True(again.IsVisibleHead);
    }
}
