using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 从ReqManager刷新 brings in a requirement added to the document on the server; a template exported
/// from a SysML project makes SysML projects.
/// </summary>
public class ReqManagerRefreshAndTemplateTests
{
    [AvaloniaFact]
    public async Task Refreshing_from_reqmanager_brings_in_a_requirement_added_on_the_server_and_save_keeps_it()
    {
        var server = StandIns.StartReqManager(out string url);
        try
        {
            var root = await TreeTablesAndChartsTests.Start();
            ORMProxy.Instance().url = url;
            ORMProxy.Instance().token = ORMService.Login(url, "admin", "123456");
            Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "TempData")); // made by the first start of the process only
            // ExportPackage writes its .reqif file into the TempData folder created just above,
            // then uploads it.
            string file = ReqManagerStandInTests.ExportPackage(root.Id);
            // The document as it becomes on the server: a third requirement added.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem> owned));
            // The package that ExportPackage made, found among root's children by its name.
            var source = owned.Single(o => o.Value == "整星需求");
            ValidationRunTests.Create("Requirement", source.Id).Value = "里程";
            // The file is rewritten with the package first and its three requirements after it,
            // but it is not uploaded until after the import. The target therefore starts with only
            // the two original items.
            Assert.True(DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, source.Id, out List<DataItem> items));
            Assert.True(ReqifService.ExportORMReqif(file, items.Prepend(source).ToArray()));

            ProjectChangedTests.NewProject("目标");
            var documents = new ImportRequirementViewModel();
            documents.InitData();
            Assert.True(await MainViewModel.ImportORMDocument(Assert.Single(documents.TreeDataSource).DataId, SingleApp.Instance().CurrentWork.ProjectMode.Key));
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "ORMRequirementDocument".ToSchemaId() }, out var packages));
            // Uploading under the same name replaces the server's document with the three-item
            // version.
            ORMService.UploadFile(file, "整星需求");
            var tree = (CentralTreeViewModel)TreeTablesAndChartsTests.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
            ReqManagerStandInTests.RightClick(tree, Assert.Single(packages).Id, "从ReqManager刷新");
            Assert.Contains(tree.AllDataSource, o => o.Name == "里程");

            // The path is read before saving, because the project is closed and reopened from it.
            string path = DataStorageService.Instance().ModzipPath;
            new MenuViewModel().SaveCommand.Execute().Subscribe();
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            Assert.True(DataStorageService.Instance().OpenProject(path));
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var requirements));
            // The third requirement survives save and reopen next to the two imported ones.
            Assert.Equal(new[] { "续航", "速度", "里程" }, requirements.Select(o => o.Value).Order());
            DataStorageService.Instance().CloseProject();
        }
        finally
        {
            // This runs whether or not the asserts pass: the server process is ended and the
            // shared token is cleared for later tests.
            server.Kill();
            ORMProxy.Instance().token = null;
        }
    }

    [AvaloniaFact]
    public async Task A_template_exported_from_a_sysml_project_makes_sysml_projects_by_new()
    {
        await TreeTablesAndChartsTests.Start();
        var dir = Directory.CreateTempSubdirectory("sysml-template-").FullName;
        try
        {
            var menu = new MenuViewModel();
            // The template is written into dir as 系统模板.tpzip, which is the file imported on the
            // next line.
            menu.ExportProjectTemplate("自定义", "系统模板", dir);
            _ = menu.ImportProjectTemplate(Path.Combine(dir, "系统模板.tpzip"));

            var dialog = new CreateNewProjectViewModel();
            dialog.InitProjectModels();
            // Single fails if the imported template is missing, or if its name appears more than
            // once across the groups.
            dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Name == "系统模板").IsSelected = true;
            dialog.PrjName = "新";
            dialog.PrjPath = dir;
            dialog.OKCommand.Execute().Subscribe();
            // Draining the UI queue lets project creation finish before its perspective is
            // checked.
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(ProjectPerspective.SysML, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective);
        }
        finally
        {
            // The template descriptor is removed from the shared cache and its installed folder is
            // deleted, so later tests do not list 系统模板.
            ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.RemoveAll(o => o.Name == "系统模板");
            Directory.Delete(Path.Combine(ResourceViewCacheService.TemplatesDirectory, "系统模板"), true);
        }
    }
}
