/*
 * Tests 更新工程, 历史追溯, 版本对比 and 权限设置 of a team project with two members, admin and bob, against a
 * TeamServerHost made for each test. TwoMembers and ProjectOfTwoMembers sign both users in, make
 * the team, add bob and create prj-1 with its package pkg-1. Submit adds one block as a given user
 * and marks its description. The tests switch the shared bll's CurrentUser to act as one member or
 * the other, open dialogs through the menu or the bll, and drive them through MainWindowScope.
 * Nodes reads the tree's view model and Shown counts the rendered items, so each test can check
 * both.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;
using static MelveRel.TeamServer.Tests.TeamCollaborationJobsTests;

namespace MelveRel.TeamServer.Tests;

/// <summary>更新工程, 历史追溯, 版本对比 and 权限设置 of a team project, through the studio's menu and 004's own dialogs against the stand-in.</summary>
public class TeamHistoryTests : IDisposable
{
    private const string ProjectId = "prj-1";
    private const string PackageId = "pkg-1";
    private readonly TeamServerHost host = new();
    private readonly ICollaborationService service;
    /// <summary>
    /// The process-wide instance from CooperationProxy. TwoMembers sets its address, user and team
    /// space anew for each test.
    /// </summary>
    private readonly CooperationBll bll = (CooperationBll)CooperationProxy.GetInstance();

    public TeamHistoryTests()
    {
        service = CooperationProxy.GetClientService(host.Address);
    }

    /// <summary>
    /// The done-when chain: a local project with an element is transferred; bob opens it, adds an
    /// element and submits it with a description; admin, still at the first version, 更新工程 from
    /// the menu: the tree shows the project once and bob's element once; so again after 打开团队工程
    /// on the open project.
    /// </summary>
    [AvaloniaFact]
    public async Task AMembersSubmitShowsOnceInTheOtherMembersTreeAfterUpdate()
    {
        // A local project with one block, made before any team exists. That block must still be
        // there after the transfer.
        var root = await Studio.NewProject();
        var local = NewElement(root, "c.Block");
        SwitchProjectsService.Instance().AddProject();
        // The main view's parts, registered as at start.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var mainView = new GARVELIO.MelveRel.App.Views.MainView();
        using var main = new MainWindowScope(mainView);
        // The tree and menu view models are taken from the rendered MainView, so commands run as
        // the menu itself would run them.
        var tree = (GARVELIO.MelveRel.Tree.ViewModels.CentralTreeViewModel)mainView.GetVisualDescendants().OfType<GARVELIO.MelveRel.Tree.Views.CentralTreeView>().Single().DataContext!;
        var menu = (GARVELIO.MelveRel.App.ViewModels.MenuViewModel)mainView.GetVisualDescendants().OfType<GARVELIO.MelveRel.App.Views.MenuView>().Single().DataContext!;
        // bob is already a member here, so the join function returned as the third value is not
        // needed.
        var (admin, bob, _) = await TwoMembers();
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        try
        {
            // 转为团队工程 into the team's space, as its form returns it.
            var named = new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "卫星", WorkDir = bll.CollaborativeSpace.SpaceId } };
            Assert.True(await proxy.TransferToTeamProject(named, DataStorageService.Instance().ModzipPath));
            // The key read after the transfer is the team project's Id, used by every later step.
            var projectId = DataStorageService.Instance().ProjectInstance.ProjectService.Key;

            bll.CurrentUser = bob;
            Assert.True(await proxy.OpenTeamProject(projectId, true));
            // As bob: open the team project and add a block under its root node.
            var added = NewElement(Item(projectId), "c.Block");
            // The submit waits on the description dialog, so it is awaited only after that dialog
            // is closed.
            var submit = proxy.SubmitTeamProject();
            var specification = await main.Owned<ChangeSpecificationView>();
            ((ChangeSpecificationViewModel)specification.DataContext!).Description = "加模块";
            main.Closed(specification, true);
            Assert.True(await submit);

            // admin's copy as it was before bob's submit: 历史追溯, 查看版本数据 of the first version.
            bll.CurrentUser = admin;
            menu.Coop_HistoricalTracingCommand.Execute().Subscribe();
            var history = await main.Owned<HistoricalTracingView>();
            var versions = (HistoricalTracingViewModel)history.DataContext!;
            await Until(() => versions.BranchSource != null);
            // Versions are listed newest first, so index 1 under the version node is one version
            // before the latest: the transfer, before bob's submit.
            versions.BranchSource.RowSelection!.Select(new IndexPath(0, 0, 1));
            versions.ShowHistoryCommand.Execute().Subscribe();
            main.Closed(history, true);
            // Waits until the dialog is gone and the old version is in the tree, shown by the
            // local block.
            await Until(() => main.Dialogs == 0 && Nodes(tree, local.Id).Count > 0);
            mainView.UpdateLayout();
            // At the old version, the project root shows once and bob's block is absent.
            Assert.Equal(1, Shown(mainView, projectId));
            Assert.Empty(Nodes(tree, added.Id));

            // 更新工程 loads the latest version, which brings bob's block in.
            menu.Coop_UpdateTeamProjectCommand.Execute().Subscribe();
            await Until(() => Nodes(tree, added.Id).Count > 0 && main.Dialogs == 0);

            // As the tree view shows them (a tree changed off the UI thread showed the root twice).
            mainView.UpdateLayout();
            Assert.Equal(1, Shown(mainView, projectId));
            Assert.Equal(1, Shown(mainView, added.Id));
            Assert.Equal(1, Shown(mainView, local.Id));
            // DataSource holds a single root node.
            Assert.Single(tree.DataSource);

            // 打开团队工程 on the open project: the root once again.
            menu.Coop_OpenTeamProjectCommand.Execute().Subscribe();
            var open = await main.Owned<OpenTeamProjectView>();
            var choice = (OpenTeamProjectViewModel)open.DataContext!;
            await Until(() => Flatten(choice.OnlineSource).Any(n => n.Id == projectId));
            // IsTeam and SelectOnlineNode are set as the user's choice before OK is run.
            choice.IsTeam = true;
            choice.SelectOnlineNode = Flatten(choice.OnlineSource).First(n => n.Id == projectId);
            choice.OkCommand.Execute().Subscribe();
            main.Closed(open, true);
            await Until(() => main.Dialogs == 0 && Nodes(tree, added.Id).Count > 0);
            mainView.UpdateLayout();
            Assert.Equal(1, Shown(mainView, projectId));
            Assert.Equal(1, Shown(mainView, added.Id));
            // The one submit log carries bob's description and account.
            Assert.Equal("加模块", Assert.Single(host.Store.OperationLogs).SubmitText);
            Assert.Equal("bob", host.Store.OperationLogs[0].Account);
        }
        finally
        {
            proxy.InitService(null!);
        }
    }

    public void Dispose() => host.Dispose();

    [AvaloniaFact]
    public async Task HistoryListsTheSubmitsOfBothUsersAndOpensTheChosenOne()
    {
        // bob is in the team before the project is made. admin's submit makes version 2 and bob's
        // makes version 3.
        var (admin, bob) = await ProjectOfTwoMembers(bobJoinsFirst: true);
        await Submit(admin, "blk-1", "电源", "加电源");
        await Submit(bob, "blk-2", "电池", "加电池");
        bll.CurrentUser = admin;
        using var main = new MainWindowScope();

        // Not awaited until the dialog is closed. HistoricalTracing returns the chosen version
        // after its view closes.
        var tracing = bll.HistoricalTracing(ProjectId, "卫星");
        var view = await main.Owned<HistoricalTracingView>();
        var vm = (HistoricalTracingViewModel)view.DataContext!;
        await Until(() => vm.BranchSource != null);
        // The iterations are read before the dialog closes, from the single branch's single
        // version node.
        var iterations = vm.BranchSource.Items.Single().SubNodes.Single().SubNodes.ToList();
        // 查看版本数据 on the first submit, as the user picks its row.
        vm.BranchSource.RowSelection!.Select(new IndexPath(0, 0, 1));
        vm.ShowHistoryCommand.Execute().Subscribe();
        main.Closed(view, true);
        var chosen = await tracing;

        // Newest first: 3 by 鲍勃, then 2 and 1 by admin. Modifier shows the user's Name, not the
        // account.
        Assert.Equal(new[] { "3", "2", "1" }, iterations.Select(i => i.Name));
        Assert.Equal(new[] { "鲍勃", "admin", "admin" }, iterations.Select(i => i.Modifier));
        Assert.Equal(1, chosen.Item2);
        Assert.Equal(iterations[1].DataId, chosen.Item1);
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        try
        {
            // Opening the chosen version loads admin's block but not bob's later one.
            Assert.True(await proxy.HistoricalTracing(chosen, ProjectId));
            var opened = DataStorageService.Instance().ProjectInstance.ProjectBusiness[PackageId].DataModels;
            Assert.Contains("blk-1", opened.Keys);
            Assert.DoesNotContain("blk-2", opened.Keys);
        }
        finally
        {
            proxy.InitService(null!);
        }
    }

    [AvaloniaFact]
    public async Task CompareTakesTheVersionPickedAsItsBase()
    {
        // Only admin submits, so the project has versions 1 and 2, and the copy opened below is
        // the latest.
        var (admin, _) = await ProjectOfTwoMembers(bobJoinsFirst: true);
        await Submit(admin, "blk-1", "电源", "加电源");
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        using var main = new MainWindowScope();
        try
        {
            Assert.True(await proxy.OpenTeamProject(ProjectId, true));

            // BranchCompare returns the base project once the dialog's 对比 has run. It is awaited
            // at the end.
            var compare = bll.BranchCompare(ProjectId, "卫星");
            var view = await main.Owned<BranchCompareView>();
            var vm = (BranchCompareViewModel)view.DataContext!;
            // btn_Base opens the SelectBranchView picker for the compare base.
            view.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "btn_Base").Command!.Execute(null);
            var picker = await main.Owned<SelectBranchView>();
            var pick = (SelectBranchViewModel)picker.DataContext!;
            await Until(() => pick.BranchSource != null);
            // The first version, before the submit.
            pick.BranchSource.RowSelection!.Select(new IndexPath(0, 0, 1));
            pick.SureCommand.Execute().Subscribe();
            main.Closed(picker, true);
            // The base counts as set once the view model's BathPath reads 修订1.1(1).
            await Until(() => vm.BathPath == "修订1.1(1)");
            Click(view, "对比");
            var basis = await compare;

            Assert.NotNull(basis);
            Assert.Equal(ProjectId, basis!.ProjectService.Key);
            // The base lacks blk-1 while the open latest project has it, which shows the compare
            // used the picked version and not the current one.
            Assert.DoesNotContain("blk-1", basis.ProjectBusiness[PackageId].DataModels.Keys);
            Assert.Contains("blk-1", DataStorageService.Instance().ProjectInstance.ProjectBusiness[PackageId].DataModels.Keys);
        }
        finally
        {
            proxy.InitService(null!);
        }
    }

    [AvaloniaFact]
    public async Task APermissionSetInTheDialogLetsTheMemberSubmit()
    {
        // The dialog names the project's node by the metamodel's kinds, as loaded at start.
        await Studio.Load();
        // bob joins after the project is made, so he has no edit right until one is set in the
        // dialog.
        var (admin, bob) = await ProjectOfTwoMembers(bobJoinsFirst: false);
        using var main = new MainWindowScope();
        bll.CurrentUser = bob;
        // Checked as bob first, to show the right is missing before the dialog is used.
        Assert.False(await bll.IsHaveEditAuthority(ProjectId, PackageId));
        bll.CurrentUser = admin;

        // AuthorityConfig opens TeamProjectAuthorityView for the project over the main window.
        bll.AuthorityConfig(ProjectId, "");
        var view = await main.Owned<TeamProjectAuthorityView>();
        var vm = (TeamProjectAuthorityViewModel)view.DataContext!;
        await Until(() => vm.AuthoritySource?.Any(a => a.UserAccount == "bob") == true);
        // A click on bob's 编辑 mark gives edit, and with it view.
        await Until(() => view.GetVisualDescendants().OfType<DataGridRow>().Any(r => (r.DataContext as AuthorityDataSource)?.UserAccount == "bob"));
        var grid = view.GetVisualDescendants().OfType<DataGrid>().Single();
        var row = view.GetVisualDescendants().OfType<DataGridRow>().Single(r => (r.DataContext as AuthorityDataSource)?.UserAccount == "bob");
        // The index of the 编辑 column, used to pick the matching cell in bob's row.
        var column = grid.Columns.IndexOf(grid.Columns.Single(c => (string?)c.Header == "编辑"));
        var image = row.GetVisualDescendants().OfType<DataGridCell>().ElementAt(column).GetVisualDescendants().OfType<Image>().Single();
        // The image's centre, translated to the dialog's coordinates, where the headless mouse
        // events are raised.
        var point = image.TranslatePoint(new Point(image.Bounds.Width / 2, image.Bounds.Height / 2), view)!.Value;
        view.MouseDown(point, MouseButton.Left);
        view.MouseUp(point, MouseButton.Left);
        // 提交 sends the permissions. The wait ends when the host stores one for bob on the project.
        Click(view, "提交");
        await Until(() => host.Store.Permissions.Any(p => p.Account == "bob" && p.ProjectID == ProjectId));

        Assert.Equal(3, host.Store.Permissions.Single(p => p.Account == "bob" && p.DataID == ProjectId).PermissionType);
        bll.CurrentUser = bob;
        // With the stored right, bob's edit check passes and his submit is accepted.
        Assert.True(await bll.IsHaveEditAuthority(ProjectId, PackageId), bll.ErrInfo);
        Assert.True(await Submit(bob, "blk-2", "电池", "加电池"));
    }

    /// <summary>admin and bob signed in; admin's team, bob a member of it unless told.</summary>
    private async Task<(UserModel Admin, UserModel Bob, Func<Task> Join)> TwoMembers(bool join = true)
    {
        bll.ServerAddress = host.Address;
        var admin = await SignIn("admin", "admin");
        bll.CurrentUser = admin;
        var team = (await service.TryCreateNewTeam(admin.Id, new CooperationTeamModel { Name = "总体组" })).Target;
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        // The stored password goes through StringUtils.Encryting, while SignIn sends 123456 as it
        // is.
        var user = new CooperationUserModel { AccName = "bob", Name = "鲍勃", Password = StringUtils.Encryting("123456") };
        Assert.Equal(ResultFlag.Success, (await service.TryCreateNewUser(admin.Id, user)).Flag);
        Func<Task> joinTeam = async () => await service.TryCreateNewTeamUserRel(admin.Id, new CooperationTeamUserRelationModel { TeamID = team.ID, Account = "bob" });
        if (join)
            await joinTeam();
        return (admin, await SignIn("bob", "鲍勃"), joinTeam);
    }

    /// <summary>
    /// Creates an element of the given kind under owner through that kind's creation service.
    /// </summary>
    private static DataItem NewElement(DataItem owner, string kind) =>
        DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);

    /// <summary>
    /// Looks the Id up in the current work and fails the test if it is absent.
    /// </summary>
    private static DataItem Item(string id)
    {
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var item));
        return item!;
    }

    /// <summary>
    /// A null list, whether at the top level or as sub nodes, yields nothing.
    /// </summary>
    private static IEnumerable<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> Flatten(IEnumerable<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>? nodes) =>
        (nodes ?? Enumerable.Empty<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>()).SelectMany(n => new[] { n }.Concat(Flatten(n.SubNodes)));

    /// <summary>
    /// Counts the TreeViewItems whose node has this DataId, that is, how often the view renders the
    /// item.
    /// </summary>
    private static int Shown(Control view, string dataId) =>
        view.GetVisualDescendants().OfType<TreeViewItem>().Count(i => (i.DataContext as GARVELIO.MelveRel.CommonClass.MTreeNodeEntity)?.DataId == dataId);

    /// <summary>
    /// Breadth first over the view model's nodes, level by level, collecting every node with the
    /// DataId, so a duplicate in the data shows as a count above one.
    /// </summary>
    private static List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> Nodes(GARVELIO.MelveRel.Tree.ViewModels.CentralTreeViewModel tree, string dataId)
    {
        var found = new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>();
        for (var level = tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList())
            found.AddRange(level.Where(n => n.DataId == dataId));
        return found;
    }

    /// <summary>
    /// admin's team project (made as the studio makes it, its members get the team's rights) and bob,
    /// a member of its team from before the project was made or from after.
    /// </summary>
    private async Task<(UserModel Admin, UserModel Bob)> ProjectOfTwoMembers(bool bobJoinsFirst)
    {
        // When bobJoinsFirst is false, the join is held back until after CreateTeamProject.
        var (admin, bob, join) = await TwoMembers(bobJoinsFirst);
        bll.CurrentUser = admin;
        var project = new ProjectInstance { Key = ProjectId, ProjectService = new ProjectServiceNode { Key = ProjectId, ProjectName = "卫星", ProjectCaption = "卫星" } };
        project.ProjectBusiness[PackageId] = new BusinessModel { Id = PackageId, OwnerId = ProjectId, SchemaId = "Package", Value = "结构" };
        Assert.True(await bll.CreateTeamProject(project), bll.ErrInfo);
        if (!bobJoinsFirst)
            await join();
        return (admin, bob);
    }

    /// <summary>
    /// Fails the test on a refused login. The MsgValue becomes the user's Id.
    /// </summary>
    private async Task<UserModel> SignIn(string account, string name)
    {
        var login = await service.TryLogIn("MelveRel", account, "123456");
        Assert.Equal(ResultFlag.Success, login.Flag);
        return new UserModel { Id = login.MsgValue, Account = account, Name = name, CreateProjectFlag = true };
    }

    /// <summary>The user's change to the package, submitted with its description as 提交 sends them.</summary>
    private async Task<bool> Submit(UserModel user, string id, string name, string description)
    {
        bll.CurrentUser = user;
        var view = new PendingDataView { ProjectId = ProjectId };
        view.AddDataItems[PackageId] = new List<DataItem> { new() { Id = id, OwnerId = PackageId, SchemaId = "Block", Value = name } };
        Assert.True(await bll.SubmitTeamProject(view, new List<TreeNodeNameEntity> { new() { Id = id, Name = name } }, true), bll.ErrInfo);
        Assert.True(await bll.TryMarkSpecification(ProjectId, description), bll.ErrInfo);
        return true;
    }

    /// <summary>What a click on the button does: its command, else its click handler.</summary>
    private static void Click(Window window, string caption)
    {
        // Single throws unless exactly one button has this text as its content.
        var button = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == caption);
        if (button.Command != null)
            button.Command.Execute(button.CommandParameter);
        else
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }
}

/// <summary>The steps after the licence check (AppLoadingViewModel) that load the shipped metamodel, once for the process; a new local SysML project.</summary>
internal static class Studio
{
    /// <summary>
    /// Makes Load run once per process; later calls return at once.
    /// </summary>
    private static bool loaded;

    public static async Task Load()
    {
        if (loaded)
            return;
        // The studio's start runs with HOME set to a new temp folder that has a Documents folder.
        var home = Path.Combine(Path.GetTempPath(), "TeamServer.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // Services are set up first, then InitConfig and InitCache, in the loading screen's order.
        SingleApp.Instance().InitalizeService();
        var loading = new GARVELIO.MelveRel.App.ViewModels.AppLoadingViewModel();
        await loading.InitConfig();
        await loading.InitCache();
        // The flag is set only after every step has completed, so a load that throws is tried
        // again on the next call.
        loaded = true;
    }

    public static async Task<DataItem> NewProject()
    {
        await Load();
        // Each project goes into its own new folder, so tests share no project files.
        var folder = Path.Combine(Path.GetTempPath(), "TeamServer.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", folder, ProjectPerspective.SysML));
        // A local project, also after a job that left a team project open.
        DataStorageService.Instance().ResetProjectMode(GARVELIO.MelveRel.CommonClass.ProjectMode.Local);
        // The root item's Id is the project's key.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(DataStorageService.Instance().ProjectInstance.ProjectService.Key, out var root));
        return root!;
    }
}

/// <summary>
/// The studio's main window, which 004 shows its dialogs over (the desktop lifetime's); the headless
/// application has no lifetime and takes none once set up, so the scope gives it one.
/// </summary>
internal sealed class MainWindowScope : IDisposable
{
    /// <summary>
    /// The Application field holding the lifetime is not public, so it is found by its type. Single
    /// requires exactly one such field.
    /// </summary>
    private static readonly FieldInfo Lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
    private readonly Window main;

    public MainWindowScope(Control? content = null)
    {
        main = new Window { Content = content, Width = 1400, Height = 900 };
        Lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
    }

    public async Task<T> Owned<T>() where T : Window
    {
        // Waits for a visible owned window of type T and returns the last visible one in
        // OwnedWindows.
        await Until(() => main.OwnedWindows.OfType<T>().Any(w => w.IsVisible));
        return main.OwnedWindows.OfType<T>().Last(w => w.IsVisible);
    }

    /// <summary>
    /// Counts only visible owned windows, so dialogs that are already closed are left out.
    /// </summary>
    public int Dialogs => main.OwnedWindows.Count(w => w.IsVisible);

    /// <summary>What the dialog's own close (on its view model's request) does once the window is activated; headless windows are not.</summary>
    public void Closed(Window dialog, object result)
    {
        // A dialog that has already closed itself is skipped, so Close is not called on it again.
        if (dialog.IsVisible)
            dialog.Close(result);
    }

    public void Dispose()
    {
        // ToList takes a copy, because closing a window can change OwnedWindows while the loop
        // runs.
        foreach (var owned in main.OwnedWindows.ToList())
            owned.Close();
        main.Close();
        // Clears the lifetime, so the next test starts without a main window.
        Lifetime.SetValue(Application.Current, null);
    }
}
