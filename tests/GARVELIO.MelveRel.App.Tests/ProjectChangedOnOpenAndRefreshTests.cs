/*
 * Three tests on the project-changed mark and on saving. The first edits a project, opens and
 * closes a second saved project, and expects the first to return still marked; answering 是 must
 * save the edit to its file. The second imports a document from a ReqManager server started for
 * the test, changes the document on the server, and refreshes it from the tree menu, which must
 * set the mark. The third exports a project template, then checks that 保存 still writes the
 * project's own file.
 */
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// A changed project keeps its mark when a second project is opened from disk; 从ReqManager刷新 marks the
/// project changed; after 导出为工程模板, 保存 still writes the project's own file.
/// </summary>
public class ProjectChangedOnOpenAndRefreshTests
{
    /// <summary>
    /// The main view cast to its view model; its Title carries the trailing " *" mark.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    [AvaloniaFact]
    public async Task A_changed_project_keeps_its_mark_after_a_saved_project_is_opened_and_closed_and_yes_writes_it()
    {
        var root = await TreeTablesAndChartsTests.Start();
        string path = DataStorageService.Instance().ModzipPath;
        ProjectChangedTests.NewProject("第二");
        string second = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        // With the second project closed, the package is made under the first project's root,
        // which changes that project.
        var package = TreeTablesAndChartsTests.Create(root, "包");

        // 打开 of the second project's file, not edited: no mark, and 关闭 asks nothing.
        await GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(second);
        // Opening from disk switches the storage path to the second file.
        Assert.Equal(second, DataStorageService.Instance().ModzipPath);
        Assert.DoesNotContain("*", Main.Title);
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));

        // Closing the second project brings back the first one, whose edit must still show as the
        // trailing " *".
        Assert.Equal(root.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
        Assert.EndsWith(" *", Main.Title);
        Assert.True(await ProjectChangedTests.Close("是"));
        // Reopening the first file directly must find the package, so 是 must have saved it.
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));
        DataStorageService.Instance().CloseProject();
    }

    [AvaloniaFact]
    public async Task Refreshing_a_document_from_reqmanager_marks_the_project_and_close_asks()
    {
        var server = StandIns.StartReqManager(out string url);
        try
        {
            var root = await TreeTablesAndChartsTests.Start();
            // The proxy is pointed at the local server and logged in. The token is cleared again
            // in finally.
            ORMProxy.Instance().url = url;
            ORMProxy.Instance().token = ORMService.Login(url, "admin", "123456");
            Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "TempData")); // made by the first start of the process only
            string file = ReqManagerStandInTests.ExportPackage(root.Id);
            string target = ProjectChangedTests.NewProject("目标");
            var documents = new ImportRequirementViewModel();
            documents.InitData();
            // The single listed document is imported into the target project. Exactly one
            // ORMRequirementDocument package is expected afterwards.
            Assert.True(await MainViewModel.ImportORMDocument(Assert.Single(documents.TreeDataSource).DataId, target));
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "ORMRequirementDocument".ToSchemaId() }, out var packages));
            // The status is reset so that any mark seen later comes from the refresh alone.
            Main.SetProjectStatus(ProjectStatus.None); // as 保存 leaves it

            // The document changes on the server; 从ReqManager刷新 in its package's tree menu.
            File.WriteAllText(file, File.ReadAllText(file).Replace("续航", "续航里程"));
            ORMService.UploadFile(file, "整星需求");
            var tree = (CentralTreeViewModel)TreeTablesAndChartsTests.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
            ReqManagerStandInTests.RightClick(tree, Assert.Single(packages).Id, "从ReqManager刷新");

            Assert.EndsWith(" *", Main.Title);
            // 否 closes the project without saving.
            Assert.True(await ProjectChangedTests.Close("否"));
        }
        finally
        {
            // The server process is killed even when an assertion fails.
            server.Kill();
            ORMProxy.Instance().token = null;
        }
    }

    [AvaloniaFact]
    public async Task After_export_as_project_template_save_writes_the_projects_own_file()
    {
        var root = await TreeTablesAndChartsTests.Start();
        string path = DataStorageService.Instance().ModzipPath;
        string folder = Directory.CreateTempSubdirectory("project-template-").FullName;

        // 导出为工程模板, as its dialog's 确定 goes on; then an edit and 保存.
        new MenuViewModel().ExportProjectTemplate("我的模板", "卫星模板", folder);
        // The template is written to the given folder, named after the second argument with the
        // .tpzip extension.
        Assert.True(File.Exists(Path.Combine(folder, "卫星模板.tpzip")));
        var package = TreeTablesAndChartsTests.Create(root, "包");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));

        // Reopening the original path must find the package added after the export, so the save
        // went to the project's own file.
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(package.Id, out _));
        DataStorageService.Instance().CloseProject();
    }
}
