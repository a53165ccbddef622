/*
 * Sends tree operations to several registered tree views, held in one shared, lazily created
 * instance and keyed by each view's tree key. Views register through the static AddSubscriber, and
 * callers get the same instance from Instance() and use it like a single tree service. Broadcast
 * operations loop over every registered view, while focus, name, style and state queries read only
 * the "Central" view. Copy, paste and rename go to the view last passed to ActivatedTree. Loading
 * builds each view's node lists from the tree data cache or the current switched project, so views
 * must be registered before a load reaches them.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataService;

public sealed class ProductTreeServiceProxyer
{
    /// <summary>
    /// Private implementation behind the static facade, which exposes it only as the tree service
    /// interface and the subscriber entry points.
    /// </summary>
    private class InnerTreeNodeService : IProductTreeService<MTreeNodeEntity>, IProductTreeServiceSubscriber<MTreeNodeEntity>
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static InnerTreeNodeService _instance;

        /// <summary>
        /// Maps a tree key to its registered view, using the default case-sensitive string
        /// comparison. Methods that index "Central", "Diagram" or "Structure" directly need those
        /// keys registered, because the indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        private Dictionary<string, IProductTreeService<MTreeNodeEntity>> dics = new();

        private InnerTreeNodeService()
        {
        }

        public static InnerTreeNodeService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InnerTreeNodeService();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Set only by ActivatedTree, so it stays null until the first activation.
        /// </summary>
        public string CurrentTreeKey { get; private set; }

        public MTreeNodeEntity FocusedNodeEntity { get; }

        /// <summary>
        /// The key is read once, at registration. A second view with the same key is ignored and
        /// the first one stays registered.
        /// </summary>
        public void AddSubscriber(IProductTreeService<MTreeNodeEntity> treeNodeService)
        {
            if (!dics.ContainsKey(treeNodeService.CurrentTreeKey))
            {
                dics.Add(treeNodeService.CurrentTreeKey, treeNodeService);
            }
        }

        /// <summary>
        /// Removing a key that is not registered does nothing.
        /// </summary>
        public void RemoveSubscriber(string treeKey)
        {
            if (dics.ContainsKey(treeKey))
            {
                dics.Remove(treeKey);
            }
        }

        /// <summary>
        /// Returns the first registered key outside the three fixed trees, in dictionary
        /// enumeration order. For example, with Central, Structure and X registered it returns "X";
        /// with only the fixed trees it returns an empty string.
        /// </summary>
        public string GetPartialSubscriber()
        {
            foreach (var subscriber in dics)
            {
                if (subscriber.Key != "Structure" && subscriber.Key != "Central" && subscriber.Key != "Diagram")
                    return subscriber.Key;
            }

            return string.Empty;
        }

        /// <summary>
        /// Forwarded to every view; callers pair it with EndUpdateTree so that each view's update
        /// bracket is closed.
        /// </summary>
        public void BeginUpdateTree()
        {
            foreach (IProductTreeService<MTreeNodeEntity> dic in dics.Values)
            {
                dic.BeginUpdateTree();
            }
        }

        public void EndUpdateTree()
        {
            foreach (IProductTreeService<MTreeNodeEntity> dic in dics.Values)
            {
                dic.EndUpdateTree();
            }
        }

        /// <summary>
        /// The result is always true; the views' own return values are discarded.
        /// </summary>
        public bool AddTreeNode(DataItem model, TreeOperate operate = TreeOperate.None)
        {
            foreach (IProductTreeService<MTreeNodeEntity> dic in dics.Values)
            {
                dic.AddTreeNode(model, operate);
            }

            return true;
        }

        public bool AddTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.None)
        {
            foreach (IProductTreeService<MTreeNodeEntity> dic in dics.Values)
            {
                dic.AddTreeNodes(models, operate);
            }

            return true;
        }

        /// <summary>
        /// Deletion reaches only the Central and Diagram views, and the operate value is not passed
        /// on to them.
        /// </summary>
        public bool DeleteTreeNode(DataItem model, TreeOperate operate = TreeOperate.None)
        {
            // A rework delete removes the node from Central only, keeping the model as given.
            if (operate == TreeOperate.ReWorkDelete)
            {
                dics["Central"].DeleteTreeNode(model);
            }
            else
            {
                // When the data item access service is available, the item recorded as really
                // deleted replaces the model. When the lookup gives null or the service is
                // missing, the model itself is deleted.
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                {
                    var realData = dataItemAccess.GetRealDeletedDataItemBy(model);
                    if (realData != null)
                    {
                        dics["Central"].DeleteTreeNode(realData);
                        dics["Diagram"].DeleteTreeNode(realData);
                    }
                    else
                    {
                        dics["Central"].DeleteTreeNode(model);
                        dics["Diagram"].DeleteTreeNode(model);
                    }
                }
                else
                {
                    dics["Central"].DeleteTreeNode(model);
                    dics["Diagram"].DeleteTreeNode(model);
                }
            }

            return true;
        }

        //批量删除节点
        public bool DeleteTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.None)
        {
            foreach (var dic in dics.Values)
            {
                dic.DeleteTreeNodes(models, operate);
            }

            return true;
        }

        //修改节点
        public bool ModifyTreeNode(DataItem model)
        {
            foreach (var pair in dics)
            {
                pair.Value.ModifyTreeNode(model);
            }

            return false;
        }

        public void ClearTreeNode()
        {
            foreach (var key in dics.Keys)
            {
                dics[key].ClearTreeNode();
            }
        }

        //复制节点
        public bool IsAllowCopy(DataItem model)
        {
            // Only the view last activated decides whether a copy is allowed.
            return dics.ContainsKey(CurrentTreeKey) && dics[CurrentTreeKey].IsAllowCopy(model);
        }

        //粘贴节点
        public bool IsAllowPaste(DataItem target)
        {
            return dics.ContainsKey(CurrentTreeKey) && dics[CurrentTreeKey].IsAllowPaste(target);
        }

        public bool CopyTreeNode()
        {
            return dics.ContainsKey(CurrentTreeKey) && dics[CurrentTreeKey].CopyTreeNode();
        }

        /// <summary>
        /// When the active key is not registered, an already completed task with false is returned
        /// instead of one from a view.
        /// </summary>
        public Task<bool> PasteTreeNode(DataItem target)
        {
            if (dics.ContainsKey(CurrentTreeKey))
                return dics[CurrentTreeKey].PasteTreeNode(target);
            return Task.FromResult(false);
        }

        public bool RemoveTreeNodeByDataId(string dataId)
        {
            foreach (var key in dics.Keys)
            {
                dics[key].RemoveTreeNodeByDataId(dataId);
            }

            return true;
        }

        /// <summary>
        /// Routes by the tree key argument to that single view. Any other key does nothing and
        /// returns true.
        /// </summary>
        public bool FixPositionTreeNode(string dataId, string treeKey)
        {
            if (treeKey == "Central")
                return dics["Central"].FixPositionTreeNode(dataId, treeKey);
            if (treeKey == "Structure")
                return dics["Structure"].FixPositionTreeNode(dataId, treeKey);
            if (treeKey == "Diagram")
                return dics["Diagram"].FixPositionTreeNode(dataId, treeKey);

            return true;
        }

        public bool IsExistTreeNode(string dataId, string treeKey)
        {
            return dics.ContainsKey(treeKey) && dics[treeKey].IsExistTreeNode(dataId, treeKey);
        }

        /// <summary>
        /// The key becomes current even when no view is registered under it, so later copy, paste
        /// and rename calls will find no view.
        /// </summary>
        public void ActivatedTree(string treeKey)
        {
            if (dics.ContainsKey(treeKey))
            {
                dics[treeKey].ActivatedTree(treeKey);
            }

            this.CurrentTreeKey = treeKey;
        }

        //加载树上数据列表
        public bool LoadTreeData(ICollection<MTreeNodeEntity> nodes, string treeKey = "",
            ICollection<MTreeNodeEntity> allNodes = null)
        {
            List<MTreeNodeEntity>? dataList = null;
            List<MTreeNodeEntity>? allDataList = null;
            // A key other than the three handled here is skipped.
            // Diagram's full list is the diagram nodes under its categories.
            foreach (var key in dics.Keys)
            {
                // An empty treeKey reloads every registered view; otherwise only the view with the
                // matching key is reloaded.
                if (string.IsNullOrEmpty(treeKey) || key == treeKey)
                {
                    switch (key)
                    {
                        case "Central":
                            // Returns the root-level nodes and fills allDataList with the flat
                            // list of nodes for the same tree.
                            dataList = TreeListDataCacheService.Instance().GenerateFullTreeDataSource(out allDataList);
                            // The tree's list also holds the referenced resources' nodes (profiles) and project nodes, as UseLocalProject adds them,
                            // which names their items; a used project's node hangs under the model root, a profile's is shown by 显示辅助资源.
                            var refers = SingleApp.Instance().CurrentWork?.ProjectMode?.ProjectService?.ReferFiles ?? new();
                            allDataList.AddRange(refers.SelectMany(o => TreeListDataCacheService.Instance().GetResourceTreeBy(o.Key)));
                            foreach (var root in refers.Select(o => TreeListDataCacheService.Instance().GetResourceRootBy(o.Key)).Where(o => o != null))
                            {
                                // Each referenced resource root is reparented under the first
                                // generated root by setting both Pid and ParentId to its id. This
                                // needs dataList to hold at least one node.
                                root.Pid = root.ParentId = dataList[0].Id;
                                allDataList.Add(root);
                                // Roots whose state is Internal go into the flat list but are not
                                // added as profiles under the first root.
                                if (root.State != (int)DataItemState.Internal)
                                {
                                    dataList[0].SubNodes.TryAddProfile(root);
                                }
                            }
                            break;
                        case "Diagram":
                            dataList = TreeListDataCacheService.Instance().GenerateDiagramTreeDataSource();
                            // The flat list is the grandchildren of the first root. For example,
                            // two categories holding 3 and 4 diagrams give 7 entries.
                            allDataList = dataList[0].SubNodes.SelectMany(o => o.SubNodes).ToList();
                            break;
                        case "Structure":
                            dataList =
                                TreeListDataCacheService.Instance().GenerateStructureTreeDataSource(out allDataList);
                            break;
                        default:
                            dataList = null;
                            break;
                    }

                    if (dataList != null)
                    {
                        // The views get an empty tree key, so each one loads the lists handed to
                        // it without filtering by key.
                        dics[key].LoadTreeData(dataList, "", allDataList);
                    }
                }
            }

            return true;
        }

        public bool SwitchProjectLoadTreeData(ICollection<MTreeNodeEntity> nodes, string treeKey = "",
            ICollection<MTreeNodeEntity> allNodes = null)
        {
            List<MTreeNodeEntity>? dataList = null;
            List<MTreeNodeEntity>? allDataList = null;
            foreach (var key in dics.Keys)
            {
                // Both lists are reset on each pass, so an unrecognised key is not loaded.
                allDataList = new List<MTreeNodeEntity>();
                dataList = null;
                if (string.IsNullOrEmpty(treeKey) || key == treeKey)
                {
                    switch (key)
                    {
                        case "Central":
                            // Uses the lists the switched-to project already holds, instead of
                            // generating them from the tree data cache.
                            dataList = SwitchProjectsService.Instance().CurrentProject.FullTreeDataSource;
                            allDataList = SwitchProjectsService.Instance().CurrentProject.AllDataSource;
                            break;
                        case "Diagram":
                            dataList = SwitchProjectsService.Instance().CurrentProject.DiagramTreeDataSource;
                            allDataList = SwitchProjectsService.Instance().CurrentProject.DiagramAllTreeDataSource;
                            break;
                        case "Structure":
                            dataList = SwitchProjectsService.Instance().CurrentProject.StructureTreeDataSource;
                            allDataList = SwitchProjectsService.Instance().CurrentProject.StructureAllTreeDataSource;
                            break;
                    }

                    if (dataList != null)
                    {
                        dics[key].LoadTreeData(dataList, "", allDataList);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// State, style and name lookups read only the Central view.
        /// </summary>
        public DataItemState GetTreeNodeStateBy(string dataId)
        {
            return dics["Central"].GetTreeNodeStateBy(dataId);
        }

        public TreeNodeStyle GetTreeNodeStyleBy(string dataId)
        {
            return dics["Central"].GetTreeNodeStyleBy(dataId);
        }

        public string GetTreeNodeName(string dataId)
        {
            return dics["Central"].GetTreeNodeName(dataId);
        }

        /// <summary>
        /// Every view refreshes the same items; the result is false whatever the views return.
        /// </summary>
        public bool RefreshTreeNodeLocation(params DataItem[] models)
        {
            foreach (var dic in dics.Values)
            {
                dic.RefreshTreeNodeLocation(models);
            }

            return false;
        }

        public void RefreshTreeNodeName(params DataItem[] models)
        {
            foreach (var dic in dics.Values)
            {
                dic.RefreshTreeNodeName(models);
            }
        }

        public void RefreshTreeNodeImage(DataItem model)
        {
            foreach (var dic in dics.Values)
            {
                dic.RefreshTreeNodeImage(model);
            }
        }

        public void RefreshTreeNodeStyle(DataItem model)
        {
            foreach (var dic in dics.Values)
            {
                dic.RefreshTreeNodeStyle(model);
            }
        }

        public void MoveTreeNode(DataItem downNode, DataItem upNode)
        {
            foreach (var pair in dics)
            {
                pair.Value.MoveTreeNode(downNode, upNode);
            }
        }

        public void DragTreeNode(DataItem curNode, DataItem targetNode, int position)
        {
            foreach (var pair in dics)
            {
                pair.Value.DragTreeNode(curNode, targetNode, position);
            }
        }

        /// <summary>
        /// Merging goes only to the Central view.
        /// </summary>
        public void MergeTreeList(List<MTreeNodeEntity> dataSource, string ownerId)
        {
            dics["Central"].MergeTreeList(dataSource, ownerId);
        }

        public void LockTreeNode(string dataId)
        {
            foreach (var pair in dics)
            {
                pair.Value.LockTreeNode(dataId);
            }
        }

        /// <summary>
        /// Both flags reach every view unchanged, so each view applies the same child and exception
        /// handling.
        /// </summary>
        public void UnlockTreeNode(string dataId, bool isUnlockChild, bool exceptLock)
        {
            foreach (var pair in dics)
            {
                pair.Value.UnlockTreeNode(dataId, isUnlockChild, exceptLock);
            }
        }

        /// <summary>
        /// The focused node comes from the Central view, whichever view is active.
        /// </summary>
        public DataItem GetCurrentTreeFocusNode()
        {
            return dics["Central"].GetCurrentTreeFocusNode();
        }

        /// <summary>
        /// Gives null for an unregistered key rather than throwing.
        /// </summary>
        public List<MTreeNodeEntity> GetTreeListDataSource(string key)
        {
            if (dics.ContainsKey(key))
                return dics[key].GetTreeListDataSource(key);
            return null;
        }

        public DataItem GetFocusedNodeData()
        {
            return dics["Central"].GetFocusedNodeData();
        }

        public List<DataItem> GetSelectedItems()
        {
            return dics["Central"].GetSelectedItems();
        }

        public List<MTreeNodeEntity> GetTreeListAllDataSource(string key)
        {
            if (dics.ContainsKey(key))
                return dics[key].GetTreeListAllDataSource(key);
            return null;
        }

        /// <summary>
        /// Every view gets the same instances and preset flag.
        /// </summary>
        public void UseLocalProject(List<ProjectInstance> instances, bool isPreset)
        {
            foreach (var pair in dics)
            {
                pair.Value.UseLocalProject(instances, isPreset);
            }
        }

        public void UseTeamProject(params ProjectInstance[] instances)
        {
            foreach (var pair in dics)
            {
                pair.Value.UseTeamProject(instances);
            }
        }

        /// <summary>
        /// Each view receives the nodes and id currently held in the tree data cache's import
        /// state.
        /// </summary>
        public void ImportNewPackages(List<MTreeNodeEntity> nodes, string rootId = "")
        {
            foreach (var pair in dics)
            {
                pair.Value.ImportNewPackages(TreeListDataCacheService.Instance().ImportNewNodes,
                    TreeListDataCacheService.Instance().ImportId);
            }
        }

        /// <summary>
        /// Undoing an add is forwarded to every view, and the result is always true.
        /// </summary>
        public bool RevokeAddTreeNode(DataItem model)
        {
            foreach (var dic in dics.Keys)
            {
                dics[dic].RevokeAddTreeNode(model);
            }

            return true;
        }

        /// <summary>
        /// Undoing a modify is forwarded to every view, and the result is always false.
        /// </summary>
        public bool RevokeModifyTreeNode(DataItem model)
        {
            foreach (var pair in dics)
            {
                pair.Value.RevokeModifyTreeNode(model);
            }

            return false;
        }

        /// <summary>
        /// Undoing a delete reaches every view, unlike DeleteTreeNode, which touches only Central
        /// and Diagram.
        /// </summary>
        public bool RevokeDeleteTreeNode(DataItem model)
        {
            foreach (var dic in dics.Keys)
            {
                dics[dic].RevokeDeleteTreeNode(model);
            }

            return true;
        }

        public void RevokeRefreshTreeNodeName(params DataItem[] models)
        {
            foreach (var dic in dics.Values)
            {
                dic.RevokeRefreshTreeNodeName(models);
            }
        }

        public void RenameTreeNode(DataItem model)
        {
            foreach (var dic in dics.Values)
            {
                dic.RenameTreeNode(model);
            }
        }

        /// <summary>
        /// Returns false when no tree has been activated or when the active key has no registered
        /// view.
        /// </summary>
        public bool IsAllowRename(DataItem data)
        {
            if (string.IsNullOrEmpty(CurrentTreeKey)) return false;

            if (dics.ContainsKey(CurrentTreeKey))
                return dics[CurrentTreeKey].IsAllowRename(data);

            return false;
        }

        /// <summary>
        /// Every view resets the same item to the same status.
        /// </summary>
        public void ResetTreeNodeStatus(DataItem data, TreeNodeStatus nodeStatus)
        {
            foreach (var dic in dics.Values)
            {
                dic.ResetTreeNodeStatus(data, nodeStatus);
            }
        }
    }

    /// <summary>
    /// The class is only a static entry point, so no instance of it is created.
    /// </summary>
    private ProductTreeServiceProxyer()
    {
    }

    /// <summary>
    /// Every call returns the same shared instance.
    /// </summary>
    public static IProductTreeService<MTreeNodeEntity> Instance()
    {
        return InnerTreeNodeService.Instance;
    }

    /// <summary>
    /// Registration goes through the shared instance, so a view added here receives the broadcasts
    /// that callers send through Instance().
    /// </summary>
    public static void AddSubscriber(IProductTreeService<MTreeNodeEntity> treeService)
    {
        InnerTreeNodeService.Instance.AddSubscriber(treeService);
    }

    public static void RemoveSubscriber(string treeKey)
    {
        InnerTreeNodeService.Instance.RemoveSubscriber(treeKey);
    }

    /// <summary>
    /// Delegates to the shared instance; an empty string means only the fixed trees are registered.
    /// </summary>
    public static string GetPartialSubscriber()
    {
        return InnerTreeNodeService.Instance.GetPartialSubscriber();
    }
}
