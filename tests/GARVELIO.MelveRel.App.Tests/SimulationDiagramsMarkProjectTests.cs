using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>工具's 仿真配置图 and 图形面板图, 编译仿真 of a changed project and a diagram header row mark the project as they change it.</summary>
public class SimulationDiagramsMarkProjectTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    private static List<string> Children(DataItem owner) =>
        SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem> items) ? items.Select(d => d.Id).ToList() : [];

    /// <summary>The menu command run, its 选择 dialog answered with the item and 确定.</summary>
    private static async Task Pick(ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> command, DataItem item)
    {
        command.Execute().Subscribe();
        var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.DataId == item.Id));
        dialog.ViewModel!.SelectedEntity = dialog.ViewModel.ListDataSource.First(n => n.DataId == item.Id);
        DependencyMatrixTests.Click(dialog, "确定");
        await SimulationMenusTests.Until(() => !T.window.OwnedWindows.Any());
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>After 保存, 工具 › 仿真配置图 and 工具 › 图形面板图 on the project's package each mark the project; 撤销 takes the last one away only.</summary>
    [AvaloniaFact]
    public async Task Simulation_config_and_panel_diagrams_from_tools_mark_the_project_and_are_one_undo_step_each()
    {
        var root = await T.Start();
        var menu = new MenuViewModel();
        var before = Children(root);
        foreach (var command in new[] { menu.SimConfigDiagramCommand, menu.UserInterfaceDiagramCommand })
        {
            menu.SaveCommand.Execute().Subscribe();
            Assert.DoesNotContain("*", Main.Title);
            await Pick(command, root);
            Assert.EndsWith(" *", Main.Title);
        }
        var made = Children(root).Except(before).ToList();
        Assert.Equal(2, made.Count);
        WholeCommandService.Instance().Undo();
        Assert.Equal(made.Take(1), Children(root).Except(before));
        Assert.True(await ProjectChangedTests.Close("否"));
    }

    /// <summary>
    /// A block made (title *), 工具 › 编译仿真 on it saves the project and the title loses its *; the open 模块定义图's
    /// ShowDiagramType then switched off marks it again.
    /// </summary>
    [AvaloniaFact]
    public async Task Compiling_a_changed_project_saves_it_and_a_diagram_header_row_switched_afterwards_marks_it()
    {
        var root = await T.Start();
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
        var block = T.Create(root, "模块");
        Assert.EndsWith(" *", Main.Title);

        await Pick(new MenuViewModel().BuildSimCommand, block);
        Assert.DoesNotContain("*", Main.Title);

        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowStyleProperty(vm.CurrentCanvas, vm.CurrentMapsetModel, false);
        panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == "ShowDiagramType").Value = false;
        Assert.EndsWith(" *", Main.Title);
        Assert.True(await ProjectChangedTests.Close("否"));
    }
}
