/*
 * Tests the studio's team collaboration and model library jobs against a TeamServerHost made for
 * each test: admin sign-in, team and project creation, a submit with its description, branches,
 * the open-project list, library groups and drag data. SignInAsAdmin, MakeTeam and NewProject
 * build the common starting state through the bll shared from CooperationProxy. Tests that touch
 * the UI wait on asynchronous work with Until, which this class also offers to the other test
 * classes through a static using.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.Modelib.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Avalonia.LogicalTree;
using LibraryEntity = MelveRel.Modelib.Common.ModelibEntity;
using LibraryKind = MelveRel.Modelib.Common.ModelibKind;
using ModelibView = GARVELIO.MelveRel.Modelib.Views.ModelibView;
using ResultFlag = MelveRel.Collaboration.Model.ResultFlag;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using Xunit;

// The team client (CooperationProxy's bll), the data service proxy and the library client are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveRel.TeamServer.Tests;

/// <summary>The team and model library jobs of the studio, through 004's, 038's and 045's own code against the stand-in.</summary>
public class TeamCollaborationJobsTests : IDisposable
{
    /// <summary>
    /// The field initializer runs before the constructor body, so host exists when the constructor
    /// reads host.Address.
    /// </summary>
    private readonly TeamServerHost host = new();
    private readonly ICollaborationService service;

    public TeamCollaborationJobsTests()
    {
        // A client bound to this test's host. It is used for logins and team creation outside the
        // bll.
        service = CooperationProxy.GetClientService(host.Address);
    }

    public void Dispose() => host.Dispose();

    [AvaloniaFact]
    public async Task ServerConfigWindowShowsItsTabsAndMakesATeam()
    {
        await SignInAsAdmin();
        var vm = new CooperationAdminConfigViewModel();
        var view = new CooperationAdminConfigView { DataContext = vm };
        view.Show();
        // The view is shown before InitData, and its tab control is looked up in the logical tree
        // right after.
        vm.InitData();
        var tabs = view.GetLogicalDescendants().OfType<TabControl>().Single();
        Assert.Contains("团队管理", tabs.Items.OfType<TabItem>().Select(t => t.Header));
        await Until(() => vm.AllTeamSource?.Count > 0);

        // The new team is made from the tree node whose KindID is DataBase.
        vm.SelectedTeam = vm.AllTeamSource!.First(n => n.KindID == "DataBase");
        vm.CreateNewTeamCommand.Execute().Subscribe();

        await Until(() => host.Store.Teams.Count == 1);
        // The first team made this way gets the default name 新团队1.
        Assert.Equal("新团队1", host.Store.Teams[0].Name);
        view.Close();
    }

    [AvaloniaFact]
    public async Task SubmitAsksForADescriptionAndRecordsIt()
    {
        var bll = await SignInAsAdmin();
        bll.CollaborativeSpace = await MakeTeam();
        Assert.True(await bll.CreateTeamProject(NewProject()), bll.ErrInfo);
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        // With true, prj-1 is opened as the current project, which SubmitTeamProject then submits.
        Assert.True(await proxy.OpenTeamProject("prj-1", true));
        var main = new Window();
        // The studio shows its dialogs over the desktop lifetime's main window; the headless
        // application has no lifetime and takes none once set up, so the test gives it one.
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();

        // Not awaited yet: the submit waits on the ChangeSpecificationView dialog, so the test
        // fills in and closes that dialog first.
        var submit = proxy.SubmitTeamProject();
        await Until(() => main.OwnedWindows.OfType<ChangeSpecificationView>().Any());
        var window = main.OwnedWindows.OfType<ChangeSpecificationView>().Single();
        ((ChangeSpecificationViewModel)window.DataContext!).Description = "加电源";
        // What its 提交 button does once the window is activated (headless windows are not).
        window.Close(true);
        // Until keeps pumping UI jobs while the submit's continuation runs to its end.
        await Until(() => submit.IsCompleted);

        Assert.True(await submit);
        // The host records one operation log, and its SubmitText is the description entered.
        Assert.Equal("加电源", Assert.Single(host.Store.OperationLogs).SubmitText);
        // Detaching the proxy and clearing the lifetime return the shared state for the next test.
        proxy.InitService(null!);
        lifetime.SetValue(Application.Current, null);
        main.Close();
    }

    [AvaloniaFact]
    public async Task AnElementDeletedAndAddedBackBeforeTheSubmitStaysInTheProject()
    {
        // The delete and the add check the model against the shipped metamodel, as loaded at start.
        await Studio.Load();
        var bll = await SignInAsAdmin();
        bll.CollaborativeSpace = await MakeTeam();
        var project = NewProject();
        // A block already in the package, so the project on the server holds it from its first
        // version.
        project.ProjectBusiness["pkg-1"].DataModels["blk-1"] = new DataItem { Id = "blk-1", OwnerId = "pkg-1", SchemaId = "Block", Value = "电源" };
        Assert.True(await bll.CreateTeamProject(project), bll.ErrInfo);
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        using var main = new MainWindowScope();
        try
        {
            Assert.True(await proxy.OpenTeamProject("prj-1", true));
            // 删除, then 撤销 of it, before the submit.
            var work = SingleApp.Instance().CurrentWork;
            // The block is removed and the same item is added back under its package, so the
            // submit sees a delete and an add of the same Id.
            Assert.True(work.TryRemoveDataItem("blk-1", out var removed, out _, out _));
            work.AddNew("pkg-1", removed);

            var submit = proxy.SubmitTeamProject();
            main.Closed(await main.Owned<ChangeSpecificationView>(), true);
            Assert.True(await submit);

            // Reopening reads the submitted version from the server. The block must still be in
            // the package.
            Assert.True(await proxy.OpenTeamProject("prj-1", true));
            Assert.Contains("blk-1", DataStorageService.Instance().ProjectInstance.ProjectBusiness["pkg-1"].DataModels.Keys);
        }
        finally
        {
            // The finally block detaches the shared proxy even when an assertion fails, so later
            // tests do not inherit it.
            proxy.InitService(null!);
        }
    }

    [Fact]
    public async Task ABranchIsMadeFromAnIterationListedOnTheMainLineAndSubmittedTo()
    {
        var bll = await SignInAsAdmin();
        bll.CollaborativeSpace = await MakeTeam();
        Assert.True(await bll.CreateTeamProject(NewProject()), bll.ErrInfo);
        // Creating the project leaves exactly one iteration on the host. Its ID is the version the
        // branch is made from.
        var first = Assert.Single(host.Store.Iterations).Model.ID;
        var project = await bll.OpenTeamProjectByIteration(first);

        var made = await service.CreateBranch(bll.CurrentUser.Id, project.Item1, first, new BranchAdditional { Name = "试验", Comment = "试验分支" });
        var listed = await new BranchManagementService().GetBranchesByMainLineId("prj-1");

        Assert.Equal(ResultFlag.Success, made.Flag);
        // The branch is named 分支 with its number and the given name in brackets. Its one version
        // is captioned 修订2.1(1).
        var branch = Assert.Single(listed.Item1, b => b.Name == "分支2(试验)");
        Assert.Equal("修订2.1(1)", branch.SubNodes.Single().SubNodes.Single().Caption);
        Assert.Contains(listed.Item1, b => b.Name == "分支1(主线)");

        // A submit to the branch is a version of the branch, not of the main line.
        var change = new PendingDataView { ProjectId = branch.ProjectId };
        change.AddDataItems["pkg-1"] = new List<DataItem> { new() { Id = "blk-9", OwnerId = "pkg-1", SchemaId = "Block", Value = "试验件" } };
        Assert.True(await bll.SubmitTeamProject(change, new List<TreeNodeNameEntity>(), true), bll.ErrInfo);
        var after = (await new BranchManagementService().GetBranchesByMainLineId("prj-1")).Item1;
        // Newest first: the branch now lists 修订2.1(2) above 修订2.1(1), while the main line still
        // has only 修订1.1(1).
        Assert.Equal(new[] { "修订2.1(2)", "修订2.1(1)" }, after.Single(b => b.Name == "分支2(试验)").SubNodes.Single().SubNodes.Select(i => i.Caption));
        Assert.Equal("修订1.1(1)", after.Single(b => b.Name == "分支1(主线)").SubNodes.Single().SubNodes.Single().Caption);
    }

    [Fact]
    public async Task TheOpenListNamesAMainLineProjectPlainly()
    {
        var bll = await SignInAsAdmin();
        bll.CollaborativeSpace = await MakeTeam();
        Assert.True(await bll.CreateTeamProject(NewProject()), bll.ErrInfo);

        var vm = new OpenTeamProjectViewModel(true);
        await vm.InitData();

        // Flatten walks the whole tree, so nested project nodes are checked as well.
        var names = Flatten(vm.OnlineSource).Select(n => n.Name).ToList();
        Assert.Contains("卫星", names);
        // A main-line project shows as 卫星 alone and never with a bracketed suffix.
        Assert.DoesNotContain(names, n => n.StartsWith("卫星("));
    }

    [AvaloniaFact]
    public async Task GroupsMadeInLibraryManagementAreListedInTheLibrary()
    {
        // Library groups are shown as packages, as the shipped metamodel's element kinds give them.
        await Studio.Load();
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        var client = CommonCommunicationService.GetClient();
        var manage = new ModelibManageViewModel
        {
            ModelibAccessConfig = (await client.TryGetModelibServerAccessConfig()).Target,
            ModelibDatas = (await client.TryGetModelibDatas()).Target,
        };
        manage.InitData();
        var view = new ModelibManageView { DataContext = manage };
        view.Show();

        Click(manage.TreeShowPopupMenu(null!)!, "新建库");
        // Each change sends the whole list at once; the second waits for the first, as a user's would.
        await Until(() => host.Store.ModelibDatas.AccessDatas.Count == 1);
        // Run on the one group, 新建库 makes an entry under it. The asserts below expect that entry
        // as the group's single sub node, named 新建库1.
        Click(manage.TreeShowPopupMenu(manage.ModelibGroupSource.Single())!, "新建库");
        await Until(() => host.Store.ModelibDatas.AccessDatas.Count == 2);
        var library = new ModelibViewModel();

        Assert.True(await library.InitModelibData());
        // GroupItems holds only the top group. The second entry appears as its child.
        var group = Assert.Single(library.GroupItems);
        Assert.Equal("新建库", group.Name);
        Assert.Equal("新建库1", Assert.Single(group.SubNodes).Name);
        view.Close();
    }

    [Fact]
    public void ALibraryItemIsDraggedAsTheEntityInTheTextFormat()
    {
        var entity = new LibraryEntity { Id = "m1", Name = "电机", LibKind = LibraryKind.Model };

        var data = ModelibView.CreateDragData(entity);

        // The diagram's drop takes a ModelibEntity under the text format, and tree nodes as JSON text.
        Assert.Same(entity, data.Get(DataFormats.Text));
        // The text format holds the entity object, not a string, so GetText gives null.
        Assert.Null(data.GetText());
    }

    /// <summary>
    /// Logs in as admin on the host, then sets the shared bll's address and current user, with the
    /// login's MsgValue as the user Id. The bll is process-wide, so every test sets these afresh.
    /// </summary>
    private async Task<CooperationBll> SignInAsAdmin()
    {
        var login = await service.TryLogIn("MelveRel", "admin", "123456");
        var bll = (CooperationBll)CooperationProxy.GetInstance();
        bll.ServerAddress = host.Address;
        bll.CurrentUser = new UserModel { Id = login.MsgValue, Account = "admin", Name = "admin", CreateProjectFlag = true };
        return bll;
    }

    /// <summary>
    /// Creates the team 总体组 for the current user and returns it as the single team the bll now
    /// lists. SignInAsAdmin must come first so that CurrentUser is set.
    /// </summary>
    private async Task<CollaborativeSpace> MakeTeam()
    {
        var bll = (CooperationBll)CooperationProxy.GetInstance();
        await service.TryCreateNewTeam(bll.CurrentUser.Id, new CooperationTeamModel { Name = "总体组" });
        return Assert.Single(await bll.GetAllTeam());
    }

    /// <summary>
    /// The project prj-1, named 卫星, with one Package pkg-1 under it. The tests add their blocks to
    /// this package.
    /// </summary>
    private static ProjectInstance NewProject()
    {
        var project = new ProjectInstance { Key = "prj-1", ProjectService = new ProjectServiceNode { Key = "prj-1", ProjectName = "卫星" } };
        project.ProjectBusiness["pkg-1"] = new BusinessModel { Id = "pkg-1", OwnerId = "prj-1", SchemaId = "Package", Value = "结构" };
        return project;
    }

    private static void Click(ContextMenu menu, string header) =>
        menu.Items.OfType<MenuItem>().Single(i => (string?)i.Header == header).Command!.Execute(null);

    /// <summary>
    /// Depth first: each node comes before its sub nodes.
    /// </summary>
    private static IEnumerable<MTreeNodeEntity> Flatten(IEnumerable<MTreeNodeEntity> nodes) =>
        nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.SubNodes)));

    /// <summary>Runs the UI jobs until the condition holds (the calls under test are async void).</summary>
    internal static async Task Until(Func<bool> condition)
    {
        // Up to 20 s: CI runs the test projects side by side.
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 20000 && !condition();)
        {
            // Windows are laid out (and so loaded and activated) on the render timer's tick.
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
            // The delay yields, so awaited server replies can complete between rounds.
            await Task.Delay(25);
        }
        Assert.True(condition());
    }
}
