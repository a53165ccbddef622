/*
 * Runs the client side of team collaboration. Most public methods follow one pattern: clear
 * ErrInfo, get the client service from CooperationProxy for the proxy's server address, await one
 * server operation, then turn its CooperationResult into a bool, list, tuple or null, with the
 * failure text put into ErrInfo or shown in a message box. Dialog methods build a view, set a new
 * view model as its DataContext, show it modally over the desktop main window and read the chosen
 * values back from the view model. Permission checks filter the server's permission records by
 * account, data id and PermissionType bits. Whole projects travel as GZip-compressed JSON, packed
 * by ProjectConvertToBytes and unpacked by ByteConvertToProject, and CurrentUser and
 * CollaborativeSpace must be set before most calls because their Id, Account and SpaceId are read
 * directly.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.BranchViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.IO.Compression;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Collaboration.Impl
{
    /// <summary>
    /// 协同管理服务实现类
    /// </summary>
    public class CooperationBll : ICooperationService
    {
        /// <summary>
        /// Fixed value: this implementation always reports the File cooperation object type.
        /// </summary>
        public CooperationObjectType CurrentCooperationType => CooperationObjectType.File;

        /// <summary>
        /// 当前登录的用户
        /// </summary>
        public UserModel CurrentUser { get; set; }

        /// <summary>
        /// The team space in use. Its SpaceId scopes permission queries, project uploads and
        /// duplicate-name checks, and its PermissionType is the grant that SaveNewTeamProject gives
        /// to every other team member of a new project.
        /// </summary>
        public CollaborativeSpace CollaborativeSpace { get; set; }

        public ProjectAdditionalInfo ProjectAdditionalInfo { get; set; }

        /// <summary>
        /// 操作的错误信息
        /// </summary>
        public string? ErrInfo { get; set; }

        /// <summary>
        /// Read only by CheckServerConnect, which expects an IPv4 address and a port joined by one
        /// colon. The service calls in this class take their address from
        /// CooperationProxy.GetInstance().ServerAddress instead.
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// 打开创建团队工程窗口
        /// </summary>
        /// <returns></returns>
        public Task<ProjectInstance> OpenCreateTeamProjectForm()
        {
            return null;
        }

        /// <summary>
        /// Uploads the project through SaveNewTeamProject without name entities. On failure the
        /// user sees a generic message box, and the detailed reason is kept in ErrInfo.
        /// </summary>
        public async Task<bool> CreateTeamProject(ProjectInstance projectInstance)
        {
            this.ErrInfo = string.Empty;
            bool isOk = await SaveNewTeamProject(projectInstance);
            if (!isOk)
            {
                await SysMessageBox.Show("创建团队工程失败，请重新操作");
            }
            return isOk;
        }

        /// <summary>
        /// Shows the transfer dialog. If the user confirms, the current user is written as Author,
        /// and any description as "To Do", on the instance's business entry for its own service
        /// key. Cancel returns null.
        /// </summary>
        public async Task<ProjectInstance> OpenTransferToTeamProject(string prjName, ProjectPerspective perspective)
        {
            TransferToTeamProjectView view = new TransferToTeamProjectView();
            TransferToTeamProjectViewModel viewModel = new TransferToTeamProjectViewModel();
            // The dialog shows the name of the project that is open in the current work.
            viewModel.PrjName = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName;
            // The perspective is handed to the view model before the view is bound, so the initial
            // data is ready when binding starts.
            viewModel.InitData(perspective);
            view.DataContext = viewModel;
            // The owner is the main window of the classic desktop lifetime. A result of true means
            // the user confirmed the dialog.
            if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow))
            {
                // If the instance has no business entry under its own service key, the author and
                // description are not written, but the instance is still returned.
                if (viewModel.ProjectInstance.ProjectBusiness.TryGetValue(viewModel.ProjectInstance.ProjectService.Key, out var psInfo))
                {
                    psInfo.TrySetDataPropertyValue("Author", CurrentUser.Name);
                    // An empty or null description is not written, so only a real text reaches the
                    // "To Do" property.
                    if(!string.IsNullOrEmpty(viewModel.PrjDescription))
                    {
                        psInfo.TrySetDataPropertyValue("To Do", viewModel.PrjDescription);
                    }
                }
                return viewModel.ProjectInstance;
            }
            return null;
        }

        /// <summary>
        /// Returns (confirmed, IsLock, Description). The lock flag and description come from the
        /// view model on cancel too, so callers must check Item1 before they use the other two
        /// values.
        /// </summary>
        public async Task<Tuple<bool, bool, string>> OpenChangeSpecification(bool isLock, bool lockEnable)
        {
            ChangeSpecificationView view = new ChangeSpecificationView();
            ChangeSpecificationViewModel viewModel = new ChangeSpecificationViewModel();
            // isLock sets the initial state of the lock option, and lockEnable is passed alongside
            // it so the view model can set whether that option can be changed.
            viewModel.InitData(isLock, lockEnable);
            view.DataContext = viewModel;
            if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow))
            {
                return new Tuple<bool, bool, string>(true, viewModel.IsLock, viewModel.Description);
            }
            return new Tuple<bool, bool, string>(false, viewModel.IsLock, viewModel.Description);
        }

        /// <summary>
        /// Returns (ProjectId, IsTeam) when the user confirms. Cancel returns an empty id with
        /// IsTeam true, so callers should treat an empty Item1 as the cancel signal.
        /// </summary>
        public async Task<Tuple<string, bool>> OpenTeamProjectTree(bool isOpen)
        {
            OpenTeamProjectViewModel viewModel = new OpenTeamProjectViewModel(isOpen);
            OpenTeamProjectView view = new OpenTeamProjectView();
            view.DataContext = viewModel;
            // InitData is awaited before the window opens, so whatever it loads is in place when
            // the tree first appears.
            await viewModel.InitData();
            if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow))
            {
                return new Tuple<string, bool>(viewModel.ProjectId, viewModel.IsTeam);
            }
            return new Tuple<string, bool>("", true);
        }

        /// <summary>
        /// 打开团队工程
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="isUsed"></param>
        /// <returns></returns>
        public async Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> OpenTeamProject(string projectId, bool isUsed)
        {
            try
            {
                this.ErrInfo = string.Empty;
                // isUsed is passed to the server unchanged. If the client service is null, the
                // call throws, and the catch below shows the exception text.
                var result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetProjectInstance(this.CurrentUser.Id, projectId, isUsed);
                // Failures are reported to the user in a message box rather than in ErrInfo, and
                // the method returns null.
                if (result.Flag != ResultFlag.Success)
                {
                    await SysMessageBox.Show($"{result.MsgValue}\r\n打开团队工程失败，请重新操作");
                    return null;
                }
                // The downloaded bytes are GZip JSON. ByteConvertToProject unpacks them, and the
                // name entities sent with them are returned in the same tuple.
                return new Tuple<ProjectInstance, List<TreeNodeNameEntity>>(ByteConvertToProject(result.Target.Bytes), result.Target.NameEntities);
            }
            catch (Exception ex)
            {
                await SysMessageBox.Show(ex.Message);
            }
            return null;
        }

        public async Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> OpenTeamProjectByIteration(string IterationId)
        {
            try
            {
                this.ErrInfo = string.Empty;
                // The progress window is closed on success, on a failed result and on an
                // exception.
                ProgressService.Instance().Show("正在组织工程数据,请稍等...", "");
                // If there is no client service, the method skips the download and returns null
                // without a message.
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // The download is made as this.CurrentUser and returns the project as it was
                    // at the given iteration.
                    var result = await service.GetProjectInstanceByIteration(this.CurrentUser.Id, IterationId);
                    if (result.Flag != ResultFlag.Success)
                    {
                        ProgressService.Instance().Close();
                        // The failure message is shown without awaiting it, so null is returned at
                        // once.
                        SysMessageBox.Show($"{result.MsgValue}\r\n打开版本工程失败，请重新操作");
                        return null;
                    }
                    ProgressService.Instance().Close();
                    // The progress window is closed before the conversion, so the time spent
                    // decompressing and deserialising is not covered by it.
                    return new Tuple<ProjectInstance, List<TreeNodeNameEntity>>(ByteConvertToProject(result.Target.Bytes), result.Target.NameEntities);
                }
            }
            catch (Exception ex)
            {
                ProgressService.Instance().Close();
                await SysMessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 删除团队工程
        /// </summary>
        /// <param name="prjKey"></param>
        /// <returns></returns>
        public async Task<bool> DeleteTeamProject(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                /// 权限判断
                CooperationResult<List<CooperationPermissionModel>> result = null;
                // The permissions are fetched for the current space and this project.
                // CollaborativeSpace must be set, or the access throws and the catch puts the
                // exception text in ErrInfo.
                result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return false;
                }

                // A record matches only if it is for the same account, has DataID equal to prjKey
                // and has the delete bit set. Records on single packages do not count.
                if (result?.Target.FirstOrDefault(o => o.Account == CurrentUser.Account && o.DataID == prjKey && (o.PermissionType & 8) == 8) == null)
                {
                    this.ErrInfo = $"您对该工程没有删除权限，不能进行删除操作";
                    return false;
                }
                // The delete request is sent only after the permission check passes. On failure
                // the server's reason is kept in ErrInfo with a suffix added.
                var deletionResult = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryDeleteProject(this.CurrentUser.Id, prjKey);
                if (deletionResult.Flag == ResultFlag.Success)
                {
                    return true;
                }
                this.ErrInfo = $"{deletionResult.MsgValue} 删除工程失败！";
                return false;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the project's package data as a new list. A null service or a null result
        /// returns null silently. A failed result or an exception shows its message in a message
        /// box instead of setting ErrInfo, and also returns null.
        /// </summary>
        public async Task<List<BusinessModel>> FindAllBusiness(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetPackageDatas(this.CurrentUser.Id, prjKey);
                    if (result != null)
                    {
                        if (result.Flag == ResultFlag.Success)
                        {
                            List<BusinessModel> list = new List<BusinessModel>();
                            // The server's items are copied into a fresh list, so callers can
                            // change the returned list without changing result.Target.
                            foreach (var o in result.Target)
                            {
                                list.Add(o);
                            }
                            return list;
                        }
                        else
                        {
                            await SysMessageBox.Show(result.MsgValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await SysMessageBox.Show(ex.Message);
            }
            return null;
        }

        public List<CollaborativeSpace> FindAllCollaborativeSpaces()
        {
            List<CollaborativeSpace> coops = new List<CollaborativeSpace>();
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return coops;
        }

        /// <summary>
        /// Returns null, not an empty list, when the request fails, so callers can tell a failed
        /// query apart from a project without locks. The reason is then in ErrInfo.
        /// </summary>
        public async Task<List<LockingInfo>> FindAllLockingInfo(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetAllLockDatas(this.CurrentUser.Id, prjKey);
                    if (result != null)
                    {
                        if (result.Flag == ResultFlag.Success)
                        {
                            List<LockingInfo> list = new List<LockingInfo>();
                            foreach (var o in result.Target)
                            {
                                // The fields are mapped as follows: the server's Account becomes
                                // LockAccount, Name becomes the displayed Locker, DataID becomes
                                // the locked id, and the record's Modified time becomes the lock
                                // time.
                                LockingInfo info = new LockingInfo()
                                {
                                    LockAccount = o.Account,
                                    Locker = o.Name,
                                    LockDataId = o.DataID,
                                    LockTime = o.Modified,
                                    IsLockedAllChild = o.IsLockedAllChild,
                                };
                                list.Add(info);
                            }
                            return list;
                        }
                        else
                        {
                            this.ErrInfo = result.MsgValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        public async Task<List<ProjectInstance>> FindAllProject()
        {
            List<ProjectInstance> projects = new List<ProjectInstance>();
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
            return projects;
        }

        /// <summary>
        /// 查找专业数据
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        public async Task<BusinessModel> FindBusinessBy(string prjKey, string pkgKey)
        {
            // The package is fetched by checking out a one-element key array. The first model in
            // the reply is the result.
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryCheckOutPackageData(this.CurrentUser.Id, new string[] { pkgKey });
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return null;
                    }
                    // An empty reply gives null while ErrInfo stays empty, which callers can tell
                    // apart from a server refusal, where ErrInfo holds the message.
                    if (result.Target != null && result.Target.Count > 0)
                    {
                        return result.Target[0];
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// A package is editable when the user has both bits 1 and 2 on the project record
        /// (PermissionType &amp; 3 == 3, so 3, 7 or 15 qualify), or has exactly 3 on that package's
        /// own record. With project-level rights every package qualifies.
        /// </summary>
        public async Task<List<BusinessModel>> FindEditableBusinessBy(string prjKey)
        {
            var packages = new List<BusinessModel>();
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // The permissions are fetched before the packages. A failure at either step
                    // returns the empty list, with the reason in ErrInfo.
                    var result = await service.TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return packages;
                    }
                    var packs = await service.TryGetPackageDatas(this.CurrentUser.Id, prjKey);
                    // The null-conditional checks mean a null reply also counts as a failure. In
                    // that case ErrInfo is set to null rather than to a message.
                    if (packs?.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = packs?.MsgValue;
                        return packages;
                    }
                    foreach (var item in packs?.Target)
                    {
                        // The package test uses strict equality, so a package record of 7 or 15
                        // does not grant edit here unless the project-level test already passed.
                        if (result.Target.ToList().Exists(o => o.Account == CurrentUser.Account && (o.PermissionType & 3) == 3 && o.DataID == prjKey) ||
                            result.Target.ToList().Exists(o => o.Account == CurrentUser.Account && o.PermissionType == 3 && o.DataID == item.Id))/// 包权限
                        {
                            packages.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return packages;
        }

        /// <summary>
        /// Looks up the account in the server's full user list and returns a new UserModel with
        /// both Id and RealId set to the server's ID. The request is made as the proxy's current
        /// user, not this.CurrentUser.
        /// </summary>
        public async Task<UserModel?> FindUserBy(UserModel user)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetAllUsers(CooperationProxy.GetInstance().CurrentUser.Id);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return null;
                    }
                    // The match compares AccName with the given Account using exact,
                    // case-sensitive string equality. No match returns null, with ErrInfo left
                    // empty.
                    var target = result?.Target?.Find(a => a.AccName == user.Account);
                    if (target != null)
                    {
                        return new UserModel()
                        {
                            Id = target.ID,
                            Account = target.AccName,
                            Name = target.Name,
                            RealId = target.ID
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        public async Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> GetTeamProjectInstance(string prjKey, List<string> businessIds)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // This is the same download as OpenTeamProject with isUsed fixed to false, but
                    // failures go into ErrInfo and no message box is shown.
                    var result = await service.TryGetProjectInstance(this.CurrentUser.Id, prjKey, false);
                    if (result != null)
                    {
                        if (result.Flag == ResultFlag.Success)
                        {
                            return new Tuple<ProjectInstance, List<TreeNodeNameEntity>>(ByteConvertToProject(result.Target.Bytes), result.Target.NameEntities);
                        }
                        else
                        {
                            this.ErrInfo = result.MsgValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        public async Task<ProjectInstance> LoadRefTeamProject(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // The referenced project comes back as an instance object in result.Target. It
                    // is returned directly, without the GZip and JSON unpacking used for full
                    // project downloads.
                    var result = await service.TryGetRefProjectData(this.CurrentUser.Id, prjKey);
                    if (result != null)
                    {
                        if (result.Flag == ResultFlag.Success)
                        {
                            return result.Target;
                        }
                        else
                        {
                            this.ErrInfo = result.MsgValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Only shows the login dialog and returns its bool result. This method does not set
        /// CurrentUser.
        /// </summary>
        public async Task<bool> Login(bool isAgain)
        {
            CooperationLogInView logInView = new CooperationLogInView();
            CooperationLogInViewModel logInViewModel = new CooperationLogInViewModel();
            // isAgain is passed to the view model before binding, so the dialog knows whether this
            // is a repeated login.
            logInViewModel.IsAgain = isAgain;
            logInView.DataContext = logInViewModel;
            /////以模态方式显示弹出窗体
            var isLogOn = await logInView.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            return isLogOn;
        }
        /// <summary>
        /// The finally block clears CurrentUser on every path. After Quit, any method here that
        /// reads CurrentUser fails until a new login sets it again.
        /// </summary>
        public async Task<bool> Quit()
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryLogOut(CurrentUser.Id);
                    // Returns the server's logout result. A null service, or an exception
                    // swallowed by the empty catch, falls through to true, so the local logout
                    // still counts as done.
                    return result.Flag == ResultFlag.Success;
                }
            }
            catch
            {
            }
            finally
            {
                CurrentUser = null;
            }
            return true;
        }

        /// <summary>
        /// Returns (success, info). On success, info names the current user as locker and records
        /// isLockChild. On a refusal the tuple carries null, and ErrInfo names whoever holds the
        /// lock. After an exception, info is an empty LockingInfo.
        /// </summary>
        public async Task<(bool, LockingInfo)> TryLock(string prjKey, string dataId, bool isLockChild = false)
        {
            var info = new LockingInfo();
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryLockData(CurrentUser.Id, prjKey, dataId, isLockChild);
                    if (result.Flag == ResultFlag.Success)
                    {
                        // On success the server message is replaced with the user's display name
                        // so it can be used as Locker. On failure it keeps the server's text,
                        // which the refusal message reports as the name of the current locker.
                        result.MsgValue = CurrentUser.Name;
                    }
                    info = new LockingInfo();
                    info.LockDataId = dataId;
                    info.LockAccount = CurrentUser.Account;
                    info.Locker = result.MsgValue;
                    // The lock time is the client's local clock, not the time stored by the
                    // server.
                    info.LockTime = DateTime.Now;
                    if (result.Flag == ResultFlag.Success)
                    {
                        info.IsLockedAllChild = isLockChild;
                        return new(true, info);
                    }
                    else
                    {
                        // For example, if the server answers with a failure whose MsgValue is a
                        // user's name, ErrInfo reads "当前数据已被[name]锁定".
                        this.ErrInfo = $"当前数据已被[{result.MsgValue}]锁定";
                        return new(false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                info = new LockingInfo();
                this.ErrInfo = ex.Message;
                return new(false, info);
            }
            // Reached only when there is no client service. The result is false with an empty
            // LockingInfo, and ErrInfo is left empty.
            return new(false, info);
        }

        /// <summary>
        /// Forwards the request with the last flag fixed to true and returns the service's bool as
        /// it is. ErrInfo is neither cleared nor set here, and an exception becomes false.
        /// </summary>
        public async Task<bool> TryInsertLockData(string prjKeyOrpkgKey, string dataId)
        {
            try
            {
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service == null)
                    return false;
                return await service.TryInsertLockData(CurrentUser.Id, prjKeyOrpkgKey, dataId, true);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Repacks the pending changes into a new PendingDataView for check-in. In each add, delete
        /// or modify group, which is keyed by a business id, the item whose Id equals the key is
        /// the business model itself. All other items go to the data-item list under the same key.
        /// Maps, relations and images are copied entry by entry, and the whole set is checked in as
        /// one request.
        /// </summary>
        public async Task<bool> SubmitTeamProject(PendingDataView view, List<TreeNodeNameEntity> entities, bool isAutoUnlock)
        {
            this.ErrInfo = string.Empty;
            PendingDataView svrdata = new PendingDataView();
            svrdata.ProjectId = view.ProjectId;
            #region -1 增加数据
            // Example: a group keyed "P1" that holds the business "P1" and items "A" and "B" puts
            // "P1" into AddBussinessModels["P1"] and puts "A" and "B" into AddDataItems["P1"].
            foreach (var di in view.AddDataItems)
            {
                foreach (var item in di.Value)
                {
                    // An item that matches the key but is not a BusinessModel is not added to any
                    // collection.
                    if (item.Id == di.Key)
                    {
                        /// 作为基础数据
                        if (item is BusinessModel business)
                        {
                            svrdata.AddBussinessModels[di.Key] = business;
                        }
                    }
                    else
                    {
                        // The list is created on first use, so a group that holds only its
                        // business model leaves no empty entry under its key.
                        if (!svrdata.AddDataItems.ContainsKey(di.Key))
                        {
                            svrdata.AddDataItems[di.Key] = new();
                        }
                        svrdata.AddDataItems[di.Key].Add(item);
                    }
                }
            }
            foreach (var map in view.AddMapsetModels)
            {
                // Indexer assignment replaces any value already stored under the same key instead
                // of throwing as Add would.
                svrdata.AddMapsetModels[map.Key] = map.Value;
            }
            foreach (var relation in view.AddRelations)
            {
                svrdata.AddRelations[relation.Key] = relation.Value;
            }
            #endregion

            #region -2 删除数据
            foreach (var di in view.DeleteDataItems)
            {
                foreach (var item in di.Value)
                {
                    // A delete needs only the id, so the base item is recorded by id whatever its
                    // runtime type.
                    if (item.Id == di.Key)
                    {
                        /// 作为基础数据
                        svrdata.DeleteBussinessModels.Add(item.Id);
                    }
                    else
                    {
                        if (!svrdata.DeleteDataItems.ContainsKey(di.Key))
                        {
                            svrdata.DeleteDataItems[di.Key] = new();
                        }
                        svrdata.DeleteDataItems[di.Key].Add(item);
                    }
                }
            }
            foreach (var map in view.DeleteMapsetModels)
            {
                svrdata.DeleteMapsetModels[map.Key] = map.Value;
            }
            foreach (var relation in view.DeleteRelations)
            {
                svrdata.DeleteRelations[relation.Key] = relation.Value;
            }
            #endregion

            #region -3 修改数据
            // Modifications are split the same way as additions. The modify section copies images
            // instead of relations.
            foreach (var di in view.ModifyDataItems)
            {
                foreach (var item in di.Value)
                {
                    if (item.Id == di.Key)
                    {
                        /// 作为基础数据
                        if (item is BusinessModel business)
                        {
                            svrdata.ModifyBussinessModels[di.Key] = business;
                        }
                    }
                    else
                    {
                        if (!svrdata.ModifyDataItems.ContainsKey(di.Key))
                        {
                            svrdata.ModifyDataItems[di.Key] = new();
                        }
                        svrdata.ModifyDataItems[di.Key].Add(item);
                    }
                }
            }
            foreach (var map in view.ModifyMapsetModels)
            {
                svrdata.ModifyMapsetModels[map.Key] = map.Value;
            }
            foreach (var img in view.ModifyProjectImages)
            {
                // Project images are sent only with the modifications, keyed the same way as in
                // the source view.
                svrdata.ModifyProjectImages[img.Key] = img.Value;
            }
            #endregion

            try
            {
                var teamServer = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (teamServer != null)
                {
                    // The name entities travel with the check-in. isAutoUnlock is passed as given,
                    // so any release of locks after a successful check-in is left to the server.
                    var result = await teamServer.TryCheckInPackageData(CurrentUser.Id, svrdata, isAutoUnlock, entities);
                    if (result.Flag == ResultFlag.Success)
                    {
                        return true;
                    }
                    else
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                }
                // Reached when there is no client service. The result is false and ErrInfo stays
                // empty.
                return false;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        public async Task<bool> UnLockTeamProject(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // One request asks the server to release the project's lock data on behalf of
                    // the current user.
                    var result = await service.TryReleaseAllLockDatas(CurrentUser.Id, prjKey);
                    if (result.Flag == ResultFlag.Success)
                    {
                        return true;
                    }
                    else
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        public async Task<bool> UnLockData(string prjKey, string dataId)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // Releases a single data lock. A server refusal keeps its message in ErrInfo,
                    // and a missing service gives false with no message.
                    var result = await service.TryUnLockData(CurrentUser.Id, prjKey, dataId);
                    if (result.Flag == ResultFlag.Success)
                    {
                        return true;
                    }
                    else
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Refuses the upload when the server already lists a project with the same name in the
        /// current space. Otherwise the project is saved like CreateTeamProject, but with the name
        /// entities included.
        /// </summary>
        public async Task<bool> TurnToTeamProject(ProjectInstance projectInstance, List<TreeNodeNameEntity> entities)
        {
            try
            {
                this.ErrInfo = string.Empty;
                CooperationResult<List<CooperationProjectModel>>? result = null;
                result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetAllProjects(this.CurrentUser.Id);
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return false;
                }
                // The name and SpaceId must both match exactly. A project with the same name in
                // another space does not block the upload.
                if (result?.Target.FirstOrDefault(o => o.ProjectName == projectInstance.ProjectService.ProjectName && o.CollaborativeSpace == this.CollaborativeSpace?.SpaceId) != null)
                {
                    this.ErrInfo = $"服务器上已经存在该工程";
                    return false;
                }
                return await SaveNewTeamProject(projectInstance, entities);
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it or see its errors. The server
        /// configuration dialog opens only for the admin account or for a user holding the named
        /// right. Anyone else gets no feedback.
        /// </summary>
        public async void ServerConfig()
        {
            if (CurrentUser == null)
                return;
            // The account test ignores letter case, so "Admin" or "ADMIN" passes just as "admin"
            // does.
            if (CurrentUser.Account.ToLower() == "admin" || CurrentUser.IsHaveRight("服务端配置"))
            {
                CooperationAdminConfigView configView = new CooperationAdminConfigView();
                CooperationAdminConfigViewModel configViewModel = new CooperationAdminConfigViewModel();
                configView.DataContext = configViewModel;
                configViewModel.InitData();
                await configView.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            }
        }

        /// <summary>
        /// 申请管理
        /// </summary>
        public void ApplyManagement()
        {

        }

        /// <summary>
        /// 日志管理
        /// </summary>
        public void LogManagement()
        {
            var user = this.CurrentUser;
        }

        /// <summary>
        /// 工程权限配置
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgID"></param>
        public async void AuthorityConfig(string prjKey, string pkgID)
        {
            try
            {
                this.ErrInfo = string.Empty;
                CooperationResult<List<CooperationPermissionModel>>? result = null;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    result = await service.TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
                }
                // If there is no client service, result is still null here. The null access ends
                // in the catch, and the exception text goes into ErrInfo.
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return;
                }
                List<CooperationPermissionModel> list = result?.Target;
                if (list.FirstOrDefault(o => o.Account == CurrentUser.Account && o.DataID == prjKey && (o.PermissionType & 4) == 4) == null)
                {
                    this.ErrInfo = $"您对该工程没有设置权限，不能进行权限设置操作";
                    return;
                }

                TeamProjectAuthorityView authorityView = new TeamProjectAuthorityView();
                TeamProjectAuthorityViewModel viewModel = new TeamProjectAuthorityViewModel();
                viewModel.ProjectId = prjKey;
                // The view model gets its own copy of the list, so later changes in the dialog do
                // not alter the list used for the check above.
                viewModel.AllPermissions = list.ToList();
                authorityView.DataContext = viewModel;
                // The dialog is started without awaiting it. InitData runs after the window is
                // shown, and the method returns while the dialog is still open.
                _ = authorityView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                viewModel.InitData();
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
        }

        /// <summary>
        /// 专业转移
        /// </summary>
        public bool TryTransformAuthority(string prjKey, string pkgKey)
        {
            this.ErrInfo = string.Empty;
            var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (service == null)
                return false;
            // CollaborativeSpace is read with ?. here, so a missing space sends a null space id
            // instead of throwing.
            CooperationResult<List<CooperationPermissionModel>>? result = service.TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace?.SpaceId, prjKey).GetAwaiter().GetResult();
            if (result.Flag != ResultFlag.Success)
            {
                this.ErrInfo = result.MsgValue;
                return false;
            }
            // Strict equality applies: a package record of 3 passes, while 7 or 15 are refused.
            if (result?.Target.FirstOrDefault(o => o.Account == CurrentUser.Account && o.DataID == pkgKey && (o.PermissionType == 3)) == null)
            {
                this.ErrInfo = $"您对该包没有编辑权限，不能进行权限转移操作";
                return false;
            }
            CooperationResult<List<CooperationDataLockModel>>? lockResult = service.TryGetAllLockDatas(this.CurrentUser.Id, prjKey).GetAwaiter().GetResult();
            if (lockResult.Flag != ResultFlag.Success)
            {
                this.ErrInfo = lockResult.MsgValue;
                return false;
            }
            // Only locks held by the current account on this package block the transfer. Locks
            // held by other users do not.
            if (lockResult?.Target.Find(a => a.DataID == pkgKey && a.Account == CurrentUser.Account) != null)
            {
                this.ErrInfo = $"您已经锁定了该包，不能进行权限转移操作";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修改用户信息
        /// </summary>
        public async Task<bool> ModifyLoginUserInfo()
        {
            bool isChangeName = false;
            LoginUserInfoView view = new LoginUserInfoView();
            LoginUserInfoViewModel viewModel = new LoginUserInfoViewModel();
            // The handler is attached before InitProcess runs, so a rename raised during
            // initialisation is also recorded.
            viewModel.OnChangeUserName += (newName) => {
                isChangeName = true;
                this.CurrentUser.Name = newName;
            };
            await viewModel.InitProcess(); ;
            view.DataContext = viewModel;
            await view.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            return isChangeName;
        }

        /// <summary>
        /// The check has two stages. First the user needs bits 1 and 2 on the project record. Then
        /// IsHaveEditPermission must find no package restriction along the ownership path to
        /// pkgKey. Without the project rights, the second stage is skipped.
        /// </summary>
        public async Task<bool> IsHaveEditAuthority(string prjKey, string pkgKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                CooperationResult<List<CooperationPermissionModel>>? result = null;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service == null)
                {
                    return false;
                }
                result = await service.TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return false;
                }
                var list = result?.Target;
                if (list == null)
                {
                    return false;
                }
                bool isEdit = false;
                // Only the project-level record counts here. Package-level grants are not enough
                // to pass this first stage.
                if (list.ToList().Exists(o => o.DataID == prjKey && o.Account == CurrentUser.Account && (o.PermissionType & 3) == 3))
                {/// 工程权限
                    isEdit = true;
                }
                if (isEdit)
                {
                    isEdit = await IsHaveEditPermission(prjKey, pkgKey);
                }
                return isEdit;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Walks the package restrictions that have type 1. If the project has none, editing is
        /// allowed at once. Otherwise the user is refused when a record names the item itself, when
        /// an ancestor's owner is restricted with IsAllChild, or when the item's direct owner is
        /// restricted without IsAllChild and the item is not a Package.
        /// </summary>
        public async Task<bool> IsHaveEditPermission(string prjKey, string pkgKey)
        {
            var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (service == null)
                return false;

            var result = await service.TryGetAllPackagePermissions(this.CurrentUser.Id);
            if (result.Flag != ResultFlag.Success)
            {
                this.ErrInfo = result.MsgValue;
                return false;
            }

            // If the project has no type-1 records at all, the result is true without the local
            // data lookup.
            if (result.Target.FindAll(o => o.ProjectId == prjKey && o.PermissionType == 1).Count == 0)
                return true;

            DataItem pkgNode = null;
            // pkgKey is looked up in the current work's local data. A key that is not loaded
            // locally means the user cannot edit.
            if (!AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pkgKey, out pkgNode))
                return false;
            var curNode = pkgNode;

            // This check uses all of the user's package records, not only the type-1 records of
            // this project. It matches on RealId, not Id.
            if (result.Target.Exists(o => o.PackageId == curNode.Id && o.UserId == CurrentUser.RealId))
                return false;
            bool canEdit = true;
            var eseqs = result.Target.FindAll(o => o.ProjectId == prjKey && o.PermissionType == 1);
            while (curNode != null)
            {
                // The walk stops at an item with no OwnerId, which is treated as the top, and the
                // result is then true unless a rule above refused.
                if (!string.IsNullOrEmpty(curNode.OwnerId))
                {
                    // A restriction with IsAllChild on any owner along the path refuses the
                    // original item, however deep it is.
                    if (eseqs.Exists(o => o.PackageId == curNode.OwnerId && o.UserId == CurrentUser.RealId && o.IsAllChild))
                    {
                        canEdit = false;
                        break;
                    }
                    if (eseqs.Exists(o => o.PackageId == curNode.OwnerId && o.UserId == CurrentUser.RealId && !o.IsAllChild))
                    {
                        // Example: item X owned by package P, with a non-IsAllChild restriction on
                        // P. X is not a Package, so it is refused. If X were itself a Package, the
                        // walk would go on to P's owner.
                        if (!pkgNode.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) && pkgNode.OwnerId == curNode.OwnerId)
                        {
                            canEdit = false;
                            break;
                        }
                        // If the owner cannot be found, curNode becomes null and the walk ends.
                        AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curNode.OwnerId, out curNode);
                    }
                    else
                    {
                        AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curNode.OwnerId, out curNode);
                    }
                }
                else
                {
                    break;
                }
            }
            return canEdit;
        }

        /// <summary>
        /// Applies the same exact-3 package test as TryTransformAuthority, but asynchronously and
        /// without the lock check. Failures are reported in a message box rather than in ErrInfo.
        /// </summary>
        public async Task<bool> IsHaveTransferAuthority(string prjKey, string pkgKey)
        {
            CooperationResult<List<CooperationPermissionModel>>? result = null;
            var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (service != null)
            {
                result = await service.TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
            }
            if (result.Flag != ResultFlag.Success)
            {
                // The message box is not awaited, so false is returned while it is still showing.
                SysMessageBox.Show(result.MsgValue);
                return false;
            }
            if (result?.Target.FirstOrDefault(o => o.Account == CurrentUser.Account && o.DataID == pkgKey && o.PermissionType == 3) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same bit-4 test on the project record as AuthorityConfig, but only reports the
        /// result. Any exception also gives false, with the text in ErrInfo.
        /// </summary>
        public async Task<bool> IsHaveConfigAuthority(string prjKey)
        {
            try
            {
                this.ErrInfo = string.Empty;
                CooperationResult<List<CooperationPermissionModel>>? result = null;
                result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetPermissions(this.CurrentUser.Id, this.CollaborativeSpace.SpaceId, prjKey);
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return false;
                }
                if (result?.Target.FirstOrDefault(o => o.Account == CurrentUser.Account && o.DataID == prjKey && (o.PermissionType & 4) == 4) != null)
                    return true;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        public string ImportTeamProject()
        {
            return String.Empty;
        }

        /// <summary>
        /// Blocks on the server's online-user list and reports whether the current account is in
        /// it. Without a logged-in user it returns false without calling the server.
        /// </summary>
        public bool CheckCurrentUserOnline()
        {
            try
            {
                this.ErrInfo = string.Empty;
                var user = this.CurrentUser;
                if (user == null)
                    return false;
                // 当前账号须在服务端的在线用户列表中
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                var online = service.TryGetAllOnlineUsers(user.Id).GetAwaiter().GetResult();
                if (online.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = online.MsgValue;
                    return false;
                }
                // Presence is matched by Account, compared exactly and case-sensitively.
                return online.Target.Exists(o => o.Account == user.Account);
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user rather than kept in ErrInfo, and the method
                // returns false.
                SysMessageBox.Show(ex.Message);
            }
            return false;
        }

        public List<BusinessModel> ReloadBusinesses(ProjectServiceNode projectService, List<string> openedBusinessIds)
        {
            return new List<BusinessModel>();
        }

        /// <summary>
        /// Only tests whether a TCP connection to ServerAddress can be opened within one second. It
        /// does not call any service operation.
        /// </summary>
        public bool CheckServerConnect()
        {
            // ErrInfo is set to the format error first, so every return after a parse failure
            // keeps that message.
            this.ErrInfo = "服务器地址格式不正确";
            var servers = this.ServerAddress.Split(':');
            // Needs exactly one colon, a literal IP and an integer port. A host name, or an IPv6
            // address with its own colons, fails this test.
            if (servers.Length == 2 && IPAddress.TryParse(servers[0], out IPAddress? address) && int.TryParse(servers[1], out int port))
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    try
                    {
                        // The callback sets this event when the connect attempt ends, whether it
                        // succeeded or failed.
                        var TimeoutObject = new System.Threading.ManualResetEvent(false);
                        // A parsed port outside 0 to 65535 makes IPEndPoint throw, and the catch
                        // reports that as a failed connection.
                        IPEndPoint ipEndPoint = new IPEndPoint(address, port);
                        TimeoutObject.Reset();
                        bool connected = false;
                        socket.BeginConnect(ipEndPoint, (asyncResult) =>
                        {
                            try
                            {
                                socket.EndConnect(asyncResult);
                                // connected becomes true only if EndConnect did not throw, which
                                // tells a refused connection apart from an accepted one.
                                connected = true;
                            }
                            catch
                            {
                            }
                            TimeoutObject.Set();
                        }, socket);
                        // WaitOne returns true once the connect callback runs; EndConnect tells
                        // whether the connection succeeded or was refused.
                        // A server that does not answer within 1000 ms is reported as unreachable.
                        if (TimeoutObject.WaitOne(1000, false) && connected)
                        {
                            this.ErrInfo = string.Empty;
                            return true;
                        }
                        else
                        {
                            this.ErrInfo = $"服务器地址{address}:{port}连接不成功";
                            return false;
                        }
                    }
                    catch
                    {
                        this.ErrInfo = $"服务器地址{address}:{port}连接不成功";
                        return false;
                    }
                }
            }
            // Reached only when the parse test fails, so ErrInfo keeps the format message.
            return false;
        }

        public int GetDataPermission(string prjKey, string pkgKey)
        {
            return 0;
        }

        /// <summary>
        /// Checks the model's package out again and compares the server's Version with the local
        /// one. The result is true only when the server returns the package and both versions are
        /// equal.
        /// </summary>
        public async Task<bool> IsEqual(BusinessModel model)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryCheckOutPackageData(this.CurrentUser.Id, new string[] { model.Id });
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                    if (result.Target != null && result.Target.Count > 0)
                    {
                        if (((BusinessModel)result.Target[0]).Version == ((BusinessModel)model).Version)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Asks the server whether the proxy's current user is online. Any exception gives false
        /// with a fixed connection message, and ErrInfo is not cleared on the other paths.
        /// </summary>
        public async Task<bool> IsOnline()
        {
            try
            {
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    return await service.IsOnline(CooperationProxy.GetInstance().CurrentUser.Id);
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = $"服务连接异常";
            }
            return false;
        }

        public bool SetPackagePermission(string prjKey, DataItem packageItem)
        {
            return true;
        }

        /// <summary>
        /// Gives the same answer as IsHaveEditPermission, without the project-level test that
        /// IsHaveEditAuthority adds.
        /// </summary>
        public async Task<bool> IsHaveEditPackagePermission(string prjKey, string pkgKey)
        {
            return await IsHaveEditPermission(prjKey, pkgKey);
        }

        /// <summary>
        /// Fetches every note the server returns for the user and keeps those whose ProjectId
        /// equals prjKey. Failures return an empty list, with the reason in ErrInfo.
        /// </summary>
        public async Task<List<CooperationNoteModel>> FindAllNotes(string prjKey)
        {
            List<CooperationNoteModel> notes = new List<CooperationNoteModel>();
            try
            {
                ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetAllNotes(CurrentUser.Id);
                    if (result.Flag != ResultFlag.Success)
                    {
                        ErrInfo = result.MsgValue;
                        return notes;
                    }
                    notes = result.Target.FindAll(o => o.ProjectId == prjKey);
                }
            }
            catch (Exception exr)
            {
                ErrInfo = exr.Message;
            }

            return notes;
        }

        /// <summary>
        /// Returns the note as the server stored it, which callers should use instead of their own
        /// model. A failure returns null, with the reason in ErrInfo.
        /// </summary>
        public async Task<CooperationNoteModel?> CreateNewNote(CooperationNoteModel model)
        {
            try
            {
                ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryCreateNewNote(this.CurrentUser.Id, model);
                    if (result.Flag != ResultFlag.Success)
                    {
                        ErrInfo = result.MsgValue;
                        return null;
                    }
                    return result.Target;
                }
            }
            catch (Exception exr)
            {
                ErrInfo = exr.Message;
            }
            return null;
        }

        /// <summary>
        /// Deletes a note by id. The result is true only when the server reports success.
        /// </summary>
        public async Task<bool> DeleteNote(string id)
        {
            try
            {
                ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryDeleteNote(CurrentUser.Id, id);
                    if (result.Flag != ResultFlag.Success)
                    {
                        ErrInfo = result.MsgValue;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception exr)
            {
                ErrInfo = exr.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns the server's user list. On failure it returns an empty list, so callers should
        /// check ErrInfo to tell a failure from an empty result.
        /// </summary>
        public async Task<List<CooperationUserModel>> FindAllUsers()
        {
            var users = new List<CooperationUserModel>();
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetAllUsers(CurrentUser.Id);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return users;
                    }
                    users = result.Target;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return users;
        }

        /// <summary>
        /// A successful server call means the data can be removed. A refusal carries the server's
        /// explanation in ErrInfo.
        /// </summary>
        public async Task<bool> CheckCanRemove(string projectId, string dataId)
        {
            try
            {
                ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.CheckCanRemove(CurrentUser.Id, projectId, dataId);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo= result.MsgValue;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their full detail through SetExceptionInfo, and the
                // user-facing ErrInfo shows only the generic connection message.
                SetExceptionInfo(ex);
            }
            return false;
        }

        public List<DataItem> GetAllDataItemsByOwner(string projectId, string dataId)
        {
            var models = new List<DataItem>();
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return models;
        }

        /// <summary>
        /// Lists the reference files attached to the project. A failure returns an empty list, with
        /// the reason in ErrInfo.
        /// </summary>
        public async Task<List<CooperationProjectReferFileModel>> FindProjectReferFiles(string prjKey)
        {
            var models = new List<CooperationProjectReferFileModel>();
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryGetProjectReferFiles(CurrentUser.Id, prjKey);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return models;
                    }
                    models = result.Target;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return models;
        }

        /// <summary>
        /// Returns the created reference file as the server sent it back, or null with the reason
        /// in ErrInfo.
        /// </summary>
        public async Task<CooperationProjectReferFileModel?> CreateProjectReferFile(CooperationProjectReferFileModel model)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryCreateProjectReferFile(CurrentUser.Id, model);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return null;
                    }
                    return result.Target;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        public bool DeleteProjectReferFile(string id)
        {
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Unlike its neighbours, this overload does not clear ErrInfo first, so an earlier message
        /// can remain after success.
        /// </summary>
        public async Task<bool> DeleteProjectReferFile(string prjKey, string key)
        {
            try
            {
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.TryDeleteProjectReferFile(CurrentUser.Id, prjKey, key);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        public List<CooperationSubsystemProjectModel> FindSubsystemProjects(string prjKey)
        {
            var models = new List<CooperationSubsystemProjectModel>();
            try
            {
                ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                ErrInfo = ex.Message;
            }
            return models;
        }

        public CooperationSubsystemProjectModel CreateSubsystemProject(CooperationSubsystemProjectModel model)
        {
            try
            {
                ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return null;
        }

        public bool DeleteSubsystemProject(string id)
        {
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        public void AllocationProject(string prjKey)
        {

        }

        /// <summary>
        /// Only the result flag is used: success gives true, and failure gives false with the
        /// server's message.
        /// </summary>
        public async Task<bool> IsDataChangeByUser(string projectId)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    var result = await service.IsDataChangeByUser(CurrentUser.Id, projectId);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns (IterationId, Type) from the history dialog. Cancel gives ("", 0), so an empty
        /// id marks that nothing was chosen.
        /// </summary>
        public async Task<Tuple<string, int>> HistoricalTracing(string projectId, string projectName)
        {
            HistoricalTracingView view = new HistoricalTracingView();
            HistoricalTracingViewModel viewModel = new HistoricalTracingViewModel();
            viewModel.ProjectId = projectId;
            viewModel.ProjectName = projectName;
            viewModel.InitData();
            view.DataContext = viewModel;
            if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow))
            {
                return new Tuple<string, int>(viewModel.IterationId, viewModel.Type);
            }
            return new Tuple<string, int>("", 0);
        }

        public void DataAnalysis(string projectId, List<string> ids)
        {
            try
            {
                this.ErrInfo = string.Empty;
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The method is async void and only shows the branch editor. Nothing is returned, and any
        /// errors are not reported to the caller.
        /// </summary>
        public async void EditBranches(string projectId, string projectName)
        {
            EditBranchesView editBranchesView = new EditBranchesView();
            EditBranchesViewModel editBranchesViewModel = new EditBranchesViewModel();
            editBranchesViewModel.ProjectId = projectId;
            editBranchesViewModel.ProjectName = projectName;
            editBranchesViewModel.InitData();
            editBranchesView.DataContext = editBranchesViewModel;
            await editBranchesView.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        }

        /// <summary>
        /// Lets the user pick a version to compare and returns that iteration's project. The name
        /// entities sent with it are dropped.
        /// </summary>
        public async Task<ProjectInstance?> BranchCompare(string projectId, string projectName)
        {
            try
            {
                BranchCompareViewModel viewModel = new BranchCompareViewModel();
                viewModel.ProjectId = projectId;
                viewModel.ProjectName = projectName;
                // This view takes its view model through the constructor and reports a
                // DialogResult rather than a bool.
                BranchCompareView view = new BranchCompareView(viewModel);
                if (await view.ShowDialog<Ursa.Controls.DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
                {
                    // The progress window is closed after the fetch, whether it succeeds, fails
                    // or throws.
                    ProgressService.Instance().Show("正在组织工程数据,请稍等...", "");
                    var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (service != null)
                    {
                        var result = await service.GetProjectInstanceByIteration(CurrentUser.Id, viewModel.IterationId);
                        if (result.Flag != ResultFlag.Success)
                        {
                            ProgressService.Instance().Close();
                            SysMessageBox.Show($"{result.MsgValue}\r\n打开版本工程失败，请重新操作");
                            return null;
                        }
                        ProgressService.Instance().Close();
                        // Only the project is returned. The caller is expected to compare it with
                        // the copy it already has open.
                        return ByteConvertToProject(result.Target.Bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressService.Instance().Close();
                SysMessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Fetches two versions, the source iteration and the ancestor iteration, and returns them
        /// as (source, ancestor). If either fetch fails, null is returned after a message.
        /// </summary>
        public async Task<Tuple<ProjectInstance, ProjectInstance>?> BranchMerge(string projectId, string projectName)
        {
            try
            {
                BranchMergeView view = new BranchMergeView();
                BranchMergeViewModel viewModel = new BranchMergeViewModel();
                viewModel.ProjectId = projectId;
                viewModel.ProjectName = projectName;
                viewModel.InitData();
                view.DataContext = viewModel;
                if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow))
                {
                    var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                    if (service != null)
                    {
                        // The source is fetched first. If it fails, the ancestor is not requested.
                        var sourceInstance = await service.GetProjectInstanceByIteration(CurrentUser.Id, viewModel.SourceIterationId);
                        if (sourceInstance.Flag != ResultFlag.Success)
                        {
                            SysMessageBox.Show($"{sourceInstance.MsgValue}\r\n打开版本工程失败，请重新操作");
                            return null;
                        }
                        var targetInstance = await service.GetProjectInstanceByIteration(CurrentUser.Id, viewModel.AncestorIterationId);
                        if (targetInstance.Flag != ResultFlag.Success)
                        {
                            SysMessageBox.Show($"{targetInstance.MsgValue}\r\n打开版本工程失败，请重新操作");
                            return null;
                        }
                        ProgressService.Instance().Close();
                        return new Tuple<ProjectInstance, ProjectInstance>(ByteConvertToProject(sourceInstance.Target.Bytes), ByteConvertToProject(targetInstance.Target.Bytes));
                    }
                }
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
            return null;
        }
        public async Task<bool> VersionRestoreByIterationId(string projectId, string iterationId)
        {
            try
            {
                this.ErrInfo = string.Empty;
                var service = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (service != null)
                {
                    // Asks the server to restore the project to the given iteration. The result is
                    // true only when the server reports success.
                    var result = await service.VersionRestoreByIterationId(this.CurrentUser.Id, projectId, iterationId);
                    if (result.Flag != ResultFlag.Success)
                    {
                        this.ErrInfo = result.MsgValue;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Builds a bare instance from a server project record. ObjectID becomes the key, the space
        /// id is stored as WorkDir, Owner fills both creator and modifier, Modified fills both
        /// times, and Recision becomes the version.
        /// </summary>
        private ProjectInstance GetProjectInstance(CooperationProjectModel projectModel)
        {
            ProjectInstance instance = new ProjectInstance();
            instance.ProjectService = new ProjectServiceNode();
            instance.ProjectService.Key = projectModel.ObjectID;
            instance.ProjectService.ProjectName = projectModel.ProjectName;
            instance.ProjectService.ProjectCaption = projectModel.ProjectName;
            instance.ProjectService.WorkDir = projectModel.CollaborativeSpace;
            instance.ProjectService.Creater = projectModel.Owner;
            instance.ProjectService.CreateTime = projectModel.Modified;
            instance.ProjectService.Modifier = projectModel.Owner;
            instance.ProjectService.ModifyTime = projectModel.Modified;
            instance.ProjectService.Version = projectModel.Recision;
            return instance;
        }

        /// <summary>
        /// Copies the listed fields into a new DataItem and adds each data property to the new
        /// item's collection. The property objects themselves are shared, not cloned.
        /// </summary>
        private DataItem TransformDataItem(DataItem di)
        {
            var dataItem = new DataItem()
            {
                Id = di.Id,
                OwnerId = di.OwnerId,
                SchemaId = di.SchemaId,
                Value = di.Value,
                Version = di.Version,
                SortIndex = di.SortIndex,
                State = di.State,
                SourceId = di.SourceId,
                TargetId = di.TargetId
            };
            if (di.DataProperties != null)
            {
                foreach (var dp in di.DataProperties)
                {
                    dataItem.DataProperties.Add(dp);
                }
            }
            return dataItem;
        }
        /// <summary>
        /// 保存新建的团队工程
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private async Task<bool> SaveNewTeamProject(ProjectInstance instance, List<TreeNodeNameEntity> entities = null)
        {
            List<CooperationPermissionModel> inserts = new List<CooperationPermissionModel>();
            try
            {
                this.ErrInfo = string.Empty;
                // CompressAction is cleared before the instance is packed for upload.
                instance.CompressAction = null;
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                CooperationResult result = null;
                if (ser != null)
                    result = await ser.TryUploadProjectInstance(this.CurrentUser.Id, ProjectConvertToBytes(instance), this.CollaborativeSpace?.SpaceId, entities, new AdditionalInfo());
                // If there is no service, result is still null here. The null access ends in the
                // catch, and the exception text goes into ErrInfo.
                if (result.Flag != ResultFlag.Success)
                {
                    this.ErrInfo = result.MsgValue;
                    return false;
                }
                // Each permission record uses one new GUID as both its ID and its ObjectID.
                string uuid = Guid.NewGuid().ToString();
                inserts.Add(new CooperationPermissionModel()
                {
                    CollaborativeSpace = this.CollaborativeSpace.SpaceId,
                    ProjectID = instance.ProjectService.Key,
                    ObjectID = uuid,
                    ID = uuid,
                    DataID = instance.ProjectService.Key,
                    Account = CurrentUser.Account,
                    PermissionType = 15, /// 创建者默认所有权限
                    Owner = CurrentUser.Account,
                });
                /// 团队中全部人员所有权限
                var teamNames = await ser.TryGetAllTeamUserRelations(CurrentUser.Id);
                // If the team lookup fails, the batch below still runs with only the creator's
                // grant.
                if (teamNames.Flag == ResultFlag.Success)
                {
                    foreach (var relation in teamNames.Target.FindAll(a => a.TeamID == this.CollaborativeSpace.SpaceId))
                    {
                        string add = Guid.NewGuid().ToString();
                        // The creator is skipped here, so they keep only the full grant of 15
                        // added above.
                        if (relation.Account != CurrentUser.Account)
                        {
                            inserts.Add(new CooperationPermissionModel()
                            {
                                CollaborativeSpace = this.CollaborativeSpace.SpaceId,
                                ProjectID = instance.ProjectService.Key,
                                ObjectID = add,
                                ID = add,
                                DataID = instance.ProjectService.Key,
                                Account = relation.Account,
                                PermissionType = this.CollaborativeSpace.PermissionType,
                                Owner = CurrentUser.Account,
                            });
                        }
                    }
                }
                // The project is already uploaded at this point. A failed batch returns false with
                // the reason in ErrInfo, but does not remove the upload.
                var permissionResult = await ser.BatchExecutePermission(this.CurrentUser.Id, inserts, null, null);
                if (permissionResult.Flag == ResultFlag.Success)
                    return true;
                else
                {
                    this.ErrInfo = permissionResult.MsgValue;
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ErrInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies only Key, Kind, ProjectService, ProjectBusiness and ProjectImages into a fresh
        /// instance, serialises it to UTF-8 JSON, and compresses the result with GZip.
        /// ByteConvertToProject reverses the output.
        /// </summary>
        private byte[] ProjectConvertToBytes(ProjectInstance project)
        {
            try
            {
                var instance = new ProjectInstance();
                instance.Key = project.Key;
                instance.Kind = project.Kind;
                instance.ProjectService = project.ProjectService;
                instance.ProjectBusiness = project.ProjectBusiness;
                instance.ProjectImages = project.ProjectImages;
                // WhenWritingDefault leaves out nulls, zeros and false values, so the reader must
                // treat missing members as their defaults.
                var options = new JsonSerializerOptions { WriteIndented = false, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault };
                var bytes = JsonSerializer.SerializeToUtf8Bytes(instance, options);
                using (var outputStream = new MemoryStream())
                {
                    // 创建一个GZipStream，使用CompressionMode.Compress模式
                    using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
                    {
                        // 写入压缩数据
                        gzipStream.Write(bytes, 0, bytes.Length);
                    } // GZipStream会在这里关闭，并确保所有数据都被写入outputStream

                    // 此时outputStream包含了压缩后的数据
                    return outputStream.ToArray(); // 将压缩后的数据转换为字节数组
                }
            }
            catch (Exception ex)
            {
                // Any serialisation or compression failure returns an empty array instead of
                // throwing.
                return new byte[] { };
            }
        }

        /// <summary>
        /// Decompresses the bytes, deserialises them into the intermediate _ProjectInstance, and
        /// copies that into a ProjectInstance. A JSON null literal gives null.
        /// </summary>
        private ProjectInstance ByteConvertToProject(byte[] bytes)
        {
            // Wrapping DecompressData in a Func and invoking it is the same as calling it
            // directly.
            var pi = JsonSerializer.Deserialize<_ProjectInstance>(new Func<byte[], byte[]>(DecompressData).Invoke(bytes));
            if (pi != null)
                return ProjectInstanceTransform(pi);
            return null;
        }

        /// <summary>
        /// Key, Kind, the service node and the images are assigned by reference. Business entries
        /// are copied one by one into the new instance's own dictionary, replacing any entry with
        /// the same key.
        /// </summary>
        private ProjectInstance ProjectInstanceTransform(_ProjectInstance _instance)
        {
            ProjectInstance instance = new ProjectInstance();
            instance.Key = _instance.Key;
            instance.Kind = _instance.Kind;
            instance.ProjectService = _instance.ProjectService;
            instance.ProjectImages = _instance.ProjectImages;
            foreach (var v in _instance.ProjectBusiness)
            {
                instance.ProjectBusiness[v.Key] = v.Value;
            }
            return instance;
        }

        /// <summary>
        /// Uses the same decompression as project downloads, then deserialises a list of business
        /// models and copies it into a new list.
        /// </summary>
        private List<BusinessModel> ByteConvertToBusiness(byte[] bytes)
        {
            var pb1 = JsonSerializer.Deserialize<List<BusinessModel>>(new Func<byte[], byte[]>(DecompressData).Invoke(bytes));
            List<BusinessModel> businessModels = new List<BusinessModel>();
            foreach (var pb in pb1)
            {
                businessModels.Add(pb);
            }
            return businessModels;
        }

        /// <summary>
        /// Expects data in the GZip format that ProjectConvertToBytes writes. Input in any other
        /// format makes GZipStream throw.
        /// </summary>
        private static byte[] DecompressData(byte[] data)
        {
            using (MemoryStream compressedMs = new MemoryStream(data))
            using (GZipStream decompressionStream = new GZipStream(compressedMs, CompressionMode.Decompress))
            using (MemoryStream decompressedMs = new MemoryStream())
            {
                // 将解压缩的数据复制到decompressedMs流中
                decompressionStream.CopyTo(decompressedMs);
                // 将解压缩的数据作为byte[]返回
                return decompressedMs.ToArray();
            }
        }

        /// <summary>
        /// Collects, depth first, everything owned directly or indirectly by dataId, starting
        /// inside the business packageId. Owned data models lead into their own business if one has
        /// the same id, and otherwise recurse within the current business. Owned maps are added
        /// without recursion, and any business owned by ownerId is added and searched.
        /// </summary>
        private List<DataItem> GetAllDataItemsByOwner(string dataId, string packageId, List<BusinessModel> businessModels)
        {
            List<DataItem> dataList = new List<DataItem>();
            Action<BusinessModel, string, List<DataItem>> tempFun = null;
            // tempFun is declared before it is assigned so that the lambda can call itself.
            tempFun = (business, ownerId, dataList) =>
            {
                foreach (var value in business.DataModels.Values)
                {
                    if (value.OwnerId == ownerId)
                    {
                        // If a data model has a business of the same id, the search continues
                        // inside that business, so its contents are reached through the business
                        // itself.
                        var model = businessModels.Find(o => o.Id == value.Id);
                        if (model != null)
                        {
                            dataList.Add(model);
                            tempFun(model, model.Id, dataList);
                        }
                        else
                        {
                            dataList.Add(value);
                            tempFun(business, value.Id, dataList);
                        }
                    }
                }
                foreach (var value in business.MapModels.Values)
                {
                    if (value.OwnerId == ownerId)
                    {
                        dataList.Add(value);
                    }
                }
                foreach (var value in businessModels)
                {
                    if (value.OwnerId == ownerId)
                    {
                        dataList.Add(value);
                        tempFun(value, value.Id, dataList);
                    }
                }
            };
            // An unknown packageId returns an empty list.
            var dataModel = businessModels.Find(o => o.Id == packageId);
            if (dataModel != null)
            {
                tempFun(dataModel, dataId, dataList);
            }
            return dataList;
        }

        /// <summary>
        /// Returns the last address that the DNS lookup lists for this host. Depending on the
        /// resolver's order, it can be an IPv4 or an IPv6 address.
        /// </summary>
        private string GetLocalIP()
        {
            IPAddress[] ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            if (ips.Length > 0)
            {
                return ips[ips.Length - 1].ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the specification text as an operation log entry with the user's account, a new
        /// GUID and the local time. An exception returns false without setting ErrInfo.
        /// </summary>
        public async Task<bool> TryMarkSpecification(string prjKey, string specification)
        {
            try
            {
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);

                var result = await ser.TryCreateOperationLog(this.CurrentUser.Id, new CooperationOperationLogModel() { Account = CurrentUser.Account, ID = Guid.NewGuid().ToString(), ProjectID = prjKey, SubmitText = specification, SubmitTime = DateTime.Now });
                if (result.Flag != ResultFlag.Success)
                {
                    ErrInfo = result.MsgValue;
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns each team into a CollaborativeSpace with PermissionType fixed at 3 (bits 1 and 2).
        /// SaveNewTeamProject later grants that value to team members. The request is made as the
        /// proxy's current user.
        /// </summary>
        public async Task<List<CollaborativeSpace>> GetAllTeam()
        {
            List<CollaborativeSpace> coops = new List<CollaborativeSpace>();
            string user = CooperationProxy.GetInstance().CurrentUser.Id;
            CooperationResult<List<CooperationTeamModel>>? result = null;
            result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetAllTeam(user);
            if (result.Flag != ResultFlag.Success)
            {
                SysMessageBox.Show(result.MsgValue);
                return coops;
            }
            foreach (var o in result.Target)
            {
                var model = new CollaborativeSpace() { SpaceId = o.ID, SpaceName = o.Name, PermissionType = 3 };
                coops.Add(model);
            }
            return coops;
        }

        /// <summary>
        /// Returns true when no project in the proxy's collaborative space already has exactly this
        /// name.
        /// </summary>
        public async Task<bool> CheckProjectName(string name, CollaborativeSpace space)
        {
            try
            {

                // The given space is stored on the proxy only when none is set, so an existing
                // proxy space takes precedence over the argument.
                if (CooperationProxy.GetInstance().CollaborativeSpace == null)
                {
                    CooperationProxy.GetInstance().CollaborativeSpace = space;
                }

                CooperationResult<List<CooperationProjectModel>>? result = null;
                result = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (result.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(result.MsgValue);
                    return false;
                }
                if (result?.Target.FindAll(a => a.CollaborativeSpace == CooperationProxy.GetInstance().CollaborativeSpace.SpaceId).FirstOrDefault(o => o.ProjectName == name) != null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets ErrInfo to a user-facing message, using the generic connection text when none is
        /// given. The full exception, including its stack, is written to the error log.
        /// </summary>
        private void SetExceptionInfo(Exception ex, string message = "")
        {
            var theMsg = message;
            if (string.IsNullOrEmpty(theMsg))
            {
                theMsg = "服务连接异常";
            }
            this.ErrInfo = theMsg;
            Serilog.Log.Error("协同服务出错" + ex.ToString());
        }
    }
}
