/*
 * Decides whether a data item is read-only from the storage service's project mode. In team mode
 * it checks lock records held by other accounts, climbing the current work's owner chain.
 */
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 数据只读判断：只读查看/历史模型的项目全部只读；团队项目中被他人锁定、或上级被他人锁定全部子项的数据只读
    /// </summary>
    public static class DataReadOnlyService
    {
        public static bool IsReadOnlyBy(string dataId)
        {
            // An empty id is never read-only, whatever the mode.
            if (string.IsNullOrEmpty(dataId)) return false;
            switch (DataStorageService.Instance().ProjectMode)
            {
                case ProjectMode.View:
                case ProjectMode.ModelHistory:
                    return true;
                case ProjectMode.Team:
                    var proxy = CooperatingServiceProxyer.Instance();
                    // The current user's own locks are dropped first, so they never make data
                    // read-only.
                    var others = proxy.AllLockingInfo.FindAll(o => o.LockAccount != proxy.CurrentUser);
                    if (others.Exists(o => o.LockDataId == dataId)) return true;
                    // Each pass loads the item, moves dataId to its owner and stops when the item
                    // is missing or has no owner. For example, for C owned by B owned by A, both B
                    // and A are checked for an all-children lock.
                    while (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem data) && !string.IsNullOrEmpty(dataId = data.OwnerId))
                    {
                        if (others.Exists(o => o.LockDataId == dataId && o.IsLockedAllChild)) return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
    }
}
