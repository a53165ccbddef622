/*
 * Manages the current team project on the collaboration server: creating, opening, updating,
 * history tracing, submitting, local saving and deleting, each forwarded to the service client.
 * Every path that makes a project current goes through LoadTeamProject. It merges the local cache
 * of uncommitted changes, installs the instance in team mode, attaches preset and cooperating
 * references, and then calls DataCollectorBinding. SaveToLocal writes the cache file, loading
 * merges it, and a successful submit or delete removes it. dataView and AllLockingInfo are the
 * shared state these methods replace or reset.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 团队工程的新建、打开、提交、本地保存与历史追溯（主程序的工程管理调用），均转给协同服务客户端
    /// </summary>
    public partial class CooperatingServiceProxyer
    {
        /// <summary>
        /// 当前用户能否新建团队工程
        /// </summary>
        public bool IsAllowCreateProject => service?.CurrentUser?.CreateProjectFlag == true;

        /// <summary>
        /// 未提交修改的本地缓存文件（程序目录下 Cooperation\工程Key.xml）
        /// </summary>
        private static string CacheFilePath(string projectId)
        {
            // Example: for key P1 the path is BaseDirectory\Cooperation\P1.xml. The same path is
            // used for writing, merging and deleting the cache.
            return Path.Combine(SydevikEnvironment.BaseDirectory, "Cooperation", projectId + ".xml");
        }

        /// <summary>
        /// 在服务器上新建团队工程，成功后作为当前工程载入
        /// </summary>
        public async Task<bool> CreateTeamProject(ProjectInstance instance)
        {
            // A refused server creation returns false before anything local changes.
            if (service == null || instance == null || !await service.CreateTeamProject(instance))
            {
                return false;
            }
            // A new project is loaded with no stored tree node names.
            await LoadTeamProject(instance, null);
            SwitchProjectsService.Instance().AddProject();
            return true;
        }

        /// <summary>
        /// 模型库原件拖入团队工程时也要收集锁定：编辑范围取全部元素
        /// </summary>
        public void UseMetaModel()
        {
            // Replaces the edit range with a single schema, so IsInScope then accepts every schema
            // that generalizes from Element.
            productEditRange = new List<string> { "Element".ToSchemaId() };
        }

        /// <summary>
        /// 选择团队工程：返回工程Id（未选择为空）和是否只读使用
        /// </summary>
        public Task<Tuple<string, bool>> OpenTeamProjectTree(bool isOpen)
        {
            // Without a client the result is an empty Id with read-only false, the same as nothing
            // selected.
            return service?.OpenTeamProjectTree(isOpen) ?? Task.FromResult(new Tuple<string, bool>("", false));
        }

        /// <summary>
        /// 从服务器取团队工程，合并本地缓存的未提交修改后作为当前工程载入
        /// </summary>
        public async Task<bool> OpenTeamProject(string projectId, bool isUsed)
        {
            if (service == null || string.IsNullOrEmpty(projectId)) return false;
            // The result pairs the project instance with its stored tree node names.
            var result = await service.OpenTeamProject(projectId, isUsed);
            // A null tuple or a missing instance leaves the current project untouched.
            if (result?.Item1 == null) return false;
            await LoadTeamProject(result.Item1, result.Item2);
            // Locks are fetched after loading, because RefreshLockingInfo reads ProjectId from the
            // dataView that LoadTeamProject just set.
            await RefreshLockingInfo();
            return true;
        }

        /// <summary>
        /// 历史追溯对话框：返回选中的迭代Id（未选择为空）和操作（1 查看历史，2 回滚）
        /// </summary>
        public Task<Tuple<string, int>> HistoricalTracing(string projectId, string projectName)
        {
            // Without a client the result is an empty Id with action 0, which matches neither
            // history nor rollback.
            return service?.HistoricalTracing(projectId, projectName) ?? Task.FromResult(new Tuple<string, int>("", 0));
        }

        /// <summary>
        /// 按历史追溯的选择载入工程：回滚先恢复到该迭代再打开，查看历史打开该迭代的工程
        /// </summary>
        public async Task<bool> HistoricalTracing(Tuple<string, int> tracing, string projectId)
        {
            // An empty iteration Id means nothing was selected, so nothing loads.
            if (service == null || string.IsNullOrEmpty(tracing?.Item1)) return false;
            Tuple<ProjectInstance, List<TreeNodeNameEntity>> result;
            // Action 2 restores the server project to the iteration and then opens its current
            // state. Any other action opens the selected iteration directly, without restoring.
            if (tracing.Item2 == 2)
            {
                // If the restore fails, the open is skipped and false is returned.
                if (!await service.VersionRestoreByIterationId(projectId, tracing.Item1)) return false;
                result = await service.OpenTeamProject(projectId, false);
            }
            else
            {
                result = await service.OpenTeamProjectByIteration(tracing.Item1);
            }
            if (result?.Item1 == null) return false;
            // Unlike OpenTeamProject, this path does not refresh lock info after loading.
            await LoadTeamProject(result.Item1, result.Item2);
            return true;
        }

        /// <summary>
        /// 提交当前团队工程的修改：先填写提交说明，成功后记入提交记录。true 成功，false 服务器提交失败，null 数据检查不通过、取消或出错
        /// </summary>
        public async Task<bool?> SubmitTeamProject()
        {
            // Without a client the result is false, the same as a failed server submit, not null.
            if (service == null) return false;
            try
            {
                // The name check runs before any dialog or upload. On failure the duplicate names
                // are shown and null is returned.
                if (!DataCheck(out string message))
                {
                    await global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show("存在重名数据，无法提交：" + message, "提示");
                    return null;
                }
                // Item1 false returns null. Item2 is negated into the last SubmitTeamProject
                // argument, and Item3 is the text recorded after the submit.
                var specification = await service.OpenChangeSpecification(false, true);
                if (!specification.Item1) return null;
                // UpdateCacheData runs before dataView is sent to the server.
                await UpdateCacheData();
                if (!await service.SubmitTeamProject(dataView, GetTreeNodeNames(), !specification.Item2))
                {
                    return false;
                }
                // A failed record write only logs a warning, and the submit still counts as
                // successful.
                if (!await service.TryMarkSpecification(dataView.ProjectId, specification.Item3 ?? ""))
                {
                    Serilog.Log.Warning("提交记录写入失败：{0}", service.ErrInfo);
                }
                // The cache and the pending view are discarded so the submitted changes are not
                // merged again on the next open.
                var cache = CacheFilePath(dataView.ProjectId);
                if (File.Exists(cache)) File.Delete(cache);
                // The new view keeps the project Id, so ProjectId still resolves for the lock
                // refresh below.
                dataView = new PendingDataView { ProjectId = ProjectId };
                await RefreshLockingInfo();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the dialogs, is logged and reported as null
                // instead of being thrown.
                Serilog.Log.Error(ex, "提交团队工程异常");
                return null;
            }
        }

        /// <summary>
        /// 把未提交的修改保存到本地缓存，下次打开该团队工程时合并
        /// </summary>
        public void SaveToLocal()
        {
            var projectId = ProjectId;
            // Nothing is written when no project Id can be resolved from dataView or the open
            // project.
            if (string.IsNullOrEmpty(projectId)) return;
            // The resolved Id is stored on the view so the file's ProjectKey matches its file
            // name.
            dataView.ProjectId = projectId;
            var path = CacheFilePath(projectId);
            // Creates the Cooperation folder if it is missing, before serializing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            XmlService.Instance().SerializeToXml(path, SerializableView(dataView));
        }

        /// <summary>
        /// 释放当前团队工程的锁定并停止收集修改
        /// </summary>
        public void ReleasePermission()
        {
            // Change collection is released before the unlock request.
            DataCollectorRelease();
            var projectId = ProjectId;
            if (service != null && !string.IsNullOrEmpty(projectId))
            {
                // The unlock task is discarded, so its result is not observed and the local lock
                // cache is cleared whatever the server does.
                _ = service.UnLockTeamProject(projectId);
            }
            AllLockingInfo = new List<LockingInfo>();
        }

        /// <summary>
        /// 修改登录用户信息
        /// </summary>
        public Task<bool> ModifyLoginUserInfo() => service?.ModifyLoginUserInfo() ?? Task.FromResult(false);

        /// <summary>
        /// 服务端配置
        /// </summary>
        public Task ServerConfig()
        {
            // Returns a completed task at once, since nothing here awaits the configuration call.
            service?.ServerConfig();
            return Task.CompletedTask;
        }

        /// <summary>
        /// 当前团队工程的权限设置
        /// </summary>
        public Task PermissionSetting()
        {
            // Does nothing when there is no client or no project Id.
            if (service != null && !string.IsNullOrEmpty(ProjectId))
            {
                service.AuthorityConfig(ProjectId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// 转为团队工程窗口：返回以所填名称和所选工作空间新建的工程（取消为空）
        /// </summary>
        public Task<ProjectInstance> OpenTransferToTeamProjectForm(string prjName, ProjectPerspective perspective)
        {
            // Without a client the result is null, the same as a cancelled window.
            return service?.OpenTransferToTeamProject(prjName, perspective) ?? Task.FromResult<ProjectInstance>(null);
        }

        /// <summary>
        /// 把 path 处的本地工程以窗口所填的名称和工作空间上传为团队工程，成功后作为当前工程载入
        /// </summary>
        public async Task<bool> TransferToTeamProject(ProjectInstance instance, string path)
        {
            // Only the name and work directory come from instance; the project content is read
            // from the file at path.
            if (service == null || instance?.ProjectService == null || string.IsNullOrEmpty(path)) return false;
            var local = DataStorageService.Instance().ExtractOnlyProjectInstance(path);
            if (local?.ProjectService == null) return false;
            // These two fields are the only ones copied onto the extracted project before upload.
            local.ProjectService.ProjectName = instance.ProjectService.ProjectName;
            local.ProjectService.WorkDir = instance.ProjectService.WorkDir;
            // On failure the client's ErrInfo is shown and nothing is loaded.
            if (!await service.TurnToTeamProject(local, null))
            {
                await global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show("转为团队工程失败：" + service.ErrInfo, "提示");
                return false;
            }
            // The uploaded local instance itself becomes the current project, with no stored tree
            // node names.
            await LoadTeamProject(local, null);
            SwitchProjectsService.Instance().AddProject();
            return true;
        }

        /// <summary>
        /// 从服务器更新当前团队工程：未提交的修改先存入本地缓存，重新载入时合并
        /// </summary>
        public async Task<bool> UpdateTeamProject()
        {
            var projectId = ProjectId;
            if (service == null || string.IsNullOrEmpty(projectId)) return false;
            // Pending changes are written to the cache first, and LoadTeamProject then merges them
            // into the freshly fetched project.
            SaveToLocal();
            var result = await service.OpenTeamProject(projectId, false);
            // If the fetch fails, the cache is already written but collection stays bound to the
            // old project.
            if (result?.Item1 == null) return false;
            // Collection is released before loading because LoadTeamProject calls
            // DataCollectorBinding again at its end.
            DataCollectorRelease();
            await LoadTeamProject(result.Item1, result.Item2);
            await RefreshLockingInfo();
            return true;
        }

        /// <summary>
        /// 解锁当前团队工程，成功后刷新锁定信息
        /// </summary>
        public async Task<bool> UnLockTeamProject()
        {
            var projectId = ProjectId;
            // The server is asked only when a client and project Id exist. A refused unlock
            // returns false without refreshing the cache.
            if (service == null || string.IsNullOrEmpty(projectId) || !await service.UnLockTeamProject(projectId)) return false;
            await RefreshLockingInfo();
            return true;
        }

        /// <summary>
        /// 删除当前团队工程（服务器上的工程及本地缓存），删除前确认
        /// </summary>
        public async Task<bool> DeleteTeamProject()
        {
            var projectId = ProjectId;
            if (service == null || string.IsNullOrEmpty(projectId)) return false;
            // Any answer but Yes returns false before the server is called.
            if (await global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show("确定删除服务器上的当前团队工程？", "提示", global::MelveRel.AppFrame.UI.ViewModels.SysMessageBoxButtons.YesNo) != global::MelveRel.AppFrame.UI.ViewModels.SysDialogResult.Yes)
            {
                return false;
            }
            // A failed server delete keeps the local cache and the pending view.
            if (!await service.DeleteTeamProject(projectId)) return false;
            DataCollectorRelease();
            var cache = CacheFilePath(projectId);
            if (File.Exists(cache)) File.Delete(cache);
            // The new view has no ProjectId, unlike the one created after a submit.
            dataView = new PendingDataView();
            AllLockingInfo = new List<LockingInfo>();
            return true;
        }

        /// <summary>
        /// 编辑分支
        /// </summary>
        public void EditBranches(string projectId, string projectName) => service?.EditBranches(projectId, projectName);

        /// <summary>
        /// 版本对比：返回选中用于对比的工程（取消为空）
        /// </summary>
        public Task<ProjectInstance> BranchCompare(string projectId, string projectName)
        {
            // Without a client the result is null, the same as a cancel. BranchMerge below does
            // the same.
            return service?.BranchCompare(projectId, projectName) ?? Task.FromResult<ProjectInstance>(null);
        }

        /// <summary>
        /// 版本合并：返回要合并的两个工程（取消为空）
        /// </summary>
        public Task<Tuple<ProjectInstance, ProjectInstance>> BranchMerge(string projectId, string projectName)
        {
            return service?.BranchMerge(projectId, projectName) ?? Task.FromResult<Tuple<ProjectInstance, ProjectInstance>>(null);
        }

        /// <summary>
        /// 当前工程的参考文件
        /// </summary>
        public Task<List<CooperationProjectReferFileModel>> FindProjectReferFiles(string prjKey)
        {
            // An empty list without a client lets LoadTeamProject and GetProjectInstance call
            // FindAll on the result.
            return service?.FindProjectReferFiles(prjKey) ?? Task.FromResult(new List<CooperationProjectReferFileModel>());
        }

        public Task<CooperationProjectReferFileModel> CreateProjectReferFile(CooperationProjectReferFileModel model)
        {
            return service?.CreateProjectReferFile(model) ?? Task.FromResult<CooperationProjectReferFileModel>(null);
        }

        /// <summary>
        /// 取被引用的团队工程，并补上它存于服务器的预置定型化包引用（IsPreset），如 LoadTeamProject 为当前工程所补
        /// </summary>
        public async Task<ProjectInstance> GetProjectInstance(string projectId)
        {
            // A null client gives a null instance, and the method returns that null.
            var instance = await (service?.LoadRefTeamProject(projectId) ?? Task.FromResult<ProjectInstance>(null));
            var referFiles = instance?.ProjectService?.ReferFiles;
            if (referFiles == null) return instance;
            // Presets already present by Key are skipped. Example: server presets A and B with A
            // already referenced add only B.
            referFiles.AddRange((await FindProjectReferFiles(projectId)).FindAll(o => o.IsPreset && !referFiles.Exists(r => r.Key == o.Key))
                .ConvertAll(o => new ReferenceFile { Key = o.Key, Caption = o.Caption, FullPath = o.FullPath, IsPreset = true }));
            return instance;
        }

        /// <summary>
        /// 团队工程作为当前工程载入：有本地缓存的先合并，再开始收集修改
        /// </summary>
        private async Task LoadTeamProject(ProjectInstance instance, List<TreeNodeNameEntity> names)
        {
            // instance and its ProjectService are dereferenced without checks, so callers pass a
            // loaded instance.
            var projectId = instance.ProjectService.Key;
            var view = new PendingDataView { ProjectId = projectId };
            var cache = CacheFilePath(projectId);
            if (File.Exists(cache))
            {
                // With a cache file the view comes from it. MergeCacheData takes instance by ref,
                // so it may replace the instance installed below.
                view = ReadCachefile(cache);
                // The Id is overwritten with the current key whatever the file stored.
                view.ProjectId = projectId;
                MergeCacheData(ref instance, view);
            }
            // dataView is set before the project is installed, so ProjectId resolves to this
            // project from here on.
            dataView = view;
            DataStorageService.Instance().ResetProjectMode(ProjectMode.TeamProductMode);
            DataStorageService.Instance().SetProjectInstance(instance);
            // The referenced profiles are attached as the local open attaches them (DataStorageService.OpenProject),
            // with the shipped profiles attached after the upload (stored with IsPreset) that its own lack.
            var refers = await FindProjectReferFiles(projectId);
            // References are read from the installed current work, not from the local instance
            // variable.
            var referFiles = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ReferFiles;
            referFiles.AddRange(refers.FindAll(o => o.IsPreset && !referFiles.Exists(r => r.Key == o.Key))
                .ConvertAll(o => new ReferenceFile { Key = o.Key, Caption = o.Caption, FullPath = o.FullPath, IsPreset = true }));
            TreeListDataCacheService.Instance().AddRefer(referFiles);
            // The team projects it uses (协同 > 使用协同工程, stored with IsCooperate) are attached again.
            foreach (var refer in refers.FindAll(o => o.IsCooperate))
            {
                // Each used project is fetched through GetProjectInstance one after another, so
                // its presets are attached before it is collected.
                await TreeListDataCacheService.Instance().CollectUsedProjects(await GetProjectInstance(refer.Key));
            }
            // names is null for a created or transferred project.
            SetTreeNodeNameDic(names);
            // Change collection starts only after merging and reference loading are complete.
            DataCollectorBinding();
        }
    }
}
