/*
 * Keeps a login flag and a project-open state, and updates them from menu actions.
 * ResetMenuEnabled records the action, then calls Apply, which derives each button's enabled state
 * from those two fields. If no menu view is registered yet, the state is still stored and applied
 * on the next call. Team-project buttons are set twice, once by caption and once by button key.
 */
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 菜单动作：登录、打开/新建/关闭工程等，决定菜单按钮的可用状态
    /// </summary>
    public enum MenuAction
    {
        /// <summary>
        /// 未连接（未登录或已注销）服务器
        /// </summary>
        NOT_SETUP,
        /// <summary>
        /// 已登录，未打开团队工程
        /// </summary>
        NOT_OPEN_PROJECT,
        /// <summary>
        /// 打开了本地工程
        /// </summary>
        OPEN_PROJECT,
        /// <summary>
        /// 新建了本地工程
        /// </summary>
        NEW_PROJECT,
        /// <summary>
        /// 打开了团队工程
        /// </summary>
        OPEN_TEAM_PROJECT,
        /// <summary>
        /// 转为团队工程后尚未提交
        /// </summary>
        OPEN_COOPNOSUBMIT,
        /// <summary>
        /// 关闭了工程
        /// </summary>
        CLOSE_PROJECT,

        // Other names of the actions above, as the callers spell them.
        OpenProject = OPEN_PROJECT,
        /// <summary>
        /// An alias has the same value as its target, so the switch in ResetMenuEnabled handles it
        /// through the target's case.
        /// </summary>
        OpenTeamProject = OPEN_TEAM_PROJECT,
        /// <summary>
        /// Both close aliases equal CLOSE_PROJECT and so keep the login flag while clearing the
        /// open state.
        /// </summary>
        CloseTeamProject = CLOSE_PROJECT,
        CloseInstanceProject = CLOSE_PROJECT,
    }

    /// <summary>
    /// 根据登录状态和当前工程状态设置菜单按钮的可用状态。按钮通过
    /// GlobalInterfaceController.MenuViewOperate 按名称（标题与按钮键）查找。
    /// </summary>
    public class MenuEnabledService
    {
        /// <summary>
        /// TeamNotSubmitted differs from Team only in turning the unlock and update buttons off.
        /// </summary>
        private enum OpenState
        {
            None,
            Local,
            Team,
            TeamNotSubmitted
        }

        static MenuEnabledService _instance;

        /// <summary>
        /// Starts false and changes only through the actions handled in ResetMenuEnabled.
        /// </summary>
        private bool isLoggedIn;
        private OpenState openState = OpenState.None;

        MenuEnabledService()
        {
        }

        public static MenuEnabledService Instance()
        {
            if (_instance == null)
            {
                _instance = new MenuEnabledService();
            }

            return _instance;
        }

        /// <summary>
        /// 无参数：没有打开的工程（重置为工程工具状态），登录状态不变
        /// </summary>
        public void ResetMenuEnabled()
        {
            // Has the same state effect as CLOSE_PROJECT.
            openState = OpenState.None;
            Apply();
        }

        public void ResetMenuEnabled(MenuAction action)
        {
            switch (action)
            {
                // Logging out keeps a local project open but drops any team state, so the team
                // buttons turn off.
                case MenuAction.NOT_SETUP:
                    isLoggedIn = false;
                    if (openState != OpenState.Local)
                    {
                        openState = OpenState.None;
                    }
                    break;
                // After login with no team project open, a local project stays open while team
                // states reset to None.
                case MenuAction.NOT_OPEN_PROJECT:
                    isLoggedIn = true;
                    if (openState != OpenState.Local)
                    {
                        openState = OpenState.None;
                    }
                    break;
                case MenuAction.OPEN_PROJECT:
                // Opening or creating a local project leaves the login flag unchanged.
                case MenuAction.NEW_PROJECT:
                    openState = OpenState.Local;
                    break;
                // Opening a team project also sets the login flag.
                case MenuAction.OPEN_TEAM_PROJECT:
                    isLoggedIn = true;
                    openState = OpenState.Team;
                    break;
                case MenuAction.OPEN_COOPNOSUBMIT:
                    isLoggedIn = true;
                    openState = OpenState.TeamNotSubmitted;
                    break;
                // Closing any project keeps the login flag.
                case MenuAction.CLOSE_PROJECT:
                    openState = OpenState.None;
                    break;
            }
            // Any value without a case changes nothing but still reapplies the buttons.
            Apply();
        }

        private void Apply()
        {
            var menu = GlobalInterfaceController.Instance().MenuViewOperate;
            // With no registered menu view there is nothing to update yet.
            if (menu == null)
            {
                return;
            }

            // For example, Local gives opened true and team false, so project menus are on and
            // team-only buttons are off.
            bool opened = openState != OpenState.None;
            bool team = openState == OpenState.Team || openState == OpenState.TeamNotSubmitted;

            // Project menus
            foreach (var name in new[] { MenuConst.SaveProject, MenuConst.SaveAs, MenuConst.CloseProject, MenuConst.SwitchProjects,
                MenuConst.Import, MenuConst.Export, MenuConst.CreateDiagraming, MenuConst.GenerateDocument })
            {
                // Project menus need only an open project, regardless of its kind or the login
                // state.
                menu.SetButtonState(name, opened);
            }

            // Team project menus, by caption and by button key
            Set(menu, MenuConst.ConnectServer, null, !isLoggedIn);
            // Transfer to team is offered only for a local project while logged in.
            Set(menu, MenuConst.TransferToTeamProject, MenuConst.btnTransferToTeamProject, isLoggedIn && openState == OpenState.Local);
            Set(menu, MenuConst.CreateTeamProject, MenuConst.btnCreateTeamProject, isLoggedIn);
            Set(menu, MenuConst.OpenTeamProject, MenuConst.btnOpenTeamProject, isLoggedIn);
            // Delete, save-local and submit apply to both team states.
            Set(menu, MenuConst.DeleteTeamProject, MenuConst.btnDeleteTeamProject, isLoggedIn && team);
            Set(menu, MenuConst.SaveLocal, MenuConst.btnSaveLocal, isLoggedIn && team);
            Set(menu, MenuConst.SubmitTeamProject, MenuConst.btnSubmitTeamProject, isLoggedIn && team);
            // Unlock and update require the Team state, so they stay off in TeamNotSubmitted.
            Set(menu, MenuConst.UnLockTeamProject, MenuConst.btnUnLockTeamProject, isLoggedIn && openState == OpenState.Team);
            Set(menu, MenuConst.UpdateTeamProject, MenuConst.btnUpdateTeamProject, isLoggedIn && openState == OpenState.Team);
            Set(menu, MenuConst.PermissionSetting, MenuConst.btnPermissionSetting, isLoggedIn);
            Set(menu, MenuConst.ConfigServer, MenuConst.btnConfigServer, isLoggedIn);
            Set(menu, MenuConst.LogOff, MenuConst.btnLogOff, isLoggedIn);
            Set(menu, MenuConst.User, MenuConst.btnUser, isLoggedIn);
            Set(menu, MenuConst.UserInfo, MenuConst.btnModifyUserInfo, isLoggedIn);
            // Using a cooperating project needs a login and any open project.
            Set(menu, MenuConst.UseCooperatingProject, MenuConst.btnUseCooperatingProject, isLoggedIn && opened);
        }

        private static void Set(GARVELIO.MelveRel.Interface.IMenuViewOperate menu, string caption, string key, bool enabled)
        {
            // The caption is always set, and the key is set too when one is given.
            menu.SetButtonState(caption, enabled);
            if (key != null)
            {
                menu.SetButtonState(key, enabled);
            }
        }
    }
}
