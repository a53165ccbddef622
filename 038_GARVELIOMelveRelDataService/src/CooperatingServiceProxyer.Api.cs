/*
 * Forwards collaboration actions (login, quit, locks, permissions, notes, teams, users and
 * reference files) to the service client. When there is no client, each returns a neutral default
 * of true, false, an empty list or null. AllLockingInfo is the shared lock cache. Quit clears it,
 * RefreshLockingInfo reloads it for the current ProjectId, and Lock reloads it after every
 * attempt, so the tree-node lookups read whatever was last fetched. ProjectId prefers the pending
 * view's Id and falls back to the open project's key.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 协同服务代理对外的操作：登录/退出、锁定状态、批注、团队与参考文件，均转给协同服务客户端
    /// </summary>
    public partial class CooperatingServiceProxyer
    {
        /// <summary>
        /// 当前协同项目的 Id
        /// </summary>
        private string ProjectId => string.IsNullOrEmpty(dataView.ProjectId) ? DataStorageService.Instance().ProjectInstance?.ProjectService?.Key : dataView.ProjectId;

        /// <summary>
        /// 待提交的新增数据 Id
        /// </summary>
        public IEnumerable<string> AddInfo => dataView.AddDataItems.Values.SelectMany(items => items.Select(o => o.Id)).Distinct().ToList();

        /// <summary>
        /// 登录协同服务器（先验授权）
        /// </summary>
        public Task<bool> Login() => BeforOpenCooperate();

        public async Task<bool> Quit()
        {
            // With no client there is nothing to log out of, so quitting counts as done.
            if (service == null) return true;
            var ret = await service.Quit();
            // The lock cache is cleared only when the quit succeeds.
            if (ret) AllLockingInfo = new List<LockingInfo>();
            return ret;
        }

        public async Task<bool> IsOnline()
        {
            // This short-circuits, so no server call is made without a client.
            return service != null && await service.IsOnline();
        }

        /// <summary>
        /// 重新取当前项目的锁定信息
        /// </summary>
        public async Task RefreshLockingInfo()
        {
            // The cache is left as it was when there is no client or no project Id.
            if (service == null || string.IsNullOrEmpty(ProjectId)) return;
            // A null server answer becomes an empty list, so Exists and Find on the cache never
            // meet null.
            AllLockingInfo = await service.FindAllLockingInfo(ProjectId) ?? new List<LockingInfo>();
        }

        /// <summary>
        /// 锁定数据（isLockChild 为真时锁定全部子项），成功后刷新锁定信息
        /// </summary>
        public async Task<bool> Lock(DataItem dataItem, bool isLockChild = false)
        {
            if (service == null || dataItem == null) return false;
            // The server's second result value is ignored.
            var (ok, _) = await service.TryLock(ProjectId, dataItem.Id, isLockChild);
            // The cache is refreshed even when the lock attempt failed, so it reflects whoever
            // holds the lock now.
            await RefreshLockingInfo();
            return ok;
        }

        /// <summary>
        /// 数据是否被当前用户锁定（自身，或上级锁定了全部子项）
        /// </summary>
        public bool GetLockingStateBy(string dataId)
        {
            // A direct lock by the current user wins. Otherwise the item is looked up and
            // IsInLockedRange decides, and an unknown id gives false.
            if (AllLockingInfo.Exists(o => o.LockDataId == dataId && o.LockAccount == CurrentUser)) return true;
            return SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem data) && IsInLockedRange(data);
        }

        /// <summary>
        /// 刷新树节点：节点标题，是否被锁定，是否被当前用户锁定
        /// </summary>
        public bool TryRefreshTreeNode(MTreeNodeEntity node, out string caption, out bool isLock, out bool isCurrentLock)
        {
            caption = node?.Name;
            isLock = false;
            isCurrentLock = false;
            // Caption defaults to the node name and both flags to false. An unknown node keeps
            // these defaults and the method returns false.
            if (node == null || !SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out DataItem data)) return false;
            caption = data.GetCaptionOfNode();
            // Only the first lock record for the id is used.
            var locking = AllLockingInfo.Find(o => o.LockDataId == node.DataId);
            if (locking != null)
            {
                isLock = true;
                isCurrentLock = locking.LockAccount == CurrentUser;
                // Example: a node captioned Block1 whose lock has Locker u1 becomes "Block1 [u1]".
                caption += $" [{locking.Locker}]";
            }
            return true;
        }

        /// <summary>
        /// 刷新树节点标题（带锁定人）
        /// </summary>
        public bool TryRefreshTreeNode(MTreeNodeEntity node, ref string caption)
        {
            var ret = TryRefreshTreeNode(node, out string value, out _, out _);
            // Caption changes only when the node is found, so the caller's value survives a miss.
            if (ret) caption = value;
            return ret;
        }

        /// <summary>
        /// 数据的锁定状态：isLock 为被锁定，isParent 为锁定了全部子项（作用到下级）
        /// </summary>
        public bool TryRefreshTreeNode(string dataId, ref bool isLock, ref bool isParent)
        {
            var locking = AllLockingInfo.Find(o => o.LockDataId == dataId);
            // Returns false and leaves both refs as passed when the id has no lock record.
            if (locking == null) return false;
            isLock = true;
            isParent = locking.IsLockedAllChild;
            return true;
        }

        /// <summary>
        /// 当前用户能否编辑数据所在的包
        /// </summary>
        public async Task<bool> IsHaveEditPermission(DataItem dataItem)
        {
            if (service == null || dataItem == null) return false;
            // Permission is asked for the owning package's Id, or for the item's own Id when no
            // owner is found.
            var pkgKey = SingleApp.Instance().CurrentWork.TryGetPackageOwner(dataItem.Id, out var pkg) ? pkg.Id : dataItem.Id;
            return await service.IsHaveEditAuthority(ProjectId, pkgKey);
        }

        /// <summary>
        /// 服务器是否允许删除该数据（不在线时不限制）
        /// </summary>
        public bool CheckCanRemove(DataItem dataItem)
        {
            if (service == null || dataItem == null) return true;
            // Blocks the caller until the server answers, running the call on a thread-pool
            // thread.
            return Task.Run(() => service.CheckCanRemove(ProjectId, dataItem.Id)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each of these returns an empty list, null or false without a client instead of calling
        /// the server.
        /// </summary>
        public Task<List<CollaborativeSpace>> GetAllTeam() => service?.GetAllTeam() ?? Task.FromResult(new List<CollaborativeSpace>());

        public Task<List<CooperationUserModel>> FindAllUsers() => service?.FindAllUsers() ?? Task.FromResult(new List<CooperationUserModel>());

        public Task<List<CooperationNoteModel>> FindAllNotes() => service?.FindAllNotes(ProjectId) ?? Task.FromResult(new List<CooperationNoteModel>());

        public Task<CooperationNoteModel> CreateNote(CooperationNoteModel note) => service?.CreateNewNote(note) ?? Task.FromResult<CooperationNoteModel>(null);

        public Task<bool> DeleteNote(string id) => service?.DeleteNote(id) ?? Task.FromResult(false);

        public Task<bool> DeleteProjectReferFile(string prjKey, string key) => service?.DeleteProjectReferFile(prjKey, key) ?? Task.FromResult(false);
    }
}
