using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

// The services and the interface controller are process-wide singletons.
[Collection("Singletons")]
public class TeamProjectDeleteMenuTests
{
    private class MenuView : IMenuViewOperate
    {
        public readonly Dictionary<string, bool> Enabled = new();
        public void SetButtonState(string btnName, bool enabled = true, bool visible = true) => Enabled[btnName] = enabled;
        public void SetUndoRedoToolTip(string toolTip, bool isUndo) { }
        public void ResetButtonCaption(string btnKey, string newCaption, bool visible = true) { }
        public void HidePopup(string name) { }
    }

    [Fact]
    public void Deleting_a_team_project_is_offered_while_one_is_open()
    {
        var menu = new MenuView();
        GlobalInterfaceController.Instance().MenuViewOperate = menu;
        var service = MenuEnabledService.Instance();

        service.ResetMenuEnabled();
        service.ResetMenuEnabled(MenuAction.NOT_OPEN_PROJECT);
        Assert.False(menu.Enabled[MenuConst.btnDeleteTeamProject]);
        service.ResetMenuEnabled(MenuAction.OpenTeamProject);
        Assert.True(menu.Enabled[MenuConst.btnDeleteTeamProject]);
        service.ResetMenuEnabled(MenuAction.NOT_SETUP);
        Assert.False(menu.Enabled[MenuConst.btnDeleteTeamProject]);
    }
}
