/*
 * Exercises the model library client against a TeamServerHost made for each test. Plain xUnit
 * facts call the client service directly and check its replies and host.Store. The AvaloniaFact
 * tests drive the library view models and headless windows through a MainWindowScope. Each library
 * test points LocalConfiger's library server address at the host before it gets a client. Work
 * that runs asynchronously in the UI is awaited with Until, which pumps the dispatcher until a
 * condition holds. Dialogs are found as visible windows owned by the scope's main window and are
 * closed through Closed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using Grpc.Core;
using MagicOnion.Client;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using Xunit;
using static MelveRel.TeamServer.Tests.TeamCollaborationJobsTests;
using ModelibView = GARVELIO.MelveRel.Modelib.Views.ModelibView;

namespace MelveRel.TeamServer.Tests;

/// <summary>045's model library client against the stand-in.</summary>
public class ModelibTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets its own host with
    /// an empty store, and Dispose tears it down afterwards.
    /// </summary>
    private readonly TeamServerHost host = new();

    public void Dispose() => host.Dispose();

    [Fact]
    public async Task TheLibraryClientListsWhatTheLibraryHolds()
    {
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        var client = CommonCommunicationService.GetClient();
        // Two entries in order: the group g1, then the model m1 owned by it. The listing must come
        // back in this order with the owner link kept.
        var datas = new ModelibDatas();
        datas.AccessDatas.Add(new ModelibEntity { Id = "g1", Name = "动力", LibKind = ModelibKind.SoftTextured });
        datas.AccessDatas.Add(new ModelibEntity { Id = "m1", Name = "电机", OwnerId = "g1", LibKind = ModelibKind.Model });

        Assert.Equal(ResultFlag.Success, (await client.TryLogIn("admin", "123456")).Flag);
        Assert.Equal(ResultFlag.Success, (await client.TryUpdateModelibDatas(datas)).Flag);
        // An empty password and an arbitrary MAC address. With the host's default access
        // configuration the assertion below expects this to succeed.
        var access = await client.TryAccess("", new List<string> { "00-11-22-33-44-55" });
        var listed = await client.TryGetModelibDatas();

        Assert.Equal(ResultFlag.Success, access.Flag);
        // Assert.Equal compares the sequences element by element, so the server must return the
        // entries in the order they were sent.
        Assert.Equal(new[] { "动力", "电机" }, listed.Target.AccessDatas.Select(o => o.Name));
        Assert.Equal("g1", listed.Target.AccessDatas[1].OwnerId);
    }

    /// <summary>
    /// A block of the open project is imported into a library group through 模型库管理, listed in 模型库,
    /// dragged from there onto a block definition diagram: the drop downloads it and adds a copy to the
    /// diagram's package and to the diagram.
    /// </summary>
    [AvaloniaFact]
    public async Task ALibraryItemDroppedOnADiagramIsDownloadedIntoTheModel()
    {
        // NewProject loads the metamodel once per process and opens a fresh local project. Its
        // root owns the block made next.
        var root = await Studio.NewProject();
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        // The block made here is what the import dialog below must offer, matched by its Id.
        var block = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(root.Id);
        // The main view's parts, registered as at start; the trees load the project.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        // MainView is the scope's content, so its tree and menu take part in the test. Disposing
        // the scope closes any dialogs still owned and clears the lifetime.
        using var main = new MainWindowScope(new GARVELIO.MelveRel.App.Views.MainView());
        // Runs the queued UI jobs so the view's loading work is done before the tree is cleared
        // and reloaded.
        Dispatcher.UIThread.RunJobs();
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");

        var client = CommonCommunicationService.GetClient();
        // Fed the way the management dialog is fed: with the access configuration and the current
        // library list, both fetched from the host.
        var manage = new ModelibManageViewModel
        {
            ModelibAccessConfig = (await client.TryGetModelibServerAccessConfig()).Target,
            ModelibDatas = (await client.TryGetModelibDatas()).Target,
        };
        // InitData is called after both properties are assigned. ModelibGroupSource is read only
        // after that call.
        manage.InitData();
        // With null as the node, the menu offers 新建库. Its command runs asynchronously, so the next
        // line waits until the host's store holds the one entry.
        Click(manage.TreeShowPopupMenu(null!)!, "新建库");
        await Until(() => host.Store.ModelibDatas.AccessDatas.Count == 1);
        // The menu for the single group just made offers 导入模型, which opens the import dialog over
        // the main window.
        Click(manage.TreeShowPopupMenu(manage.ModelibGroupSource.Single())!, "导入模型");
        var import = await main.Owned<GARVELIO.MelveRel.Modelib.Views.ModelibImportView>();
        var chosen = ((ModelibImportViewModel)import.DataContext!).MultiSelection;
        // The import list fills asynchronously, so the block is chosen only once it appears there.
        await Until(() => chosen.SingleSelectionVM.ListDataSource.Any(n => n.DataId == block.Id));
        chosen.SingleSelectionVM.SelectedEntity = chosen.SingleSelectionVM.ListDataSource.First(n => n.DataId == block.Id);
        // AddCommand runs before OkCommand, so the chosen block is part of the selection that OK
        // sends.
        chosen.AddCommand.Execute().Subscribe();
        ((ModelibImportViewModel)import.DataContext!).OkCommand.Execute().Subscribe();
        main.Closed(import, true);
        // Two entries are expected afterwards: the group and the imported block.
        await Until(() => host.Store.ModelibDatas.AccessDatas.Count == 2);

        // A fresh library view model loads what the host now holds. The test requires
        // InitModelibData to report true.
        var library = new ModelibViewModel();
        Assert.True(await library.InitModelibData());
        // Selecting the only group fills ModelibItems with that group's entries. The block must be
        // the single one.
        library.SelectedItem = library.GroupItems.Single();
        var item = Assert.Single(library.ModelibItems);
        Assert.Equal(block.Value, item.Name);
        // The import also uploaded the block's file. The host stores it under the item's Id with
        // .zip appended.
        Assert.Contains(item.Id + ".zip", host.Store.ModelibFiles.Keys);

        // The diagram is owned by the project root, which is why the copy is looked up among the
        // root's children below.
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>("8ae70f22-58f5-41b8-baa8-f21e09c39781").CreateNew(root.Id, "");
        var vm = new ModelingDesignViewModel();
        vm.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = vm };
        var window = new Window { Content = view, Width = 1000, Height = 700 };
        // The window is shown and InitUI is run before the jobs are pumped, so the canvas is laid
        // out when its position is translated.
        window.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        var canvas = (Control)vm.CurrentCanvas;
        // A point inside the canvas at (200, 150), converted to window coordinates because the
        // headless drag events are raised on the window.
        var point = canvas.TranslatePoint(new Point(200, 150), window)!.Value;
        // What ModelibView's drag carries onto the canvas.
        var data = ModelibView.CreateDragData(item);
        // Enter, Over and Drop are sent in the order a real drag raises them, each offering Copy.
        window.DragDrop(point, RawDragEventType.DragEnter, data, DragDropEffects.Copy);
        window.DragDrop(point, RawDragEventType.DragOver, data, DragDropEffects.Copy);
        window.DragDrop(point, RawDragEventType.Drop, data, DragDropEffects.Copy);
        // The download and insert that the drop starts are asynchronous. The wait ends once a
        // Block element appears on the canvas.
        await Until(() => vm.CurrentCanvas.GetAllElement().Any(e => e.TypeID == "Block"));

        // The downloaded archive is kept under Global.LocalConfigPath in a Modelibs folder and
        // named by the item's Id.
        Assert.True(File.Exists(Path.Combine(Global.LocalConfigPath, "Modelibs", item.Id + ".zip")));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem>? children));
        // The copy has the block's name but a new Id, which sets it apart from the original block,
        // also owned by the root.
        var copy = Assert.Single(children!, d => d.Value == block.Value && d.Id != block.Id);
        Assert.Equal(block.SchemaId, copy.SchemaId);
        // The canvas element must point at the copy, not at the original block.
        Assert.True(vm.CurrentCanvas.GetAllElement().Single(e => e.TypeID == "Block").TryGetDataItem(out DataItem shown));
        Assert.Equal(copy.Id, shown.Id);
        window.Close();
    }

    /// <summary>
    /// 模型库 with no group chosen lists every entry; after 管理员登录 and 模型库管理 closes, it lists
    /// the library as reloaded.
    /// </summary>
    [AvaloniaFact]
    public async Task WithNoGroupSelectedTheListShowsTheReloadedLibraryAfterManagementCloses()
    {
        // Load returns at once after its first successful run in the process.
        await Studio.Load();
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        GARVELIO.MelveRel.DataService.CommonServiceProvider.InitService();
        using var main = new MainWindowScope();
        var client = CommonCommunicationService.GetClient();
        var datas = new ModelibDatas();
        // Only the group is on the server when the library first loads. The model entry is added
        // afterwards, so a second item can appear only if the list is reloaded.
        datas.AccessDatas.Add(new ModelibEntity { Id = "g1", Name = "动力", LibKind = ModelibKind.SoftTextured });
        await client.TryLogIn("admin", "123456");
        await client.TryUpdateModelibDatas(datas);
        var library = new ModelibViewModel();
        Assert.True(await library.InitModelibData());
        library.SearchText = "";
        datas.AccessDatas.Add(new ModelibEntity { Id = "m1", Name = "电机", OwnerId = "g1", LibKind = ModelibKind.Model });
        await client.TryUpdateModelibDatas(datas);

        // The admin login dialog opens over the main window. The forced render tick and RunJobs
        // lay it out before it is activated.
        library.AdminLoginCommand.Execute().Subscribe();
        var login = await main.Owned<GARVELIO.MelveRel.Modelib.Views.ModelibAdminLoginView>();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        login.Activate();
        var vm = (ModelibAdminLoginViewModel)login.DataContext!;
        vm.Account = "admin";
        vm.Password = "123456";
        // Accepting the login opens 模型库管理. Closing that dialog with true leads to the reload the
        // wait below looks for.
        vm.OkCommand.Execute().Subscribe();
        main.Closed(await main.Owned<GARVELIO.MelveRel.Modelib.Views.ModelibManageView>(), true);
        // Until succeeds only when the reloaded list holds both entries, the group and the model.
        await Until(() => library.ModelibItems.Count == 2);

        Assert.Equal(new[] { "动力", "电机" }, library.ModelibItems.Select(o => o.Name));
    }

    /// <summary>
    /// 管理员登录 accepted, then the library server no longer answers: 模型库管理 does not open and the
    /// connection failure is shown.
    /// </summary>
    [AvaloniaFact]
    public async Task ALibraryServerThatNoLongerAnswersAfterTheAdministratorLoginShowsTheConnectionFailure()
    {
        // The host's address is used only until the login dialog is open. The address is switched
        // before that dialog closes.
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        GARVELIO.MelveRel.DataService.CommonServiceProvider.InitService();
        using var main = new MainWindowScope();
        new ModelibViewModel().AdminLoginCommand.Execute().Subscribe();
        var login = await main.Owned<GARVELIO.MelveRel.Modelib.Views.ModelibAdminLoginView>();

        // A port that nothing listens on.
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = "127.0.0.1:1";
        main.Closed(login, true);
        // The first visible owned window after the close is expected to be the message box.
        var message = await main.Owned<Window>();

        Assert.Contains(message.GetVisualDescendants().OfType<global::MelveRel.AppFrame.UI.Views.SysMessageBoxView>(), v => v.IsVisible);
        // Dialogs counts the visible owned windows. Exactly one, the message, means 模型库管理 did not
        // open.
        Assert.Equal(1, main.Dialogs);
    }

    /// <summary>
    /// Runs the command of the menu item whose header matches. Single throws if no item or more
    /// than one item matches.
    /// </summary>
    private static void Click(ContextMenu menu, string header) =>
        menu.Items.OfType<MenuItem>().Single(i => (string?)i.Header == header).Command!.Execute(null);

    [Fact]
    public async Task AccessNeedsThePasswordAndAWhiteListedMachine()
    {
        // A direct MagicOnion client over an insecure gRPC channel to the host, without going
        // through the studio's configured client.
        var client = MagicOnionClient.Create<ICommunicationService>(new Channel(host.Address, ChannelCredentials.Insecure));
        var config = new ModelibAccessConfig { IsPasswordUsed = true, Password = "secret", IsWhiteMacUsed = true, WhiteMacs = new List<string> { "AA-BB-CC-DD-EE-FF" } };
        // Both checks are switched on, so a caller must give the password and a listed MAC
        // address.
        await client.TryUpdateModelibAccessConfig(config);

        // A wrong password with a listed MAC, then the right password with an unlisted MAC: each
        // is refused. Only both together succeed.
        Assert.Equal(ResultFlag.NotAllowed, (await client.TryAccess("other", new List<string> { "AA-BB-CC-DD-EE-FF" })).Flag);
        Assert.Equal(ResultFlag.NotAllowed, (await client.TryAccess("secret", new List<string> { "00-11-22-33-44-55" })).Flag);
        Assert.Equal(ResultFlag.Success, (await client.TryAccess("secret", new List<string> { "AA-BB-CC-DD-EE-FF" })).Flag);
    }

    [Fact]
    public async Task AnUploadedModelFileIsKeptUntilDeleted()
    {
        var client = MagicOnionClient.Create<ICommunicationService>(new Channel(host.Address, ChannelCredentials.Insecure));
        // Three bytes are uploaded as m1.zip. The two downloads that follow show a read does not
        // remove the file.
        await client.TryUploadFile(new ModelibFileInfo { FileName = "m1.zip", FileData = new byte[] { 1, 2, 3 } });

        var first = await client.TryDownloadFile("m1.zip");
        var second = await client.TryDownloadFile("m1.zip");
        await client.TryDeleteFile("m1.zip");

        Assert.Equal(new byte[] { 1, 2, 3 }, first.Target.FileData);
        Assert.Equal(new byte[] { 1, 2, 3 }, second.Target.FileData);
        // After the delete, the download reports False instead of returning data.
        Assert.Equal(ResultFlag.False, (await client.TryDownloadFile("m1.zip")).Flag);
    }
}
