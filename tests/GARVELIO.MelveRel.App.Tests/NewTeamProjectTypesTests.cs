/*
 * Signs in to a team server started from a local folder on a free port, then creates team project
 * Gauge through Create, giving it a block diagram and a 模块 with a 值属性 whose 类型 is set to
 * SysmlReal. Gauge is then closed by answering 是 and the change-description dialog. Cart is
 * created next, Gauge's root is picked in the 使用协同工程 dialog, and once the property reaches the
 * Central tree both the panel and a fresh picker must name its type Real. Create is shared with
 * other test classes and needs a signed-in session and T.window. The finally block resets the
 * collaboration proxy and kills the server even when an assertion fails.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.ViewModels;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A team project made by 新建团队工程, used from another team project, names its values' built-in types, and the 类型 picker names them.</summary>
public class NewTeamProjectTypesTests
{
    /// <summary>
    /// The id written into the 类型 row; after the project is used, the row and the picker must both
    /// show it as "Real".
    /// </summary>
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    /// <summary>
    /// Reads the panel's rows on each access, so it is the row of whichever item the panel shows at
    /// that moment.
    /// </summary>
    private static GridEditor TypeRow => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");

    /// <summary>新建团队工程 Gauge with a 模块定义图 and a 值属性 typed Real, 关闭 with 是 (提交); 新建团队工程 Cart (no diagram),
    /// 使用协同工程 > Gauge: the 值属性's 类型 row shows Real and its picker names Real.</summary>
    [AvaloniaFact]
    public async Task A_used_new_team_project_names_its_built_in_types()
    {
        await T.Start();
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        var proxy = CooperatingServiceProxyer.Instance();
        try
        {
            await SlotTabAndTeamProjectTests.SignIn(port);
            var root = await Create("Gauge");
            T.NewView(root, DiagramKindsTests.Bdd);
            var span = T.Create(T.Create(root, "模块"), "值属性");
            TypeRow.Value = SysmlReal;
            // The profiles' records are stored without waiting for the answer.
            for (var i = 0; i < 100 && (await proxy.FindProjectReferFiles(root.Id)).Count(o => o.IsPreset) < 2; i++) await Task.Delay(50);
            // 关闭, 是 (submit), its description's 提交.
            var close = GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true);
            await SimulationMenusTests.Until(() => T.window.OwnedWindows.Any(w => w.Title == "询问"));
            // Raises the button's Click event instead of running its Command, so the question
            // window's own click handling runs.
            T.window.OwnedWindows.Single(w => w.Title == "询问").GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "是").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<ChangeSpecificationView>().Any());
            T.window.OwnedWindows.OfType<ChangeSpecificationView>().Single().Close(true);
            // The close task is kept pending while its 询问 and description dialogs are answered,
            // and it must end true.
            Assert.True(await close);

            await Create("Cart");
            var menu = (MenuViewModel)T.window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;
            menu.Coop_UseTeamProjectCommand.Execute().Subscribe();
            await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<OpenTeamProjectView>().Any(w => w.IsLoaded));
            var dialog = (OpenTeamProjectViewModel)T.window.OwnedWindows.OfType<OpenTeamProjectView>().Single().DataContext!;
            // The online tree nests projects two levels under its sources, and Single fails if
            // Gauge's root is missing or listed twice.
            dialog.SelectOnlineNode = dialog.OnlineSource.SelectMany(s => s.SubNodes).SelectMany(s => s.SubNodes).Single(n => n.Id == root.Id);
            dialog.OkCommand.Execute().Subscribe();
            // Waiting for the 值属性 rather than the root means the used project's contents, not just
            // its top node, have reached the Central tree.
            await SimulationMenusTests.Until(() => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central")!.Any(n => n.DataId == span.Id));

            Assert.True(Work.TryGetDataItem(span.Id, out var used));
            ((IPropertyOperate)Panel).ShowProperty(used!);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Real", Assert.Single(TypeRow.DisplayValue).Text);
            var picker = new ListyleSingleSelectEditorViewModel();
            // A new picker built from the row's item, key and control lists the choices the 类型
            // picker offers.
            picker.InitData(TypeRow.MainData, TypeRow.Key, TypeRow.SchemaProperty.Control);
            Assert.StartsWith("Real[", picker.ListDataSource.Single(n => n.DataId == SysmlReal).Name);
        }
        finally
        {
            proxy.InitService(null!);
            server.Kill();
        }
    }

    /// <summary>协同 > 新建团队工程 (SysML) of this name; its root package.</summary>
    internal static async Task<DataItem> Create(string name)
    {
        var create = GlobalInterfaceController.Instance().MainFuncOperate.CreateTeamProject();
        // The dialog is used only once it is loaded and has a project space selected.
        await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<CreateTeamProjectView>().Any(w => w.IsLoaded && ((CreateTeamProjectViewModel)w.DataContext!).SelectProjectSpace != null));
        var dialog = (CreateTeamProjectViewModel)T.window.OwnedWindows.OfType<CreateTeamProjectView>().Single().DataContext!;
        dialog.PrjName = name;
        // Takes the first SysML entry across all template groups.
        dialog.SelectProjectItem = dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).First(i => i.Perspective == ProjectPerspective.SysML);
        dialog.OKCommand.Execute().Subscribe();
        await create;
        // The root is looked up by the key of the project service now current, so it belongs to
        // the project just created.
        Assert.True(Work.TryGetDataItem(Work.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }
}
