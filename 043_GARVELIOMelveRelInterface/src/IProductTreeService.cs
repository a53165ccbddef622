/*
 * Generic tree contract over node type T, plus a subscriber registry for such trees. The service
 * loads nodes per tree key; adds, modifies, deletes, moves and drags nodes for data items; handles
 * copy and paste, locking and renaming; and offers Revoke counterparts for add, modify, delete and
 * name refresh. BeginUpdateTree and EndUpdateTree come as a pair.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    /// <summary>
    /// Adds a subscriber by service instance but removes one by tree key string.
    /// </summary>
    public interface IProductTreeServiceSubscriber<T> where T : class
    {
        void AddSubscriber(IProductTreeService<T> treeNodeService);
        void RemoveSubscriber(string treeKey);
    }

    public interface IProductTreeService<T> where T : class
    {
        string CurrentTreeKey { get; }
        MTreeNodeEntity FocusedNodeEntity { get; }
        void ActivatedTree(string treeKey);
        /// <summary>
        /// treeKey defaults to an empty string and allNodes to null, so callers may pass only the
        /// nodes; the project-switch variant has the same defaults.
        /// </summary>
        bool LoadTreeData(ICollection<T> nodes, string treeKey = "", ICollection<MTreeNodeEntity> allNodes = null);
        bool SwitchProjectLoadTreeData(ICollection<T> nodes, string treeKey = "", ICollection<MTreeNodeEntity> allNodes = null);
        void BeginUpdateTree();
        void EndUpdateTree();
        /// <summary>
        /// operate defaults to TreeOperate.None here and in the other add and delete methods.
        /// </summary>
        bool AddTreeNode(DataItem model, TreeOperate operate = TreeOperate.None);
        bool ModifyTreeNode(DataItem model);
        bool DeleteTreeNode(DataItem model, TreeOperate operate = TreeOperate.None);
        bool AddTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.None);
        bool DeleteTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.None);
        DataItem GetFocusedNodeData();
        List<DataItem> GetSelectedItems();
        DataItemState GetTreeNodeStateBy(string dataId);
        TreeNodeStyle GetTreeNodeStyleBy(string dataId);
        string GetTreeNodeName(string dataId);
        bool RefreshTreeNodeLocation(params DataItem[] models);
        void RefreshTreeNodeName(params DataItem[] models);
        void RefreshTreeNodeImage(DataItem model);
        void RefreshTreeNodeStyle(DataItem model);
        bool IsAllowCopy(DataItem model);
        bool IsAllowPaste(DataItem target);
        bool CopyTreeNode();
        Task<bool> PasteTreeNode(DataItem target);
        void ClearTreeNode();
        bool RemoveTreeNodeByDataId(string dataId);
        /// <summary>
        /// treeKey defaults to Central, unlike the empty default of the loading methods.
        /// </summary>
        bool FixPositionTreeNode(string dataId, string treeKey = "Central");
        bool IsExistTreeNode(string dataId, string treeKey);
        void MoveTreeNode(DataItem downNode, DataItem upNode);
        void DragTreeNode(DataItem currentNode, DataItem targetNode, int position);
        void MergeTreeList(List<MTreeNodeEntity> dataSource, string ownerId);
        void LockTreeNode(string dataId);
        /// <summary>
        /// All three parameters are optional: dataId is empty and both flags are false.
        /// </summary>
        void UnlockTreeNode(string dataId = "", bool isUnlockChild = false, bool exceptLock = false);
        DataItem GetCurrentTreeFocusNode();
        List<MTreeNodeEntity> GetTreeListDataSource(string key);
        List<MTreeNodeEntity> GetTreeListAllDataSource(string key);
        void UseLocalProject(List<ProjectInstance> instances, bool isPreset);
        void UseTeamProject(params ProjectInstance[] instances);
        void ImportNewPackages(List<MTreeNodeEntity> nodes, string rootId);
        /// <summary>
        /// The Revoke methods mirror AddTreeNode, ModifyTreeNode, DeleteTreeNode and
        /// RefreshTreeNodeName with the same parameter shapes, minus the operate argument.
        /// </summary>
        bool RevokeAddTreeNode(DataItem model);
        bool RevokeModifyTreeNode(DataItem model);
        bool RevokeDeleteTreeNode(DataItem model);
        void RevokeRefreshTreeNodeName(params DataItem[] models);
        void RenameTreeNode(DataItem model);
        bool IsAllowRename(DataItem data);
        void ResetTreeNodeStatus(DataItem model, TreeNodeStatus nodeStatus);
    }
}
