using GARVELIO.MelveRel.DataService;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class TeamProjectTests
{
    [Fact]
    public async Task Before_the_team_server_is_connected_no_team_project_can_be_created_chosen_opened_or_submitted()
    {
        var proxy = CooperatingServiceProxyer.Instance();

        Assert.False(proxy.IsAllowCreateProject);
        Assert.Equal(string.Empty, (await proxy.OpenTeamProjectTree(true)).Item1);
        Assert.False(await proxy.OpenTeamProject("project", false));
        Assert.False(await proxy.SubmitTeamProject());
    }
}
