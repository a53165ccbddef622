/*
 * Checks more paths to the changed mark: a changed project that becomes current again, the Excel
 * import dialogs, and model commands sent through MediatR. It also checks the save result when the
 * save-as file can't be written. The tests reuse ProjectChangedTests to open a second project and
 * answer the close prompt, and ReqifExcelTests to find and click dialogs. The Excel test and the
 * save test replace app services through reflection, and the Excel test puts the service provider
 * back with InitService before it closes.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Controllers;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.Views;
using MediatR;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// A changed project keeps its mark when it becomes current again; 导入 > Excel文件 and the local API's
/// edits mark the project changed, so 关闭 asks.
/// </summary>
public class ProjectStatusTests
{
    /// <summary>
    /// Casts the frame's main-view interface to the app's view model for Title and
    /// SetProjectStatus.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>The save picker, answering with a file in a folder that is not there, so writing it throws.</summary>
    public class MissingFolderPicker : DispatchProxy
    {
        /// <summary>
        /// Every call on the proxy lands here. SaveFilePickerAsync answers with another proxy of
        /// this type as the picked file, whose Path getter returns a file inside a fresh GUID
        /// folder that does not exist. Any other member throws NotSupportedException.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(IStorageProvider.SaveFilePickerAsync) => Task.FromResult<IStorageFile?>(Create<IStorageFile, MissingFolderPicker>()),
            "get_Path" => new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Copy.garvelio")),
            _ => throw new NotSupportedException(method.Name),
        };
    }

    [AvaloniaFact]
    public async Task A_changed_project_current_again_after_another_is_closed_keeps_its_mark_and_close_asks_and_yes_writes_it()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var package = TreeTablesAndChartsTests.Create(root, "包");
        string path = DataStorageService.Instance().ModzipPath;
        ProjectChangedTests.NewProject("第二");
        // The new project is current and unchanged, so its title carries no mark even though the
        // first project was edited.
        Assert.DoesNotContain("*", Main.Title);

        // Closing the unchanged second project needs no answer, and the first project becomes
        // current again.
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));

        Assert.Equal(root.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
        // The first project's mark is shown again once it is current.
        Assert.EndsWith(" *", Main.Title);
        Assert.True(await ProjectChangedTests.Close("是"));
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));
        DataStorageService.Instance().CloseProject();
    }

    [AvaloniaFact]
    public async Task An_excel_import_of_two_rows_marks_the_project_and_close_asks()
    {
        var opened = new List<Window>();
        // Every window opened from here on is recorded, so each import dialog can be found as it
        // appears.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await TreeTablesAndChartsTests.Start();
        var table = new System.Data.DataTable("需求");
        table.Columns.Add("名称");
        table.Rows.Add("速度");
        table.Rows.Add("续航");
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        // A one-column sheet, a 名称 header with two rows, is written to a temp .xlsx file for the
        // import to read.
        Assert.True(ExcelHelpService.Instance().ExportDataTableToExcel(table, file, "需求"));
        var services = new ServiceCollection();
        services.AddSingleton<IFileOperateService>(new ReqifExcelTests.PickedFile(file));
        // The static ServiceProvider is replaced through reflection with one whose
        // IFileOperateService answers each file pick with this file; InitService puts the app's
        // services back near the end.
        typeof(CommonServiceProvider).GetProperty(nameof(CommonServiceProvider.ServiceProvider))!.SetValue(null, services.BuildServiceProvider());

        // 文件 > 导入 > 导入Excel文件: the file, the element kind, the property, the target, 一键同名连接, 确定.
        new MenuViewModel().ImportExcelCommand.Execute().Subscribe();
        var vm = (await ReqifExcelTests.Opened<GARVELIO.MelveRel.UI.Excel.Views.ImportFromExcelView>(opened)).ViewModel!;
        vm.SelectPathCommand.Execute().Subscribe();
        // RunJobs drains the dispatcher, so the picked path and each dialog's choice reach the
        // view model before the next step.
        Dispatcher.UIThread.RunJobs();
        vm.btnElementTypeCommand.Execute().Subscribe();
        var kinds = await ReqifExcelTests.Opened<ElementTypeSingleSelectionView>(opened);
        // The requirement kind is searched one level down, among the children of the kind tree's
        // top nodes.
        kinds.ViewModel!.SelectedEntity = kinds.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).First(n => n.Id == "sysml.Requirement");
        ReqifExcelTests.Click(kinds, "确定");
        Dispatcher.UIThread.RunJobs();
        vm.btnPropertiesToMapCommand.Execute().Subscribe();
        var columns = await ReqifExcelTests.Opened<PropertySelectionView>(opened);
        columns.ViewModel!.UcCheckTreeViewModel.TreeDataSource.SelectMany(n => n.SubNodes).First(n => n.Name == "名称").IsChecked = true;
        ReqifExcelTests.Click(columns, "确定");
        Dispatcher.UIThread.RunJobs();
        vm.btnTargetScopeCommand.Execute().Subscribe();
        var target = await ReqifExcelTests.Opened<ProjectTreeSingleSelectionView>(opened);
        // The target tree fills later than the dialog opens, so the test waits for the root node
        // before selecting it.
        await SimulationMenusTests.Until(() => target.ViewModel!.TreeDataSource.Any(n => n.DataId == root.Id));
        target.ViewModel!.SelectedEntity = target.ViewModel.TreeDataSource.Single(n => n.DataId == root.Id);
        ReqifExcelTests.Click(target, "确定");
        Dispatcher.UIThread.RunJobs();
        vm.AutoConnectCommand.Execute().Subscribe();
        // None of the choices made in the dialog marks the project; only OK does.
        Assert.DoesNotContain("*", Main.Title);
        vm.OKCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();

        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem> made));
        // Only the requirements under root are compared, sorted by value, so other children and
        // creation order don't matter.
        Assert.Equal(new[] { "续航", "速度" }, made.Where(r => r.SchemaId == "Requirement".ToSchemaId()).Select(r => r.Value).OrderBy(n => n));
        Assert.EndsWith(" *", Main.Title);
        // The app's services are restored before the close, so the prompt is not served by the
        // test's container.
        CommonServiceProvider.InitService();
        Assert.True(await ProjectChangedTests.Close("否"));
    }

    [AvaloniaFact]
    public async Task A_block_made_and_an_element_renamed_through_the_api_mark_the_project_and_close_asks()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var services = new ServiceCollection();
        // The mediator is built in a fresh container, with its handlers registered from the
        // assembly holding ModelController.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(ModelController).Assembly));
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();
        string project = DataStorageService.Instance().ProjectInstance.Key;

        // Creates a Block under root, passing an empty list as the last argument; Data is the new
        // item.
        var block = (await mediator.Send(new CreateModelCommand(project, root.Id, "Block", new List<string>()))).Data;
        // The title is polled because the mark may come after the send has returned.
        await SimulationMenusTests.Until(() => Main.Title.EndsWith(" *"));
        Assert.EndsWith(" *", Main.Title);
        // The status is cleared, so the rename has to set the mark again by itself.
        Main.SetProjectStatus(ProjectStatus.None); // as 保存 leaves it
        // The rename's result must carry code 1000.
        Assert.Equal(1000, (await mediator.Send(new UpdateModelNameCommand(project, block.Id, "发动机"))).Code);
        await SimulationMenusTests.Until(() => Main.Title.EndsWith(" *"));

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(block.Id, out var made));
        Assert.Equal("发动机", made.Value);
        Assert.EndsWith(" *", Main.Title);
        Assert.True(await ProjectChangedTests.Close("否"));
    }

    [AvaloniaFact]
    public async Task Saving_a_project_without_a_working_folder_returns_false_when_the_save_as_file_cannot_be_written()
    {
        await TreeTablesAndChartsTests.Start();
        // TopLevel's non-public field of type IStorageProvider is found by its type and set on the
        // main window, so the save-as picker becomes the proxy.
        typeof(TopLevel).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IStorageProvider))
            .SetValue(TreeTablesAndChartsTests.window, DispatchProxy.Create<IStorageProvider, MissingFolderPicker>());
        // With WorkDir empty, the save asks for a save-as file, and the proxy answers with a path
        // in a folder that is missing.
        DataStorageService.Instance().ProjectInstance.ProjectService.WorkDir = "";
        // A save that never comes back would hang the test; the timer ends it instead.
        using var hung = new Timer(_ => Dispatcher.UIThread.Post(() => throw new TimeoutException("保存 did not come back")), null, 10000, Timeout.Infinite);

        // Writing into the missing folder must end in false, not in an exception or a hang.
        Assert.False(DataStorageService.Instance().SaveProjectData());
    }
}
