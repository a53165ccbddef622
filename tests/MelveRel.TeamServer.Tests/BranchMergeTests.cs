using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System.Reactive.Linq;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.ProjectMerge.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;
using static MelveRel.TeamServer.Tests.TeamCollaborationJobsTests;

namespace MelveRel.TeamServer.Tests;

/// <summary>协同 > 版本合并 writes the branch's change into the open main-line project.</summary>
public class BranchMergeTests : IDisposable
{
    private readonly TeamServerHost host = new();
    private readonly ICollaborationService service;
    private readonly CooperationBll bll = (CooperationBll)CooperationProxy.GetInstance();

    public BranchMergeTests()
    {
        service = CooperationProxy.GetClientService(host.Address);
        bll.ServerAddress = host.Address;
    }

    public void Dispose() => host.Dispose();

    /// <summary>
    /// A team project, a branch made from its first iteration with a block added and another renamed, submitted; with
    /// the main line open and that block renamed there too, 版本合并 with the branch's latest version picked and 确定 in
    /// the merge viewer: the added block is in the main line, which keeps its own name of the other (the branch point,
    /// not the open project, is the ancestor).
    /// </summary>
    [AvaloniaFact]
    public async Task BranchMergeBringsTheBranchsBlockIntoTheOpenMainLine()
    {
        // The merge viewer's tabs are dock views, drawn with the dock theme that the studio's App.axaml includes.
        if (!Application.Current!.Styles.OfType<Dock.Avalonia.Themes.Fluent.DockFluentTheme>().Any())
            Application.Current.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var studioRoot = await Studio.NewProject();
        var local = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(studioRoot.Id);
        SwitchProjectsService.Instance().AddProject();
        var login = await service.TryLogIn("MelveRel", "admin", "123456");
        bll.CurrentUser = new UserModel { Id = login.MsgValue, Account = "admin", Name = "admin", CreateProjectFlag = true };
        await service.TryCreateNewTeam(bll.CurrentUser.Id, new CooperationTeamModel { Name = "总体组" });
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        var proxy = CooperatingServiceProxyer.Instance();
        proxy.InitService(bll);
        // The studio's main view: its menu shows the undo step and its title the changed project.
        using var main = new MainWindowScope(new GARVELIO.MelveRel.App.Views.MainView());
        try
        {
            var named = new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "卫星", WorkDir = bll.CollaborativeSpace.SpaceId } };
            Assert.True(await proxy.TransferToTeamProject(named, DataStorageService.Instance().ModzipPath));
            var mainLine = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            var first = Assert.Single(host.Store.Iterations).Model.ID;
            var content = await bll.OpenTeamProjectByIteration(first);
            Assert.Equal(ResultFlag.Success, (await service.CreateBranch(bll.CurrentUser.Id, content.Item1, first, new BranchAdditional { Name = "试验" })).Flag);
            var branch = (await new BranchManagementService().GetBranchesByMainLineId(mainLine)).Item1.Single(b => b.Name == "分支2(试验)");
            Assert.True(await proxy.OpenTeamProject(branch.ProjectId, true));
            var added = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(branch.ProjectId);
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(local.Id, out var renamed));
            renamed!.Value = "分支";
            var submit = proxy.SubmitTeamProject();
            main.Closed(await main.Owned<ChangeSpecificationView>(), true);
            Assert.True(await submit);
            Assert.True(await proxy.OpenTeamProject(mainLine, true));
            Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItem(added.Id, out _));
            // The main line's own rename of the block since the branch point, which the merge keeps.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(local.Id, out var own));
            own!.Value = "主线";

            // 协同 > 版本合并: the branch's latest version picked as the source, 确定.
            var merge = await new GARVELIO.MelveRel.App.ViewModels.MenuViewModel().Coop_BranchMergeCommand.Execute();
            var dialog = await main.Owned<BranchMergeView>();
            var vm = (BranchMergeViewModel)dialog.DataContext!;
            dialog.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "btn_Source").Command!.Execute(null);
            var picker = await main.Owned<SelectBranchView>();
            var pick = (SelectBranchViewModel)picker.DataContext!;
            await Until(() => pick.BranchSource != null);
            pick.BranchSource.RowSelection!.Select(new IndexPath(0, 0, 0));
            pick.SureCommand.Execute().Subscribe();
            main.Closed(picker, true);
            await Until(() => !string.IsNullOrEmpty(vm.SourcePath));
            vm.SureCommand.Execute().Subscribe();
            main.Closed(dialog, true);
            var viewer = await main.Owned<ProjectMergeViewerView>();
            viewer.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await merge;

            Assert.Equal(mainLine, DataStorageService.Instance().ProjectInstance.ProjectService.Key);
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(added.Id, out var merged));
            Assert.Equal(mainLine, merged!.OwnerId);
            Assert.Equal("主线", own.Value);
        }
        finally
        {
            proxy.InitService(null!);
        }
    }
}
