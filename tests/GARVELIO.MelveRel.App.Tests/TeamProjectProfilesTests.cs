/*
 * Drives a full team-project round trip through the UI layer. It signs in to a locally started
 * team server and creates a SysML team project through its dialog. It adds a block with a value
 * property on a new diagram and sets that property's type, then waits until the project's preset
 * reference files are listed. Last, it updates the project and reads the type row back from the
 * property panel. The static helpers read the application singletons on each access, so they see
 * whatever work and panel the running studio holds at that moment.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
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
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A team project keeps the shipped profiles its diagrams attach, so its values name their built-in types when it is loaded back.</summary>
public class TeamProjectProfilesTests
{
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    /// <summary>
    /// Single throws if the panel holds no row keyed "type" or more than one, so this is read only
    /// while an element with a type is shown.
    /// </summary>
    private static GridEditor TypeRow => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");

    /// <summary>协同 > 新建团队工程 (SysML) on stubs/TeamServer, a 模块定义图, a 模块 with a 值属性 typed Real; 更新工程: its 类型 row shows Real.</summary>
    [AvaloniaFact]
    public async Task A_new_team_project_names_a_built_in_type_when_loaded_back()
    {
        await T.Start();
        int port = StandIns.FreePort();
        // The server is started from the team server folder on a free port; it is disposed at the
        // end of the test and also killed in finally, so a failing assertion does not leave it
        // running.
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        var proxy = CooperatingServiceProxyer.Instance();
        try
        {
            await SlotTabAndTeamProjectTests.SignIn(port);
            // The creation task is kept rather than awaited, because it completes only after the
            // dialog below is filled in and confirmed.
            var create = GlobalInterfaceController.Instance().MainFuncOperate.CreateTeamProject();
            // Waits until the dialog is loaded and has a project space selected, the state in
            // which the name and project item are set below.
            await SimulationMenusTests.Until(() => T.window.OwnedWindows.OfType<CreateTeamProjectView>().Any(w => w.IsLoaded && ((CreateTeamProjectViewModel)w.DataContext!).SelectProjectSpace != null));
            var dialog = (CreateTeamProjectViewModel)T.window.OwnedWindows.OfType<CreateTeamProjectView>().Single().DataContext!;
            dialog.PrjName = "Probe";
            dialog.SelectProjectItem = dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).First(i => i.Perspective == ProjectPerspective.SysML);
            dialog.OKCommand.Execute().Subscribe();
            await create;
            Assert.True(Work.TryGetDataItem(Work.ProjectMode.ProjectService.Key, out var root));
            T.NewView(root!, DiagramKindsTests.Bdd);
            // The inner Create makes the block under the root, and the outer one makes the value
            // property under that block; the next line relies on the panel then holding that
            // property's type row.
            var gain = T.Create(T.Create(root!, "模块"), "值属性");
            TypeRow.Value = "5eca90b6-09a5-0d98-49fe-b11656942fe2";

            // The profiles' records are stored without waiting for the answer; 更新工程 comes after them.
            for (var i = 0; i < 100 && (await proxy.FindProjectReferFiles(root!.Id)).Count(o => o.IsPreset) < 2; i++) await Task.Delay(50);
            Assert.True(await proxy.UpdateTeamProject());
            Assert.True(Work.TryGetDataItem(gain.Id, out var loaded));
            ((IPropertyOperate)Panel).ShowProperty(loaded!);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Real", Assert.Single(TypeRow.DisplayValue).Text);
        }
        finally
        {
            // InitService(null!) resets the proxy singleton that other tests share, before the
            // server process is killed.
            proxy.InitService(null!);
            server.Kill();
        }
    }
}
