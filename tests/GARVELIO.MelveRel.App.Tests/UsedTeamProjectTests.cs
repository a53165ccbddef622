using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>协同 > 使用协同工程 attaches another team project that holds model content, and 打开团队工程 attaches it again.</summary>
public class UsedTeamProjectTests
{
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;

    /// <summary>ProjA (a 模块 EngineA) and ProjB (a 模块 with a 值属性) 转为团队工程 on stubs/TeamServer; with ProjB open,
    /// 使用协同工程 > ProjA: EngineA is in ProjB's tree and its 类型 picker; after 关闭 and 打开团队工程 ProjB it is again.</summary>
    [AvaloniaFact]
    public async Task A_used_team_project_is_attached_and_attached_again_when_the_project_is_opened()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var engine = T.Create(root, "模块");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string pathA = DataStorageService.Instance().ModzipPath;
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        var proxy = CooperatingServiceProxyer.Instance();
        try
        {
            var bll = await SlotTabAndTeamProjectTests.SignIn(port);
            var space = bll.CollaborativeSpace.SpaceId;
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            Assert.True(await proxy.TransferToTeamProject(new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "ProjA", WorkDir = space } }, pathA));
            string idA = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true));

            var rootB = await T.Start();
            var wheel = T.Create(T.Create(rootB, "模块"), "值属性");
            new MenuViewModel().SaveCommand.Execute().Subscribe();
            string pathB = DataStorageService.Instance().ModzipPath;
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            Assert.True(await proxy.TransferToTeamProject(new ProjectInstance { ProjectService = new ProjectServiceNode { ProjectName = "ProjB", WorkDir = space } }, pathB));
            string idB = DataStorageService.Instance().ProjectInstance.ProjectService.Key;
            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");

            // 协同 > 使用协同工程, ProjA picked in the dialog.
            var menu = (MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
            menu.Coop_UseTeamProjectCommand.Execute().Subscribe();
            await Pick(idA);
            await SimulationMenusTests.Until(() => Attached(engine));
            Assert.Contains(TypesOf(wheel), n => n.DataId == engine.Id);

            // 关闭, then 打开团队工程 ProjB.
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true));
            var open = GlobalInterfaceController.Instance().MainFuncOperate.OpenTeamProject();
            await Pick(idB);
            await open;
            Assert.True(Attached(engine));
            Assert.Contains(TypesOf(wheel), n => n.DataId == engine.Id);
        }
        finally
        {
            proxy.InitService(null!);
            server.Kill();
        }
    }

    /// <summary>The project of this id picked in the team project dialog once it is open (it listens for 确定's close only then), then 确定.</summary>
    private static async Task Pick(string projectId)
    {
        await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<OpenTeamProjectView>().Any(w => w.IsLoaded && w.DataContext is OpenTeamProjectViewModel));
        var dialog = (OpenTeamProjectViewModel)T.window.OwnedWindows.OfType<OpenTeamProjectView>().Single().DataContext!;
        dialog.SelectOnlineNode = dialog.OnlineSource.SelectMany(s => s.SubNodes).SelectMany(s => s.SubNodes).Single(n => n.Id == projectId);
        dialog.OkCommand.Execute().Subscribe();
    }

    /// <summary>The item's node is in the model tree.</summary>
    private static bool Attached(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central")!.Any(n => n.DataId == item.Id);

    /// <summary>The candidates of the 类型 row's "…" picker, as its editor opens it.</summary>
    private static IEnumerable<MTreeNodeEntity> TypesOf(DataItem property)
    {
        Assert.True(Work.TryGetDataItem(property.Id, out var item));
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowProperty(item!);
        Dispatcher.UIThread.RunJobs();
        var row = panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");
        var picker = new ListyleSingleSelectEditorViewModel();
        picker.InitData(row.MainData, row.Key, row.SchemaProperty.Control);
        return picker.ListDataSource;
    }
}
