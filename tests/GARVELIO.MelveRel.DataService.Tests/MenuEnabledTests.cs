/*
 * Checks the singleton menu-state service by installing a fake view that records each button's
 * enabled flag, then driving the service through login, project, transfer, close and logoff
 * actions and reading back the recorded flags. The controller and the service are shared
 * process-wide, so each test installs its own fake first and brings the service to a known state
 * before asserting. The Singletons collection keeps these tests from running alongside others that
 * touch the same instances.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

// The services and the interface controller are process-wide singletons.
[Collection("Singletons")]
public class MenuEnabledTests
{
    private class MenuView : IMenuViewOperate
    {
        /// <summary>
        /// Only the last value written per button is kept, and the indexer throws
        /// KeyNotFoundException for a button the service never set, so every assertion also proves
        /// the button was touched.
        /// </summary>
        public readonly Dictionary<string, bool> Enabled = new();
        /// <summary>
        /// Visibility is ignored; these tests check only the enabled flag.
        /// </summary>
        public void SetButtonState(string btnName, bool enabled = true, bool visible = true) => Enabled[btnName] = enabled;
        public void SetUndoRedoToolTip(string toolTip, bool isUndo) { }
        public void ResetButtonCaption(string btnKey, string newCaption, bool visible = true) { }
        public void HidePopup(string name) { }
    }

    [Fact]
    public void Team_buttons_follow_login_and_the_kind_of_open_project()
    {
        var menu = new MenuView();
        // Must come before any reset, so that the service's button updates reach this fake and not
        // a view left by an earlier test.
        GlobalInterfaceController.Instance().MenuViewOperate = menu;
        var service = MenuEnabledService.Instance();

        // Starting from the logged-off state, the same state whose flags the end of the test
        // checks, so the later steps don't depend on what ran before.
        service.ResetMenuEnabled(MenuAction.NOT_SETUP);
        service.ResetMenuEnabled(MenuAction.OpenProject);
        Assert.True(menu.Enabled[MenuConst.SaveProject]);
        Assert.False(menu.Enabled[MenuConst.btnTransferToTeamProject]);

        // Logging in with a local project open allows transferring it, not submitting.
        service.ResetMenuEnabled(MenuAction.NOT_OPEN_PROJECT);
        // Checked against the flag set by OpenProject above, which left transfer disabled while
        // not logged in.
        Assert.True(menu.Enabled[MenuConst.btnTransferToTeamProject]);
        Assert.False(menu.Enabled[MenuConst.btnSubmitTeamProject]);

        // A transferred but unsubmitted team project can be submitted but not yet unlocked.
        service.ResetMenuEnabled(MenuAction.OPEN_COOPNOSUBMIT);
        Assert.True(menu.Enabled[MenuConst.btnSubmitTeamProject]);
        Assert.False(menu.Enabled[MenuConst.btnUnLockTeamProject]);
        Assert.False(menu.Enabled[MenuConst.btnTransferToTeamProject]);

        // Closing leaves no project menus; logging off disables the team menus.
        service.ResetMenuEnabled(MenuAction.CloseInstanceProject);
        // Save was enabled since OpenProject; closing turns it off even while still logged in.
        Assert.False(menu.Enabled[MenuConst.SaveProject]);
        Assert.True(menu.Enabled[MenuConst.btnOpenTeamProject]);
        service.ResetMenuEnabled(MenuAction.NOT_SETUP);
        Assert.False(menu.Enabled[MenuConst.btnOpenTeamProject]);
        Assert.True(menu.Enabled[MenuConst.ConnectServer]);
    }

    [Fact]
    public void Deleting_a_team_project_is_offered_while_one_is_open()
    {
        var menu = new MenuView();
        GlobalInterfaceController.Instance().MenuViewOperate = menu;
        var service = MenuEnabledService.Instance();

        // The parameterless reset runs first, then a login with no project open leaves delete
        // disabled.
        service.ResetMenuEnabled();
        service.ResetMenuEnabled(MenuAction.NOT_OPEN_PROJECT);
        Assert.False(menu.Enabled[MenuConst.btnDeleteTeamProject]);
        service.ResetMenuEnabled(MenuAction.OpenTeamProject);
        Assert.True(menu.Enabled[MenuConst.btnDeleteTeamProject]);
        // Logging off while a team project is open removes delete again.
        service.ResetMenuEnabled(MenuAction.NOT_SETUP);
        Assert.False(menu.Enabled[MenuConst.btnDeleteTeamProject]);
    }
}
