using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Impl;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A team project made by 新建团队工程 is an open project: the next 新建团队工程 asks about it and clears it.</summary>
public class NewTeamProjectReplaceTests
{
    /// <summary>
    /// 新建团队工程 Bloom with a 模块, 新建团队工程 Billet: "团队工程【Bloom】数据有变更，请确认是否保存？" comes (是, its description's
    /// 提交); the tree shows only Billet's root and the title names Billet.
    /// </summary>
    [AvaloniaFact]
    public async Task A_new_team_project_is_asked_about_and_cleared_by_the_next_new_team_project()
    {
        await T.Start();
        int port = StandIns.FreePort();
        using var server = StandIns.StartServer(Path.Combine(SlotTabAndTeamProjectTests.TeamServerFolder(), "MelveRel.TeamServer"), port, "127.0.0.1:" + port);
        try
        {
            await SlotTabAndTeamProjectTests.SignIn(port);
            T.Create(await NewTeamProjectTypesTests.Create("Bloom"), "模块");
            bool asked = false;
            async Task Answer()
            {
                await SimulationMenusTests.Until(() => T.window.OwnedWindows.Any(w => w.Title == "询问"));
                var question = T.window.OwnedWindows.FirstOrDefault(w => w.Title == "询问");
                if (question == null) return;
                asked = question.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "团队工程【Bloom】数据有变更，请确认是否保存？");
                question.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "是").Command!.Execute(null);
                (await DependencyMatrixTests.Dialog<ChangeSpecificationView>()).Close(true);
            }
            var answer = Answer();
            var billet = await NewTeamProjectTypesTests.Create("Billet");
            await answer;

            Assert.True(asked);
            Assert.Equal(billet.Id, Assert.Single(ProductTreeServiceProxyer.Instance().GetTreeListDataSource("Central")).DataId);
            Assert.EndsWith(" - Billet", ((MainViewModel)GlobalInterfaceController.Instance().MainViewOperate).Title);
        }
        finally
        {
            CooperatingServiceProxyer.Instance().InitService(null!);
            server.Kill();
        }
    }
}
