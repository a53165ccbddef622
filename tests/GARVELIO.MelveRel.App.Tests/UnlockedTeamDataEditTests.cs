/*
 * Checks that a project turned into a team project on a locally started team server, then closed
 * and opened again from that server, shows a value property's type row as editable in the property
 * panel. The test builds a block holding a value property, saves to get the project file, starts
 * the server on a free port and signs in, then closes, transfers, closes again and reopens by the
 * project key the transfer produced. The finally block resets the collaboration proxy and kills
 * the server process whether or not an assertion fails.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Team data that no other account holds locked can be edited.</summary>
public class UnlockedTeamDataEditTests
{
    /// <summary>A project with a 模块 and its 值属性 转为团队工程 on stubs/TeamServer, 关闭, 打开团队工程: the 值属性's 类型 row is editable.</summary>
    [AvaloniaFact]
    public async Task A_reopened_team_project_is_editable()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        // The inner Create makes the block and the outer one makes the value property under it;
        // only its id is kept, because reopening loads new item objects.
        var speed = T.Create(T.Create(root, "模块"), "值属性");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        // Read after the save, so it names the file that TransferToTeamProject uploads.
        string path = DataStorageService.Instance().ModzipPath;
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        var proxy = CooperatingServiceProxyer.Instance();
        try
        {
            var bll = await SlotTabAndTeamProjectTests.SignIn(port);
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            Assert.True(await proxy.TransferToTeamProject(new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "卫星", WorkDir = bll.CollaborativeSpace.SpaceId } }, path));
            // Read after the transfer, when the data service holds the team project;
            // OpenTeamProject needs this key to find it on the server.
            string projectId = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true));

            Assert.True(await proxy.OpenTeamProject(projectId, false));
            // Looked up by id in the work loaded from the server, not through the object created
            // before the transfer.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(speed.Id, out var opened));
            var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
            ((IPropertyOperate)panel).ShowProperty(opened!);
            Dispatcher.UIThread.RunJobs();
            // The "type" row must exist exactly once; Single fails the test otherwise.
            Assert.False(panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type").ReadOnly);
        }
        finally
        {
            proxy.InitService(null!);
            server.Kill();
        }
    }
}
