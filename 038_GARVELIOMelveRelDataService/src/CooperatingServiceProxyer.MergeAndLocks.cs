/*
 * Merges a pending change set into a project instance, and checks and collects which data items
 * are covered by collaboration locks. MergeCacheData applies the view's adds, modifications and
 * deletes to each business model, in that order. The lock helpers walk a data item's owner chain
 * in the current work and compare each owner Id with locking records. The service, the pending
 * dataView, the cached AllLockingInfo, CurrentUser and the isContinue flag are shared fields. The
 * remaining members rebuild the tree-node name cache and resolve owners against a transformed
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.Collaboration.Interface;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using Avalonia.Controls;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Input;
using System.Collections.Concurrent;
using MelveRel.Collaboration;
using MelveRel.Collaboration.Model;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 团队协作
/// </summary>
public partial class CooperatingServiceProxyer
{
    private void MergeCacheData(ref ProjectInstance instance, PendingDataView view){
        // isContinue stays false while the merge runs and is set back to true only when every
        // section has been applied.
        isContinue = false;
        // Each AddDataItems entry is keyed by a business model Id and lists the data items added
        // under that business.
        foreach (var item in view.AddDataItems)
        {
            // 如果工程实例存在此数据对应的业务模型
            if (instance.ProjectBusiness.ContainsKey(item.Key))
            {
                foreach (var data in item.Value)
                {
                    instance.ProjectBusiness[item.Key].DataModels.Add(data.Id, data);
                }
            }
            // 工程实例不存在对应的业务模型，则找寻数据中对应的业务模型，然后创建对应的业务模型，再将数据放进去。
            else
            { 
                // The business model itself travels in the list as the item whose Id equals the
                // key. If no such item is present, the whole group is skipped.
                var temp = item.Value.Find(o => o.Id == item.Key);
                if(temp != null)
                {
                    instance.ProjectBusiness.Add(item.Key, temp.TransformBusinessModel());
                    // The business item has already become the model, so only the remaining items
                    // are added as its data models.
                    foreach (var data in item.Value.Where(o => o.Id != item.Key))
                    {
                        instance.ProjectBusiness[item.Key].DataModels.Add(data.Id, data);
                    }
                }
                
            }
        }
        // Adds run first, so map models and relations can attach to a business created a few lines
        // above. Entries for businesses still absent are dropped.
        foreach (var item in view.AddMapsetModels)
        {
            if (instance.ProjectBusiness.ContainsKey(item.Key))
            {
                foreach (var data in item.Value)
                {
                    instance.ProjectBusiness[item.Key].MapModels.Add(data.Id, data);
                }
            }
        }
        foreach (var item in view.AddRelations)
        {
            if (instance.ProjectBusiness.ContainsKey(item.Key))
            {
                foreach (var data in item.Value)
                {
                    instance.ProjectBusiness[item.Key].Relations.Add(data.Id, data);
                }
            }
        }
        foreach (var item in view.ModifyDataItems)
        {
            foreach (var data in item.Value)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    // An item whose Id equals the key stands for the business itself, so only its
                    // Value, OwnerId and SortIndex are copied onto the model. Any other item goes
                    // through SetDataItem.
                    if (data.Id == item.Key)
                    {
                        instance.ProjectBusiness[item.Key].Value = data.Value;
                        instance.ProjectBusiness[item.Key].OwnerId = data.OwnerId;
                        instance.ProjectBusiness[item.Key].SortIndex = data.SortIndex;
                    }
                    else 
                    { 
                        instance.ProjectBusiness[item.Key].SetDataItem(data);
                    }
                }
            }
        }
        foreach (var item in view.ModifyMapsetModels)
        {
            foreach (var data in item.Value)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    instance.ProjectBusiness[item.Key].SetMapModel(data);
                }
            }
        }
        // Each listed Id is removed from the matching business's collection. Groups for businesses
        // not in the instance are ignored.
        foreach (var item in view.DeleteDataItems)
        {
            foreach (var data in item.Value)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data2 in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].DataModels.Remove(data2.Id);
                    }
                }
            }
        }
        foreach (var item in view.DeleteMapsetModels)
        {
            foreach (var data in item.Value)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data2 in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].MapModels.Remove(data2.Id);
                    }
                }
            }
        }
        foreach (var item in view.DeleteRelations)
        {
            foreach (var data in item.Value)
            {
                if (instance.ProjectBusiness.ContainsKey(item.Key))
                {
                    foreach (var data2 in item.Value)
                    {
                        instance.ProjectBusiness[item.Key].Relations.Remove(data2.Id);
                    }
                }
            }
        }
        isContinue = true;
    }

    private List<DataItem> CollectLockDataIds()
    {
        // If a group contains its business item, only that item is locked, since it covers the
        // whole group. Otherwise each item whose SchemaId is in scope is taken.
        List<DataItem> lst = new List<DataItem>();
        foreach (var addDatas in dataView.AddDataItems)
        {
            if (addDatas.Value.Exists(o=>o.Id==addDatas.Key))
            {
                lst.Add(addDatas.Value.Find(o => o.Id == addDatas.Key));
            }
            else 
            { 
                foreach (var item in addDatas.Value)
                {
                    if(IsInScope(item.SchemaId))
                    {
                        lst.Add(item);
                    }
                }
            }
        }
        // 添加的是节点和参数第一个数据是节点的例外数据（由于添加节点时会同时产生节点和参数类型数据，所以会出现这种情况）
        lst = lst.FindAll(o=>!lst.Exists(a=>a.Id==o.OwnerId));
        return lst;
    }

    private List<DataItem> CollectUnLockDataIds()
    {
        // Uses the same selection as CollectLockDataIds, applied to the pending deletes.
        List<DataItem> lst = new List<DataItem>();
        foreach (var addDatas in dataView.DeleteDataItems)
        {
            if (addDatas.Value.Exists(o => o.Id == addDatas.Key))
            {
                lst.Add(addDatas.Value.Find(o => o.Id == addDatas.Key));
            }
            else
            {
                foreach (var item in addDatas.Value)
                {
                    if (IsInScope(item.SchemaId))
                    {
                        lst.Add(item);
                    }
                }
            }
        }
        // 删除的是节点和参数第一个数据是节点的例外数据（由于添加节点时会同时产生节点和参数类型数据，所以会出现这种情况）
        lst = lst.FindAll(o => !lst.Exists(a => a.Id == o.OwnerId));
        return lst;
    }

    /// <summary>
    /// 判断当前用户能否修改指定数据（上级节点被他人锁定全部子项时不能修改）
    /// </summary>
    /// <returns></returns>
    public async Task<bool> WhetherInLockedRangeAsync(DataItem dataItem)
    {
        // When the service is offline, or the lock list cannot be fetched, the answer is false.
        if (await service.IsOnline())
        {
            var canModify = true;
            // Only project cooperation checks locks. For any other cooperation type, an online
            // user may modify the item.
            if (service?.CurrentCooperationType == CooperationObjectType.Project)
            {
                var allLockings = await service.FindAllLockingInfo(dataView.ProjectId);
                if (allLockings == null)
                {
                    return false;
                }
                var curNode = dataItem;
                // If the current user holds a lock on the item itself, owner locks are not
                // checked.
                if (allLockings.Exists(o => o.LockDataId == curNode.Id && o.LockAccount == CurrentUser))
                {
                    return canModify;
                }
                // Walks upward through the owners. A lock by another account with IsLockedAllChild
                // on any ancestor blocks the change. The walk ends at an item with no OwnerId or
                // at an owner lookup that fails.
                while (curNode != null)
                {
                    if (string.IsNullOrEmpty(curNode.OwnerId))
                    {
                        break;
                    }
                    if (allLockings.Exists(o => o.LockDataId == curNode.OwnerId && o.LockAccount != CurrentUser && o.IsLockedAllChild))
                    {
                        canModify = false;
                        break;
                    }
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curNode.OwnerId, out curNode);
                }
            }
            return canModify;
        }
        return false;
    }

    /// <summary>
    /// 是否处于已经锁定的范围内
    /// </summary>
    /// <returns></returns>
    private bool IsInLockedRange(DataItem dataItem)
    {
        // Reads the cached AllLockingInfo and does not query the service. Only locks held by the
        // current user with IsLockedAllChild count.
        var curData = dataItem;
        // Items with no owner, or owned by this fixed Id, are treated as outside any locked range.
        if (string.IsNullOrEmpty(curData.OwnerId) || curData.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
        {
            return false;
        }
        while (true)
        {
            // Checks the current item's owner. On a miss it moves to that owner and repeats, and
            // it stops when the owner cannot be found in the current work.
            if (AllLockingInfo.Exists(o => o.LockAccount == CurrentUser && o.LockDataId == curData.OwnerId && o.IsLockedAllChild))
            {
                return true;
            }
            else if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, curData.OwnerId, out curData))
            {
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// 是否处于已经锁定的范围内
    /// </summary>
    /// <returns></returns>
    private bool IsBusinessLocked(BusinessModel business, ProjectInstance instance)
    {
        // Any lock on the business Id counts, whatever the account or the IsLockedAllChild flag.
        if (AllLockingInfo.Exists(o => o.LockDataId == business.Id))
        {
            return true;
        }
        else if (AllLockingInfo.Exists(o => o.LockDataId == business.Id))
        {
            return true;
        }
        else if (!string.IsNullOrEmpty(business.OwnerId) &&
            instance.ProjectBusiness.TryGetValue(business.OwnerId, out var parentBusiness))
        {
            // Otherwise the check recurses to the parent business, and ends at a business with no
            // OwnerId or with a parent missing from the instance.
            return IsBusinessLocked(parentBusiness, instance);
        }
        return false;
    }

    private TreeNodeNameEntity ParseToNode(MTreeNodeEntity entity)
    {
        // Any exception, such as a null entity, yields null. SetTreeNodeNameDic later removes
        // those nulls.
        try
        {
            return new TreeNodeNameEntity
            {
                Id = entity.DataId,
                Name = entity.Name,
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    private List<TreeNodeNameEntity> GetTreeNodeNames()
    {
        List<TreeNodeNameEntity> entities = new();
        ConcurrentBag<TreeNodeNameEntity> dataNodes = new();
        // Skips entries with State 1 and virtual nodes. Items are converted in parallel into a
        // ConcurrentBag so workers can add at the same time, and the resulting list order does not
        // follow the source order.
        TreeListDataCacheService.Instance().TreeListAllDataSource.FindAll(o => o.State != 1 && !o.VirtualNode)
            .AsParallel().AsOrdered().ForAll(item =>
            {
                dataNodes.Add(ParseToNode(item));
            });
        entities.AddRange(dataNodes.ToList());
        return entities;
    }

    private void SetTreeNodeNameDic(List<TreeNodeNameEntity> entities)
    {
        // The dictionary is replaced before the null check, so a null list leaves an empty cache.
        // With duplicate Ids, the last name written wins.
        TreeNodeNameCacheService.Instance().DictionaryNode = new Dictionary<string, string>();
        if (entities == null)
        {
            return;
        }
        entities.RemoveAll(o => o is null);
        foreach (var item in entities)
        {
            TreeNodeNameCacheService.Instance().DictionaryNode[item.Id] = item.Name;
        }
    }

    /// <summary>
    /// Returns true when any pending added item, in any business group, has exactly this Id.
    /// </summary>
    public bool IsAddData(string typeId)
    {
        foreach (var item in dataView.AddDataItems.Values)
        {
            foreach (var item1 in item)
            {
                if (item1.Id == typeId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Walks up the owners in the current work until one is found in the transformed instance. If A
    /// is owned by B, B is missing there, and B is owned by C, which exists there, GetCurrentOwner("A") returns
    /// "C". An Id not found in the current work comes back unchanged.
    /// </summary>
    internal static string GetCurrentOwner(string oldOwnerId, ref ProjectInstance instance1)
    {
        // Transform() is called again at each step of the recursion. If the chain reaches an item
        // whose OwnerId is missing from the current work, that OwnerId is returned.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, oldOwnerId, out var item))
        {
            if (DataExtends.TryGetDataItem(instance1.Transform(), item.OwnerId, out var item2))
            {
                return item.OwnerId;
            }
            else
            {
                return GetCurrentOwner(item.OwnerId, ref instance1);
            }
        }
        else
        {
            return oldOwnerId;
        }
    }

}
