/*
 * Tests run a team server hosted in this process and reach it two ways: through the raw
 * collaboration client and through the studio-side bll and proxy. Each test instance starts its
 * own host and points the bll at the same address. The first test has admin create a team, a
 * second user, and a project, then signs in as that user and checks the open-project list. The
 * second test transfers a studio project holding a block, branches from its only iteration, opens
 * the branch, submits a newly added block, and checks the stored iteration. SignIn sets
 * bll.CurrentUser, so bll calls after it run as that account.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;

namespace MelveRel.TeamServer.Tests;

/// <summary>A second member of the team and a branch's content, through 004's client and the studio's proxy against the stand-in.</summary>
public class TeamMembersAndBranchesTests : IDisposable
{
    private readonly TeamServerHost host = new();
    private readonly ICollaborationService service;
    /// <summary>
    /// The cast requires the proxy's instance to be a CooperationBll; otherwise constructing the
    /// test class throws InvalidCastException.
    /// </summary>
    private readonly CooperationBll bll = (CooperationBll)CooperationProxy.GetInstance();

    public TeamMembersAndBranchesTests()
    {
        service = CooperationProxy.GetClientService(host.Address);
        // The bll must target the same host as service, because both tests mix raw service calls
        // with bll calls against one store.
        bll.ServerAddress = host.Address;
    }

    public void Dispose() => host.Dispose();

    [Fact]
    public async Task ASecondMemberSeesTheTeamProjectInTheOpenList()
    {
        var admin = await SignIn("admin");
        var team = (await service.TryCreateNewTeam(admin.Id, new CooperationTeamModel { Name = "总体组" })).Target;
        await service.TryCreateNewUser(admin.Id, new CooperationUserModel { AccName = "bob", Name = "鲍勃", Password = StringUtils.Encryting("123456") });
        await service.TryCreateNewTeamUserRel(admin.Id, new CooperationTeamUserRelationModel { TeamID = team.ID, Account = "bob" });
        // The fresh store holds only the team created above, so exactly one team is returned. It
        // becomes the space where CreateTeamProject places the project.
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        var project = new ProjectInstance { Key = "prj-1", ProjectService = new ProjectServiceNode { Key = "prj-1", ProjectName = "卫星" } };
        Assert.True(await bll.CreateTeamProject(project), bll.ErrInfo);

        // The user is switched before the view model loads, so the list reflects what bob sees
        // rather than what admin sees.
        bll.CurrentUser = await SignIn("bob");
        var vm = new OpenTeamProjectViewModel(true);
        await vm.InitData();

        // The view model must show a single top node. Among its children is the team, found by ID,
        // which must hold only the project created above.
        var space = Assert.Single(vm.OnlineSource.Single().SubNodes, n => n.Id == team.ID);
        Assert.Equal("卫星", Assert.Single(space.SubNodes).Name);
    }

    /// <summary>
    /// A studio project with a block is transferred; a branch is made from its first iteration as 创建分支
    /// makes it; the opened branch holds the block under its root, and a block added there is submitted
    /// to the branch and listed under it.
    /// </summary>
    [AvaloniaFact]
    public async Task ABranchOpensWithItsIterationsElementsAndTakesASubmit()
    {
        var studioRoot = await Studio.NewProject();
        var local = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(studioRoot.Id);
        SwitchProjectsService.Instance().AddProject();
        bll.CurrentUser = await SignIn("admin");
        await service.TryCreateNewTeam(bll.CurrentUser.Id, new CooperationTeamModel { Name = "总体组" });
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        using var main = new MainWindowScope();
        try
        {
            var named = new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "卫星", WorkDir = bll.CollaborativeSpace.SpaceId } };
            Assert.True(await proxy.TransferToTeamProject(named, DataStorageService.Instance().ModzipPath));
            var mainLine = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            // The transfer leaves exactly one iteration in the store, and the branch is based on
            // it.
            var first = Assert.Single(host.Store.Iterations).Model.ID;
            var content = await bll.OpenTeamProjectByIteration(first);
            Assert.Equal(ResultFlag.Success, (await service.CreateBranch(bll.CurrentUser.Id, content.Item1, first, new BranchAdditional { Name = "试验" })).Flag);
            // The name "试验" given at creation is expected back as "分支2(试验)".
            var branch = (await new BranchManagementService().GetBranchesByMainLineId(mainLine)).Item1.Single(b => b.Name == "分支2(试验)");

            Assert.True(await proxy.OpenTeamProject(branch.ProjectId, true));
            var work = SingleApp.Instance().CurrentWork;
            Assert.True(work.TryGetDataItem(branch.ProjectId, out var root));
            Assert.True(work.TryGetDataItem(local.Id, out var block));
            Assert.Equal(root!.Id, block!.OwnerId);

            var added = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(root.Id);
            // The submit is started but not awaited, so the ChangeSpecificationView it opens can
            // be answered with true before the result is awaited.
            var submit = proxy.SubmitTeamProject();
            main.Closed(await main.Owned<ChangeSpecificationView>(), true);
            Assert.True(await submit);
            var listed = (await new BranchManagementService().GetBranchesByMainLineId(mainLine)).Item1.Single(b => b.Name == "分支2(试验)");
            // Under the branch's single child, two iterations are expected with the newest first:
            // "修订2.1(2)", then "修订2.1(1)".
            Assert.Equal(new[] { "修订2.1(2)", "修订2.1(1)" }, listed.SubNodes.Single().SubNodes.Select(i => i.Caption));
            // By the order checked above, First() is the newest iteration, the one created by the
            // submit.
            var stored = await bll.OpenTeamProjectByIteration(listed.SubNodes.Single().SubNodes.First().DataId);
            Assert.Contains(added.Id, stored.Item1.ProjectBusiness[branch.ProjectId].DataModels.Keys);
        }
        finally
        {
            // Clears the proxy's service whether the test passes or fails, so it does not keep
            // this test's bll.
            proxy.InitService(null!);
        }
    }

    private async Task<UserModel> SignIn(string account)
    {
        // The password matches the one set for bob, and MsgValue carries the signed-in user's id.
        var login = await service.TryLogIn("MelveRel", account, "123456");
        Assert.Equal(ResultFlag.Success, login.Flag);
        var user = new UserModel { Id = login.MsgValue, Account = account, Name = account, CreateProjectFlag = true };
        bll.CurrentUser = user;
        return user;
    }
}
