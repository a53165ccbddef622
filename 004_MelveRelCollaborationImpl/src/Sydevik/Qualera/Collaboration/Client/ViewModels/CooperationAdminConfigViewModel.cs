/*
 * Backs an administration window for a collaboration server. It loads projects, deleted projects,
 * teams, users, team-user relations, online users, departments and roles from the client service
 * into shared in-memory lists, then builds filtered, bindable collections for each tab from those
 * lists. Most actions follow one path: call the service with the current user's Id, check for
 * ResultFlag.Success, update the local list, then rebuild the tab through its Init or Filter
 * method, showing a message box on failure or exception. InitData must run before the tabs are
 * used, because every Init method reads the lists it fills. Team membership edits are staged in a
 * copy of the relations list and sent to the server only on save, where added and removed members
 * also produce permission changes.
 */
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Reactive;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Model;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace Sydevik.Qualera.Collaboration.Client.ViewModels;

public partial class CooperationAdminConfigViewModel:SysWindow
{
    /// <summary>
    /// Accounts equal to these three names, compared after ToLower, are kept out of the user grid
    /// and both team-member lists. The online list filters out only AdminAccount, so an online
    /// "SecurityAdmin" would still be shown.
    /// </summary>
    private static readonly string AdminAccount = "admin";
    private static readonly string SecurityAccount = "securityadmin";
    private static readonly string AuditAccount = "auditadmin";
    /// <summary>
    /// DefaultPassword is the starting Password of every new UserDataSource. ResetPwd passes it
    /// through StringUtils.Encryting and writes the result to the user's model.
    /// </summary>
    private static readonly string DefaultPassword = "123456";
    /// <summary>
    /// The header bitmap is loaded from a relative path while the view model is being constructed,
    /// so construction needs that file to be reachable from the working directory.
    /// </summary>
    public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
    {
        Title = "服务端配置",
        Description = "服务端配置描述",
        Image = new Bitmap("Images/Assets/L_服务端配置.png")
    };

    /// <summary>
    /// Only commands are created here and no data is loaded; InitData does the loading.
    /// WhenAnyValue emits the current value straight away, so every selection-guarded command
    /// starts disabled while its selection is still null.
    /// </summary>
    public CooperationAdminConfigViewModel()
    {
        RefreshCommand = ReactiveCommand.Create(RefreshOnline);
        RemoveCommand = ReactiveCommand.Create(RemoveOnline,
            this.WhenAnyValue(o => o.SelectedUserOnLine).Select(a => a != null));
        ResetPwdCommand = ReactiveCommand.Create(ResetPwd,
            this.WhenAnyValue(o => o.SelectedUser).Select(a => a != null));
        CreateNewUserCommand = ReactiveCommand.Create(CreateNewUser);
        DeleteUserCommand = ReactiveCommand.Create(DeleteUser,
            this.WhenAnyValue(o => o.SelectedUser).Select(a => a != null));
        RefreshUserCommand = ReactiveCommand.Create(RefreshUser);
        CreateNewDepartmentCommand = ReactiveCommand.Create(CreateNewDepartment);
        DeleteDepartmentCommand = ReactiveCommand.Create(DeleteDepartment,
            this.WhenAnyValue(o => o.SelectedDepartment).Select(department => department != null));
        RefreshDepartmentCommand = ReactiveCommand.Create(RefreshDepartment);
        CreateNewRoleCommand = ReactiveCommand.Create(CreateNewRole);
        DeleteRoleCommand = ReactiveCommand.Create(DeleteRole,
            this.WhenAnyValue(o => o.SelectedRole).Select(role => role != null));
        RefreshRoleCommand = ReactiveCommand.Create(RefreshRole);
        // Moving a project to a team is offered only from the "未分类工程" node. Projects that already
        // belong to a team space, or that sit in the deleted node, cannot be reassigned through
        // this command.
        SetSpaceCommand = ReactiveCommand.Create(SetSpace,
            this.WhenAnyValue(o => o.SelectTeam, a => a != null && a.Id == "未分类工程"));
        // Deleting needs a node and a project, the node must not be the "已删除工程" bin, and the
        // project's ID must differ from the Key of the project open in DataStorageService. That
        // open-project check is read only when SelectTeam or SelectProject emits, not when the
        // open project itself changes.
        DeleteProjectCommand = ReactiveCommand.Create(DeleteProject,
            this.WhenAnyValue(o => o.SelectTeam, o => o.SelectProject,
                (a, b) => a != null && b != null && a.Id != "已删除工程" &&
                          DataStorageService.Instance().ProjectInstance?.ProjectService?.Key != b.ID));
        // Restore is the reverse of delete, so it is enabled only while the "已删除工程" node is
        // selected and a project is chosen.
        RestoreCommand = ReactiveCommand.Create(Restore,
            this.WhenAnyValue(o => o.SelectTeam, o => o.SelectProject,
                (a, b) => a != null && b != null && a.Id == "已删除工程"));
        // Permissions can be edited for projects under any node except the deleted bin, including
        // the unclassified node.
        AuthorityCommand = ReactiveCommand.Create(Authority,
            this.WhenAnyValue(o => o.SelectTeam, o => o.SelectProject,
                (a, b) => a != null && b != null && a.Id != "已删除工程"));
        // ViewDetail, Unclude and Include have no can-execute guard. IncludeUser and UncludeUser
        // check the team and the selection lists themselves.
        ViewDetailCommand = ReactiveCommand.Create(ViewDetail);
        UncludeCommand = ReactiveCommand.Create(UncludeUser);
        IncludeCommand = ReactiveCommand.Create(IncludeUser);
        // CreateFromTask is used because TeamManageRefresh returns a Task. The command counts as
        // executing until the awaited refresh ends, so a second click cannot start an overlapping
        // refresh.
        TeamManageRefreshCommand = ReactiveCommand.CreateFromTask(TeamManageRefresh);
        TeamManageSaveCommand = ReactiveCommand.Create(TeamManageSave);
        TeamManageCancelCommand = ReactiveCommand.Create(TeamManageCancel);
        // A new team can be created only while the root "DataBase" node of the team tree is
        // selected, because CreateNewTeam adds the new node under whatever node SelectedTeam
        // holds.
        CreateNewTeamCommand = ReactiveCommand.Create(CreateNewTeam,
            this.WhenAnyValue(o => o.SelectedTeam, a => a != null && a.KindID == "DataBase"));
        // Authority, rename and delete share this guard, so they apply only to real team nodes.
        // The root and the "全部成员" node, whose KindID is "AllTeam", are excluded.
        var canEditTeam = this.WhenAnyValue(o => o.SelectedTeam, a => a != null && a.KindID == "Team");
        TeamAuthorityCommand = ReactiveCommand.Create(TeamAuthority, canEditTeam);
        TeamRenameCommand = ReactiveCommand.Create(TeamRename, canEditTeam);
        DeleteTeamCommand = ReactiveCommand.Create(DeleteTeam, canEditTeam);
    }

    #region 当前在线用户

    /// <summary>
    /// Working copy of allOnlineUser without the admin account. FilterOnlineUser sorts it in place,
    /// so sorting never reorders allOnlineUser itself.
    /// </summary>
    private List<CooperationUserOnlineModel> userOnlineSource = new List<CooperationUserOnlineModel>();

    CooperationUserOnlineModel? selectedUserOnLine;

    public CooperationUserOnlineModel? SelectedUserOnLine
    {
        get => selectedUserOnLine;
        set => this.RaiseAndSetIfChanged(ref selectedUserOnLine, value);
    }

    /// <summary>
    /// Each filter pass assigns a new collection instead of editing this one, so bindings pick up
    /// the whole new list through the property change.
    /// </summary>
    private ObservableCollection<CooperationUserOnlineModel> filterUserOnlineSource = new ObservableCollection<CooperationUserOnlineModel>();

    public ObservableCollection<CooperationUserOnlineModel> FilterUserOnlineSource
    {
        get => filterUserOnlineSource;
        set => this.RaiseAndSetIfChanged(ref filterUserOnlineSource, value);
    }

    private string? searchOnlineUser;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveCommand { get; }

    /// <summary>
    /// FilterOnlineUser runs on every assignment, even when RaiseAndSetIfChanged finds the value
    /// unchanged and raises nothing.
    /// </summary>
    public string? SearchOnlineUser
    {
        get => searchOnlineUser;
        set
        {
            this.RaiseAndSetIfChanged(ref searchOnlineUser, value);
            FilterOnlineUser();
        }
    }

    /// <summary>
    /// Rebuilds the online list from the shared cache. The comparison uses ToLower, so "Admin" and
    /// "ADMIN" are both left out.
    /// </summary>
    private void InitOnlineUserData()
    {
        var list = new List<CooperationUserOnlineModel>(allOnlineUser
            .FindAll(o => o.Account.ToLower() != AdminAccount));
        userOnlineSource= new List<CooperationUserOnlineModel>(list);
        FilterOnlineUser();
    }

    private void FilterOnlineUser()
    {
        // Comparing b to a gives descending order: sessions with ConnectTime 10:00 and 09:00 are
        // listed 10:00 first. Search matching is a case-sensitive Contains on either the account
        // or the name.
        userOnlineSource.Sort((a,b) => b.ConnectTime.CompareTo(a.ConnectTime));
        if (!string.IsNullOrEmpty(SearchOnlineUser))
        {
            FilterUserOnlineSource =
                new ObservableCollection<CooperationUserOnlineModel>(userOnlineSource.FindAll(o =>
                    o.Account.Contains(SearchOnlineUser) || o.Name.Contains(SearchOnlineUser)));
            return;
        }

        FilterUserOnlineSource = new ObservableCollection<CooperationUserOnlineModel>(userOnlineSource);
    }

    /// <summary>
    /// Asks for confirmation, then calls TryDeleteOnlineUser with the current user's Id and the
    /// selected account. On success the entry is dropped locally and the list rebuilt without
    /// fetching again. The method is async void, so the try/catch is the only thing that turns a
    /// failure into a message box.
    /// </summary>
    private async void RemoveOnline()
    {
        try
        {
            if (SelectedUserOnLine == null)
            {
                return;
            }

            var answer = await SysMessageBox.Show("请确认是否要移除该用户", "确认", SysMessageBoxButtons.YesNo,
                SysMessageBoxIcon.Question);
            if (answer == SysDialogResult.Yes)
            {
                var rtn = true;
                CooperationResult? temp = null;
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    temp = await ser.TryDeleteOnlineUser(CooperationProxy.GetInstance().CurrentUser.Id,
                        SelectedUserOnLine.Account);
                }

                rtn &= temp.Flag == ResultFlag.Success;

                if (rtn)
                {
                    // The selected row is one of the objects copied from allOnlineUser, so
                    // removing it here and calling InitOnlineUserData drops it from every derived
                    // list.
                    allOnlineUser.Remove(SelectedUserOnLine);
                    InitOnlineUserData();
                }
                else
                {
                    SysMessageBox.Show("移除用户失败", "提示");
                }
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Replaces the online cache with the server's list, or keeps the old cache and shows MsgValue
    /// when the call reports failure. If no service is returned, the list is rebuilt from the
    /// existing cache.
    /// </summary>
    private async void RefreshOnline()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryGetAllOnlineUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue, "提示");
                    return;
                }

                allOnlineUser = rtn?.Target;
            }

            InitOnlineUserData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    #endregion

    #region 用户管理

    /// <summary>
    /// Display rows built from allUsers by InitUserData, with team, department and role names
    /// already resolved. This is the unfiltered source for FilterUser.
    /// </summary>
    private List<CooperationAdminConfigViewModel.UserDataSource> UserSource = new List<CooperationAdminConfigViewModel.UserDataSource>();

    CooperationAdminConfigViewModel.UserDataSource ?selectedUser;

    public CooperationAdminConfigViewModel.UserDataSource? SelectedUser
    {
        get => selectedUser;
        set => this.RaiseAndSetIfChanged(ref selectedUser, value);
    }

    private ObservableCollection<UserDataSource> filterUserSource = new ObservableCollection<UserDataSource>();

    public ObservableCollection<UserDataSource> FilterUserSource
    {
        get => filterUserSource;
        set => this.RaiseAndSetIfChanged(ref filterUserSource, value);
    }

    string? searchUser;

    /// <summary>
    /// Flat, all-text grid row. CreateProjectFlag holds "是" or "否" instead of a bool, and the
    /// constructor fills every field so a row made without a model shows no nulls.
    /// </summary>
    public class UserDataSource
    {
        public UserDataSource()
        {
            Name = string.Empty;
            Account = string.Empty;
            Password = DefaultPassword;
            Team = string.Empty;
            Tel = string.Empty;
            Email = string.Empty;
            CreateProjectFlag = "否";
            DepartmentName = string.Empty;
            RoleName = string.Empty;
        }

        public string Name { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string Team { get; set; }
        public string Tel { get; set; }
        public string Email { get; set; }
        public string CreateProjectFlag { get; set; }
        public string DepartmentName { get; set; }
        public string RoleName { get; set; }
    }
    public string? SearchUser
    {
        get => searchUser;
        set
        {
            this.RaiseAndSetIfChanged(ref searchUser, value);
            FilterUser();
        }
    }

    public ReactiveCommand<Unit, Unit> ResetPwdCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateNewUserCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteUserCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshUserCommand { get; }

    /// <summary>
    /// Builds one row per user except the three system accounts. GetUserDataSource reads allTeams,
    /// allRelations, allDepartments and allRoles, so those lists must be loaded before this runs,
    /// as InitData arranges.
    /// </summary>
    private void InitUserData()
    {
        var list = new List<CooperationUserModel>(allUsers);
        UserSource = new List<UserDataSource>();
        foreach (var userModel in list)
        {
            if (userModel.AccName.ToLower() != AdminAccount &&
                userModel.AccName.ToLower() != SecurityAccount &&
                userModel.AccName.ToLower() != AuditAccount)
            {
                UserSource.Add(GetUserDataSource(userModel));
            }
        }

        FilterUser();
    }

    /// <summary>
    /// Same search rule as the online list, without sorting. Rows keep the order of allUsers.
    /// </summary>
    private void FilterUser()
    {
        if (!string.IsNullOrEmpty(SearchUser))
        {
            FilterUserSource =
                new ObservableCollection<UserDataSource>(UserSource.FindAll(o =>
                    o.Account.Contains(SearchUser) || o.Name.Contains(SearchUser)));
            return;
        }

        FilterUserSource = new ObservableCollection<UserDataSource>(UserSource);
    }

    /// <summary>
    /// Only allUsers is fetched again. Team, department and role names in the rebuilt rows still
    /// come from the cached lists, so changes to those need their own refresh.
    /// </summary>
    private async void RefreshUser()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue, "提示");
                    return;
                }

                allUsers = rtn?.Target;
            }

            InitUserData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// The grid row carries no Id, so the model is found again by matching AccName to the row's
    /// Account. If the model is no longer cached, the grid is simply rebuilt from allUsers without
    /// asking or calling the server.
    /// </summary>
    private async void DeleteUser()
    {
        try
        {
            if (SelectedUser == null)
            {
                return;
            }

            var userModel = allUsers.Find(a => { return a.AccName==SelectedUser.Account; });
            if (null != userModel)
            {
                var ret = await SysMessageBox.Show(
                    "删除人员后，当前用户将不能再连接服务器存储数据。"+ "\r\n" + "请确认要删除" + SelectedUser.Name + "吗？",
                    "确认", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
                if (ret == SysDialogResult.Yes)
                {
                    var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (ser != null)
                    {
                        var rtn = await ser.TryDeleteUser(CooperationProxy.GetInstance().CurrentUser.Id, userModel.ID);
                        if (rtn.Flag == ResultFlag.Success)
                        {
                            // On success the cached model is removed and the rows rebuilt locally;
                            // nothing is fetched again.
                            allUsers.Remove(userModel);
                            InitUserData();
                        }
                        else
                        {
                            SysMessageBox.Show(rtn.MsgValue + " 删除[" + SelectedUser.Name + "]失败", "提示");
                        }
                    }
                }
            }
            else
            {
                InitUserData();
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Opens the user editor with an empty model and the full user list. The SaveHappened handler
    /// is attached only while the modal dialog is open, so each save inside it refreshes the grid,
    /// and later saves from that view model no longer call back here.
    /// </summary>
    private async void CreateNewUser()
    {
        var view = new CreateTeamUserView();
        var typesVm = new CreateTeamUserViewModel();
        typesVm.AllUsers = allUsers;
        typesVm.CurrentUser = new CooperationUserModel();
        view.DataContext = typesVm;
        var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        typesVm.SaveHappened += DoSaveHappened;
        await view.ShowDialog<bool>(main);
        typesVm.SaveHappened -= DoSaveHappened;
    }

    /// <summary>
    /// Starts RefreshUser without waiting; RefreshUser catches its own exceptions.
    /// </summary>
    private void DoSaveHappened(object sender, EventArgs e)
    {
        RefreshUser();
    }

    /// <summary>
    /// Public entry for editing the selected row. It finds the cached model by account and
    /// refreshes the grid only when the dialog closes with true, instead of on each save as
    /// CreateNewUser does.
    /// </summary>
    public async void ModifyUser()
    {
        var view = new CreateTeamUserView();
        var typesVm = new CreateTeamUserViewModel();
        typesVm.AllUsers = allUsers;
        typesVm.CurrentUser = allUsers.Find(a => { return a.AccName==SelectedUser.Account; });
        view.DataContext = typesVm;
        var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        var result = await view.ShowDialog<bool>(main);
        if (result)
        {
            RefreshUser();
        }
    }

    /// <summary>
    /// Resets the selected user's password by writing the encrypted DefaultPassword into the cached
    /// model and sending the whole model through TryUpdateUser. The cached model is changed before
    /// the server answers.
    /// </summary>
    private async void ResetPwd()
    {
        try
        {
            if (null != SelectedUser)
            {
                var userModel = allUsers.Find(o => o.AccName == SelectedUser.Account); 
                if (null != userModel)
                {
                    userModel.Password = StringUtils.Encryting(DefaultPassword);
                    var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (ser != null)
                    {
                        var rtn = await ser.TryUpdateUser(CooperationProxy.GetInstance().CurrentUser.Id, userModel);
                        if (rtn.Flag == ResultFlag.Success)
                        {
                            SysMessageBox.Show("[" + SelectedUser.Name + "]的密码重置成功", "提示");
                        }
                        else
                        {
                            SysMessageBox.Show(rtn.MsgValue + " 重置[" + SelectedUser.Name + "]的密码失败", "提示");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Password is blanked so the grid never shows a stored value. For a user related to teams "A"
    /// and "B", Team becomes "A; B". RoleName is null when no role has the user's RoleID.
    /// </summary>
    private CooperationAdminConfigViewModel.UserDataSource GetUserDataSource(CooperationUserModel userModel)
    {
        UserDataSource user = new CooperationAdminConfigViewModel.UserDataSource()
        {
            Name = userModel.Name,
            Account = userModel.AccName,
            Password = string.Empty,
            Team = string.Empty,
            Tel = userModel.Tel,
            Email = userModel.Email
        };
        user.CreateProjectFlag = userModel.CreateProjectFlag ? "是" : "否";
        user.Team = GetBelongTeam(userModel.AccName);
        user.DepartmentName = GetDepartmentName(userModel.DepartmentID);
        user.RoleName = allRoles.Find(a => a.ID == userModel.RoleID)?.Name;
        return user;
    }

    /// <summary>
    /// Checks each team in allTeams for a relation with the same TeamID and Account, so names come
    /// out in allTeams order. Returns an empty string for a user with no relations.
    /// </summary>
    private string GetBelongTeam(string account)
    {
        var rtnArray = new List<string>();
        foreach (var team in allTeams)
        {
            if (allRelations.Exists((o=>o.TeamID == team.ID && o.Account == account)))
            {
                rtnArray.Add(team.Name);
            }
        }
        return string.Join("; ", rtnArray.ToArray());
    }

    /// <summary>
    /// Falls back to an empty string when no department has the Id, which includes a user with no
    /// department set.
    /// </summary>
    private string GetDepartmentName(string id)
    {
        string name = string.Empty;
        var temp = allDepartments.Find(a => a.ID == id);
        if (null != temp)
        {
            name = temp.Name;
        }

        return name;
    }

    #endregion

    #region 团队管理

    /// <summary>
    /// Tree for the project tab. TeamSource holds only the root; the space nodes are the root's
    /// SubNodes.
    /// </summary>
    private ObservableCollection<MTreeNodeEntity> teamSource;

    public ObservableCollection<MTreeNodeEntity> TeamSource
    {
        get => teamSource;
        set => this.RaiseAndSetIfChanged(ref teamSource, value);
    }

    /// <summary>
    /// Selection in the project tab's tree, separate from SelectedTeam in the membership tab. Every
    /// change rebuilds the project grid.
    /// </summary>
    private MTreeNodeEntity selectTeam;

    public MTreeNodeEntity SelectTeam
    {
        get => selectTeam;
        set
        {
            this.RaiseAndSetIfChanged(ref selectTeam, value);
            RefreshProjectManageGrid();
        }
    }

    /// <summary>
    /// The setter raises a change only when a new list is assigned. RefreshProjectManageGrid
    /// assigns an empty list first and adds rows afterwards, so the copy made by FilterProject is
    /// what carries the rows to FilterProjectSource.
    /// </summary>
    List<ProjectDataSource> projectSource = new List<ProjectDataSource>();

    public List<ProjectDataSource> ProjectSource
    {
        get => projectSource;
        set => this.RaiseAndSetIfChanged(ref projectSource, value);
    }

    private ProjectDataSource selectProject;

    public ProjectDataSource SelectProject
    {
        get => selectProject;
        set
        {
            this.RaiseAndSetIfChanged(ref selectProject, value);
        }
    }

    private ObservableCollection<ProjectDataSource> filterProjectSource;

    public ObservableCollection<ProjectDataSource> FilterProjectSource
    {
        get => filterProjectSource;
        set => this.RaiseAndSetIfChanged(ref filterProjectSource, value);
    }

    private string? searchProjectManage;

    public ReactiveCommand<Unit, Unit> SetSpaceCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteProjectCommand { get; }
    public ReactiveCommand<Unit, Unit> AuthorityCommand { get; }
    public ReactiveCommand<Unit, Unit> RestoreCommand { get; }
    public ReactiveCommand<Unit, Unit> ViewDetailCommand { get; }


    public string? SearchProjectManage
    {
        get => searchProjectManage;
        set
        {
            this.RaiseAndSetIfChanged(ref searchProjectManage, value);
            FilterProject();
        }
    }

    /// <summary>
    /// Rebuilds the project tree. The root gets a fresh random Id each time, then children in a
    /// fixed order: the "未分类工程" node, one node per team whose Id is the team ID, and the "已删除工程"
    /// node. The two fixed Id strings are compared again in the constructor and in
    /// RefreshProjectManageGrid, so all of them must change together.
    /// </summary>
    private void InitProjectManageData()
    {
        var list = new List<MTreeNodeEntity>();
        var rootNode = new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Name = "团队工程",
            Pid = string.Empty,
            KindID = "DataBase"
        };
        list.Add(rootNode);
        var unallocatedSpaceNode = new MTreeNodeEntity()
        {
            Id = "未分类工程",
            Name = "未分类工程",
            Pid = rootNode.Id,
            KindID = "Space"
        };
        rootNode.SubNodes.Add(unallocatedSpaceNode);
        foreach (var team in allTeams)
        {
            var temp = new MTreeNodeEntity()
            {
                Id = team.ID,
                Name = team.Name + "团队工程",
                Pid = rootNode.Id,
                KindID = "Space"
            };
            rootNode.SubNodes.Add(temp);
        }

        var deleteSpaceNode = new MTreeNodeEntity()
        {
            Id = "已删除工程",
            Name = "已删除工程",
            Pid = rootNode.Id,
            KindID = "Space"
        };
        rootNode.SubNodes.Add(deleteSpaceNode);
        TeamSource = new ObservableCollection<MTreeNodeEntity>(list);
    }

    /// <summary>
    /// Space and Author start empty but are overwritten with the result of ?.Name, so they become
    /// null when no team or user matches. A project with an empty CollaborativeSpace gets a null
    /// Space.
    /// </summary>
    private ProjectDataSource GetProjectDataSource(CooperationProjectModel projectModel)
    {
        var temp = new ProjectDataSource()
        {
            ID = projectModel.ObjectID,
            Name = projectModel.ProjectName,
            Space = string.Empty,
            Author = string.Empty,
            ModifyTime = projectModel.Modified
        };
        temp.Space = allTeams.Find(o => o.ID == projectModel.CollaborativeSpace)?.Name;
        temp.Author = allUsers.Find(o => o.AccName == projectModel.Owner)?.Name;
        return temp;
    }


    /// <summary>
    /// Fills rows only for "Space" nodes, so selecting the root gives an empty grid. The
    /// unclassified node maps to an empty CollaborativeSpace. The deleted node lists every project
    /// with State 1 whatever its space, and other nodes list State 0 projects of that space. A
    /// project in team T1 shows under T1 until deleted, then only under the deleted node.
    /// </summary>
    private void RefreshProjectManageGrid()
    {
        ProjectSource = new List<ProjectDataSource>();
        if (null != SelectTeam)
        {
            switch (SelectTeam.KindID)
            {
                case "Space":
                {
                    var spaceId = SelectTeam.Id;
                    if (spaceId == "未分类工程")
                    {
                        spaceId = string.Empty;
                    }

                    if (spaceId == "已删除工程")
                    {
                        var list = allProjects.FindAll(o => o.State == 1);
                        foreach (var item in list)
                        {
                            ProjectSource.Add(GetProjectDataSource(item));
                        }
                    }
                    else
                    {
                        var list = allProjects.FindAll(o => o.State == 0 && o.CollaborativeSpace == spaceId);

                        foreach (var item in list)
                        {
                            ProjectSource.Add(GetProjectDataSource(item));
                        }
                    }

                    break;
                }
            }
        }

        FilterProject();
    }

    /// <summary>
    /// Project search matches the name only and is case-sensitive.
    /// </summary>
    private void FilterProject()
    {
        if (!string.IsNullOrEmpty(SearchProjectManage))
        {
            FilterProjectSource =
                new ObservableCollection<ProjectDataSource>(ProjectSource.FindAll(o =>
                    o.Name.Contains(SearchProjectManage)));
            return;
        }

        FilterProjectSource = new ObservableCollection<ProjectDataSource>(ProjectSource);
    }

    /// <summary>
    /// After confirmation the server deletes the project. The cached project is then marked State 1
    /// with a new Modified time and the grid rebuilt, so it moves to the deleted node without
    /// another fetch.
    /// </summary>
    private async void DeleteProject()
    {
        var ret = await SysMessageBox.Show("请确认是否要删除工程？", "询问", SysMessageBoxButtons.YesNo,
            SysMessageBoxIcon.Question);
        if (SysDialogResult.Yes == ret)
        {
            try
            {
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    var rtn = await ser.TryDeleteProject(CooperationProxy.GetInstance().CurrentUser.Id, SelectProject.ID);
                    if (rtn.Flag != ResultFlag.Success)
                    {
                        SysMessageBox.Show(rtn.MsgValue);
                        return;
                    }
                }

                var temp = allProjects.Find(o => o.ObjectID == SelectProject.ID);
                if (null != temp)
                {
                    temp.State = 1;
                    temp.Modified = DateTime.Now;
                    RefreshProjectManageGrid();
                }
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Opens the team picker, whose data is loaded before the dialog is shown. When the dialog
    /// returns true, the picked node's Id becomes the project's CollaborativeSpace and the model is
    /// sent through TryUpdateProject. The rebuilt grid no longer lists it under "未分类工程", because
    /// its space is no longer empty.
    /// </summary>
    private async void SetSpace()
    {
        var typesVm = new SelectTeamViewModel();
        var view = new SelectTeamView();
        await typesVm.InitData();
        view.DataContext = typesVm;
        var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        var result = await view.ShowDialog<bool>(main);
        if (result && SelectProject != null)
        {
            var temp = allProjects.Find(o => o.ObjectID == SelectProject.ID);
            if (null != temp)
            {
                temp.CollaborativeSpace = typesVm.SelectedTeamNode.Id;
                temp.Modified = DateTime.Now;
                try
                {
                    var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (ser != null)
                    {
                        var rtn = await ser.TryUpdateProject(CooperationProxy.GetInstance().CurrentUser.Id, temp);
                        if (rtn.Flag != ResultFlag.Success)
                        {
                            SysMessageBox.Show(rtn.MsgValue);
                            return;
                        }
                    }

                    RefreshProjectManageGrid();
                }
                catch (Exception ex)
                {
                    SysMessageBox.Show(ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// ShowDialog is not awaited, so this returns as soon as the dialog opens.
    /// </summary>
    private void ViewDetail()
    {
        var typesVm = new ProjectSubmitRecordViewModel();
        var view = new ProjectSubmitRecordView();
        typesVm.Project = SelectProject;
        view.DataContext = typesVm;
        var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        view.ShowDialog(main);
    }

    /// <summary>
    /// Clears the deletion locally by setting State back to 0 after the server restores it. The
    /// project then reappears under the node of its CollaborativeSpace, or under the unclassified
    /// node when that is empty.
    /// </summary>
    private async void Restore()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryRestoreProject(CooperationProxy.GetInstance().CurrentUser.Id,
                    SelectProject.ID);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue);
                    return;
                }
            }

            var temp = allProjects.Find(o => o.ObjectID == SelectProject.ID);
            if (null != temp)
            {
                temp.State = 0;
                temp.Modified = DateTime.Now;
                RefreshProjectManageGrid();
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Loads the permissions for the project's space and Id before opening the editor, and stops
    /// with the server message when that load fails.
    /// </summary>
    private async void Authority()
    {
        try
        {
            var temp = allProjects.Find(o => o.ObjectID == SelectProject.ID);
            if (null == temp)
            {
                return;
            }

            CooperationResult<List<CooperationPermissionModel>>? rtn = null;
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                rtn = await ser.TryGetPermissions(CooperationProxy.GetInstance().CurrentUser.Id,
                    temp.CollaborativeSpace, SelectProject.ID);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue);
                    return;
                }
            }

            var view = new TeamProjectAuthorityView();
            var typesVm = new TeamProjectAuthorityViewModel();
            typesVm.ProjectId = SelectProject.ID;
            typesVm.AllPermissions = rtn.Target;
            view.DataContext = typesVm;
            var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow;
            // ShowDialog is not awaited, so the dialog view model's InitData runs right after the
            // dialog opens, not after it closes.
            view.ShowDialog(main);

            typesVm.InitData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message);
        }
    }

    #endregion

    #region 团队人员管理

    /// <summary>
    /// Shared caches filled by InitAdminConfigData and read by every tab. Most tab actions change
    /// them in place after a successful server call instead of fetching again.
    /// </summary>
    List<CooperationProjectModel> allProjects = new List<CooperationProjectModel>();
    List<CooperationTeamModel> allTeams = new List<CooperationTeamModel>();
    List<CooperationUserModel> allUsers = new List<CooperationUserModel>();
    /// <summary>
    /// allRelations is the team membership as last fetched from the server. allCurrentRelations is
    /// the editable copy that Include and Unclude change, and TeamManageSave sends the difference
    /// between the two.
    /// </summary>
    List<CooperationTeamUserRelationModel> allRelations = new List<CooperationTeamUserRelationModel>();
    List<CooperationUserOnlineModel> allOnlineUser = new List<CooperationUserOnlineModel>();
    List<CooperationDepartmentModel> allDepartments = new List<CooperationDepartmentModel>();
    List<CooperationRoleModel> allRoles = new List<CooperationRoleModel>();
    List<CooperationTeamUserRelationModel> allCurrentRelations = new List<CooperationTeamUserRelationModel>();

    /// <summary>
    /// 未添加人员检索
    /// </summary>
    private string? searchTeamUserManage;

    /// <summary>
    /// 选中的团队
    /// </summary>
    private MTreeNodeEntity selectedTeam;

    /// <summary>
    /// 已添加成员集合
    /// </summary>
    private ObservableCollection<UserItem> chosenUserItems;

    /// <summary>
    /// 未添加成员集合
    /// </summary>
    private ObservableCollection<UserItem> allUserItems;

    /// <summary>
    /// Selection lists typed as object so the list boxes can bind to them. IncludeUser and
    /// UncludeUser cast each entry back to UserItem.
    /// </summary>
    private AvaloniaList<object> selectedAllUserItems = new AvaloniaList<object>();

    private AvaloniaList<object> selectChosenUserItems = new AvaloniaList<object>();

    public string? SearchTeamUserManage
    {
        get => searchTeamUserManage;
        set
        {
            this.RaiseAndSetIfChanged(ref searchTeamUserManage, value);
            FilterTeamManageAllUsers();
        }
    }

    /// <summary>
    /// Each assignment also rebuilds ChosenUserItems for the new node.
    /// </summary>
    public MTreeNodeEntity SelectedTeam
    {
        get => selectedTeam;
        set
        {
            this.RaiseAndSetIfChanged(ref selectedTeam, value);
            SelectedTeamChanged();
        }
    }

    public ObservableCollection<UserItem> ChosenUserItems
    {
        get => chosenUserItems;
        set => this.RaiseAndSetIfChanged(ref chosenUserItems, value);
    }

    public ObservableCollection<UserItem> AllUserItems
    {
        get => allUserItems;
        set => this.RaiseAndSetIfChanged(ref allUserItems, value);
    }

    /// <summary>
    /// 已选择未添加的成员
    /// </summary>
    public AvaloniaList<object> SelectedAllUserItems
    {
        get => selectedAllUserItems;
        set => this.RaiseAndSetIfChanged(ref selectedAllUserItems, value);
    }

    /// <summary>
    /// 已选择添加的成员
    /// </summary>
    public AvaloniaList<object> SelectChosenUserItems
    {
        get => selectChosenUserItems;
        set => this.RaiseAndSetIfChanged(ref selectChosenUserItems, value);
    }


    /// <summary>
    /// 团队及分类
    /// </summary>
    private ObservableCollection<MTreeNodeEntity> allTeamSource;

    public ObservableCollection<MTreeNodeEntity> AllTeamSource
    {
        get => allTeamSource;
        set => this.RaiseAndSetIfChanged(ref allTeamSource, value);
    }

    public ReactiveCommand<Unit, Unit> UncludeCommand { get; }
    public ReactiveCommand<Unit, Unit> IncludeCommand { get; }
    public ReactiveCommand<Unit, Unit> TeamManageRefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> TeamManageSaveCommand { get; }
    public ReactiveCommand<Unit, Unit> TeamManageCancelCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateNewTeamCommand { get; }
    public ReactiveCommand<Unit, Unit> TeamAuthorityCommand { get; }
    public ReactiveCommand<Unit, Unit> TeamRenameCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteTeamCommand { get; }

    /// <summary>
    /// 初始化团队管理数据
    /// </summary>
    private void InitTeamManageData()
    {
        // Copying allRelations throws away any unsaved Include or Unclude edits. TeamManageCancel
        // relies on this to undo them.
        allCurrentRelations = new List<CooperationTeamUserRelationModel>(allRelations);
        var list = new List<MTreeNodeEntity>();
        var rootNode = new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Name = "团队",
            Pid = string.Empty,
            KindID = "DataBase"
        };
        list.Add(rootNode);
        var allTeamNode = new MTreeNodeEntity()
        {
            Id = "全部成员",
            Name = "全部成员",
            Pid = rootNode.Id,
            KindID = "AllTeam"
        };
        rootNode.SubNodes.Add(allTeamNode);
        foreach (var team in allTeams)
        {
            var temp = new MTreeNodeEntity()
            {
                Id = team.ID,
                Name = team.Name,
                Pid = rootNode.Id,
                KindID = "Team"
            };
            rootNode.SubNodes.Add(temp);
        }

        AllTeamSource = new ObservableCollection<MTreeNodeEntity>(list);
        // The first node is the root, whose KindID is "DataBase". It leaves ChosenUserItems empty
        // until a team or the "全部成员" node is picked.
        SelectedTeam = AllTeamSource[0];
        SelectedTeamChanged();

        FilterTeamManageAllUsers();
    }

    /// <summary>
    /// Candidates are all users except the three system accounts whose account or name contains the
    /// search text. Users already in the team are not removed from this list; IncludeUser skips
    /// them instead.
    /// </summary>
    private void FilterTeamManageAllUsers()
    {
        AllUserItems = new ObservableCollection<UserItem>();
        var tempUsers = allUsers.FindAll(o =>
            o.AccName.ToLower() != AdminAccount && o.AccName.ToLower() != SecurityAccount &&
            o.AccName.ToLower() != AuditAccount);
        foreach (var user in tempUsers)
        {
            if (string.IsNullOrEmpty(SearchTeamUserManage) || user.AccName.Contains(SearchTeamUserManage) ||
                user.Name.Contains(SearchTeamUserManage))
            {
                AllUserItems.Add(new UserItem(user));
            }
        }
    }

    /// <summary>
    /// The "全部成员" node lists every non-system user, while a team node lists users related to it in
    /// allCurrentRelations. Pending, unsaved edits therefore show up at once.
    /// </summary>
    private void SelectedTeamChanged()
    {
        var node = SelectedTeam;
        if (node == null)
        {
            return;
        }

        ChosenUserItems = new ObservableCollection<UserItem>();
        switch (node.KindID)
        {
            case "DataBase":
                break;
            case "AllTeam":
            {
                var temp = allUsers.FindAll(o =>
                    o.AccName.ToLower() != AdminAccount && o.AccName.ToLower() != SecurityAccount &&
                    o.AccName.ToLower() != AuditAccount);
                foreach (var item in temp)
                {
                    ChosenUserItems.Add(new UserItem(item));
                }

                break;
            }
            case "Team":
            {
                var temp = allUsers.FindAll(o =>
                    o.AccName.ToLower() != AdminAccount && o.AccName.ToLower() != SecurityAccount &&
                    o.AccName.ToLower() != AuditAccount);
                foreach (var item in temp)
                {
                    if (allCurrentRelations.Exists(o => o.TeamID == node.Id && o.Account==item.AccName ))
                    {
                        ChosenUserItems.Add(new UserItem(item));
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Adds the selected candidates to the selected team, but only in the staged relations and the
    /// visible member list. A user already related to the team is skipped: selecting A and B when A
    /// is a member adds only B. Each new relation gets a fresh GUID ID, and nothing reaches the
    /// server until TeamManageSave.
    /// </summary>
    private void IncludeUser()
    {
        if (null == SelectedTeam || SelectedAllUserItems.Count == 0 || SelectedTeam.Name == "全部成员")
        {
            return;
        }

        if (SelectedTeam.KindID == "Team")
        {
            var list = new List<UserItem>();
            foreach (UserItem item in SelectedAllUserItems)
            {
                if (!allCurrentRelations.Exists(o=>o.TeamID == SelectedTeam.Id && o.Account==item.Account))
                {
                    allCurrentRelations.Add(new CooperationTeamUserRelationModel()
                    {
                        ID = Guid.NewGuid().ToString(),
                        Account = item.Account,
                        TeamID = SelectedTeam.Id,
                        Type = "T_TeamUserRelation"
                    });
                    list.Add(item);
                }
            }

            foreach (UserItem item in list)
            {
                ChosenUserItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Removes every staged relation between the selected team and each selected member. Items are
    /// collected first and removed afterwards, so ChosenUserItems is not changed while
    /// SelectChosenUserItems is being enumerated.
    /// </summary>
    private void UncludeUser()
    {
        if (null == SelectedTeam || SelectChosenUserItems.Count == 0 || SelectedTeam.Name == "全部成员")
        {
            return;
        }

        if (SelectedTeam.KindID == "Team")
        {
            var list = new List<UserItem>();
            foreach (UserItem item in SelectChosenUserItems)
            {
                allCurrentRelations.RemoveAll(o=>o.TeamID==SelectedTeam.Id && o.Account==item.Account);
                list.Add(item);
            }

            foreach (UserItem item in list)
            {
                ChosenUserItems.Remove(item);
            }
        }
    }

    /// <summary>
    /// Rebuilding the team data resets allCurrentRelations from allRelations, which discards the
    /// staged edits.
    /// </summary>
    private void TeamManageCancel()
    {
        InitTeamManageData();
    }

    /// <summary>
    /// Saves staged membership in order. It works out added and removed relations, fetches the
    /// projects, and for each affected team builds the permissions to grant to added members and to
    /// cancel for removed ones. It then creates relations, deletes relations, and finally sends the
    /// permission batch. The first failing step stops all later steps and shows one failure
    /// message.
    /// </summary>
    private async void TeamManageSave()
    {
        try
        {
            var relation = new List<CooperationPermissionModel>();//新增的权限
            var cancelRelation = new List<CooperationPermissionModel>();//取消的权限
            var createData = new List<object>();
            var removeData = new List<object>();
            // Relations are compared by TeamID and Account, not by ID. With allRelations {(T1,a)}
            // and allCurrentRelations {(T1,a),(T1,b)}, createData gets (T1,b) and removeData stays
            // empty.
            foreach (var item in allCurrentRelations)
            {
                if (!allRelations.Exists(o => o.TeamID == item.TeamID && o.Account == item.Account))
                {
                    createData.Add(item);
                }
            }

            // removeData holds the server's own relation records, so their IDs can be passed to
            // TryDeleteTeamUserRel.
            foreach (var item in allRelations)
            {
                if (!allCurrentRelations.Exists(o => o.TeamID == item.TeamID && o.Account == item.Account))
                {
                    removeData.Add(item);
                }
            }
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var projects = new List<CooperationProjectModel>();
                // If the project list cannot be fetched, projects stays empty and no new
                // permissions are built, but relations are still saved.
                var rtnProject = await ser.TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtnProject.Flag == ResultFlag.Success)
                {
                    projects = rtnProject.Target;
                }
                // Union keeps each team ID once, even when a team both gained and lost members.
                var list =
                    createData.Select(o => (o as CooperationTeamUserRelationModel).TeamID).Union(removeData.Select(o => (o as CooperationTeamUserRelationModel).TeamID));
                foreach (var teamId in list)
                {
                        var temp = await ser.TryGetSpacePermission(CooperationProxy.GetInstance().CurrentUser.Id, teamId);
                        if (temp.Flag == ResultFlag.Success)
                        {
                            var permission = temp.Target;
                            if (null != permission)
                            {
                                // Only a positive space PermissionType produces grants. Each added
                                // member gets one permission per project whose CollaborativeSpace
                                // is the team, carrying that same type.
                                if (permission.PermissionType > 0)
                                {
                                    foreach (var item in createData)
                                    {
                                        var model = item as CooperationTeamUserRelationModel;
                                        if (null != model && model.TeamID == teamId)
                                        {
                                            foreach (var project in projects.FindAll(p => p.CollaborativeSpace == model.TeamID))
                                            {
                                                // The same GUID is used as both ID and ObjectID of
                                                // the new permission.
                                                var permId = Guid.NewGuid().ToString();

                                                var userPermission = new CooperationPermissionModel()
                                                {
                                                    ID = permId,
                                                    ObjectID = permId,
                                                    DataID = project.ObjectID,
                                                    Account = model.Account,
                                                    CollaborativeSpace = teamId,
                                                    PermissionType = permission.PermissionType,
                                                    Owner = CooperationProxy.GetInstance().CurrentUser.Account,
                                                    Type = MelveRel.Collaboration.Model.TableNames.Permission,
                                                    ProjectID = project.ObjectID
                                                };

                                                relation.Add(userPermission);
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        // Permissions are fetched for the team's space with an empty project Id.
                        // Every returned entry whose Account belongs to a removed member is queued
                        // for cancellation.
                        var rtn2 = await ser.TryGetPermissions(CooperationProxy.GetInstance().CurrentUser.Id,
                            teamId,string.Empty);
                        if (rtn2.Flag==ResultFlag.Success)
                        {
                            var permissions = rtn2.Target;
                            foreach (var item in removeData)
                            {
                                var model = item as CooperationTeamUserRelationModel;
                                if (null != model && model.TeamID == teamId)
                                {
                                    cancelRelation.AddRange(permissions.FindAll(a => a.Account == model.Account));

                                }
                            }
                        }
                }

                bool succeeded = true;
                // Relation creation runs first. If any call fails or returns null, deletions and
                // the permission batch are skipped.
                foreach (var item in createData)
                {
                    var temp = await ser.TryCreateNewTeamUserRel(CooperationProxy.GetInstance().CurrentUser.Id,
                        item as CooperationTeamUserRelationModel);
                    if (temp == null || temp.Flag != ResultFlag.Success)
                    {
                        succeeded = false;
                        break;
                    }
                }

                if (succeeded)
                {
                    foreach (var item in removeData)
                    {
                        var temp = await ser.TryDeleteTeamUserRel(CooperationProxy.GetInstance().CurrentUser.Id,
                            (item as CooperationTeamUserRelationModel).ID);
                        if (temp == null || temp.Flag != ResultFlag.Success)
                        {
                            succeeded = false;
                            break;
                        }
                    }
                }

                if (succeeded)
                {
                    if (relation.Count>0 || cancelRelation.Count>0)
                    {
                        // The batch gets the grants and the cancellations, with null for its
                        // middle argument; it runs only when at least one of the two lists is
                        // non-empty.
                        var temp = await ser.BatchExecutePermission(CooperationProxy.GetInstance().CurrentUser.Id,
                            relation, null, cancelRelation);
                        if (temp == null || temp.Flag != ResultFlag.Success)
                        {
                            succeeded = false;
                        }
                    }
                }
                
                if (succeeded)
                {
                    // After a full success the server's relations are fetched again and the staged
                    // copy reset from them, so the next save compares against fresh data.
                    allRelations =(await ser.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id))?.Target;
                    allCurrentRelations = new List<CooperationTeamUserRelationModel>(allRelations);
                }
                else
                {
                    SysMessageBox.Show("保存团队人员失败", "提示");
                }
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Fetches teams, users and relations in sequence without checking result flags, then rebuilds
    /// the team tree. Any staged membership edits are lost.
    /// </summary>
    private async Task TeamManageRefresh()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtnTeam = await ser.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);
                allTeams = rtnTeam.Target;
                var rtnUser = await ser.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                allUsers = rtnUser.Target;
                var rtnRelation = await ser.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id);
                allRelations = rtnRelation.Target;
            }

            InitTeamManageData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Reads the private selectedTeam field, which the canEditTeam guard limits to team nodes. The
    /// team's relations are gathered before deleting, then the team is deleted on the server and
    /// each relation after it.
    /// </summary>
    private async void DeleteTeam()
    {
        var team = allTeams.Find(o => o.ID == selectedTeam.Id);
        if (null!=team)
        {
            var ret = await SysMessageBox.Show("请确认是否要删除该团队？", "确认", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
            if (ret == SysDialogResult.Yes)
            {
                var rmRels = allRelations.FindAll(o => o.TeamID == team.ID);
                var succeeded = true;
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser!= null)
                {
                    var rtn = await ser.TryDeleteTeam(CooperationProxy.GetInstance().CurrentUser.Id,team.ID);
                    succeeded = rtn != null && rtn.Flag == ResultFlag.Success;
                    if (succeeded)
                    {
                        foreach (var rel in rmRels)
                        {
                            var temp = await ser.TryDeleteTeamUserRel(CooperationProxy.GetInstance().CurrentUser.Id,
                                rel.ID);
                            if (temp == null || temp.Flag != ResultFlag.Success)
                            {
                                succeeded = false;
                                break;
                            }
                        }
                    }
                }
                // On success, local state mirrors the server. The team and its relations leave
                // every list, and its projects get an empty CollaborativeSpace so they show under
                // "未分类工程" after both trees are rebuilt.
                if (succeeded)
                {
                    allTeams.Remove(team);
                    allRelations.RemoveAll(o => o.TeamID == team.ID);
                    allCurrentRelations.RemoveAll(o=>o.TeamID == team.ID);
                    foreach (var p in allProjects.FindAll(o=>o.CollaborativeSpace==team.ID))
                    {
                        p.CollaborativeSpace = string.Empty;
                        p.Modified = DateTime.Now;
                    }
                    InitTeamManageData();
                    InitProjectManageData();
                }
                else
                {
                    SysMessageBox.Show("删除团队[" + team.Name + "]失败", "提示");
                }
            }
        }
        
    }
    /// <summary>
    /// Only puts the node into edit mode. The new name is saved when RenameTreeNode is called.
    /// </summary>
    private void TeamRename()
    {
        if (null == SelectedTeam)
        {
            return;
        }
        SelectedTeam.IsEditing = true;
    }

    /// <summary>
    /// Same dialog pattern as Authority: the dialog is not awaited and its InitData runs while it
    /// is open.
    /// </summary>
    private void TeamAuthority()
    {
        var view = new TeamAuthority();
        var typesVm = new TeamAuthorityModel();
        typesVm.SpaceNode = SelectedTeam;
        view.DataContext = typesVm;
        var main = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow;
        view.ShowDialog(main);
        typesVm.InitData();
    }

    /// <summary>
    /// Picks the first free "新团队" name by counting up from 1: with 新团队1 and 新团队2 taken, the result
    /// is 新团队3. The server receives the GUID and name and returns the stored team, whose ID
    /// replaces the local one. The node is then added under the root, selected and put into rename
    /// mode, and the project tree is rebuilt so the new space appears.
    /// </summary>
    private async void CreateNewTeam()
    {
        var num = 1;
        while (allTeams.FirstOrDefault(o=>o.Name=="新团队"+num.ToString()) != null)
        {
            num++;
        }
        var name = "新团队" + num.ToString();
        MTreeNodeEntity newData = new MTreeNodeEntity()
        {
            Id = Guid.NewGuid().ToString(),
            Name = name,
            Pid = selectedTeam.Id,
            KindID = "Team"
        };
        CooperationTeamModel? result = null;
        var ser =CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
        if (ser != null)
            result =(await ser.TryCreateNewTeam(CooperationProxy.GetInstance().CurrentUser.Id,
                new CooperationTeamModel()
                {
                    ID = newData.Id, Name = newData.Name
                })).Target;
        if (result != null)
        {
            allTeams.Add(result);
            newData.Id = result.ID;
            SelectedTeam.SubNodes.Add(newData);
            SelectedTeam = newData;
            TeamRename();
            InitProjectManageData();
        }
        else
        {
            SysMessageBox.Show("新建团队失败", "提示");
        }
    }
    /// <summary>
    /// Cleared after a successful rename. Nothing in this class sets it to true.
    /// </summary>
    public bool isRenameing = false;
    /// <summary>
    /// Copies the edited node name onto the cached team before calling the server, then rebuilds
    /// the project tree so the "团队工程" labels use the new name. Returns true only when TryUpdateTeam
    /// reports success; every other path shows a message and returns false.
    /// </summary>
    public async Task<bool> RenameTreeNode()
    {
        try
        {
            var team = allTeams.Find(o => o.ID == SelectedTeam.Id);
            team.Name = SelectedTeam.Name;
            CooperationResult? result = null;
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                result = await ser.TryUpdateTeam(CooperationProxy.GetInstance().CurrentUser.Id, team);
            }

            if (result.Flag == ResultFlag.Success)
            {
                InitProjectManageData();
                isRenameing = false;
                return true;
            }
            else
            {
                SysMessageBox.Show(result.MsgValue + " 重命名团队失败", "提示");
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }

        return false;
    }

    #endregion

    #region 角色管理

    /// <summary>
    /// 选中的角色
    /// </summary>
    private CooperationRoleModel? selectedRole;

    /// <summary>
    /// 已过滤的角色数据源
    /// </summary>
    private ObservableCollection<CooperationRoleModel>? filterRoleSource = new ObservableCollection<CooperationRoleModel>();

    /// <summary>
    /// 关键字
    /// </summary>
    private string? searchRole;

    #region 属性、以及命令

    /// <summary>
    /// 选中的角色
    /// </summary>
    public CooperationRoleModel? SelectedRole
    {
        get => selectedRole;
        set => this.RaiseAndSetIfChanged(ref selectedRole, value);
    }

    /// <summary>
    /// 已过滤的角色数据源
    /// </summary>
    public ObservableCollection<CooperationRoleModel>? FilterRoleSource
    {
        get => filterRoleSource;
        set => this.RaiseAndSetIfChanged(ref filterRoleSource, value);
    }

    public ReactiveCommand<Unit, Unit> CreateNewRoleCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteRoleCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshRoleCommand { get; }


    /// <summary>
    /// 关键字
    /// </summary>
    public string? SearchRole
    {
        get => searchRole;
        set
        {
            this.RaiseAndSetIfChanged(ref searchRole, value);
            FilterRole();
        }
    }

    #endregion

    /// <summary>
    /// Roles need no row conversion, so initialising is just filtering.
    /// </summary>
    private void InitRoleData()
    {
        FilterRole();
    }

    /// <summary>
    /// Role search is a case-sensitive substring match on the name only.
    /// </summary>
    private void FilterRole()
    {
        if (!string.IsNullOrEmpty(SearchRole))
        {
            FilterRoleSource = new ObservableCollection<CooperationRoleModel>(
                allRoles.FindAll(o => o.Name.Contains(SearchRole)));
            return;
        }

        FilterRoleSource = new ObservableCollection<CooperationRoleModel>(allRoles);
    }

    /// <summary>
    /// Replaces the role cache with the server list. The role names in the user grid stay as they
    /// were until InitUserData runs again.
    /// </summary>
    private async void RefreshRole()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryGetAllRoles(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue, "提示");
                    return;
                }

                allRoles = rtn?.Target;
            }

            InitRoleData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Confirms, deletes on the server, then removes the selected instance from allRoles and
    /// refilters. Users that pointed to the role are not rebuilt here.
    /// </summary>
    private async void DeleteRole()
    {
        try
        {
            if (null == SelectedRole)
            {
                return;
            }

            var ret = await SysMessageBox.Show("请确认要删除" + SelectedRole.Name + "吗？", "确认", SysMessageBoxButtons.YesNo,
                SysMessageBoxIcon.Question);
            if (ret == SysDialogResult.Yes)
            {
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    var rtn = await ser.TryDeleteRole(CooperationProxy.GetInstance().CurrentUser.Id, SelectedRole.ID);
                    if (rtn.Flag == ResultFlag.Success)
                    {
                        allRoles.Remove(SelectedRole);
                        InitRoleData();
                    }
                    else
                    {
                        SysMessageBox.Show(rtn.MsgValue + " 删除[" + SelectedRole.Name + "]失败", "提示");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    public async void ModifyRole()
    {
    }

    /// <summary>
    /// 新建角色：取一个不重名的默认名称（新建角色、新建角色1……），由服务端创建后加入列表并选中。
    /// </summary>
    private async void CreateNewRole()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                // With names 新建角色 and 新建角色1 already taken, GetNewName gives 新建角色2. Names are
                // compared exactly through List.Contains.
                var role = new CooperationRoleModel() { Name = GetNewName("新建角色", allRoles.ConvertAll(o => o.Name)) };
                var rtn = await ser.TryCreateNewRole(CooperationProxy.GetInstance().CurrentUser.Id, role);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue + " 新建角色失败", "提示");
                    return;
                }
                allRoles.Add(rtn.Target);
                InitRoleData();
                // Selecting after InitRoleData means the new role is already in FilterRoleSource,
                // unless the current search text filters it out.
                SelectedRole = rtn.Target;
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// 不与已有名称重复的默认名称：先用原名，重复时依次加 1、2……
    /// </summary>
    public static string GetNewName(string baseName, List<string> names)
    {
        // The name is tested before each suffix: for {"A","A1"} it tries "A", then "A1", then
        // returns "A2". Gaps are filled first, so {"A","A2"} gives "A1", and an empty list returns
        // baseName unchanged.
        string name = baseName;
        for (int i = 1; names.Contains(name); i++)
            name = baseName + i;
        return name;
    }

    #endregion

    #region 部门管理

    /// <summary>
    /// 选中的部门
    /// </summary>
    private CooperationDepartmentModel? selectedDepartment;

    /// <summary>
    /// 已过滤的部门数据源
    /// </summary>
    private ObservableCollection<CooperationDepartmentModel>? filterDepartmentSource = new ObservableCollection<CooperationDepartmentModel>();

    /// <summary>
    /// 关键字
    /// </summary>
    private string searchDepartment;

    #region 属性、以及命令

    /// <summary>
    /// 选中的部门
    /// </summary>
    public CooperationDepartmentModel? SelectedDepartment
    {
        get => selectedDepartment;
        set => this.RaiseAndSetIfChanged(ref selectedDepartment, value);
    }

    /// <summary>
    /// 已过滤的部门数据源
    /// </summary>
    public ObservableCollection<CooperationDepartmentModel>? FilterDepartmentSource
    {
        get => filterDepartmentSource;
        set => this.RaiseAndSetIfChanged(ref filterDepartmentSource, value);
    }

    public ReactiveCommand<Unit, Unit> CreateNewDepartmentCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteDepartmentCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshDepartmentCommand { get; }


    /// <summary>
    /// 关键字
    /// </summary>
    public string SearchDepartment
    {
        get => searchDepartment;
        set
        {
            this.RaiseAndSetIfChanged(ref searchDepartment, value);
            FilterDepartment();
        }
    }

    #endregion

    /// <summary>
    /// Departments, like roles, are shown as they come from the server, so initialising only
    /// filters.
    /// </summary>
    private void InitDepartmentData()
    {
        FilterDepartment();
    }

    /// <summary>
    /// Department search is a case-sensitive substring match on the name only.
    /// </summary>
    private void FilterDepartment()
    {
        if (!string.IsNullOrEmpty(SearchDepartment))
        {
            FilterDepartmentSource = new ObservableCollection<CooperationDepartmentModel>(
                allDepartments.FindAll(o => o.Name.Contains(SearchDepartment)));
            return;
        }

        FilterDepartmentSource = new ObservableCollection<CooperationDepartmentModel>(allDepartments);
    }

    /// <summary>
    /// Replaces the department cache. Department names already resolved into user rows stay as they
    /// were until InitUserData runs again.
    /// </summary>
    private async void RefreshDepartment()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryGetAllDepartments(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue, "提示");
                    return;
                }

                allDepartments = rtn?.Target;
            }

            InitDepartmentData();
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Confirms, deletes on the server, then removes the selected instance from allDepartments and
    /// refilters.
    /// </summary>
    private async void DeleteDepartment()
    {
        try
        {
            if (null == SelectedDepartment)
            {
                return;
            }

            var ret = await SysMessageBox.Show("请确认要删除" + SelectedDepartment.Name + "吗？", "确认",
                SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
            if (ret == SysDialogResult.Yes)
            {
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    var rtn = await ser.TryDeleteDepartment(CooperationProxy.GetInstance().CurrentUser.Id,
                        SelectedDepartment.ID);
                    if (rtn.Flag == ResultFlag.Success)
                    {
                        allDepartments.Remove(SelectedDepartment);
                        InitDepartmentData();
                    }
                    else
                    {
                        SysMessageBox.Show(rtn.MsgValue + " 删除[" + SelectedDepartment.Name + "]失败", "提示");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    public async void ModifyDepartment()
    {
    }

    /// <summary>
    /// 新建部门：取一个不重名的默认名称，由服务端创建后加入列表并选中。
    /// </summary>
    private async void CreateNewDepartment()
    {
        try
        {
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                // Same naming rule as roles: with 新建部门 taken, the new department is named 新建部门1.
                var department = new CooperationDepartmentModel() { Name = GetNewName("新建部门", allDepartments.ConvertAll(o => o.Name)) };
                var rtn = await ser.TryCreateDepartment(CooperationProxy.GetInstance().CurrentUser.Id, department);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue + " 新建部门失败", "提示");
                    return;
                }
                allDepartments.Add(rtn.Target);
                InitDepartmentData();
                SelectedDepartment = rtn.Target;
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    #endregion

    #region 工程管理

    /// <summary>
    /// Loads every cache in a fixed order. allProjects is cleared and then gets active and deleted
    /// projects appended, while the other lists are replaced. The first failed call shows its
    /// message and returns, so lists later in the order keep their previous contents. A null
    /// department list is replaced with an empty one.
    /// </summary>
    private async Task InitAdminConfigData()
    {
        try
        {
            allProjects.Clear();
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var rtn = await ser.TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue, "提示");
                    return;
                }

                allProjects.AddRange(rtn.Target);
                var rtn2 = await ser.TryGetAllDeletedProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn2.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn2.MsgValue, "提示");
                    return;
                }

                allProjects.AddRange(rtn2.Target);
                var rtn3 = await ser.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn3.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn3.MsgValue, "提示");
                    return;
                }

                allTeams = rtn3?.Target;
                var rtn4 = await ser.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn4.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn4.MsgValue, "提示");
                    return;
                }

                allUsers = rtn4?.Target;
                var rtn5 = await ser.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn5.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn5.MsgValue, "提示");
                    return;
                }

                allRelations = rtn5.Target;
                var rtn6 = await ser.TryGetAllOnlineUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn6.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn6.MsgValue, "提示");
                    return;
                }

                allOnlineUser = rtn6?.Target;
                var rtn7 = await ser.TryGetAllDepartments(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn7.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn7.MsgValue, "提示");
                    return;
                }

                allDepartments = rtn7?.Target;
                if (null == allDepartments)
                {
                    allDepartments = new List<CooperationDepartmentModel>();
                }

                var rtn8 = await ser.TryGetAllRoles(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn8.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn8.MsgValue, "提示");
                    return;
                }

                allRoles = rtn8?.Target;
            }
        }
        catch (Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示");
        }
    }

    /// <summary>
    /// Public entry point for the window. The load is awaited before any tab is built, and each
    /// Init method still runs after a failed load, using whatever the caches hold.
    /// </summary>
    public async void InitData()
    {
        await InitAdminConfigData();
        InitProjectManageData();
        InitTeamManageData();
        InitOnlineUserData();
        InitUserData();
        InitDepartmentData();
        InitRoleData();
    }

    #endregion

    /// <summary>
    /// Grid row for a project. ID is the project's ObjectID, which the delete, restore, space and
    /// authority actions use to find the cached model.
    /// </summary>
    public class ProjectDataSource
    {
        public ProjectDataSource()
        {
            ID = string.Empty;
            Name = string.Empty;
            Space = string.Empty;
            Author = string.Empty;
            ModifyTime = DateTime.Now;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Space { get; set; }
        public string Author { get; set; }
        public DateTime ModifyTime { get; set; }
    }

    /// <summary>
    /// Member-list entry that keeps only the account and name. Include and Unclude match relations
    /// by Account.
    /// </summary>
    public class UserItem
    {
        public UserItem(CooperationUserModel model)
        {
            Account = model.AccName;
            Name = model.Name;
        }

        public string Account { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Display text is the name with the account in brackets: Name "Ops" and Account "ops1"
        /// give "Ops(ops1)".
        /// </summary>
        public override string ToString()
        {
            return Name + "(" + Account + ")";
        }
    }
}
