// Part of the team server's stand-in: the team collaboration server's calls (ICollaborationService),
// only those that 004's client (CooperationBll and its view models) makes. Answers are computed from
// the TeamStore: sign-in checks the accounts it holds, permissions and locks are the records it holds,
// each upload and check-in makes an iteration of the project's main line.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;

namespace MelveRel.TeamServer;

public class CollaborationHandler
{
    private const int Active = 0, Deleted = 1;
    private const int View = 1, Edit = 2, Config = 4, Delete = 8;
    private const string NotSignedIn = "未登录或登录已失效，请重新登录";
    // The client's own form of a project's content: JSON (System.Text.Json, defaults left out), gzip'd.
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault };

    private record Session(string Account, DateTime Since);

    private readonly TeamStore store;
    private readonly Dictionary<string, Session> sessions = new();
    private readonly List<CooperationUserOnlineModel> online = new();

    public CollaborationHandler(TeamStore store)
    {
        this.store = store;
    }

    #region 登录、在线用户

    public CooperationResult TryLogIn(string applicationId, string userName, string password)
    {
        var user = store.Users.Find(u => u.AccName == userName?.Trim());
        if (user == null || user.Password != StringUtils.Encryting(password))
            return No("账号或密码错误");
        var code = Guid.NewGuid().ToString("N");
        sessions[code] = new Session(user.AccName, DateTime.Now);
        return Ok(code);
    }

    public CooperationResult TryLogOut(string userCode)
    {
        if (!sessions.Remove(userCode))
            return No(NotSignedIn);
        online.RemoveAll(o => o.ID == userCode);
        return Ok();
    }

    public bool IsOnline(string userCode) => userCode != null && sessions.ContainsKey(userCode);

    public CooperationResult<CooperationUserOnlineModel> TryCreateOnlineUser(string userCode, CooperationUserOnlineModel model) => Run(userCode, user =>
    {
        online.RemoveAll(o => o.Account == model.Account);
        online.Add(model);
        return Ok(model);
    });

    /// <summary>Asked before signing in too (is this account signed in elsewhere?), so it needs no session.</summary>
    public CooperationResult<List<CooperationUserOnlineModel>> TryGetAllOnlineUsers(string userCode) => Ok(online.ToList());

    public CooperationResult TryDeleteOnlineUser(string userCode, string account) => Run(userCode, user =>
    {
        if (online.RemoveAll(o => o.Account == account) == 0)
            return No("该用户不在线");
        foreach (var code in sessions.Where(s => s.Value.Account == account).Select(s => s.Key).ToList())
            sessions.Remove(code);
        return Ok();
    });

    #endregion

    #region 用户、团队、部门、角色

    public CooperationResult<CooperationUserModel> TryCreateNewUser(string userCode, CooperationUserModel model) => Run(userCode, user =>
    {
        if (string.IsNullOrWhiteSpace(model.AccName))
            return No<CooperationUserModel>("账号不能为空");
        if (store.Users.Exists(u => u.AccName == model.AccName))
            return No<CooperationUserModel>($"账号[{model.AccName}]已存在");
        model.ID = NewId(model.ID);
        model.Creator = user.AccName;
        model.CreateTime = model.ModifyTime = DateTime.Now;
        store.Users.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult TryUpdateUser(string userCode, CooperationUserModel model) => Run(userCode, user =>
    {
        var index = store.Users.FindIndex(u => u.ID == model.ID);
        if (index < 0)
            return No("用户不存在");
        if (store.Users.Exists(u => u.AccName == model.AccName && u.ID != model.ID))
            return No($"账号[{model.AccName}]已存在");
        model.ModifyTime = DateTime.Now;
        store.Users[index] = model;
        return Saved(Ok());
    });

    public CooperationResult TryDeleteUser(string userCode, string id) => Run(userCode, user =>
    {
        var target = store.Users.Find(u => u.ID == id);
        if (target == null)
            return No("用户不存在");
        if (target.AccName == user.AccName)
            return No("不能删除当前登录的用户");
        store.Users.Remove(target);
        store.TeamUsers.RemoveAll(r => r.Account == target.AccName);
        store.Locks.RemoveAll(l => l.Account == target.AccName);
        return Saved(Ok());
    });

    public CooperationResult<List<CooperationUserModel>> TryGetAllUsers(string userCode) => Run(userCode, user => Ok(store.Users.ToList()));

    public CooperationResult<CooperationTeamModel> TryCreateNewTeam(string userCode, CooperationTeamModel model) => Run(userCode, user =>
    {
        if (store.Teams.Exists(t => t.Name == model.Name))
            return No<CooperationTeamModel>($"团队[{model.Name}]已存在");
        model.ID = NewId(model.ID);
        model.Creator = user.AccName;
        model.CreateTime = model.ModifyTime = DateTime.Now;
        store.Teams.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult TryDeleteTeam(string userCode, string id) => Run(userCode, user =>
    {
        if (store.Teams.RemoveAll(t => t.ID == id) == 0)
            return No("团队不存在");
        store.TeamUsers.RemoveAll(r => r.TeamID == id);
        return Saved(Ok());
    });

    public CooperationResult<List<CooperationTeamModel>> TryGetAllTeam(string userCode) => Run(userCode, user => Ok(store.Teams.ToList()));

    public CooperationResult TryUpdateTeam(string userCode, CooperationTeamModel model) => Run(userCode, user =>
    {
        var index = store.Teams.FindIndex(t => t.ID == model.ID);
        if (index < 0)
            return No("团队不存在");
        model.ModifyTime = DateTime.Now;
        store.Teams[index] = model;
        return Saved(Ok());
    });

    public CooperationResult<CooperationTeamUserRelationModel> TryCreateNewTeamUserRel(string userCode, CooperationTeamUserRelationModel model) => Run(userCode, user =>
    {
        if (store.TeamUsers.Exists(r => r.TeamID == model.TeamID && r.Account == model.Account))
            return No<CooperationTeamUserRelationModel>($"[{model.Account}]已是该团队的成员");
        model.ID = NewId(model.ID);
        store.TeamUsers.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult TryDeleteTeamUserRel(string userCode, string id) => Run(userCode, user =>
        store.TeamUsers.RemoveAll(r => r.ID == id) == 0 ? No("成员关系不存在") : Saved(Ok()));

    public CooperationResult<List<CooperationTeamUserRelationModel>> TryGetAllTeamUserRelations(string userCode) => Run(userCode, user => Ok(store.TeamUsers.ToList()));

    public CooperationResult<List<CooperationDepartmentModel>> TryGetAllDepartments(string userCode) => Run(userCode, user => Ok(store.Departments.ToList()));

    public CooperationResult TryDeleteDepartment(string userCode, string id) => Run(userCode, user =>
        store.Departments.RemoveAll(d => d.ID == id) == 0 ? No("部门不存在") : Saved(Ok()));

    public CooperationResult<List<CooperationRoleModel>> TryGetAllRoles(string userCode) => Run(userCode, user => Ok(store.Roles.ToList()));

    public CooperationResult TryDeleteRole(string userCode, string id) => Run(userCode, user =>
        store.Roles.RemoveAll(r => r.ID == id) == 0 ? No("角色不存在") : Saved(Ok()));

    #endregion

    #region 工程与权限

    public CooperationResult<List<CooperationProjectModel>> TryGetAllProjects(string userCode) => Run(userCode, user =>
        Ok(store.Projects.Where(p => p.Model.State == Active).Select(p => p.Model).ToList()));

    public CooperationResult<List<CooperationProjectModel>> TryGetAllDeletedProjects(string userCode) => Run(userCode, user =>
        Ok(store.Projects.Where(p => p.Model.State == Deleted).Select(p => p.Model).ToList()));

    /// <summary>
    /// A project's records; without a project, the space's: its own record and the records of the projects
    /// in it (no space: of the projects outside any space).
    /// </summary>
    public CooperationResult<List<CooperationPermissionModel>> TryGetPermissions(string userCode, string spaceId, string projectId) => Run(userCode, user =>
        Ok(!string.IsNullOrEmpty(projectId) ? store.Permissions.FindAll(p => p.ProjectID == projectId)
            : store.Permissions.FindAll(p => string.IsNullOrEmpty(p.ProjectID) ? !string.IsNullOrEmpty(spaceId) && p.DataID == spaceId
                : (store.Projects.Find(o => o.Model.ObjectID == p.ProjectID)?.Model.CollaborativeSpace ?? "") == (spaceId ?? ""))));

    /// <summary>The space's own permission record (DataID the space, no project); none gives a null target.</summary>
    public CooperationResult<CooperationPermissionModel> TryGetSpacePermission(string userCode, string spaceId) => Run(userCode, user =>
        Ok(store.Permissions.Find(p => p.DataID == spaceId && string.IsNullOrEmpty(p.ProjectID))!));

    /// <summary>
    /// A project's records may be written by its owner or by whoever may configure it; a space's
    /// records only by admin.
    /// </summary>
    public CooperationResult BatchExecutePermission(string userCode, List<CooperationPermissionModel> inserts, List<CooperationPermissionModel> updates, List<CooperationPermissionModel> deletes) => Run(userCode, user =>
    {
        inserts ??= new();
        updates ??= new();
        deletes ??= new();
        foreach (var p in inserts.Concat(updates).Concat(deletes))
        {
            var project = string.IsNullOrEmpty(p.ProjectID) ? null : Project(p.ProjectID);
            var allowed = string.IsNullOrEmpty(p.ProjectID) ? IsAdmin(user) : project != null && (project.Model.Owner == user.AccName || Can(user, project, Config));
            if (!allowed)
                return No("您没有设置该权限的权限");
        }
        foreach (var p in inserts)
        {
            p.ID = NewId(p.ID);
            p.Modified = DateTime.Now;
            store.Permissions.RemoveAll(o => o.ID == p.ID);
            store.Permissions.Add(p);
        }
        foreach (var p in updates)
        {
            var index = store.Permissions.FindIndex(o => o.ID == p.ID);
            if (index < 0)
                return Saved(No($"权限记录[{p.ID}]不存在"));
            p.Modified = DateTime.Now;
            store.Permissions[index] = p;
        }
        foreach (var p in deletes)
            store.Permissions.RemoveAll(o => o.ID == p.ID);
        return Saved(Ok());
    });

    public CooperationResult<List<CooperationPackagePermissionModel>> TryGetAllPackagePermissions(string userCode) => Run(userCode, user => Ok(store.PackagePermissions.ToList()));

    public CooperationResult<ProjectByte> TryGetProjectInstance(string userCode, string projectId, bool isUsed) => Run(userCode, user =>
        WithProject(user, projectId, View, p => Ok(new ProjectByte { Bytes = p.Bytes, NameEntities = p.NameEntities })));

    public CooperationResult<ProjectInstance> TryGetRefProjectData(string userCode, string projectId) => Run(userCode, user =>
        WithProject(user, projectId, View, p => Ok(Decode(p.Bytes))));

    public CooperationResult<List<BusinessModel>> TryGetPackageDatas(string userCode, string projectId) => Run(userCode, user =>
        WithProject(user, projectId, View, p => Ok(Decode(p.Bytes).ProjectBusiness.Values.ToList())));

    /// <summary>The packages (business models) of these ids, from every project the user may view.</summary>
    public CooperationResult<List<BusinessModel>> TryCheckOutPackageData(string userCode, string[] packageIds) => Run(userCode, user =>
    {
        var ids = new HashSet<string>(packageIds ?? Array.Empty<string>());
        var found = store.Projects.Where(p => p.Model.State == Active && Can(user, p, View))
            .SelectMany(p => Decode(p.Bytes).ProjectBusiness.Values)
            .Where(b => ids.Contains(b.Id)).ToList();
        return Ok(found);
    });

    public CooperationResult TryDeleteProject(string userCode, string projectId) => Run(userCode, user =>
        WithProject(user, projectId, Delete, p =>
        {
            p.Model.State = Deleted;
            p.Model.Modified = DateTime.Now;
            store.Locks.RemoveAll(l => l.ProjectID == projectId);
            return Saved(Ok());
        }));

    public CooperationResult TryRestoreProject(string userCode, string projectId) => Run(userCode, user =>
    {
        var p = store.Projects.Find(o => o.Model.ObjectID == projectId && o.Model.State == Deleted);
        if (p == null)
            return No("已删除的工程中没有该工程");
        if (!Can(user, p, Delete))
            return No("您对该工程没有删除权限");
        p.Model.State = Active;
        p.Model.Modified = DateTime.Now;
        return Saved(Ok());
    });

    public CooperationResult TryUpdateProject(string userCode, CooperationProjectModel model) => Run(userCode, user =>
        WithProject(user, model.ObjectID, Config, p =>
        {
            model.Modified = DateTime.Now;
            p.Model = model;
            return Saved(Ok());
        }));

    /// <summary>
    /// A new team project from the client's content: its id is the content's ProjectService.Key
    /// (a new one when isNewProId), its first branch, revision and iteration are made here.
    /// </summary>
    public CooperationResult TryUploadProjectInstance(string userCode, byte[] project, string spaceId, List<TreeNodeNameEntity> entities, AdditionalInfo additional, bool isNewProId) => Run(userCode, user =>
    {
        if (!user.CreateProjectFlag && !IsAdmin(user))
            return No("您没有创建团队工程的权限");
        ProjectInstance instance;
        try
        {
            instance = Decode(project);
        }
        catch (Exception ex) when (ex is InvalidDataException or JsonException)
        {
            return No("工程数据无法读取");
        }
        if (instance?.ProjectService == null)
            return No("工程数据中没有工程信息");
        if (isNewProId)
        {
            instance.ProjectService.Key = Guid.NewGuid().ToString();
            project = Encode(instance);
        }
        var key = instance.ProjectService.Key;
        var name = instance.ProjectService.ProjectName;
        if (string.IsNullOrEmpty(key) || store.Projects.Exists(p => p.Model.ObjectID == key ||
            (p.Model.State == Active && p.Model.ProjectName == name && p.Model.CollaborativeSpace == spaceId)))
            return No("服务器上已经存在该工程");

        var stored = new StoredProject
        {
            Model = new CooperationProjectModel
            {
                ID = key,
                ObjectID = key,
                Name = name,
                Title = name,
                ProjectName = name,
                CollaborativeSpace = spaceId,
                ProductLibrary = additional?.ProductLibrary,
                Secret = additional?.Secret ?? 0,
                // Empty on a main-line project: only a branch's project names its main line.
                MainLineProjectId = "",
                Owner = user.AccName,
                Modified = DateTime.Now,
                State = Active,
            },
            Bytes = project,
            NameEntities = entities ?? new(),
        };
        store.Projects.Add(stored);
        var branch = new CooperationBranchModel { ID = NewId(null), MainLineProjectId = key, ProjectId = key, BranchIndex = 1, Name = "主线", Modifier = user.ID, ModifyTime = DateTime.Now };
        store.Branches.Add(branch);
        store.Revisions.Add(new CooperationRevisionModel { ID = NewId(null), MainLineProjectId = key, ProjectId = key, Name = "1", BranchId = branch.ID, Modifier = user.ID, ModifyTime = DateTime.Now });
        AddIteration(stored, user, "创建团队工程");
        return Saved(Ok());
    });

    /// <summary>
    /// Applies a change set to the project's content: refused where the user may not edit or another
    /// user locks a changed element (or one of its owners, with all children); the changed packages
    /// take the new iteration's number as their version.
    /// </summary>
    public CooperationResult TryCheckInPackageData(string userCode, PendingDataView view, bool isAutoUnlocked, List<TreeNodeNameEntity> entities) => Run(userCode, user =>
        WithProject(user, view.ProjectId, Edit, p =>
        {
            var instance = Decode(p.Bytes);
            var owners = OwnerMap(instance);
            var changed = view.AddBussinessModels.Keys.Concat(view.ModifyBussinessModels.Keys).Concat(view.DeleteBussinessModels)
                .Concat(Ids(view.AddDataItems)).Concat(Ids(view.ModifyDataItems)).Concat(Ids(view.DeleteDataItems))
                .Concat(Ids(view.AddRelations)).Concat(Ids(view.DeleteRelations))
                .Concat(Ids(view.AddMapsetModels)).Concat(Ids(view.ModifyMapsetModels)).Concat(Ids(view.DeleteMapsetModels)).Distinct().ToList();
            foreach (var id in changed)
            {
                var holder = LockConflict(p.Model.ObjectID, owners, id, false, user.AccName);
                if (holder != null)
                    return No($"数据已被[{holder.Name}]锁定，不能提交");
            }

            var version = (IterationsOf(CurrentRevision(p).ID).Count + 1).ToString();
            var touched = new HashSet<string>();
            foreach (var (key, business) in view.AddBussinessModels.Concat(view.ModifyBussinessModels))
            {
                instance.ProjectBusiness[key] = business;
                touched.Add(key);
            }
            foreach (var key in view.DeleteBussinessModels)
                instance.ProjectBusiness.Remove(key);
            string? missing = null;
            BusinessModel? Business(string key)
            {
                if (instance.ProjectBusiness.TryGetValue(key, out var b))
                {
                    touched.Add(key);
                    return b;
                }
                missing ??= key;
                return null;
            }
            foreach (var (key, items) in view.AddDataItems.Concat(view.ModifyDataItems))
                foreach (var item in items)
                    if (Business(key) is { } b) b.DataModels[item.Id] = item;
            foreach (var (key, items) in view.DeleteDataItems)
                foreach (var item in items)
                    Business(key)?.DataModels.Remove(item.Id);
            foreach (var (key, relations) in view.AddRelations)
                foreach (var relation in relations)
                    if (Business(key) is { } b) b.Relations[relation.Id] = relation;
            foreach (var (key, relations) in view.DeleteRelations)
                foreach (var relation in relations)
                    Business(key)?.Relations.Remove(relation.Id);
            foreach (var (key, maps) in view.AddMapsetModels.Concat(view.ModifyMapsetModels))
                foreach (var map in maps)
                    if (Business(key) is { } b) b.MapModels[map.Id] = map;
            foreach (var (key, maps) in view.DeleteMapsetModels)
                foreach (var map in maps)
                    Business(key)?.MapModels.Remove(map.Id);
            if (missing != null)
                return No($"工程中没有图文件[{missing}]");
            foreach (var (key, image) in view.ModifyProjectImages)
                instance.ProjectImages[key] = image;
            foreach (var key in view.DeleteProjectImages.Keys)
                instance.ProjectImages.Remove(key);
            foreach (var key in touched)
                if (instance.ProjectBusiness.TryGetValue(key, out var b))
                    b.Version = version;

            p.Bytes = Encode(instance);
            foreach (var entity in entities ?? new())
            {
                p.NameEntities.RemoveAll(e => e.Id == entity.Id);
                p.NameEntities.Add(entity);
            }
            var count = view.AddBussinessModels.Count + view.AddDataItems.Sum(o => o.Value.Count) + view.AddRelations.Sum(o => o.Value.Count) + view.AddMapsetModels.Sum(o => o.Value.Count);
            var modified = view.ModifyBussinessModels.Count + view.ModifyDataItems.Sum(o => o.Value.Count) + view.ModifyMapsetModels.Sum(o => o.Value.Count);
            var removed = view.DeleteBussinessModels.Count + view.DeleteDataItems.Sum(o => o.Value.Count) + view.DeleteRelations.Sum(o => o.Value.Count) + view.DeleteMapsetModels.Sum(o => o.Value.Count);
            AddIteration(p, user, $"签入：新增{count}，修改{modified}，删除{removed}");
            if (isAutoUnlocked)
                store.Locks.RemoveAll(l => l.ProjectID == p.Model.ObjectID && l.Account == user.AccName);
            return Saved(Ok());
        }));

    /// <summary>Whether the user has submitted a change to the project since signing in.</summary>
    public CooperationResult IsDataChangeByUser(string userCode, string projectId) => Run(userCode, user =>
    {
        var since = sessions[userCode].Since;
        var changed = store.Iterations.Exists(i => i.Model.ProjectId == projectId && i.Model.Modifier == user.ID && i.Model.ModifyTime >= since);
        return changed ? Ok() : No("本次没有增删改操作");
    });

    public CooperationResult<ProjectByte> GetProjectInstanceByIteration(string userCode, string iterationId) => Run(userCode, user =>
    {
        var iteration = store.Iterations.Find(i => i.Model.ID == iterationId);
        if (iteration == null)
            return No<ProjectByte>("版本不存在");
        return WithProject(user, iteration.Model.ProjectId, View, p => Ok(new ProjectByte { Bytes = iteration.Bytes, NameEntities = p.NameEntities }));
    });

    /// <summary>The project's content becomes that of the iteration, as a new iteration.</summary>
    public CooperationResult VersionRestoreByIterationId(string userCode, string projectId, string iterationId) => Run(userCode, user =>
        WithProject(user, projectId, Edit, p =>
        {
            var iteration = store.Iterations.Find(i => i.Model.ID == iterationId && i.Model.ProjectId == projectId);
            if (iteration == null)
                return No("该工程没有这个版本");
            p.Bytes = iteration.Bytes;
            AddIteration(p, user, $"恢复到版本{iteration.Model.IterationIndex}");
            return Saved(Ok());
        }));

    #endregion

    #region 锁定

    /// <summary>
    /// Locks a data item of the project (packageId: the project's or a package's key). Refused while
    /// another user locks the item, one of its owners with all children, or (locking with children)
    /// one of its descendants; the refusal's message is the holder's name.
    /// </summary>
    public CooperationResult TryLockData(string userCode, string packageId, string dataID, bool isLockChild) => Run(userCode, user =>
    {
        var project = Project(packageId);
        var owners = project == null ? new Dictionary<string, string>() : OwnerMap(Decode(project.Bytes));
        var holder = LockConflict(packageId, owners, dataID, isLockChild, user.AccName);
        if (holder != null)
            return No(holder.Name);
        var own = store.Locks.Find(l => l.ProjectID == packageId && l.DataID == dataID);
        if (own == null)
        {
            var id = NewId(null);
            own = new CooperationDataLockModel { ID = id, ObjectID = id, ProjectID = packageId, DataID = dataID, Account = user.AccName, Name = user.Name, Owner = user.AccName };
            store.Locks.Add(own);
        }
        own.IsLockedAllChild = isLockChild;
        own.Modified = DateTime.Now;
        return Saved(Ok(user.Name));
    });

    public bool TryInsertLockData(string userCode, string packageId, string dataId, bool isLockChild) =>
        TryLockData(userCode, packageId, dataId, isLockChild).Flag == ResultFlag.Success;

    public CooperationResult TryUnLockData(string userCode, string projectId, string dataId) => Run(userCode, user =>
    {
        var held = store.Locks.Find(l => l.ProjectID == projectId && l.DataID == dataId);
        if (held == null)
            return No("该数据没有被锁定");
        if (held.Account != user.AccName)
            return No($"该数据被[{held.Name}]锁定");
        store.Locks.Remove(held);
        return Saved(Ok());
    });

    public CooperationResult<List<CooperationDataLockModel>> TryGetAllLockDatas(string userCode, string projectId) => Run(userCode, user =>
        Ok(store.Locks.FindAll(l => l.ProjectID == projectId)));

    public CooperationResult TryReleaseAllLockDatas(string userCode, string projectId) => Run(userCode, user =>
    {
        store.Locks.RemoveAll(l => l.ProjectID == projectId && l.Account == user.AccName);
        return Saved(Ok());
    });

    /// <summary>An item may be removed while no other user locks it, an owner with children, or a descendant.</summary>
    public CooperationResult CheckCanRemove(string userCode, string projectId, string dataId) => Run(userCode, user =>
        WithProject(user, projectId, View, p =>
        {
            var holder = LockConflict(projectId, OwnerMap(Decode(p.Bytes)), dataId, true, user.AccName);
            return holder == null ? Ok() : No($"数据已被[{holder.Name}]锁定，不能移除");
        }));

    #endregion

    #region 提交记录、备忘、交付物

    /// <summary>A submission record; it is numbered after the project's earlier ones and names the project's latest iteration.</summary>
    public CooperationResult<CooperationOperationLogModel> TryCreateOperationLog(string userCode, CooperationOperationLogModel model) => Run(userCode, user =>
    {
        var project = Project(model.ProjectID);
        if (project == null)
            return No<CooperationOperationLogModel>("工程不存在");
        model.ID = NewId(model.ID);
        model.Account = string.IsNullOrEmpty(model.Account) ? user.AccName : model.Account;
        model.SubmitLabel = store.OperationLogs.Where(o => o.ProjectID == model.ProjectID).Select(o => o.SubmitLabel).DefaultIfEmpty(0).Max() + 1;
        if (string.IsNullOrEmpty(model.OperationID))
            model.OperationID = CurrentRevision(project).HeadFile;
        if (model.SubmitTime == default)
            model.SubmitTime = DateTime.Now;
        store.OperationLogs.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult<List<CooperationOperationLogModel>> TryGetOperationLogs(string userCode, string projectID) => Run(userCode, user =>
        Ok(store.OperationLogs.FindAll(o => o.ProjectID == projectID)));

    public CooperationResult<List<CooperationNoteModel>> TryGetAllNotes(string userCode) => Run(userCode, user => Ok(store.Notes.ToList()));

    public CooperationResult<CooperationNoteModel> TryCreateNewNote(string userCode, CooperationNoteModel model) => Run(userCode, user =>
    {
        model.Id = NewId(model.Id);
        model.Noter = string.IsNullOrEmpty(model.Noter) ? user.Name : model.Noter;
        model.CreateTime = DateTime.Now;
        store.Notes.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult TryDeleteNote(string userCode, string id) => Run(userCode, user =>
        store.Notes.RemoveAll(n => n.Id == id) == 0 ? No("备忘不存在") : Saved(Ok()));

    public CooperationResult<CooperationProjectReferFileModel> TryCreateProjectReferFile(string userCode, CooperationProjectReferFileModel model) => Run(userCode, user =>
    {
        if (store.ReferFiles.Exists(f => f.ProjectId == model.ProjectId && f.Key == model.Key))
            return No<CooperationProjectReferFileModel>($"交付物[{model.Key}]已存在");
        model.Id = NewId(model.Id);
        store.ReferFiles.Add(model);
        return Saved(Ok(model));
    });

    public CooperationResult<List<CooperationProjectReferFileModel>> TryGetProjectReferFiles(string userCode, string projectID) => Run(userCode, user =>
        Ok(store.ReferFiles.FindAll(f => f.ProjectId == projectID)));

    public CooperationResult TryDeleteProjectReferFile(string userCode, string projectId, string key) => Run(userCode, user =>
        store.ReferFiles.RemoveAll(f => f.ProjectId == projectId && f.Key == key) == 0 ? No("交付物不存在") : Saved(Ok()));

    #endregion

    #region 分支、修订、迭代

    public CooperationResult<List<CooperationBranchModel>> TryGetAllBranchs(string userCode) => Run(userCode, user => Ok(store.Branches.ToList()));

    public CooperationResult<List<CooperationBranchModel>> TryGetBranchs(string userCode, string projectID) => Run(userCode, user =>
        Ok(store.Branches.FindAll(b => b.ProjectId == projectID)));

    public CooperationResult<List<CooperationBranchModel>> TryGetBranchsByMainLine(string userCode, string projectID) => Run(userCode, user =>
        Ok(store.Branches.FindAll(b => b.MainLineProjectId == MainLine(projectID))));

    public CooperationResult<List<CooperationRevisionModel>> TryGetRevisionsByProjectId(string userCode, string projectId) => Run(userCode, user =>
        Ok(store.Revisions.FindAll(r => r.ProjectId == projectId)));

    public CooperationResult<List<CooperationRevisionModel>> TryGetRevisionsByMainLine(string userCode, string projectId) => Run(userCode, user =>
        Ok(store.Revisions.FindAll(r => r.MainLineProjectId == MainLine(projectId))));

    public CooperationResult<List<CooperationIterationModel>> TryGetIterationsByProjectId(string userCode, string projectId) => Run(userCode, user =>
        Ok(store.Iterations.Where(i => i.Model.ProjectId == projectId).Select(i => i.Model).ToList()));

    public CooperationResult<List<CooperationIterationModel>> TryGetIterationsByMainLine(string userCode, string projectId) => Run(userCode, user =>
        Ok(store.Iterations.Where(i => i.Model.MainLineProjectId == MainLine(projectId)).Select(i => i.Model).ToList()));

    /// <summary>
    /// A branch from an iteration: a new project (the client's content of that iteration under a new
    /// key: its root, the owners and files that named the source's) on the same main line, with its
    /// branch record, its first revision and iteration, and the source project's permission records.
    /// </summary>
    public CooperationResult CreateBranch(string userCode, ProjectInstance project, string iterationId, BranchAdditional additional) => Run(userCode, user =>
    {
        var from = store.Iterations.Find(i => i.Model.ID == iterationId);
        if (from == null)
            return No("版本不存在");
        return WithProject(user, from.Model.ProjectId, Edit, source =>
        {
            if (project?.ProjectService == null)
                return No("工程数据中没有工程信息");
            var fromRevision = store.Revisions.Find(r => r.ID == from.Model.RevisionId)!;
            var fromBranch = store.Branches.Find(b => b.ID == fromRevision.BranchId)!;
            var mainLine = MainLine(source.Model.ObjectID);
            var key = Guid.NewGuid().ToString();
            var sourceKey = source.Model.ObjectID;
            var stored = new StoredProject
            {
                Model = new CooperationProjectModel
                {
                    ID = key,
                    ObjectID = key,
                    Name = source.Model.Name,
                    Title = source.Model.Title,
                    ProjectName = source.Model.ProjectName,
                    CollaborativeSpace = source.Model.CollaborativeSpace,
                    ProductLibrary = source.Model.ProductLibrary,
                    Secret = source.Model.Secret,
                    MainLineProjectId = mainLine,
                    Owner = user.AccName,
                    Modified = DateTime.Now,
                    State = Active,
                },
                Bytes = Rekey(project, sourceKey, key),
                NameEntities = source.NameEntities.Select(e => new TreeNodeNameEntity { Id = e.Id == sourceKey ? key : e.Id, Name = e.Name }).ToList(),
            };
            store.Projects.Add(stored);
            var branch = new CooperationBranchModel
            {
                ID = NewId(null),
                MainLineProjectId = mainLine,
                ProjectId = key,
                BranchIndex = store.Branches.Count(b => b.MainLineProjectId == mainLine) + 1,
                Name = additional?.Name,
                Comment = additional?.Comment,
                Modifier = user.ID,
                ModifyTime = DateTime.Now,
                FromBranchId = fromBranch.ID,
                FromBranch = fromBranch.BranchIndex.ToString(),
                FromRevisionId = fromRevision.ID,
                FromRevision = fromRevision.Name,
                FromIterationId = from.Model.ID,
                FromIteration = from.Model.IterationIndex.ToString(),
            };
            store.Branches.Add(branch);
            store.Revisions.Add(new CooperationRevisionModel { ID = NewId(null), MainLineProjectId = mainLine, ProjectId = key, Name = "1", BranchId = branch.ID, Modifier = user.ID, ModifyTime = DateTime.Now });
            foreach (var permission in store.Permissions.FindAll(o => o.ProjectID == source.Model.ObjectID))
            {
                var copy = new CooperationPermissionModel(permission) { ID = NewId(null) };
                copy.ProjectID = key;
                if (copy.DataID == source.Model.ObjectID)
                    copy.DataID = key;
                store.Permissions.Add(copy);
            }
            AddIteration(stored, user, "创建分支" + (string.IsNullOrEmpty(additional?.Name) ? "" : additional.Name));
            return Saved(Ok());
        });
    });

    /// <summary>
    /// A revision from an iteration: the next revision of that iteration's branch, whose first
    /// iteration holds that iteration's content; later check-ins go to it.
    /// </summary>
    public CooperationResult CreateRevision(string userCode, string iterationId, BranchAdditional additional) => Run(userCode, user =>
    {
        var from = store.Iterations.Find(i => i.Model.ID == iterationId);
        if (from == null)
            return No("版本不存在");
        return WithProject(user, from.Model.ProjectId, Edit, project =>
        {
            var fromRevision = store.Revisions.Find(r => r.ID == from.Model.RevisionId)!;
            var branch = store.Branches.Find(b => b.ID == fromRevision.BranchId)!;
            store.Revisions.Add(new CooperationRevisionModel
            {
                ID = NewId(null),
                MainLineProjectId = MainLine(project.Model.ObjectID),
                ProjectId = project.Model.ObjectID,
                Name = (store.Revisions.Count(r => r.BranchId == branch.ID) + 1).ToString(),
                Comment = additional?.Comment,
                BranchId = branch.ID,
                Modifier = user.ID,
                ModifyTime = DateTime.Now,
                FromBranchId = branch.ID,
                FromBranch = branch.BranchIndex.ToString(),
                FromRevisionId = fromRevision.ID,
                FromRevision = fromRevision.Name,
                FromIterationId = from.Model.ID,
                FromIteration = from.Model.IterationIndex.ToString(),
            });
            project.Bytes = from.Bytes;
            AddIteration(project, user, "创建修订");
            return Saved(Ok());
        });
    });

    #endregion

    #region 内部

    private CooperationResult Run(string userCode, Func<CooperationUserModel, CooperationResult> call)
    {
        var user = SignedIn(userCode);
        return user == null ? No(NotSignedIn) : call(user);
    }

    private CooperationResult<T> Run<T>(string userCode, Func<CooperationUserModel, CooperationResult<T>> call) where T : class, new()
    {
        var user = SignedIn(userCode);
        return user == null ? No<T>(NotSignedIn) : call(user);
    }

    private CooperationUserModel? SignedIn(string userCode) =>
        userCode != null && sessions.TryGetValue(userCode, out var session) ? store.Users.Find(u => u.AccName == session.Account) : null;

    private static bool IsAdmin(CooperationUserModel user) => string.Equals(user.AccName, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the user holds this bit (1 view, 2 edit, 4 configure, 8 delete) on the project; admin holds all.</summary>
    private bool Can(CooperationUserModel user, StoredProject project, int bit) =>
        IsAdmin(user) || store.Permissions.Exists(p => p.ProjectID == project.Model.ObjectID && p.DataID == project.Model.ObjectID && p.Account == user.AccName && (p.PermissionType & bit) == bit);

    private StoredProject? Project(string projectId) => store.Projects.Find(p => p.Model.ObjectID == projectId && p.Model.State == Active);

    private string MainLine(string projectId)
    {
        var main = store.Projects.Find(p => p.Model.ObjectID == projectId)?.Model.MainLineProjectId;
        return string.IsNullOrEmpty(main) ? projectId : main;
    }

    private CooperationResult WithProject(CooperationUserModel user, string projectId, int bit, Func<StoredProject, CooperationResult> call)
    {
        var project = Project(projectId);
        if (project == null)
            return No("工程不存在");
        return Can(user, project, bit) ? call(project) : No(Refusal(bit));
    }

    private CooperationResult<T> WithProject<T>(CooperationUserModel user, string projectId, int bit, Func<StoredProject, CooperationResult<T>> call) where T : class, new()
    {
        var project = Project(projectId);
        if (project == null)
            return No<T>("工程不存在");
        return Can(user, project, bit) ? call(project) : No<T>(Refusal(bit));
    }

    private static string Refusal(int bit) => bit switch
    {
        View => "您对该工程没有查看权限",
        Edit => "您对该工程没有编辑权限",
        Config => "您对该工程没有设置权限",
        _ => "您对该工程没有删除权限",
    };

    private CooperationRevisionModel CurrentRevision(StoredProject project) =>
        store.Revisions.Where(r => r.ProjectId == project.Model.ObjectID).OrderBy(r => r.ModifyTime).Last();

    private List<StoredIteration> IterationsOf(string revisionId) => store.Iterations.FindAll(i => i.Model.RevisionId == revisionId);

    /// <summary>The project's current content becomes the next iteration of its current revision.</summary>
    private void AddIteration(StoredProject project, CooperationUserModel user, string comment)
    {
        var revision = CurrentRevision(project);
        var index = IterationsOf(revision.ID).Count + 1;
        var id = NewId(null);
        store.Iterations.Add(new StoredIteration
        {
            Model = new CooperationIterationModel
            {
                ID = id,
                MainLineProjectId = MainLine(project.Model.ObjectID),
                ProjectId = project.Model.ObjectID,
                RevisionId = revision.ID,
                IterationIndex = index,
                Comment = comment,
                HeadFile = id,
                Modifier = user.ID,
                ModifyTime = DateTime.Now,
            },
            Bytes = project.Bytes,
        });
        revision.HeadFile = id;
        project.Model.Recision = index.ToString();
        project.Model.Modified = DateTime.Now;
    }

    /// <summary>Another user's lock that keeps this user from the item (see TryLockData); null when none.</summary>
    private CooperationDataLockModel? LockConflict(string projectId, Dictionary<string, string> owners, string dataId, bool withChildren, string account)
    {
        foreach (var held in store.Locks.Where(l => l.ProjectID == projectId && l.Account != account))
        {
            if (held.DataID == dataId
                || (held.IsLockedAllChild && Ancestors(owners, dataId).Contains(held.DataID))
                || (withChildren && Ancestors(owners, held.DataID).Contains(dataId)))
                return held;
        }
        return null;
    }

    private static IEnumerable<string> Ancestors(Dictionary<string, string> owners, string id)
    {
        var seen = new HashSet<string>();
        while (id != null && owners.TryGetValue(id, out var owner) && !string.IsNullOrEmpty(owner) && seen.Add(owner))
        {
            yield return owner;
            id = owner;
        }
    }

    /// <summary>Each package's and element's id with its owner's id.</summary>
    private static Dictionary<string, string> OwnerMap(ProjectInstance instance)
    {
        var owners = new Dictionary<string, string>();
        foreach (var business in instance.ProjectBusiness.Values)
        {
            owners[business.Id] = business.OwnerId;
            foreach (var item in business.DataModels.Values.Concat(business.MapModels.Values))
                owners.TryAdd(item.Id, item.OwnerId);
        }
        return owners;
    }

    private static IEnumerable<string> Ids<T>(Dictionary<string, List<T>> changes) where T : DataProperty =>
        changes.Keys.Concat(changes.Values.SelectMany(list => list.Select(o => o.Id)));

    private static ProjectInstance Decode(byte[] bytes)
    {
        using var zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
        return JsonSerializer.Deserialize<ProjectInstance>(zip, JsonOptions)!;
    }

    private static byte[] Encode(ProjectInstance instance)
    {
        using var output = new MemoryStream();
        using (var zip = new GZipStream(output, CompressionMode.Compress))
            JsonSerializer.Serialize(zip, instance, JsonOptions);
        return output.ToArray();
    }

    /// <summary>The content with each use of one key (the project's and its root's id, the owners that name it, its files) made another.</summary>
    private static byte[] Rekey(ProjectInstance instance, string from, string to) =>
        Encode(JsonSerializer.Deserialize<ProjectInstance>(JsonSerializer.Serialize(instance, JsonOptions).Replace(from, to), JsonOptions)!);

    private static string NewId(string? id) => string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;

    private T Saved<T>(T result)
    {
        store.Save();
        return result;
    }

    private static CooperationResult Ok(string message = "") => new() { Flag = ResultFlag.Success, MsgValue = message };
    private static CooperationResult No(string message) => new() { Flag = ResultFlag.False, MsgValue = message };
    private static CooperationResult<T> Ok<T>(T target) where T : class, new() => new() { Flag = ResultFlag.Success, Target = target };
    private static CooperationResult<T> No<T>(string message) where T : class, new() => new() { Flag = ResultFlag.False, MsgValue = message };

    #endregion
}
