/*
 * Checks that a team project's branch list shows a newly made branch without being reopened. The
 * test signs in as admin through the collaboration client service, then makes a team and the team
 * project prj-1 on the TeamServerHost. It then drives EditBranchesViewModel: it selects a row,
 * runs CreateBranchCommand, names the branch in the BranchSetView dialog and closes the dialog
 * with true. Until then pumps the UI until the list holds 分支2(试验) next to 分支1(主线).
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;
using static MelveRel.TeamServer.Tests.TeamCollaborationJobsTests;

namespace MelveRel.TeamServer.Tests;

/// <summary>协同 > 项目分支 lists a branch right after 创建分支.</summary>
public class ProjectBranchListTests : IDisposable
{
    private readonly TeamServerHost host = new();

    public void Dispose() => host.Dispose();

    [AvaloniaFact]
    public async Task ProjectBranchesListsABranchRightAfterItIsMade()
    {
        var service = CooperationProxy.GetClientService(host.Address);
        var bll = (CooperationBll)CooperationProxy.GetInstance();
        bll.ServerAddress = host.Address;
        // The login's MsgValue becomes the user Id that the team and project calls below are made
        // with.
        bll.CurrentUser = new UserModel { Id = (await service.TryLogIn("MelveRel", "admin", "123456")).MsgValue, Account = "admin", Name = "admin", CreateProjectFlag = true };
        await service.TryCreateNewTeam(bll.CurrentUser.Id, new CooperationTeamModel { Name = "总体组" });
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        Assert.True(await bll.CreateTeamProject(new ProjectInstance { Key = "prj-1", ProjectService = new ProjectServiceNode { Key = "prj-1", ProjectName = "卫星" } }), bll.ErrInfo);
        using var main = new MainWindowScope();

        // As 项目分支 opens it for the open project.
        var vm = new EditBranchesViewModel { ProjectId = "prj-1", ProjectName = "卫星" };
        vm.InitData();
        await Until(() => vm.BranchSource != null);
        // The row at path 0,0,0 is the first entry on the third level of the branch tree.
        // CreateBranchCommand works from that row.
        vm.BranchSource.RowSelection!.Select(new IndexPath(0, 0, 0));
        vm.CreateBranchCommand.Execute().Subscribe();
        var set = await main.Owned<BranchSetView>();
        ((BranchSetViewModel)set.DataContext!).Name = "试验";
        main.Closed(set, true);

        await Until(() => vm.BranchSource.Items.Any(b => b.Name == "分支2(试验)"));
        Assert.Contains(vm.BranchSource.Items, b => b.Name == "分支1(主线)");
    }
}
