/*
 * Checks that the cooperating-service proxy refuses every team-project operation while no team
 * server is connected. Creation is not allowed, opening the tree gives an empty string, and open,
 * submit, update, unlock, delete and transfer all report false or null, while the reference-file
 * lookup returns an empty list.
 */
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class TeamProjectTests
{
    [Fact]
    public async Task Before_the_team_server_is_connected_no_team_project_can_be_created_chosen_opened_or_submitted()
    {
        // This is the shared singleton, so these checks hold only if no earlier test left it
        // connected.
        var proxy = CooperatingServiceProxyer.Instance();

        Assert.False(proxy.IsAllowCreateProject);
        Assert.Equal(string.Empty, (await proxy.OpenTeamProjectTree(true)).Item1);
        Assert.False(await proxy.OpenTeamProject("project", false));
        Assert.False(await proxy.SubmitTeamProject());
    }

    [Fact]
    public async Task Before_the_team_server_is_connected_the_menu_cannot_update_unlock_delete_or_transfer_a_team_project()
    {
        var proxy = CooperatingServiceProxyer.Instance();

        Assert.False(await proxy.UpdateTeamProject());
        Assert.False(await proxy.UnLockTeamProject());
        Assert.False(await proxy.DeleteTeamProject());
        Assert.Null(await proxy.OpenTransferToTeamProjectForm("p", ProjectPerspective.SysML));
        Assert.False(await proxy.TransferToTeamProject(new ProjectInstance(), "p.garvelio"));
        Assert.Empty(await proxy.FindProjectReferFiles("p"));
    }
}
