/*
 * Backs a dialog that creates or edits one team user. Setting CurrentUser re-runs InitUI, which
 * picks create or edit mode from whether the user has an ID and reloads that account's team-user
 * relations from the collaboration service. Both save commands validate the form against AllUsers
 * and then create or update the user on the server. On success the saved user becomes CurrentUser
 * and SaveHappened fires. Save-and-create then resets to a blank user and refreshes AllUsers so
 * the next account check sees the new one, while plain save closes the window with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class CreateTeamUserViewModel:SysWindow
    {
        /// <summary>
        /// Raised after each successful create or update, once CurrentUser has been replaced by the
        /// saved user.
        /// </summary>
        public EventHandler SaveHappened;

        private CooperationUserModel currentUser;

        private string title;
        /// <summary>
        /// Initial password given to each new user; it passes through StringUtils.Encryting before
        /// it is sent to the server.
        /// </summary>
        private static readonly string DefaultPassword = "123456";
        private string errInfo;
        private ObservableCollection<MTreeNodeEntity> teamSource;

        /// <summary>
        /// Relations whose Account matches the current user's AccName; reassigned on every InitUI
        /// call that gets a client, and null when the service returns no list.
        /// </summary>
        public List<CooperationTeamUserRelationModel> TeamUserRelations = new List<CooperationTeamUserRelationModel>();
        /// <summary>
        /// True only in create mode; set in InitUI, and as a plain auto-property it raises no
        /// change notification.
        /// </summary>
        public bool CanEditAccount { get; set; }
        private List<CooperationTeamModel> allTeams = new List<CooperationTeamModel>();
        /// <summary>
        /// The caller must fill this before saving, since CheckUI scans it for duplicate account
        /// names; save-and-create replaces it with a fresh server list.
        /// </summary>
        public List<CooperationUserModel> AllUsers { get; set; }

        public CooperationUserModel CurrentUser
        {
            get => currentUser;
            // Every assignment calls InitUI, even when the value is unchanged, so each swap of
            // user triggers a server fetch of relations.
            set
            {
                this.RaiseAndSetIfChanged(ref currentUser, value);
                InitUI();
            }
        }

        public string Title
        {
            get => title;
            set => this.RaiseAndSetIfChanged(ref title, value);
        }

        public string ErrorInfo
        {
            get => errInfo;
            set => this.RaiseAndSetIfChanged(ref errInfo, value);
        }

        public ObservableCollection<MTreeNodeEntity> TeamSource
        {
            get => teamSource;
            set => this.RaiseAndSetIfChanged(ref teamSource, value);
        }


        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveAndCreateCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        /// <summary>
        /// Both save commands share OnSave; the flag decides between closing the window and
        /// resetting for another entry. Cancel closes with a false result.
        /// </summary>
        public CreateTeamUserViewModel()
        {
            SaveCommand = ReactiveCommand.Create(() => OnSave(false));
            SaveAndCreateCommand = ReactiveCommand.Create(() => OnSave(true));
            CancelCommand = ReactiveCommand.Create(() => { CloseWindow(false); });
        }



        /// <summary>
        /// Callers cannot await this async void method, so Title and CanEditAccount update at once
        /// while TeamUserRelations is filled only when the server reply arrives.
        /// </summary>
        public async void InitUI()
        {
            // A null or empty ID marks a user not yet stored on the server, which puts the dialog
            // in create mode.
            if (string.IsNullOrEmpty(CurrentUser?.ID))
            {
                //新建
                Title = "新建团队用户";
                CanEditAccount = true;
            }
            else
            {
                //编辑
                Title = "编辑团队用户";
                CanEditAccount = false;
            }
            // When no client is returned, TeamUserRelations keeps its previous value.
            ICollaborationService client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (client != null)
            {
                var relationResult = await client.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id);
                TeamUserRelations = relationResult?.Target?.FindAll(a => a.Account == this.CurrentUser.AccName);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, leaving one message in ErrorInfo; the
        /// result is true only when all of them pass.
        /// </summary>
        private bool CheckUI()
        {
            if (string.IsNullOrEmpty(CurrentUser.Name))
            {
                ErrorInfo = "请输入用户姓名";
                return false;
            }

            if (string.IsNullOrEmpty(CurrentUser.AccName))
            {
                ErrorInfo = "请输入登录账号";
                return false;
            }

            // The ID comparison lets an edited user keep its own account name; for a new user with
            // an empty ID, any existing user with the same account name counts as a duplicate.
            if (AllUsers.Exists(o => o.AccName == CurrentUser.AccName && o.ID != CurrentUser.ID))
            {
                ErrorInfo = $"用户登录账号[{CurrentUser.AccName}]已存在";
                return false;
            }

         

            return true;
        }

        /// <summary>
        /// Any exception along the way, including from the awaited service calls, is shown in a
        /// message box instead of escaping this async void handler.
        /// </summary>
        private async void OnSave(bool saveAndEditFlag)
        {
            try
            {
                // Clears the message from the previous attempt before validation can set a new
                // one.
                ErrorInfo = string.Empty;

                if (!CheckUI())
                {
                    return;
                }

                var user = CurrentUser;
                CooperationUserModel tempUser=null;

                if (string.IsNullOrEmpty(user.ID))
                {
                    // The ID is assigned before the create call so the server receives it; on
                    // failure it is cleared so the next save still takes the create path.
                    user.ID = Guid.NewGuid().ToString();
                    user.Password = StringUtils.Encryting(DefaultPassword);
                    var client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (client != null)
                    {
                        var crEUser = await client.TryCreateNewUser(CooperationProxy.GetInstance().CurrentUser.Id, user);
                        if (crEUser.Flag != ResultFlag.成功)
                        {
                            user.ID = null;
                            ErrorInfo = crEUser.MsgValue;
                            return;
                        }
                        else
                        {
                            NotificationService.Instance().Show(Avalonia.Controls.Notifications.NotificationType.Information, "新建用户成功！");
                            // The server's returned user, not the local one, becomes CurrentUser
                            // below.
                            tempUser = crEUser?.Target;
                        }
                    }
                }
                else
                {
                    var client = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (client != null)
                    {
                        var crResult = await client.TryUpdateUser(CooperationProxy.GetInstance().CurrentUser.Id, user);
                        if (crResult.Flag != ResultFlag.成功)
                        {
                            ErrorInfo = crResult.MsgValue;
                            return;
                        }
                        else
                        {
                            NotificationService.Instance().Show(Avalonia.Controls.Notifications.NotificationType.Information, "编辑用户成功！");
                            tempUser = user;
                        }
                    }
                }
                // tempUser stays null when no client could be obtained, and that case ends here as
                // a generic save error.
                if (tempUser != null)
                {
                    // Assigning CurrentUser re-runs InitUI, so the title switches to edit mode for
                    // the user just saved.
                    CurrentUser = tempUser;
                    SaveHappened?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    ErrorInfo = "保存团队用户出错";
                    return;
                }

                //保存并继续编辑
                if (saveAndEditFlag == true)
                {
                    // The blank user has no ID, so InitUI puts the dialog back into create mode.
                    CurrentUser = new CooperationUserModel();
                    //重新获取用户
                    ICollaborationService clientA = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (clientA != null)
                    {
                        var resultU = await clientA.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                        if (resultU.Flag != ResultFlag.成功)
                        {
                            SysMessageBox.Show(resultU.MsgValue);
                            return;
                        }
                        // Refreshed so that the duplicate-account check in CheckUI includes the
                        // user just created.
                        this.AllUsers = resultU?.Target;
                    }
                    return;
                }

                CloseWindow(true);
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }
    }
}
