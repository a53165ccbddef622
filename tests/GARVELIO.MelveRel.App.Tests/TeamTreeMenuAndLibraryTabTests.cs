/*
 * Covers the tree menu in a team project and two features of the model library tab. The first test
 * signs in to a locally started team server and creates a project with a block. It then rewrites
 * the admin account's permission through the collaboration client service, unlocks the project,
 * and checks which tree menu entries stay enabled. The second test writes a server configuration
 * that lists one library and configures the tab against that server. The third clicks the tab's
 * layout toggle in a headless window and checks which panel its list uses.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.Modelib.Views;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Model;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The tree's menu in a team project follows the edit right; the 模型库 tab's 设置 and 图标/列表 work.</summary>
public class TeamTreeMenuAndLibraryTabTests
{
    /// <summary>
    /// Read from the property container on each access, so every test uses the tab the running
    /// studio currently holds.
    /// </summary>
    private static ModelibViewModel Tab => ((PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate).ModelibTab;

    /// <summary>新建团队工程 Loom20 on stubs/TeamServer with a 模块 Heddle; admin's 编辑 right taken away (the record 权限设置 writes), 解锁工程: Heddle's menu greys 新建元素, 属性 stays.</summary>
    [AvaloniaFact]
    public async Task Without_the_edit_right_the_trees_menu_greys_what_the_rule_greys()
    {
        await T.Start();
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        try
        {
            // SignIn returns the signed-in session, whose server address, current user and space
            // are used below to read and write the permission record.
            var bll = await SlotTabAndTeamProjectTests.SignIn(port);
            var root = await NewTeamProjectTypesTests.Create("Loom20");
            var heddle = T.Create(root, "模块");
            var service = CooperationProxy.GetClientService(bll.ServerAddress);
            // Single requires exactly one permission entry for the admin account on this project.
            var right = (await service.TryGetPermissions(bll.CurrentUser.Id, bll.CollaborativeSpace.SpaceId, root.Id)).Target.Single(p => p.Account == "admin");
            right.PermissionType = 1;
            // The changed record is written back in a batch, and the unlock that follows must
            // succeed before the menu is checked.
            await service.BatchExecutePermission(bll.CurrentUser.Id, null, new List<CooperationPermissionModel> { right }, null);
            Assert.True(await CooperatingServiceProxyer.Instance().UnLockTeamProject());

            var create = T.MenuOf(heddle, "新建元素");
            // The item may still be enabled when first read, so the test waits for the change to
            // reach it before asserting.
            await SimulationMenusTests.Until(() => !create.IsEnabled);
            Assert.False(create.IsEnabled);
            Assert.True(T.MenuOf(heddle, "属性").IsEnabled);
        }
        finally
        {
            CooperatingServiceProxyer.Instance().InitService(null!);
            server.Kill();
        }
    }

    /// <summary>The tab's 设置, 模型库配置 with the address of a stand-in holding the library Loom, 确定: the tab lists Loom.</summary>
    [AvaloniaFact]
    public async Task Settings_on_the_library_tab_lists_the_configured_servers_libraries()
    {
        await T.Start();
        int port = StandIns.FreePort();
        string folder = SlotTabAndTeamProjectTests.TeamServerFolder();
        // Written into the server's folder before the server is started, this configuration lists
        // a single library named Loom.
        File.WriteAllText(Path.Combine(folder, "teamserver.json"), "{\"ModelibDatas\":{\"AccessDatas\":[{\"Id\":\"g1\",\"Name\":\"Loom\",\"LibKind\":3}]}}");
        using var server = StandIns.StartServer(Path.Combine(folder, "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        try
        {
            Tab.ModelibSetCommand.Execute().Subscribe();
            await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<ModelibConfigView>().Any(w => w.IsLoaded));
            var dialog = (ModelibConfigViewModel)T.window.OwnedWindows.OfType<ModelibConfigView>().Single().DataContext!;
            dialog.Address = "127.0.0.1:" + port;
            dialog.Password = "Mill20";
            dialog.OkCommand.Execute().Subscribe();
            // The tab fills its groups only after OK has been handled, so the test waits for any
            // group and then requires exactly one.
            await SimulationMenusTests.Until(() => Tab.GroupItems.Any());
            Assert.Equal("Loom", Assert.Single(Tab.GroupItems).Name);
        }
        finally
        {
            server.Kill();
        }
    }

    /// <summary>The tab's 图标/列表 pressed twice: its list lays the items out as tiles, then as a list again.</summary>
    [AvaloniaFact]
    public async Task Each_press_of_icon_list_switches_the_layout()
    {
        await T.Start();
        var window = new Window { Content = new ModelibView { DataContext = Tab }, Width = 400, Height = 600 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The toggle is found by its text content, and the view must contain exactly one ListBox.
        var toggle = window.GetVisualDescendants().OfType<ToggleButton>().Single(b => (string?)b.Content == "图标/列表");
        var list = window.GetVisualDescendants().OfType<ListBox>().Single();
        // The first press is expected to give tiles (a WrapPanel as items panel) and the second to
        // restore the list, so the toggle must start in list mode.
        foreach (var tiles in new[] { true, false })
        {
            // Clicks the toggle's centre, translated into window coordinates, through headless
            // mouse input, so the button's own click handling runs.
            var point = toggle.TranslatePoint(new Point(toggle.Bounds.Width / 2, toggle.Bounds.Height / 2), window)!.Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            // Layout is updated so the ListBox has rebuilt its items panel before that panel is
            // inspected.
            window.UpdateLayout();
            Assert.Equal(tiles, list.ItemsPanelRoot is WrapPanel);
        }
    }
}
