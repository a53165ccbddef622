using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Every value edit in an opened 插槽 tab is stored; a team project loaded from the server names its built-in types.</summary>
public class SlotTabAndTeamProjectTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    private static GridEditor TypeRow => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");

    /// <summary>car1's 插槽 tab, 创建槽 on doors : Integer, the slot picked in the list; its value's cell edited twice in a row: the second edit is stored too.</summary>
    [AvaloniaFact]
    public async Task A_second_value_edit_in_the_slot_tab_is_stored()
    {
        // The studio's DataGrid theme, which the test app leaves out.
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var (tab, slot) = await SlotTabTests.SlotOf(false);
        Assert.True(Work.TryGetChildDataItemsByOwner(slot.Id, out List<DataItem>? values));
        var list = tab.FindControl<ListBox>("ListBox_PropertyData")!;
        list.SelectedItem = ((IEnumerable<MTreeNodeEntity>)list.ItemsSource!).Single(n => n.DataId == slot.Id);
        var grid = tab.FindControl<DataGrid>("SlotValueDataGrid")!;
        foreach (var text in new[] { "5", "6" })
        {
            grid.SelectedIndex = 0;
            grid.CurrentColumn = grid.Columns[1];
            Assert.True(grid.BeginEdit());
            Dispatcher.UIThread.RunJobs();
            // The Integer key filter's box each time.
            grid.GetVisualDescendants().OfType<TextBox>().Single(b => b.Name == "txt_Num").Text = text;
            grid.CommitEdit();
            Dispatcher.UIThread.RunJobs();
        }
        Assert.Equal("6", Assert.Single(values!).Value);
    }

    /// <summary>A project with a 模块定义图 and a 值属性 typed Real, 保存, 转为团队工程 on stubs/TeamServer, 打开团队工程: its 类型 row shows Real.</summary>
    [AvaloniaFact]
    public async Task A_team_project_opened_from_the_server_names_a_built_in_type()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var speed = T.Create(T.Create(root, "模块"), "值属性");
        TypeRow.Value = SysmlReal;
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        var proxy = CooperatingServiceProxyer.Instance();
        try
        {
            var bll = await SignIn(port);
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            Assert.True(await proxy.TransferToTeamProject(new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "卫星", WorkDir = bll.CollaborativeSpace.SpaceId } }, path));
            string projectId = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true));

            Assert.True(await proxy.OpenTeamProject(projectId, true));
            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
            Assert.True(Work.TryGetDataItem(speed.Id, out var opened));
            ((IPropertyOperate)Panel).ShowProperty(opened!);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Real", Assert.Single(TypeRow.DisplayValue).Text);
        }
        finally
        {
            proxy.InitService(null!);
            server.Kill();
        }
    }

    /// <summary>A copy of stubs/TeamServer with a new store and Grpc's native library, which the copy of the top folder leaves out.</summary>
    internal static string TeamServerFolder()
    {
        string folder = StandIns.Copy("TeamServer");
        File.Delete(Path.Combine(folder, "teamserver.json"));
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "runtimes"), "libgrpc_csharp_ext*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        return folder;
    }

    /// <summary>Signed in to the team server at this port as admin, with a team 总体组 as the space, handed to the program's proxy.</summary>
    internal static async Task<CooperationBll> SignIn(int port)
    {
        var bll = (CooperationBll)CooperationProxy.GetInstance();
        bll.ServerAddress = "127.0.0.1:" + port;
        var login = await CooperationProxy.GetClientService(bll.ServerAddress).TryLogIn("MelveRel", "admin", "123456");
        bll.CurrentUser = new UserModel { Id = login.MsgValue, Account = "admin", Name = "admin", CreateProjectFlag = true };
        await CooperationProxy.GetClientService(bll.ServerAddress).TryCreateNewTeam(bll.CurrentUser.Id, new CooperationTeamModel { Name = "总体组" });
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());
        CooperatingServiceProxyer.Instance().InitService(bll);
        return bll;
    }
}
