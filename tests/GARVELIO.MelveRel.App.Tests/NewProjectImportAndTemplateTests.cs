using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A project made by 文件 > 新建 imports from ReqManager, and one made from a template keeps its content.</summary>
public class NewProjectImportAndTemplateTests
{
    private static Task<BusinessModel>? studio;

    /// <summary>
    /// The studio loaded once, in a home of its own, with a new SysML project: DataStorageService keeps the
    /// TempData folder of the home it was first used in.
    /// </summary>
    private static Task<BusinessModel> Studio() => studio ??= ValidationRunTests.LoadStudioWithNewProject("源");

    /// <summary>
    /// With no project opened from a file (no TempData yet), 文件 > 新建 and 导入 > ReqManager signed in to
    /// stubs/ReqManager: the document's three requirements come in.
    /// </summary>
    [AvaloniaFact]
    public async Task A_project_from_new_imports_a_reqmanager_documents_three_requirements()
    {
        using var server = StandIns.StartReqManager(out string url);
        var dir = Directory.CreateTempSubdirectory("new-project-").FullName;
        try
        {
            var root = await Studio();
            // As in a session where no project was opened from a file (the other test here opens one).
            string tempData = Path.Combine(Global.LocalConfigPath, "TempData");
            if (Directory.Exists(tempData)) Directory.Delete(tempData, true);
            ORMProxy.Instance().url = url;
            ORMProxy.Instance().token = ORMService.Login(url, "admin", "123456");
            // The document: a package of three requirements, written by the ORM ReqIF export and uploaded.
            var package = ValidationRunTests.Create("Package", root.Id);
            var items = new List<DataItem> { package };
            items.AddRange(new[] { "整车", "速度", "续航" }.Select(n => { var r = ValidationRunTests.Create("Requirement", package.Id); r.Value = n; return r; }));
            string file = Path.Combine(dir, "整星需求.reqif");
            Assert.True(ReqifService.ExportORMReqif(file, items.ToArray()));
            ORMService.UploadFile(file, "整星需求");

            Assert.True(DataStorageService.Instance().CreateNewProject("目标", dir, ProjectPerspective.SysML));
            var documents = new ImportRequirementViewModel();
            documents.InitData();
            Assert.True(await MainViewModel.ImportORMDocument(Assert.Single(documents.TreeDataSource).DataId, SingleApp.Instance().CurrentWork.ProjectMode.Key));

            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var requirements));
            Assert.Equal(new[] { "整车", "续航", "速度" }, requirements.Select(o => o.Value).Order());
        }
        finally
        {
            server.Kill();
            ORMProxy.Instance().token = null;
            ORMProxy.Instance()._documentIds.Clear();
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }

    /// <summary>
    /// 导出为工程模板 from a project with two packages, the template imported, 文件 > 新建 from it, then 关闭 and
    /// 打开: both packages are in the project file.
    /// </summary>
    [AvaloniaFact]
    public async Task A_project_from_a_template_holds_the_templates_packages_after_close_and_open()
    {
        await Studio();
        // The main view, whose 校验结果 panel 保存 writes.
        SimulationMenusTests.Main();
        var dir = Directory.CreateTempSubdirectory("new-project-").FullName;
        string templates = Path.Combine(ResourceViewCacheService.TemplatesDirectory, "两包");
        var archives = new List<string>();
        try
        {
            Assert.True(DataStorageService.Instance().CreateNewProject("两包源", dir, ProjectPerspective.SysML));
            archives.Add(DataStorageService.Instance().ModzipPath);
            string key = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            ValidationRunTests.Create("Package", key).Value = "动力";
            ValidationRunTests.Create("Package", key).Value = "结构";
            Assert.True(DataStorageService.Instance().SaveProjectData());
            var menu = new MenuViewModel();
            menu.ExportProjectTemplate("自定义", "两包", dir);
            _ = menu.ImportProjectTemplate(Path.Combine(dir, "两包.tpzip"));

            var dialog = new CreateNewProjectViewModel();
            dialog.InitProjectModels();
            dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Name == "两包").IsSelected = true;
            dialog.PrjName = "新";
            dialog.PrjPath = dir;
            dialog.OKCommand.Execute().Subscribe();
            Dispatcher.UIThread.RunJobs();
            string path = DataStorageService.Instance().ModzipPath;
            archives.Add(path);
            Assert.True(DataStorageService.Instance().CloseProject());
            Assert.True(DataStorageService.Instance().OpenProject(path));

            Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork.ProjectMode.Key, out List<DataItem> packages));
            Assert.Equal(new[] { "动力", "结构" }, packages.Select(o => o.Value).Order());
        }
        finally
        {
            ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.RemoveAll(o => o.Name == "两包");
            if (Directory.Exists(templates)) Directory.Delete(templates, true);
            archives.ForEach(o => FileOperationService.Instance().UnLockFile(o));
        }
    }
}
