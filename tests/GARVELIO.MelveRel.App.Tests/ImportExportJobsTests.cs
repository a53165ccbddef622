/*
 * Runs the studio's import and export jobs end to end against real files in temporary folders: one
 * project archive imported into another, the import menu's entries, project templates, a
 * ReqManager sign-in and requirement import served by a local HTTP listener, XMI and MagicDraw
 * archive round trips, the SimConductor export and the HTML export. The helpers set up shared
 * process state (the SingleApp services and current project, the HOME variable, an application
 * lifetime with a main window), so the checks read results back through SingleApp and the
 * singletons. Tests that open a project unlock its archive when done, and imports that open a new
 * project unlock that one through ModzipPath.
 */
using System.IO.Compression;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.ORM;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class ImportExportJobsTests
{
    /// <summary>
    /// Directory.CreateTempSubdirectory makes a new, uniquely named folder under the system temp
    /// path on each call, so tests do not share output files.
    /// </summary>
    private static string NewDirectory() => Directory.CreateTempSubdirectory("app-io-").FullName;

    /// <summary>
    /// A new project in dir, as 新建 makes it, on the shipped metamodel loaded as the studio loads it
    /// (AppLoadingViewModel.InitCache); the caller unlocks the archive it returns.
    /// </summary>
    private static string NewProject(string dir, string name)
    {
        // InitCache is a non-public instance method of CurrentService, so reflection invokes it on
        // SingleApp's current work after the services are initialised; the ! turns a missing
        // method into an exception instead of a silent skip.
        SingleApp.Instance().InitalizeService();
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(SingleApp.Instance().CurrentWork, null);
        Assert.True(DataStorageService.Instance().CreateNewProject(name, dir, ProjectPerspective.SysML));
        // The returned path is the project name plus Global.Suffix inside dir, the archive the
        // caller must unlock.
        return Path.Combine(dir, name + Global.Suffix);
    }

    [AvaloniaFact]
    public void Importing_a_project_adds_its_packages_and_elements_to_the_open_project_with_new_ids()
    {
        var dir = NewDirectory();
        // The source project is built in memory: a package src.pkg owned by the project key src,
        // holding one block src.engine owned by the package.
        var source = new ProjectInstance { Key = "src", ProjectService = new ProjectServiceNode { Key = "src", ProjectName = "src" } };
        var package = new BusinessModel { Id = "src.pkg", OwnerId = "src", Value = "动力", SchemaId = "c.Package" };
        package.DataModels["src.engine"] = new DataItem { Id = "src.engine", Value = "发动机", OwnerId = "src.pkg", SchemaId = "c.Block" };
        source.ProjectBusiness[package.Id] = package;
        Directory.CreateDirectory(Path.Combine(dir, "~src"));
        // The project is saved as a .bin inside a ~src folder and then compressed into an archive
        // with the project suffix, the file handed to ImportProjectFile.
        ProjectExtends.SaveBinProject(source, Path.Combine(dir, "~src", "src.bin"));
        string file = Path.Combine(dir, "src" + Global.Suffix);
        FileOperationService.Instance().CompressModzip(Path.Combine(dir, "~src", "src.bin"), file);
        string target = NewProject(dir, "目标");
        var project = SingleApp.Instance().CurrentWork.ProjectMode;
        try
        {
            Assert.True(new MainViewModel().ImportProjectFile(file, project.ProjectService.Key));

            // The package must come in exactly once under a new id, directly under the target
            // project's key, and its block must be re-owned to that new id rather than to src.pkg.
            var imported = Assert.Single(project.ProjectBusiness.Values, o => o.Value == "动力");
            Assert.NotEqual("src.pkg", imported.Id);
            Assert.Equal(project.ProjectService.Key, imported.OwnerId);
            Assert.Equal(imported.Id, Assert.Single(imported.DataModels.Values, o => o.Value == "发动机").OwnerId);
            // A path to an archive that does not exist is reported as false, not thrown.
            Assert.False(new MainViewModel().ImportProjectFile(Path.Combine(dir, "none" + Global.Suffix), project.ProjectService.Key));
        }
        finally
        {
            // Runs even when an assertion fails, so the target archive's lock is always released.
            FileOperationService.Instance().UnLockFile(target);
        }
    }

    [AvaloniaFact]
    public void The_import_menu_offers_reqif_simulink_and_modelica_into_a_package()
    {
        var view = new MenuView();

        // Finds the 导入到包 submenu by its header text; Single fails if it is absent or appears
        // twice.
        var entries = view.GetLogicalDescendants().OfType<MenuItem>().Single(o => (o.Header as string) == "导入到包").Items.OfType<MenuItem>().ToList();

        var vm = (MenuViewModel)view.DataContext!;
        Assert.All(entries, o => Assert.Same(vm.ImportFileCommand, o.Command));
        // The entries must be exactly these three file types, in this order, each bound to the one
        // ImportFileCommand of the view's view model with its type as parameter.
        Assert.Equal(new object[] { ImExportFileType.ReqIF, ImExportFileType.Simulink, ImExportFileType.Modelica }, entries.Select(o => o.CommandParameter));
    }

    [AvaloniaFact]
    public void An_exported_template_holds_the_project_and_once_imported_is_offered_by_new()
    {
        var dir = NewDirectory();
        string archive = NewProject(dir, "整星模板源");
        // Loads the resource view cache, whose TemplateDescriptors list the imported template is
        // looked for in below.
        ResourceViewCacheService.Instance().InitData();
        var menu = new MenuViewModel();
        // The folder the imported 整星 template is expected to be copied into, under the shared
        // templates directory; it is deleted in finally.
        string folder = Path.Combine(ResourceViewCacheService.TemplatesDirectory, "整星");
        try
        {
            // Exports the open project as template 整星 into dir, which must yield 整星.tpzip there.
            menu.ExportProjectTemplate("自定义", "整星", dir);

            string tpzip = Path.Combine(dir, "整星.tpzip");
            using (var zip = ZipFile.OpenRead(tpzip))
            {
                // The package must hold the descriptor, the project archive under the project's
                // own name and the perspective's icon image.
                Assert.Contains(zip.Entries, o => o.FullName == "descriptor.xml");
                Assert.Contains(zip.Entries, o => o.FullName == "整星模板源" + Global.Suffix);
                Assert.Contains(zip.Entries, o => o.FullName == "SysML_Project.png");
            }

            // Registered before the closing message, which stays open here.
            _ = menu.ImportProjectTemplate(tpzip);

            // The template is found by name once, its file path points into the templates folder,
            // and both the project file and the icon were copied there.
            var template = Assert.Single(ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors, o => o.Name == "整星");
            Assert.Equal(Path.Combine(folder, "整星模板源" + Global.Suffix), template.FilePath);
            Assert.True(File.Exists(template.FilePath));
            Assert.True(File.Exists(template.Icon));
        }
        finally
        {
            // Template registration and the copied folder live in shared state outside the
            // temporary folder, so both are undone here whatever the outcome.
            ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.RemoveAll(o => o.Name == "整星");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    /// <summary>
    /// A ReqManager server for the test, answering the requests in the format the README gives:
    /// the token of a sign-in, one document, and that document's ReqIF (two requirements) only to
    /// a request that carries the token.
    /// </summary>
    private static (HttpListener Listener, string Url) ReqManagerServer()
    {
        // Binding to port 0 lets the system choose a free port, which is read and released so the
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = $"http://127.0.0.1:{port}";
        var listener = new HttpListener();
        // HttpListener requires each prefix to end with a slash.
        listener.Prefixes.Add(url + "/");
        listener.Start();
        // Two Requirement spec objects: the first has name, text and section, the second only name
        // and section.
        string reqif = """
            <?xml version="1.0" encoding="UTF-8"?>
            <REQ-IF><THE-HEADER><REQ-IF-HEADER IDENTIFIER="h"><REQ-IF-TOOL-ID>ReqManager</REQ-IF-TOOL-ID></REQ-IF-HEADER></THE-HEADER>
            <CORE-CONTENT><REQ-IF-CONTENT>
            <SPEC-TYPES><SPEC-OBJECT-TYPE IDENTIFIER="T1" LONG-NAME="Requirement"><SPEC-ATTRIBUTES>
            <ATTRIBUTE-DEFINITION-XHTML IDENTIFIER="A1" LONG-NAME="ReqIF.Name"/><ATTRIBUTE-DEFINITION-XHTML IDENTIFIER="A2" LONG-NAME="ReqIF.Text"/><ATTRIBUTE-DEFINITION-XHTML IDENTIFIER="A3" LONG-NAME="Section"/>
            </SPEC-ATTRIBUTES></SPEC-OBJECT-TYPE></SPEC-TYPES>
            <SPEC-OBJECTS>
            <SPEC-OBJECT IDENTIFIER="orm-r1"><TYPE><SPEC-OBJECT-TYPE-REF>T1</SPEC-OBJECT-TYPE-REF></TYPE><VALUES>
            <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A1</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>速度</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
            <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A2</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>不低于80km/h</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
            <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A3</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>1</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
            </VALUES></SPEC-OBJECT>
            <SPEC-OBJECT IDENTIFIER="orm-r2"><TYPE><SPEC-OBJECT-TYPE-REF>T1</SPEC-OBJECT-TYPE-REF></TYPE><VALUES>
            <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A1</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>续航</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
            <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A3</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>2</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
            </VALUES></SPEC-OBJECT>
            </SPEC-OBJECTS></REQ-IF-CONTENT></CORE-CONTENT></REQ-IF>
            """;
        // A background loop serves one request at a time while the listener runs; after Stop,
        // GetContextAsync throws and the catch ends the loop.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                // A request counts as signed in only when it carries the bearer token that the
                // token path hands out.
                bool signedIn = context.Request.Headers["Authorization"] == "Bearer tok-1";
                // The token path answers anyone; any other path without the token gets
                // invalid_token, and unknown paths reach not_found only when signed in. The ReqIF
                // is sent as Base64 of its UTF-8 bytes inside the data field.
                string body = context.Request.Url!.AbsolutePath switch
                {
                    "/oauth/token" => """{"access_token":"tok-1"}""",
                    _ when !signedIn => """{"error":"invalid_token","error_description":"未登录"}""",
                    "/api/qualera/getData" => """{"success":true,"data":[{"id":"D1","name":"整星需求"}]}""",
                    "/api/item/exportLineReqif" => "{\"success\":true,\"data\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(reqif)) + "\"}",
                    _ => """{"error":"not_found","error_description":"无此接口"}""",
                };
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                // Closing the response completes it, so the client's call returns.
                context.Response.Close();
            }
        });
        return (listener, url);
    }

    [AvaloniaFact]
    public async Task ReqManager_signs_in_keeps_the_token_and_imports_the_two_requirements_of_a_document()
    {
        // The project is created before anything else so its key can be read below.
        string archive = NewProject(NewDirectory(), "需求");
        // The fetched ReqIF goes to the work folder of the user's settings, there once a project has been opened.
        Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "TempData"));
        string projectKey = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
        var (server, url) = ReqManagerServer();
        // The token lives on the ORMProxy singleton; clearing it first means the assertion below
        // passes only if this sign-in stored it.
        ORMProxy.Instance().token = null;
        try
        {
            var login = new LogInView();
            login.FindControl<TextBox>("txt_Address")!.Text = url;
            login.FindControl<TextBox>("txt_Name")!.Text = "admin";
            login.FindControl<TextBox>("txt_Pwd")!.Text = "123456";
            // Clicking 连接 signs in with the address, name and password typed into the view's
            // boxes.
            login.GetLogicalDescendants().OfType<Button>().Single(o => (o.Content as string) == "连接").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal("tok-1", ORMProxy.Instance().token);

            var documents = new ImportRequirementViewModel();
            documents.InitData();
            // The server lists one document, so the tree must hold exactly one node.
            var document = Assert.Single(documents.TreeDataSource);
            Assert.Equal("整星需求", document.Name);

            // Imports that document's ReqIF into the open project.
            Assert.True(await MainViewModel.ImportORMDocument(document.DataId, projectKey));

            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var requirements));
            // Both spec objects must become Requirement items; their names are compared sorted, so
            // the import order does not matter.
            Assert.Equal(new[] { "续航", "速度" }, requirements.Select(o => o.Value).OrderBy(o => o));
            // Each imported requirement is given the Agreed state.
            Assert.All(requirements, o => Assert.Equal((int)DataItemState.Agreed, o.State));
        }
        finally
        {
            // Stopping the listener also ends the serving loop, and the token is cleared for later
            // tests.
            server.Stop();
            ORMProxy.Instance().token = null;
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    /// <summary>
    /// Schema id passed to the diagramming creation service for the project's diagram.
    /// </summary>
    private const string Bdd = "8ae70f22-58f5-41b8-baa8-f21e09c39781";

    /// <summary>
    /// The loading steps after the licence check (AppLoadingViewModel), then a new SysML project holding
    /// a block, a requirement and a block definition diagram under its root; the caller unlocks the archive.
    /// </summary>
    private static async Task<(string Archive, DataItem Block, DataItem Requirement, DataItem Diagram)> NewProjectWithElements()
    {
        // Each call points HOME at a new folder holding an empty Documents directory before any
        // loading step runs.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        SingleApp.Instance().InitalizeService();
        var loading = new AppLoadingViewModel();
        // The three loading steps are awaited one after another: config, then resources, then
        // cache.
        await loading.InitConfig();
        await loading.InitResources();
        await loading.InitCache();
        var folder = Path.Combine(home, "p");
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        string key = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
        // Block and requirement are created directly under the project key; their Value is the
        // name the tests look them up by.
        var block = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(key);
        block.Value = "电源";
        var requirement = DataCreationService.GetService<INonRelationalDataCreation>("c.Requirement").CreateNew(key);
        requirement.Value = "供电";
        // The requirement's text property must accept the value, or setup fails here.
        Assert.True(requirement.TrySetDataPropertyValue("text", "母线电压28V"));
        // The creation call returns an item whose id is looked up again in the current work to get
        // the stored diagram, which is then named.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(DataCreationService.GetService<IDiagramingDataCreation>(Bdd).CreateNew(key, "").Id, out var diagram));
        diagram.Value = "电源结构";
        return (Path.Combine(folder, "卫星" + Global.Suffix), block, requirement, diagram);
    }

    /// <summary>
    /// The studio shows its waiting and message windows over the desktop lifetime's main window; the
    /// headless application has none, so the test gives it one and takes it away afterwards.
    /// </summary>
    private static IDisposable MainWindow()
    {
        var main = new Window();
        // The application keeps its lifetime in a non-public instance field, found as the one
        // field of type IApplicationLifetime; Single throws if there is none or more than one.
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        // Disposing clears the lifetime before closing the window, leaving the application with no
        // lifetime again.
        return System.Reactive.Disposables.Disposable.Create(() =>
        {
            lifetime.SetValue(Application.Current, null);
            main.Close();
        });
    }

    /// <summary>
    /// Searches every business model and its data models for the item with this Value; Single fails
    /// on none or on two, so the names used must be unique in the project.
    /// </summary>
    private static DataItem Named(string value) => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values
        .SelectMany(b => new DataItem[] { b }.Concat(b.DataModels.Values)).Single(o => o.Value == value);

    [AvaloniaFact]
    public async Task An_xmi_export_holds_the_projects_elements_and_its_import_makes_a_project_with_them()
    {
        var (archive, block, requirement, diagram) = await NewProjectWithElements();
        var dir = NewDirectory();
        using (MainWindow())
        {
            // 导出XMI适配MagicDraw: the dialog's file name and folder, then its 导出.
            var export = new ExportModelViewModel { IsExportMdzip = false, ExportFileName = "卫星", SavePath = dir };
            // IsExportMdzip false makes a plain XMI file named after ExportFileName with an .xml
            // suffix.
            Assert.True(await export.ExportModeDataAsync());
        }
        string file = Path.Combine(dir, "卫星.xml");
        string text = File.ReadAllText(file);
        // The file must name the block, the requirement and the diagram, and carry the SysML Block
        // and Requirement stereotypes.
        Assert.Contains("name=\"电源\"", text);
        Assert.Contains("name=\"供电\"", text);
        Assert.Contains("<sysml:Block", text);
        Assert.Contains("<sysml:Requirement", text);
        Assert.Contains("name=\"电源结构\"", text);
        // Released before the import, which leaves a different project current; that one is
        // unlocked through ModzipPath in finally.
        FileOperationService.Instance().UnLockFile(archive);

        // 导入XMI文件 of that file: a new project named after it, holding the block and the requirement.
        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(file));
        try
        {
            Assert.Equal("卫星", SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
            Assert.Equal(ProjectPerspective.SysML, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective);
            // Imported items keep the ids and schema ids they had in the exported project.
            Assert.Equal((block.Id, "c.Block"), (Named("电源").Id, Named("电源").SchemaId));
            Assert.Equal((requirement.Id, "c.Requirement"), (Named("供电").Id, Named("供电").SchemaId));
            // The requirement's text, written as a tagged value of its stereotype, is its text again.
            Assert.True(Named("供电").TryGetDataProperty("text", out var requirementText));
            Assert.Equal("母线电压28V", requirementText.Value);
            // The diagram comes back once among the map models with its id and schema id
            // unchanged.
            Assert.Equal(diagram.SchemaId, Assert.Single(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.MapModels.Values), o => o.Id == diagram.Id).SchemaId);
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }

    [AvaloniaFact]
    public async Task The_simconductor_export_writes_the_model_for_simconductor_when_no_simconductor_address_is_set()
    {
        var (archive, _, _, _) = await NewProjectWithElements();
        // The file the export is expected to write, under TempData of the user's config folder;
        // the loop below polls it.
        string file = Path.Combine(Global.LocalConfigPath, "TempData", "SimConductor", "卫星.xmi");
        try
        {
            using (MainWindow())
            {
                // 导出Xmi适配SimConductor: SimConductor is asked for and waited for (five tries two
                // seconds apart), then the model is written to the folder it is sent from.
                new MenuViewModel().ExportXmiSimConductorCommand.Execute().Subscribe();
                // Polls every 100 ms for up to 300 tries, about 30 seconds, until the file exists
                // and ends its XMI element, so a half-written file is not read.
                for (int i = 0; i < 300 && !(File.Exists(file) && File.ReadAllText(file).Contains("</xmi:XMI>")); i++)
                {
                    await Task.Delay(100);
                }
            }
            Assert.Contains("name=\"电源\"", File.ReadAllText(file));
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    [AvaloniaFact]
    public async Task A_magicdraw_archive_export_holds_the_model_and_its_import_makes_a_project_with_it()
    {
        var (archive, block, requirement, _) = await NewProjectWithElements();
        var dir = NewDirectory();
        using (MainWindow())
        {
            // 导出MagicDraw模型: the project's model file zipped into an .mdzip.
            var export = new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "卫星", SavePath = dir };
            // IsExportMdzip true makes the export write 卫星.mdzip into SavePath.
            Assert.True(await export.ExportModeDataAsync());
        }
        string mdzip = Path.Combine(dir, "卫星.mdzip");
        // Unlocked before the import, which opens a project of its own.
        FileOperationService.Instance().UnLockFile(archive);

        // 导入MagicDraw模型, as the menu does once the dialog has given the file.
        Assert.True(FileOperationService.Instance().TryDecompressMdzip(mdzip, out string localPath, out _, true));
        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawMdzip(localPath, mdzip));
        try
        {
            // The imported block and requirement keep their exported ids.
            Assert.Equal(block.Id, Named("电源").Id);
            Assert.Equal(requirement.Id, Named("供电").Id);
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        }
    }

    [AvaloniaFact]
    public async Task A_magicdraw_archive_export_into_a_folder_that_is_gone_reports_that_nothing_was_exported()
    {
        var (archive, _, _, _) = await NewProjectWithElements();
        // A subfolder that is never created.
        var dir = Path.Combine(NewDirectory(), "gone");
        try
        {
            using (MainWindow())
            {
                // The export reports false instead of creating the folder, and no archive appears
                // there.
                Assert.False(await new ExportModelViewModel { IsExportMdzip = true, ExportFileName = "卫星", SavePath = dir }.ExportModeDataAsync());
            }
            Assert.False(File.Exists(Path.Combine(dir, "卫星.mdzip")));
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    [AvaloniaFact]
    public async Task The_html_export_writes_a_page_listing_the_elements_with_their_property_pages_and_the_diagram_image()
    {
        var (archive, block, requirement, diagram) = await NewProjectWithElements();
        var dir = NewDirectory();
        try
        {
            // 导出Html: the folder chosen in the dialog, then its 确定.
            Assert.True(new ExportToHtmlViewModel { FolderPath = dir }.Export());

            string page = File.ReadAllText(Path.Combine(dir, "index.html"));
            Assert.Contains("电源", page);
            Assert.Contains("供电", page);
            Assert.Contains("电源结构", page);
            // Each element gets its own properties page, named after its id, under properties.
            Assert.True(File.Exists(Path.Combine(dir, "properties", block.Id + ".properties.html")));
            Assert.True(File.Exists(Path.Combine(dir, "properties", requirement.Id + ".properties.html")));
            // The diagram's node points at its picture (drawn into images/ by the studio's renderer; the
            // headless one of the tests writes none).
            Assert.Contains($"data-png-path=\"images/{diagram.Id}.png\"", page);
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(archive);
        }
    }
}
