/*
 * Edits per-user permissions on one project and saves the changes to the collaboration service as
 * a batch. The caller sets ProjectId and AllPermissions first. InitData then loads the project,
 * users and team memberships and selects the single project tree node, which fills AuthoritySource
 * through SetUserAuthority. Permissions are held in two lists: BakPermissions keeps the records as
 * loaded, and UIPermissions holds a new model built from each of them, which RefreshUIPermissions
 * then adds to, changes or removes from. OnSave compares the two lists by account and data id to
 * build create, update and delete lists, and after a successful save reloads both from the server.
 */
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.CommonClass;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.Collaboration.Model;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class TeamProjectAuthorityViewModel : SysWindow
    {
        /// <summary>
        /// Header shown by the window. The image is loaded from a relative file path when the view
        /// model is constructed.
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "权限设置",
            Description = "设置选定项目的人员权限",
            Image = new Bitmap("Images/Assets/权限设置.png")
        };

        public string ProjectId { get; set; }

        /// <summary>
        /// Users that rows can be shown for, excluding the admin account and the current user.
        /// </summary>
        List<CooperationUserModel> Users = new List<CooperationUserModel>();

        /// <summary>
        /// Team memberships, used to hide users who are not in the project's collaborative space
        /// team.
        /// </summary>
        List<CooperationTeamUserRelationModel> UserRelations = new List<CooperationTeamUserRelationModel>();

        private CooperationProjectModel CooperationProject;

        /// <summary>
        /// Must be set by the caller before InitData, which filters it into BakPermissions.
        /// </summary>
        public List<CooperationPermissionModel> AllPermissions { get; set; }

        /// <summary>
        /// Baseline for OnSave. Each entry is matched against UIPermissions by Account and DataID
        /// to decide whether it was kept, changed or removed.
        /// </summary>
        List<CooperationPermissionModel> BakPermissions = new List<CooperationPermissionModel>();

        /// <summary>
        /// Working set that RefreshUIPermissions edits and SetUserAuthority reads to fill the grid.
        /// </summary>
        List<CooperationPermissionModel> UIPermissions = new List<CooperationPermissionModel>();

        private ObservableCollection<MTreeNodeEntity> projectSource;

        public ObservableCollection<MTreeNodeEntity> ProjectSource
        {
            get { return projectSource; }
            set { this.RaiseAndSetIfChanged(ref projectSource, value); }
        }

        private MTreeNodeEntity selectedNode;

        /// <summary>
        /// Choosing a node rebuilds the user rows for that node. Clearing the selection empties the
        /// grid instead.
        /// </summary>
        public MTreeNodeEntity SelectedNode
        {
            get { return selectedNode; }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedNode, value);
                if (value == null)
                {
                    AuthoritySource = new ObservableCollection<AuthorityDataSource>();
                    return;
                }

                SetUserAuthority(value.Id);
            }
        }

        private ObservableCollection<AuthorityDataSource> authoritySource;

        public ObservableCollection<AuthorityDataSource> AuthoritySource
        {
            get { return authoritySource; }
            set { this.RaiseAndSetIfChanged(ref authoritySource, value); }
        }

        private AuthorityDataSource selectedAuthority;

        public AuthorityDataSource SelectedAuthority
        {
            get { return selectedAuthority; }
            set { this.RaiseAndSetIfChanged(ref selectedAuthority, value); }
        }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public TeamProjectAuthorityViewModel()
        {
            SaveCommand = ReactiveCommand.Create(OnSave);
            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);
            });
        }

        /// <summary>
        /// Returns silently when ProjectId matches no project from the server. Any exception is
        /// shown in a message box.
        /// </summary>
        public async void InitData()
        {
            try
            {
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);

                //获取项目
                var projectRes = await ser.TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                var project = projectRes.Target.Find(a => a.ObjectID == ProjectId);
                if (project == null)
                {
                    return;
                }

                CooperationProject = project;

                // Admin is matched case-insensitively; the current user's account is matched
                // exactly.
                BakPermissions = AllPermissions.FindAll(o => o.Account.ToLower() != "admin" && o.Account != CooperationProxy.GetInstance().CurrentUser.Account);

                foreach (var item in BakPermissions)
                {
                    // Each record gets its own new model in UIPermissions, so changing a mask
                    // there does not touch the baseline object that OnSave compares against.
                    UIPermissions.Add(new CooperationPermissionModel(item));
                }

                //获取所有用户信息
                var usersRes = await ser.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                Users = usersRes.Target.Where(o => o.AccName.ToLower() != "admin" && o.AccName != CooperationProxy.GetInstance().CurrentUser.Account).ToList();

                //获取团队成员信息
                var userSpaceRes = await ser.TryGetAllTeamUserRelations(CooperationProxy.GetInstance().CurrentUser.Id);
                UserRelations = userSpaceRes.Target;

                List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();

                // The tree holds only this one project node, and its Id equals ProjectId.
                // Selecting it therefore takes the dataId == ProjectId path in SetUserAuthority.
                var node = new MTreeNodeEntity
                {
                    Id = project.ObjectID,
                    Name = project.ProjectName,
                    Pid = string.Empty,
                    KindID = "Model".ToSchemaId(MelveRel.AppFrame.Interface.SchemaOrigin.Intrinsic),
                };

                dataSource.Add(node);

                ProjectSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
                // Setting SelectedNode runs SetUserAuthority at once, so Users, UserRelations and
                // CooperationProject must already be loaded before this line.
                SelectedNode = ProjectSource[0];
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message, "提示");
            }
        }

        /// <summary>
        /// 设置模型下的用户权限
        /// </summary>
        /// <param name="dataId"></param>
        private void SetUserAuthority(string dataId)
        {
            List<AuthorityDataSource> authorityDataSources = new List<AuthorityDataSource>();
            // Builds one row for each user that passes the filters below, in the order of Users.
            foreach (var user in Users)
            {
                // Applied only to nodes other than the project itself. Masks such as 3 or 7 pass
                // the & 3 test, so those users are skipped; masks of 1 or 5 do not pass it.
                if (dataId != ProjectId)
                {
                    //判断该项目的用户是否有设计权限,如果有设计权限,则不可以进行权限分配和编辑
                    var patmp = UIPermissions.Find(o => o.DataID == ProjectId && o.Account == user.AccName && (o.PermissionType & 3) == 3);
                    if (patmp != null)
                    {
                        continue;
                    }
                }

                //人员不在团队中则不显示,如果该布局是私有空间下的,需要清除权限
                if (UserRelations != null)
                {
                    if (!string.IsNullOrEmpty(CooperationProject.CollaborativeSpace))
                    {
                        //如果当前项目存在协同空间,判断人员是否在当前项目的团队中
                        if (!UserRelations.Exists(o => o.Account == user.AccName && o.TeamID == CooperationProject.CollaborativeSpace))
                        {
                            continue;
                        }
                    }

                    AuthorityDataSource data = new AuthorityDataSource
                    {
                        UserAccount = user.AccName,
                        UserName = user.Name,
                    };

                    // A user with no entry for this node gets a row with all four boxes cleared.
                    // Otherwise each box mirrors one bit; for example, a mask of 9 gives view and
                    // delete.
                    var pa = UIPermissions.Find(o => o.Account == user.AccName && o.DataID == dataId);
                    if (pa == null)
                    {
                        data.AuthorityView = false;
                        data.AuthorityEdit = false;
                        data.AuthorityDelete = false;
                        data.AuthorityConfig = false;
                    }
                    else
                    {                      
                        if ((pa.PermissionType & 1) == 1)
                        {
                            data.AuthorityView = true;
                        }
                        else
                        {
                            data.AuthorityView = false;
                        }

                        if ((pa.PermissionType & 2) == 2)
                        {
                            data.AuthorityEdit = true;
                        }
                        else
                        {
                            data.AuthorityEdit = false;
                        }

                        if ((pa.PermissionType & 8) == 8)
                        {
                            data.AuthorityDelete = true;
                        }
                        else
                        {
                            data.AuthorityDelete = false;
                        }

                        if ((pa.PermissionType & 4) == 4)
                        {
                            data.AuthorityConfig = true;
                        }
                        else
                        {
                            data.AuthorityConfig = false;
                        }
                    }

                    authorityDataSources.Add(data);
                }
            }

            //查询列表
            AuthoritySource = new ObservableCollection<AuthorityDataSource>(authorityDataSources);
        }

        /// <summary>
        /// 更新权限列表
        /// </summary>
        /// <param name="account"></param>
        /// <param name="permissionType"></param>
        public void RefreshUIPermissions(string account, int permissionType)
        {
            // Applies one grid change to the selected node. A positive mask adds or replaces the
            // account's entry; zero or below removes it. Nothing is sent to the server until
            // OnSave.
            if (SelectedNode == null)
            {
                return;
            }

            var entity =SelectedNode;
            if (entity==null)
            {
                return;
            }

            // On a Project node, a mask holding both bits 1 and 2 also drops every other entry of
            // that account. For example, 3 or 15 removes its other entries, while 1 leaves them in
            // place.
            if (entity.KindID == "Project") //项目
            {
                var tmp = UIPermissions.Find(o => o.Account == account && o.DataID == entity.Id);
                if (tmp == null)
                {
                    if (permissionType > 0)
                    {
                        // New entries get a fresh GUID as ObjectID, which OnSave later copies into
                        // ID.
                        UIPermissions.Add(new CooperationPermissionModel
                        {
                            ObjectID = Guid.NewGuid().ToString(),
                            DataID = entity.Id,
                            Account = account,
                            CollaborativeSpace = CooperationProject.CollaborativeSpace,
                            ProjectID = ProjectId,
                            Owner = CooperationProxy.GetInstance().CurrentUser.Account,
                            PermissionType =permissionType
                        });

                        //只要有设计权限，查看，编辑权限可删除
                        if ((permissionType & 3) == 3)
                        {
                            UIPermissions.RemoveAll(o => o.Account == account && o.DataID != entity.Id);
                        }
                    }
                }
                else
                {
                    if (permissionType > 0)
                    {
                        tmp.PermissionType = permissionType;

                        //只要有设计权限，查看，编辑权限可删除
                        if ((permissionType & 3) == 3)
                        {
                            UIPermissions.RemoveAll(o => o.Account == account && o.DataID != entity.Id);
                        }
                    }
                    else
                    {
                        UIPermissions.Remove(tmp);
                    }
                }
            }
            else //图纸
            {
                // Other nodes only add, update or remove the single entry for this account and
                // node; entries for other nodes are left alone.
                var tmp = UIPermissions.Find(o => o.Account == account && o.DataID == entity.Id);
                if (tmp == null)
                {
                    if (permissionType > 0)
                    {
                        UIPermissions.Add(new CooperationPermissionModel
                        {
                            ObjectID = Guid.NewGuid().ToString(),
                            DataID =entity.Id,
                            Account = account,
                            CollaborativeSpace = CooperationProject.CollaborativeSpace,
                            ProjectID = ProjectId,
                            Owner = CooperationProxy.GetInstance().CurrentUser.Account,
                            PermissionType = permissionType
                        });
                    }
                }
                else
                {
                    if (permissionType > 0)
                    {
                        tmp.PermissionType = permissionType;
                    }
                    else
                    {
                        UIPermissions.Remove(tmp);
                    }
                }
            }
        }

        /// <summary>
        /// Compares UIPermissions with BakPermissions by Account and DataID. Entries found only in
        /// UIPermissions are created, entries in both with a different mask are updated, entries
        /// found only in BakPermissions are deleted, and equal entries are skipped.
        /// </summary>
        private async void OnSave()
        {
            try
            {
                List<CooperationPermissionModel> buildList = new List<CooperationPermissionModel>(); //新增的权限
                List<CooperationPermissionModel> updateList = new List<CooperationPermissionModel>(); //修改的权限
                List<CooperationPermissionModel> deleteList = new List<CooperationPermissionModel>(); //删除的权限        

                foreach (var newPermission in UIPermissions)
                {
                    var tmp = BakPermissions.Find(o => o.Account == newPermission.Account && o.DataID == newPermission.DataID);
                    if (tmp == null)
                    {
                        buildList.Add(newPermission);
                        continue;
                    }

                    if (newPermission.PermissionType != tmp.PermissionType)
                    {
                        // The update sends a copy of the loaded record with the new mask, so its ID and
                        // other stored fields are kept.
                        var upd = new CooperationPermissionModel(tmp);
                        upd.PermissionType = newPermission.PermissionType;
                        updateList.Add(upd);
                        continue;
                    }
                }

                foreach (var oldPermission in BakPermissions)
                {
                    var tmp = UIPermissions.Exists(o => o.Account == oldPermission.Account && o.DataID == oldPermission.DataID);
                    if (!tmp)
                    {
                        deleteList.Add(oldPermission);
                    }
                }

                // If there are no differences, no request is made and no message is shown.
                if (buildList.Count == 0 && updateList.Count == 0 && deleteList.Count == 0)
                {
                    return;
                }

                // Every entry sent gets an ID equal to its ObjectID, overwriting any value set
                // earlier.
                foreach (var item in buildList)
                {
                    item.ID = item.ObjectID;
                }

                foreach (var item in updateList)
                {
                    item.ID = item.ObjectID;
                }

                foreach (var item in deleteList)
                {
                    item.ID = item.ObjectID;
                }

                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    var res = await ser.BatchExecutePermission(CooperationProxy.GetInstance().CurrentUser.Id, buildList, updateList, deleteList);
                    if (res.Flag == ResultFlag.Success)
                    {
                        // After a successful save, the baseline and the working set are reloaded
                        // from the server for this space and project, so the next save sends only
                        // changes made after this one.
                        var res2 = await ser.TryGetPermissions(CooperationProxy.GetInstance().CurrentUser.Id, CooperationProject.CollaborativeSpace, ProjectId);

                        // The same admin and current-user filter as in InitData is applied again.
                        // AllPermissions itself is left unchanged.
                        BakPermissions = res2?.Target.Where(o => o.Account.ToLower() != "admin" &&
                        o.Account != CooperationProxy.GetInstance().CurrentUser.Account).ToList();

                        UIPermissions.Clear();
                        foreach (var item in BakPermissions)
                        {
                            UIPermissions.Add(new CooperationPermissionModel(item));
                        }

                        SysMessageBox.Show("权限设置保存成功", "提示");
                        return;
                    }
                    else
                    {
                        // On failure both lists keep their edited state, so the same differences
                        // are sent again on the next save.
                        SysMessageBox.Show("权限设置保存失败", "提示");
                    }
                }
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message, "提示");
            }
        }
    }
}
