using System.IO.Compression;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Matlab;
using GARVELIO.MelveRel.OpenModelica;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The Modelica and Simulink imports mark the project changed; a project made from a template keeps the
/// built-in types of its properties; 从ReqManager刷新 keeps an imported link once and drops it when the server does.
/// </summary>
public class ImportsTemplateAndRefreshTests
{
    /// <summary>
    /// The cast throws if the registered main-view operator is not a MainViewModel, so a
    /// misconfigured start fails here and not later.
    /// </summary>
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>
    /// Returns an empty list when the lookup fails rather than null, so Any, Single and Empty can
    /// be called on a schema that has no items yet.
    /// </summary>
    private static List<DataItem> Items(string kind) =>
        SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { kind.ToSchemaId() }, out var items) ? items : new List<DataItem>();

    /// <summary>导入到包 > Modelica (RC.mo), then > Simulink (Engine.slx): each marks the project, and 关闭's 是 writes both blocks.</summary>
    [AvaloniaFact]
    public async Task Modelica_and_simulink_imports_mark_the_project_and_yes_on_close_writes_their_blocks()
    {
        OpenModelicaStandInTests.UseStandIn();
        var root = await T.Start();
        string folder = Directory.CreateTempSubdirectory("modelica-simulink-import-").FullName;
        // The model text is written to a fresh temp folder so the import reads a real file; the
        // ConstraintBlock checked after reopening is named RC.
        File.WriteAllText(Path.Combine(folder, "RC.mo"), OpenModelicaStandInTests.RcModel);
        await new ImportModelicaService().ImportModelicaModel(root.Id, Path.Combine(folder, "RC.mo"));
        // Flushes queued UI-thread work so the title change made by the import is visible before
        // the assertion.
        Dispatcher.UIThread.RunJobs();
        Assert.EndsWith(" *", Main.Title);

        // Clearing the mark here means the next " *" check proves the Simulink import sets it on
        // its own, not that it was left over from the Modelica import.
        Main.SetProjectStatus(ProjectStatus.None); // as 保存 leaves it
        string slx = Path.Combine(folder, "Engine.slx");
        // Engine.slx is a zip holding one entry, simulink/graphicalInterface.xml, with a single
        // Inport; the Block the test waits for is named Engine, the file's base name.
        using (var zip = ZipFile.Open(slx, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("simulink/graphicalInterface.xml").Open()))
            writer.Write("<GraphicalInterface><Inport Name=\"throttle\"/></GraphicalInterface>");
        // Not awaited: the import opens SimulinkImportOptions owned by the test window, so the
        // test polls for that dialog, closes it with true, then polls until the block exists.
        new ImportSimulinkService().ImportSimulinkModel(root.Id, slx);
        await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<SimulinkImportOptions>().Any());
        T.window.OwnedWindows.OfType<SimulinkImportOptions>().Single().Close(true);
        await SimulationMenusTests.Until(() => Items("Block").Any(o => o.Value == "Engine"));
        Assert.EndsWith(" *", Main.Title);

        // The path is read before closing so the same file can be reopened once 是 has saved it.
        string path = DataStorageService.Instance().ModzipPath;
        // Close answers the save prompt with 是; the assertion requires the close to go through.
        Assert.True(await ProjectChangedTests.Close("是"));
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.Contains(Items("ConstraintBlock"), o => o.Value == "RC");
        Assert.Contains(Items("Block"), o => o.Value == "Engine");
        // Leaves no project open for the tests that follow.
        DataStorageService.Instance().CloseProject();
    }

    /// <summary>
    /// A SysML project with a 模块定义图 and a 值属性 typed Real, 导出为工程模板, 导入工程模版, 新建 from it: the new project's
    /// 类型 row shows Real and its picker lists the built-in types.
    /// </summary>
    [AvaloniaFact]
    public async Task A_project_made_from_a_template_keeps_the_built_in_type_of_its_value_property()
    {
        // The type id that the new project's 类型 row must show as Real.
        const string sysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        T.Create(T.Create(root, "模块"), "值属性");
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        // The type is set through the property panel's row, as a user edit would set it.
        panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type").Value = sysmlReal;
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        var dir = Directory.CreateTempSubdirectory("template-types-").FullName;
        try
        {
            var menu = new MenuViewModel();
            // Writes 模板93.tpzip into dir under the group 自定义; the next line imports that file, and
            // its return value is discarded.
            menu.ExportProjectTemplate("自定义", "模板93", dir);
            _ = menu.ImportProjectTemplate(Path.Combine(dir, "模板93.tpzip"));
            var dialog = new CreateNewProjectViewModel();
            dialog.InitProjectModels();
            // Single throws unless 模板93 is listed exactly once, so this line also checks that the
            // import registered the template.
            dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Name == "模板93").IsSelected = true;
            dialog.PrjName = "新";
            dialog.PrjPath = dir;
            // OK creates the project 新 in dir; RunJobs lets the creation finish before the model
            // is searched.
            dialog.OKCommand.Execute().Subscribe();
            Dispatcher.UIThread.RunJobs();

            // Searches every business model's data models for exactly one item whose type is
            // sysmlReal, which is the value property carried over by the template.
            var property = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values)
                .Single(o => o.TryGetDataProperty("type", out var type) && type.Value == sysmlReal);
            ((IPropertyOperate)panel).ShowProperty(property);
            Dispatcher.UIThread.RunJobs();
            var row = panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");
            Assert.Equal("Real", Assert.Single(row.DisplayValue).Text);
            // A fresh picker is initialised from the row's data, key and control; its list must
            // hold the built-in Integer with its qualified library name.
            var picker = new ListyleSingleSelectEditorViewModel();
            picker.InitData(row.MainData, row.Key, row.SchemaProperty.Control);
            Assert.Contains("Integer[SysML_Profile::Libraries::PrimitiveValueTypes]", picker.ListDataSource.Select(n => n.Name));
        }
        finally
        {
            // Removes the template from the cache and deletes its folder, even after a failure, so
            // a rerun can export 模板93 again without a clash.
            ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.RemoveAll(o => o.Name == "模板93");
            Directory.Delete(Path.Combine(ResourceViewCacheService.TemplatesDirectory, "模板93"), true);
        }
    }

    /// <summary>A document with a 派生 between its two requirements: three 从ReqManager刷新 keep it once; dropped on the server, it goes.</summary>
    [AvaloniaFact]
    public async Task Refreshing_a_document_three_times_keeps_its_derive_once_and_a_dropped_one_goes()
    {
        var server = StandIns.StartReqManager(out string url);
        try
        {
            var root = await T.Start();
            ORMProxy.Instance().url = url;
            ORMProxy.Instance().token = ORMService.Login(url, "admin", "123456");
            Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "TempData")); // made by the first start of the process only
            string file = ReqManagerStandInTests.ExportPackage(root.Id);
            Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem> owned));
            // The owned child named 整星需求 is both the document source and the name it is uploaded
            // under.
            var source = owned.Single(o => o.Value == "整星需求");
            Assert.True(DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, source.Id, out List<DataItem> items));
            // A Derive from the first to the second item owned by the source, so the source needs
            // at least two items.
            var derive = DataCreationService.GetService<IRelationalDataCreation>("c.Derive").CreateNew(source.Id, items[0].Id, items[1].Id);
            // The export holds the source, its items and the Derive; upload then replaces the
            // server copy named 整星需求.
            Assert.True(ReqifService.ExportORMReqif(file, items.Append(derive).Prepend(source).ToArray()));
            ORMService.UploadFile(file, "整星需求");

            // A new project 目标 starts empty, so every Derive counted afterwards comes from the
            // import or the refreshes.
            ProjectChangedTests.NewProject("目标");
            var documents = new ImportRequirementViewModel();
            documents.InitData();
            // The server must list exactly one document; it is imported into the current project's
            // key.
            Assert.True(await MainViewModel.ImportORMDocument(Assert.Single(documents.TreeDataSource).DataId, SingleApp.Instance().CurrentWork.ProjectMode.Key));
            string package = Assert.Single(Items("ORMRequirementDocument")).Id;
            var tree = (CentralTreeViewModel)T.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
            // Three refreshes in a row must not duplicate the link: one Derive is expected after
            // them.
            for (int i = 0; i < 3; i++) ReqManagerStandInTests.RightClick(tree, package, "从ReqManager刷新");
            Assert.Single(Items("Derive"));

            // The 派生 removed on the server.
            Assert.True(ReqifService.ExportORMReqif(file, items.Prepend(source).ToArray()));
            // The document is uploaded again without the Derive, so the next refresh must remove
            // the local copy.
            ORMService.UploadFile(file, "整星需求");
            ReqManagerStandInTests.RightClick(tree, package, "从ReqManager刷新");
            Assert.Empty(Items("Derive"));
        }
        finally
        {
            // Kills the server and clears the token whether the test passed or failed, so later
            // tests see neither.
            server.Kill();
            ORMProxy.Instance().token = null;
        }
    }
}
