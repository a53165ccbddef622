using System.Diagnostics;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The ReqManager jobs against stubs/ReqManager, started from its build output on a free loopback port.</summary>
public class ReqManagerStandInTests : IDisposable
{
    private readonly Process server;
    private readonly string url;
    /// <summary>
    /// Archive paths of the projects made by NewProject; each is unlocked in Dispose.
    /// </summary>
    private readonly List<string> archives = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own server. Clearing the
    /// token makes each test start signed out.
    /// </summary>
    public ReqManagerStandInTests()
    {
        server = StandIns.StartReqManager(out url);
        ORMProxy.Instance().token = null;
    }

    public void Dispose()
    {
        server.Kill();
        server.Dispose();
        ORMProxy.Instance().token = null;
        // These document ids live on the process-wide proxy, so they are emptied before the next
        // test runs.
        ORMProxy.Instance()._documentIds.Clear();
        archives.ForEach(o => FileOperationService.Instance().UnLockFile(o));
    }

    private string NewProject(string name)
    {
        // The services are initialised again, and the non-public InitCache of the current work is
        // invoked by reflection. The null-forgiving GetMethod call throws if that method is not
        // found.
        SingleApp.Instance().InitalizeService();
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(SingleApp.Instance().CurrentWork, null);
        string folder = Directory.CreateTempSubdirectory("orm-project-").FullName;
        Assert.True(DataStorageService.Instance().CreateNewProject(name, folder, ProjectPerspective.SysML));
        // The archive is the project name plus Global.Suffix inside the temporary folder, and it
        // is recorded for unlocking.
        archives.Add(Path.Combine(folder, name + Global.Suffix));
        // The returned key is the owner of new top-level elements and the target of imports.
        return SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
    }

    /// <summary>The ReqManager sign-in window with the stand-in's address and the given account, and its 连接.</summary>
    private void SignIn(string password)
    {
        var login = new LogInView();
        login.FindControl<TextBox>("txt_Address")!.Text = url;
        login.FindControl<TextBox>("txt_Name")!.Text = "admin";
        login.FindControl<TextBox>("txt_Pwd")!.Text = password;
        // The click is raised as a routed Click event on the single 连接 button; a missing or
        // repeated button makes Single throw.
        login.GetLogicalDescendants().OfType<Button>().Single(o => (o.Content as string) == "连接").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>
    /// A package of two requirements sent by 导出到ReqManager's steps (the package and what it holds
    /// written by the studio's ORM ReqIF export, uploaded under the package's name); returns the file.
    /// </summary>
    internal static string ExportPackage(string projectKey)
    {
        // A top-level package, made directly under the project key.
        var package = DataCreationService.GetService<INonRelationalDataCreation>("c.Package").CreateNew(projectKey);
        package.Value = "整星需求";
        // Each requirement gets a name and a text property, so the package holds two requirements.
        foreach (var (name, text) in new[] { ("速度", "不低于80km/h"), ("续航", "不少于500km") })
        {
            var requirement = DataCreationService.GetService<INonRelationalDataCreation>("c.Requirement").CreateNew(package.Id);
            requirement.Value = name;
            requirement.TrySetDataPropertyValue("text", text);
        }
        string file = Path.Combine(Global.LocalConfigPath, "TempData", "整星需求.reqif");
        var items = new List<DataItem> { package };
        // The file holds the package followed by every item the package owns.
        Assert.True(DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, package.Id, out List<DataItem> owned));
        items.AddRange(owned);
        Assert.True(ReqifService.ExportORMReqif(file, items.ToArray()));
        // The upload name comes from GetORMNewName; the import test expects the document to be
        // listed as 整星需求.
        ORMService.UploadFile(file, new MainViewModel().GetORMNewName(package.Id));
        return file;
    }

    /// <summary>The main window's model tree, showing the open project.</summary>
    private static CentralTreeViewModel Tree()
    {
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        // The main window has to be shown and laid out before its CentralTreeView and that view's
        // model can be found.
        var window = new MainWindow { Width = 1400, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var tree = (CentralTreeViewModel)window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;
        // The tree is cleared and loaded again after the window exists; later lookups by DataId
        // search AllDataSource.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return tree;
    }

    /// <summary>The node of the element is selected and right-clicked, and the menu's entry chosen.</summary>
    internal static void RightClick(CentralTreeViewModel tree, string dataId, string entry)
    {
        var node = tree.AllDataSource.Single(o => o.DataId == dataId);
        // The node is focused first, and the menu is then built for that single node.
        tree.FocusedNodeEntity = node;
        var menu = tree.CreateMenuForSingleNode(node)!;
        menu.Items.OfType<MenuItem>().Single(o => (o.Header as string) == entry).Command!.Execute(null);
        // Draining the UI queue lets the command's work finish before the caller checks results.
        Dispatcher.UIThread.RunJobs();
    }

    private static IEnumerable<string> Requirements() =>
        SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "Requirement".ToSchemaId() }, out var items) ? items.Select(o => o.Value).Order() : [];

    [AvaloniaFact]
    public async Task A_package_exported_to_reqmanager_is_listed_there_and_imports_its_two_requirements()
    {
        NewProject("源");
        // A wrong password leaves the token null, and the right one sets it.
        SignIn("wrong");
        Assert.Null(ORMProxy.Instance().token);
        SignIn("123456");
        Assert.NotNull(ORMProxy.Instance().token);
        ExportPackage(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);

        string target = NewProject("目标");
        var documents = new ImportRequirementViewModel();
        documents.InitData();
        var document = Assert.Single(documents.TreeDataSource);
        Assert.Equal("整星需求", document.Name);
        Assert.True(await MainViewModel.ImportORMDocument(document.DataId, target));

        // Both items of the uploaded package arrive in the target project.
        Assert.Equal(new[] { "续航", "速度" }, Requirements());
    }

    [AvaloniaFact]
    public async Task Submitting_reaches_reqmanager_and_refreshing_takes_a_documents_new_content()
    {
        NewProject("源");
        SignIn("123456");
        string file = ExportPackage(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
        string target = NewProject("目标");
        var documents = new ImportRequirementViewModel();
        documents.InitData();
        string documentId = Assert.Single(documents.TreeDataSource).DataId;
        Assert.True(await MainViewModel.ImportORMDocument(documentId, target));

        // 提交到ReqManager: the project's model view for the document imported.
        Assert.True(await ORMService.SubmitProject());

        // The document changes on the server (uploaded again under its name); 从ReqManager刷新 reads its items.
        File.WriteAllText(file, File.ReadAllText(file).Replace("续航", "续航里程"));
        ORMService.UploadFile(file, "整星需求");
        var items = ORMService.GetReqItems(documentId);
        // The refresh is driven directly with the items read for the document id and with the
        // target key.
        ORMService.RefreshReqItems(items, target);
        Assert.Equal(new[] { "续航里程", "速度" }, Requirements());
    }

    [AvaloniaFact]
    public async Task An_imported_documents_package_refreshes_from_reqmanager_through_its_tree_menu()
    {
        NewProject("源");
        SignIn("123456");
        string file = ExportPackage(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
        string target = NewProject("目标");
        // The tree is built before the import; RightClick later finds the imported package among
        // its nodes.
        var tree = Tree();
        var documents = new ImportRequirementViewModel();
        documents.InitData();
        string documentId = Assert.Single(documents.TreeDataSource).DataId;
        Assert.True(await MainViewModel.ImportORMDocument(documentId, target));

        // The document's package (需求文档) knows its document.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { "ORMRequirementDocument".ToSchemaId() }, out var packages));
        var package = Assert.Single(packages);
        // The package carries the server's document id under PropertyConst.DocumentID, and the
        // test checks it against the imported id.
        Assert.True(package.TryGetDataProperty(PropertyConst.DocumentID, out var document));
        Assert.Equal(documentId, document.Value);

        File.WriteAllText(file, File.ReadAllText(file).Replace("续航", "续航里程"));
        ORMService.UploadFile(file, "整星需求");
        RightClick(tree, package.Id, "从ReqManager刷新");
        Assert.Equal(new[] { "续航里程", "速度" }, Requirements());
    }

    [AvaloniaFact]
    public void A_package_exported_through_its_tree_menu_is_a_document_of_reqmanager()
    {
        string key = NewProject("源");
        var tree = Tree();
        SignIn("123456");
        var package = DataCreationService.GetService<INonRelationalDataCreation>("c.Package").CreateNew(key);
        package.Value = "整星需求";
        var requirement = DataCreationService.GetService<INonRelationalDataCreation>("c.Requirement").CreateNew(package.Id);
        requirement.Value = "速度";
        // The package and its requirement are created through the data-creation service, so they
        // are added to the tree by hand before its menu is used.
        ProductTreeServiceProxyer.Instance().AddTreeNodes(new List<DataItem> { package, requirement });

        RightClick(tree, package.Id, "导出到ReqManager");
        var documents = new ImportRequirementViewModel();
        documents.InitData();
        // After the export, the server lists exactly one document, with the package's name.
        Assert.Equal("整星需求", Assert.Single(documents.TreeDataSource).Name);
    }
}
