/*
 * Backs the logged-in user's own settings window, which either changes the password or edits
 * profile fields, depending on IsModifyPwd. InitProcess must run first. It loads all teams, users
 * and team-user relations from the collaboration service, picks the logged-in account out of the
 * users as CurrentUser, and builds the joined list of that account's team names. OnSave validates
 * the active form and hands off to SaveAccount or SavePassword. Each sends a model built from
 * CurrentUser to the server and reports the outcome through ErrInfo without closing the window.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class LoginUserInfoViewModel : SysWindow
    {
        /// <summary>
        /// Called with the new name after a successful profile update, so other parts of the UI can
        /// show it.
        /// </summary>
        public Action<string> OnChangeUserName;
        private List<CooperationTeamModel> allTeams = new List<CooperationTeamModel>();
        private List<CooperationUserModel> allUsers = new List<CooperationUserModel>();
        private List<CooperationTeamUserRelationModel> allRelations = new List<CooperationTeamUserRelationModel>();

        private CooperationUserModel currentUser;

        public string TeamName { get; set; }

        /// <summary>
        /// InitProcess sets this false for the admin account; as a plain auto-property it raises no
        /// change notification.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        public CooperationUserModel CurrentUser
        {
            get { return currentUser; }
            set { this.RaiseAndSetIfChanged(ref currentUser, value, "CurrentUser"); }
        }

        /// <summary>
        /// Chooses which form OnSave validates: true means a password change, false means the
        /// profile fields.
        /// </summary>
        private bool isModifyPwd = true;
        public bool IsModifyPwd
        {
            get { return isModifyPwd; }
            set { this.RaiseAndSetIfChanged(ref isModifyPwd, value, "IsModifyPwd"); }
        }
        private string modifyTitle = "修改密码";
        public string ModifyTitle
        {
            get { return modifyTitle; }
            set { this.RaiseAndSetIfChanged(ref modifyTitle, value, "ModifyTitle"); }
        }
        private string errInfo;
        public string ErrInfo
        {
            get { return errInfo; }
            set { this.RaiseAndSetIfChanged(ref errInfo, value, "ErrInfo"); }
        }


        #region 编辑账号
        private string oldPwd;
        public string OldPwd
        {
            get { return oldPwd; }
            set { this.RaiseAndSetIfChanged(ref oldPwd, value, "OldPwd"); }
        }
        private string newPwd;
        public string NewPwd
        {
            get { return newPwd; }
            set { this.RaiseAndSetIfChanged(ref newPwd, value, "NewPwd"); }
        }
        private string newPwd2;
        public string NewPwd2
        {
            get { return newPwd2; }
            set { this.RaiseAndSetIfChanged(ref newPwd2, value, "NewPwd2"); }
        }
        #endregion

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// The image is loaded from a relative file path when the view model is constructed.
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "用户信息设置",
            Description = "修改个人信息及登录密码",
            Image = new Bitmap("Images/Assets/L_用户信息设置.png")
        };
        public LoginUserInfoViewModel()
        {
            SaveCommand = ReactiveCommand.Create(OnSave);
            CancelCommand = ReactiveCommand.Create(() => { CloseWindow(false); });
        }

        /// <summary>
        /// Validation stops at the first failed check and leaves its message in ErrInfo; nothing is
        /// sent unless every check for the chosen mode passes.
        /// </summary>
        private void OnSave()
        {
            ErrInfo = string.Empty;
            if (IsModifyPwd)
            {
                if (string.IsNullOrEmpty(OldPwd))
                {
                    ErrInfo = "请输入旧密码";
                    return;
                }

                if (string.IsNullOrEmpty(NewPwd))
                {
                    ErrInfo = "请输入新密码";
                    return;
                }

                if (string.IsNullOrEmpty(NewPwd2))
                {
                    ErrInfo = "请再次输入新密码";
                    return;
                }

                if (NewPwd !=NewPwd2)
                {
                    ErrInfo = "两次密码输入不一致";
                    return;
                }

                // The old password is checked locally by encrypting the typed value and comparing
                // it with CurrentUser.Password as loaded in InitProcess, with no server round
                // trip.
                if (StringUtils.Encryting(OldPwd) != CurrentUser.Password)
                {
                    ErrInfo = "原密码不正确";
                    return;
                }
                // SavePassword and SaveAccount are async void, so OnSave returns before the server
                // replies.
                SavePassword();
            }
            else
            {
                if (string.IsNullOrEmpty(CurrentUser.Name))
                {
                    ErrInfo = "请输入姓名";
                    return;
                }

                SaveAccount();
            }
        }


        /// <summary>
        /// The three fetches run one after another, and each must succeed before the next starts. A
        /// failure stops with the server message in ErrInfo and leaves CurrentUser and TeamName
        /// unset.
        /// </summary>
        public async Task InitProcess()
        {
            try
            {
                ErrInfo = string.Empty;

                ICollaborationService client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (client != null)
                {
                    var resultTeam = await client.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);
                    if (resultTeam.Flag != ResultFlag.成功)
                    {
                        ErrInfo = resultTeam.MsgValue;
                        return;
                    }
                    allTeams = resultTeam?.Target?.ToList();

                    var resultUsers = await client.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                    if (resultUsers.Flag != ResultFlag.成功)
                    {
                        ErrInfo = resultUsers.MsgValue;
                        return;
                    }
                    allUsers = resultUsers?.Target?.ToList();

                    var resultRelations = await client.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id);
                    if (resultRelations.Flag != ResultFlag.成功)
                    {
                        ErrInfo = resultRelations.MsgValue;
                        return;
                    }
                    allRelations = resultRelations?.Target?.ToList();

                }
                // Picks the logged-in account out of the fetched users by comparing AccName with
                // the session's Account.
                CurrentUser = allUsers.Find(o => o.AccName == CooperationProxy.GetInstance().CurrentUser.Account);
                TeamName = GetBelongTeam(CurrentUser.AccName);//获取所属团队
                // Only the stored name is lowered, so any casing of admin disables editing.
                if (currentUser.AccName.ToLower()=="admin")
                {
                    CanEdit = false;
                }
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Collects, in team order, the name of every team that has a relation linking it to this
        /// account, joined with "; ". For linked teams A and B the result is "A; B"; with no links
        /// it is an empty string.
        /// </summary>
        private string GetBelongTeam(string account)//获取所属团队
        {
            var teamNames = new List<string>();
            foreach (var team in allTeams)
            {
                var rela = allRelations.Exists(o => o.TeamID == team.ID && o.Account == account);
                if (rela)
                {
                    teamNames.Add(team.Name);
                }
            }
            return string.Join("; ", teamNames.ToArray());
        }

        private async void SaveAccount()
        {
            try
            {
                // A new model built from CurrentUser is sent; the profile form edits CurrentUser's
                // fields, so the new name is already in place for the callback.
                var target = new CooperationUserModel(CurrentUser);
                ICollaborationService client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (client != null)
                {
                    var result = await client.TryUpdateUser(CooperationProxy.GetInstance().CurrentUser.Id, target);
                    if (result.Flag == ResultFlag.成功)
                    {
                        //通知另外编辑用户名称
                        OnChangeUserName?.Invoke(CurrentUser.Name);
                        ErrInfo = "修改成功！";
                    }
                    else
                    {
                        ErrInfo = result.MsgValue + " 修改用户失败，请重试。";
                    }
                }

            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }

        private async void SavePassword()
        {
            try
            {
                // Only the new model carries the encrypted new password; CurrentUser keeps the old
                // one until the server confirms the change.
                var target = new CooperationUserModel(CurrentUser);
                target.Password = StringUtils.Encryting(NewPwd);
                var client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);

                var result = await client.TryUpdateUser(CooperationProxy.GetInstance().CurrentUser.Id,
                    target);
                if (result.Flag == ResultFlag.成功)
                {
                    // Keeps later old-password checks in line with what the server now stores.
                    CurrentUser.Password = target.Password;
                    // ClearPsd also empties ErrInfo, which is why the success message is set after
                    // it.
                    ClearPsd();
                    ErrInfo = "修改成功";
                }
                else
                {
                    ErrInfo = result.MsgValue + " 修改密码失败，请重试。";
                }
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empties the three password fields and any message, ready for another change.
        /// </summary>
        private void ClearPsd()
        {
            OldPwd = string.Empty;
            NewPwd = string.Empty;
            NewPwd2 = string.Empty;
            ErrInfo = string.Empty;
        }

    }
}
