/*
 * Keeps the product tree's view model in step with the model data: it renames, removes, focuses,
 * reorders, locks and unlocks tree nodes found by data id. Nodes are located by depth-first
 * searches over the DataSource roots, while AllDataSource is a flat list that also holds the
 * copies of nodes bound to the same data id, so renames and removals touch both. Reordering swaps
 * the SortIndex of two data items inside an undo transaction and hands the pair to the tree
 * service proxy. Lock and unlock walk the subtree recursively, changing each node's State and
 * IsUnLocked style flag and refreshing captions through the cooperating service or the local data.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using System.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
namespace GARVELIO.MelveRel.Tree.ViewModels
{
    public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        #region IProductTreeService
        /// <summary>
        /// Refreshes the displayed caption of each given item that has at least one node in
        /// AllDataSource; an empty array returns at once. The caption depends on data type: the
        /// project name for the project item, the relation caption for relationships, and otherwise
        /// the node caption plus any applied stereotype suffix.
        /// </summary>
        public void RevokeRefreshTreeNodeName(params DataItem[] models)
        {
            if (models.Length==0)
            {
                return;
            }
            foreach (var item in models)
            {
                if (AllDataSource.Exists(o=>o.DataId==item.Id))
                {
                    string caption=string.Empty;
                    if (item.GetDataType() == EnumDataType.Project)
                    {
                        caption=DataStorageService.Instance().ProjectInstance.ProjectService.ProjectName;
                    }
                    else if(item.GetDataType() == EnumDataType.RelationShip)
                    {
                        caption=item.GetRelationNodeCaption();
                    }
                    else
                    {
                        caption = item.GetCaptionOfNode();
                        if (TryGetAssembleStereotypes(item, out string assembleStereotypes)) //添加Applies Stereotype标识
                        {
                            caption += assembleStereotypes;
                        }
                    }
                    // FindNodeBy returns only the first match in the DataSource tree, so the
                    // copies bound to the same data id are renamed separately from AllDataSource
                    // below.
                    MTreeNodeEntity node= FindNodeBy(item.Id);
                    if (node != null&&node.Name != caption)
                    {
                        node.Name =caption;
                    }
                    var copyNodes= AllDataSource.FindAll(o => o.DataId == item.Id);
                    foreach (var copyItem in copyNodes)
                    {
                        if (copyItem.Name != caption)
                        {
                            copyItem.Name=caption;
                        }
                    }
                    // The property panel is refreshed once for every item that was found, whether
                    // or not its caption changed.
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(item);
                }
            }
        }

        /// <summary>
        /// Removal starts from every root in DataSource and then drops all AllDataSource entries
        /// with this data id; the result is true in every case, including when nothing matched.
        /// </summary>
        public bool RemoveTreeNodeByDataId(string dataId)
        {

            foreach (var item in DataSource)
            {
                RemoveTreeNode(item, dataId);
            }
            // FindAll returns a separate list, so removing from AllDataSource inside the loop does
            // not disturb the enumeration.
            var copyNodes= AllDataSource.FindAll(o => o.DataId == dataId);
            foreach (var copyItem in copyNodes)
            {
                AllDataSource.Remove(copyItem);
            }
            return true;
        }

        /// <summary>
        /// Acts only on the tree whose CurrentTreeKey is "Central"; other trees ignore the request.
        /// </summary>
        public void ResetTreeNodeStatus(DataItem data, TreeNodeStatus nodeStatus)
        {
            if (this.CurrentTreeKey!="Central")
            {
                return;
            }
            //找到节点
            MTreeNodeEntity node= FindNodeBy(data.Id);
            if (node != null)
            {
                // The node becomes the focused node for every status, but only Edit and Normal
                // change it further; any other status leaves only the focus change.
                FocusedNodeEntity= node;
                // Both Edit and Normal collapse the node first and differ only in the final
                // IsEditing value.
                if (nodeStatus == TreeNodeStatus.Edit)
                {
                    node.IsExpanded=false;
                    CollapseNode(node);
                    node.IsEditing =true;
                }
                else if(nodeStatus==TreeNodeStatus.Normal)
                {
                    node.IsExpanded = false;
                    CollapseNode(node);
                    node.IsEditing = false;
                }
            }
        }

        #endregion



        #region 工具条
        /// <summary>
        /// 上移节点
        /// </summary>
        public void MoveUpNode()
        {
            // Only the previous sibling at the same level is considered; FindBrotherNodeBy returns
            // null for the first child, so the first node cannot move up.
            MTreeNodeEntity previous = FocusedNodeEntity == null ? null : FindBrotherNodeBy(FocusedNodeEntity.Id);
            //记录撤销
            if (FocusedNodeEntity != null && previous != null)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("节点上移");
                // If the kinds differ, the transaction opened above is closed again with no change
                // recorded.
                if (FocusedNodeEntity != null && previous != null && FocusedNodeEntity.KindID == previous.KindID)
                {
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, FocusedNodeEntity.DataId, out DataItem movedItem);
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, previous.DataId, out DataItem prevItem);
                    if (movedItem == null || prevItem == null)
                    {
                        // Every exit after BeginTransactionCommandSet calls
                        // EndTransactionCommandSet, so the transaction is always balanced.
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                        return;
                    }

                    // Swaps sort positions; for example moved 5 and previous 4 become moved 4 and
                    // previous 5.
                    int temp = movedItem.SortIndex;
                    movedItem.SortIndex = prevItem.SortIndex;
                    prevItem.SortIndex = temp;

                    // The first argument is the item that ends up higher, matching MoveDownNode,
                    // which passes the follower first.
                    ProductTreeServiceProxyer.Instance().MoveTreeNode(movedItem, prevItem);
                    // Focus is found again by data id so it stays on the moved item after the tree
                    // service has reordered the nodes.
                    FocusedNodeEntity = FindNodeBy(movedItem.Id);
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// 下移节点
        /// </summary>
        public void MoveDownNode()
        {
            // Mirror of MoveUpNode using the next sibling; the last child has no follower and so
            // cannot move down.
            MTreeNodeEntity following = FocusedNodeEntity == null ? null : FindBrotherNodeBy(FocusedNodeEntity.Id, false);
            //记录撤销
            if (FocusedNodeEntity != null && following != null)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("节点下移");
                if (FocusedNodeEntity != null && following != null && FocusedNodeEntity.KindID == following.KindID)
                {
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, FocusedNodeEntity.DataId, out DataItem movedItem);
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, following.DataId, out DataItem followerItem);
                    if (movedItem == null || followerItem == null)
                    {
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                        return;
                    }

                    int temp = movedItem.SortIndex;
                    movedItem.SortIndex = followerItem.SortIndex;
                    followerItem.SortIndex = temp;

                    // The follower is passed first because after the swap it is the item that ends
                    // up above the moved one.
                    ProductTreeServiceProxyer.Instance().MoveTreeNode(followerItem, movedItem);
                    FocusedNodeEntity = FindNodeBy(movedItem.Id);
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// 锁定节点
        /// </summary>
        public void LockTreeNode(string dataId)
        {
            // The action is declared as null first so that the lambda can call itself recursively.
            Action<MTreeNodeEntity, bool> LockTreeAction = null;
            LockTreeAction = async (curNode, isAll) =>
            {
                // Nodes with State 1, empty placeholder nodes, and nodes with bit 2 of State set
                // whose OwnerId differs from the current project's service key are left untouched,
                // together with their subtrees.
                if (curNode.State == 1)
                {
                    return;
                }
                if (curNode.State == Global.EmptyNode)
                {
                    return;
                }
                if ((curNode.State & 2) == 2 && curNode.OwnerId != SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key)
                {
                    return;
                }
                curNode.State = 0;
                // XOR only clears the flag because it is checked first; XOR on an unset flag would
                // set it instead.
                if (((int)curNode.Style & (int)TreeNodeStyle.IsUnLocked) == (int)TreeNodeStyle.IsUnLocked)
                {
                    curNode.Style ^= TreeNodeStyle.IsUnLocked;
                }
                // isAll comes from TryRefreshTreeNode on the starting node; when false only the
                // starting node itself is changed.
                if (isAll)
                {
                    var children = curNode.SubNodes;
                    foreach (var node in children)
                    {
                        var isSuccess = CooperatingServiceProxyer.Instance().TryRefreshTreeNode(node, out string caption, out bool nodeisDeleted, out bool isRepart);
                        if (isSuccess)
                        {
                            // A child reported as deleted keeps its subtree as is and only takes
                            // its caption from the local data, if that data can still be found.
                            if (nodeisDeleted)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem dataItem))
                                {
                                    node.Name = dataItem.GetCaptionOfNode();
                                }
                            }
                            else
                            {
                                node.Name = caption;
                                // When the refresh succeeds, the recursion goes to the child's own
                                // subnodes, not to the child, so the child's State and style are
                                // not changed here; when isRepart is true the whole branch below
                                // it is skipped.
                                if (!isRepart)
                                {
                                    foreach (var prevNode in node.SubNodes)
                                    {
                                        LockTreeAction(prevNode, isAll);
                                    }
                                }
                            }
                        }
                        else
                        {
                            //刷新节点名称
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem dataItem))
                            {
                                //先去判断是否为本地的私有锁，如是私有锁则跳过刷新，并且不需要递归修改节点
                                if ((node.State & 2) == 2 && node.OwnerId != SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key)
                                {
                                    // This continue also skips the recursive call below, so the
                                    // subtree under such a node is not changed.
                                    continue;
                                }
                                if (node.Name != dataItem.Value)
                                {
                                    // The name is compared with the item's Value but replaced with
                                    // the relation or node caption.
                                    node.Name = (dataItem.GetDataType() == EnumDataType.RelationShip) ? dataItem.GetRelationNodeCaption() : dataItem.GetCaptionOfNode();
                                }
                            }
                            LockTreeAction(node, isAll);
                        }
                    }
                }
            };
            // The target node is refreshed first, and its out values drive the recursive pass; a
            // failed refresh keeps the old name but still runs the action.
            var curNode = FindNodeBy(dataId);
            if (curNode != null)
            {
                var isSuccess = CooperatingServiceProxyer.Instance().TryRefreshTreeNode(curNode, out string caption, out bool nodeisDeleted, out bool isAll);
                if (isSuccess)
                {
                    curNode.Name = caption;
                }
                LockTreeAction(curNode, isAll);
            }
        }

        /// <summary>
        /// 解锁节点
        /// isUnlockChild-是否递归解锁子节点
        /// exceptLock-是否刷新为全局锁定
        /// </summary>
        public void UnlockTreeNode(string dataId = "", bool isUnlockChild = false, bool exceptLock = false)
        {
            //递归子节点解锁
            Action<MTreeNodeEntity> UnLockTreeAction = null;
            // Marks a node and, recursively, all its children whose State is not 1 as unlocked,
            // setting State 32 and the IsUnLocked style flag; empty placeholder nodes stop the
            // descent.
            UnLockTreeAction = (curNode) =>
            {
                if (curNode.State == Global.EmptyNode)
                {
                    return;
                }
                curNode.State = 32;
                curNode.Style |= TreeNodeStyle.IsUnLocked;
                var children = curNode.SubNodes.Where(o => o.State != 1);
                if (children != null && children.Count() > 0)
                {
                    foreach (var node in children)
                    {
                        UnLockTreeAction(node);
                    }
                }
            };
            //递归解锁自上往下
            Action<MTreeNodeEntity> UnLockAllAction = null;
            // Walks the whole tree from the top and unlocks only non-virtual nodes whose State is
            // 0, then keeps descending into the children whose State is not 1.
            UnLockAllAction = (curNode) =>
            {
                if (curNode.State == Global.EmptyNode)
                {
                    return;
                }
                if (curNode.State == 0 && !curNode.VirtualNode)
                {
                    // With exceptLock, a node is unlocked only when IsUnLock allows it; otherwise
                    // only its caption is refreshed from the cooperating service and it keeps
                    // State 0.
                    if (exceptLock)
                    {
                        if (IsUnLock(curNode))
                        {
                            curNode.Name = GARVELIO.MelveRel.Extend.ExtendMethodService.GetNodeCaption(curNode);
                            UnLockTreeAction(curNode);
                        }
                        else
                        {
                            //刷新节点名称
                            var isSuccess = CooperatingServiceProxyer.Instance().TryRefreshTreeNode(curNode, out string caption, out bool nodeisDeleted, out bool isAll);
                            if (isSuccess)
                            {
                                curNode.Name = caption;
                            }
                        }
                    }
                    else
                    {
                        curNode.Name = GARVELIO.MelveRel.Extend.ExtendMethodService.GetNodeCaption(curNode);
                        UnLockTreeAction(curNode);
                    }
                }

                // Children already unlocked by UnLockTreeAction now have State 32, so this pass
                // visits them without renaming them again.
                var children = curNode.SubNodes.Where(o => o.State != 1);
                if (children != null && children.Count() > 0)
                {
                    foreach (var node in children)
                    {
                        UnLockAllAction(node);
                    }
                }
            };
            //通过ID获得节点
            if (string.IsNullOrEmpty(dataId))
            {
                // With no data id, the walk starts from the first root whose OwnerId equals this
                // fixed owner id; if no root has it, nothing changes.
                var rootNode = this.DataSource.FirstOrDefault(o=>o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
                if (rootNode==null)
                {
                    return;
                }
                UnLockAllAction(rootNode);
            }
            else
            {
                var curNode = FindNodeBy(dataId);
                if (curNode != null)
                {
                    // A given node is unlocked whatever its current State, unlike the recursive
                    // actions, which check State first; its children change only when
                    // isUnlockChild is true.
                    curNode.State = 32;
                    curNode.Style |= TreeNodeStyle.IsUnLocked;
                    curNode.Name = GARVELIO.MelveRel.Extend.ExtendMethodService.GetNodeCaption(curNode);
                    if (isUnlockChild)
                    {
                        UnLockTreeAction(curNode);
                    }
                }
            }
        }

        #endregion

        #region 保护方法
        /// <summary>
        /// Builds the stereotype suffix shown after an element or package caption; other data
        /// types, or the display switch IsShowStereotype being off, give false and a null caption.
        /// </summary>
        protected bool TryGetAssembleStereotypes(DataItem dataItem, out string caption)
        {
            caption=null;
            if (!IsShowStereotype)
            {
                return false;
            }
            if (dataItem.GetDataType() != EnumDataType.Element && dataItem.GetDataType() != EnumDataType.Package)
            {
                return false;
            }
            if(dataItem.TryGetDataProperty("Applied Stereotype",out DataProperty property))
            {
                // Because the caption starts as a single space, the method returns true whenever
                // the property exists, even if no id resolves.
                caption = " ";
                // The property holds ';'-separated data or schema ids, and ids that do not resolve
                // are skipped.
                string[] dataIds= property.Value.ToListBySplit(';');
                foreach (var id in dataIds)
                {
                    if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem dataItem1))
                    {
                        // Each resolved id appends its value in guillemets; for example two ids
                        // resolving to X and Y give " «X»«Y»".
                        caption = caption + "«" + dataItem1.Value + "»";
                    }
                    else if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, id, out SchemaDataItem schema))
                        caption = caption + "«" + schema.Name + "»";
                }
            }
            return !string.IsNullOrEmpty( caption);
        }
        /// <summary>
        /// A null entity is ignored; otherwise the node's data item is shown in the property panel,
        /// and the diagram-creation button is enabled according to IsEnableBy.
        /// </summary>
        protected void OnFocusedNodeChanged(MTreeNodeEntity entity)
        {
            if (entity==null)
            {
                return;
            }
            var item = entity.TransfromDataItem();
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(item);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnCreateDiagram", IsEnableBy(entity), true);
        }

        /// <summary>
        /// Depth-first search by node Id (not DataId) that returns the sibling just before the
        /// match when isFront is true, or just after it when it is false, and null at either end of
        /// the level; for siblings A, B, C and the Id of B, isFront gives A and otherwise C.
        /// </summary>
        protected MTreeNodeEntity FindBrotherNodeBy(string Id, bool isFront = true)
        {
            Func<MTreeNodeEntity, MTreeNodeEntity> RecursionFindNode = null;
            RecursionFindNode = (parent) =>
            {
                for (int index = 0; index < parent.SubNodes.Count; index++)
                {
                    if (parent.SubNodes[index].Id == Id)
                    {
                        if (isFront)
                        {
                            if (index == 0)
                            {
                                return null;
                            }
                            return parent.SubNodes[index - 1];
                        }
                        if (index == parent.SubNodes.Count - 1)
                        {
                            return null;
                        }
                        return parent.SubNodes[index + 1];
                    }
                    // The search descends into each child before moving on to the next sibling, so
                    // the first match in pre-order wins.
                    var findNode = RecursionFindNode(parent.SubNodes[index]);
                    if (findNode != null)
                    {
                        return findNode;
                    }
                }
                return null;
            };

            for (int index = 0; index < this.DataSource.Count; index++)
            {
                if (this.DataSource[index].Id == Id)
                {
                    if (isFront)
                    {
                        if (index == 0)
                        {
                            return null;
                        }
                        return DataSource[index - 1];
                    }
                    if (index == DataSource.Count - 1)
                    {
                        return null;
                    }
                    return DataSource[index + 1];
                }
                var findNode = RecursionFindNode(this.DataSource[index]);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the node to show after the matching node goes away: the next sibling if there is
        /// one, otherwise the previous one, otherwise the parent; for children A, B, C a match on C
        /// gives B, and a sole child gives its parent.
        /// </summary>
        protected MTreeNodeEntity FindNextNodeBy(string dataId)
        {
            Func<MTreeNodeEntity, MTreeNodeEntity> RecursionFindNode = null;
            RecursionFindNode = (parent) =>
            {
                for (int index = 0; index < parent.SubNodes.Count; index++)
                {
                    if (parent.SubNodes[index].DataId == dataId)
                    {
                        if (index >= 0 && index < parent.SubNodes.Count - 1)
                            return parent.SubNodes[index + 1];
                        if (index == parent.SubNodes.Count - 1 && index > 0)
                            return parent.SubNodes[index - 1];
                        return parent;
                    }
                    var findNode = RecursionFindNode(parent.SubNodes[index]);
                    if (findNode != null)
                    {
                        return findNode;
                    }
                }
                return null;
            };

            for (int index = 0; index < this.DataSource.Count; index++)
            {
                // At the top level the match is made against Id, and a single root with nothing
                // beside it gives null because there is no parent to fall back on.
                if (this.DataSource[index].Id == dataId)
                {
                    if (index >= 0 && index < DataSource.Count - 1)
                        return DataSource[index + 1];
                    if (index == DataSource.Count - 1 && index > 0)
                        return DataSource[index - 1];
                    return null;
                }
                var findNode = RecursionFindNode(this.DataSource[index]);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order search of the DataSource tree by DataId that returns the first matching node,
        /// or null when none matches.
        /// </summary>
        protected MTreeNodeEntity FindNodeBy(string dataId)
        {
            Func<MTreeNodeEntity, MTreeNodeEntity> RecursionFindNode = null;
            RecursionFindNode = (parent) =>
            {
                foreach (var item in parent.SubNodes)
                {
                    if (item.DataId == dataId)
                    {
                        return item;
                    }
                    var node = RecursionFindNode(item);
                    if (node != null)
                    {
                        return node;
                    }
                }
                return null;
            };
            foreach (var item in DataSource)
            {
                if (item.DataId == dataId)
                {
                    return item;
                }
                var findNode = RecursionFindNode(item);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取绑定到指定数据的所有树节点（含副本）
        /// </summary>
        protected List<MTreeNodeEntity> GetTreeNodeEntitiesByDataId(string dataId)
        {
            // Unlike FindNodeBy, this returns every node in AllDataSource bound to the data id,
            // copies included, and an empty list when there is none.
            return AllDataSource.FindAll(o => o.DataId == dataId);
        }

        /// <summary>
        /// Finds the parent of the node with this Id; roots and ids that do not match any node both
        /// give null.
        /// </summary>
        protected MTreeNodeEntity FindParentNodeBy(string nodeId)
        {
            Func<MTreeNodeEntity, MTreeNodeEntity> RecursionFindNode = null;
            RecursionFindNode = (parent) =>
            {
                foreach (var item in parent.SubNodes)
                {
                    if (item.Id == nodeId)
                    {
                        return parent;
                    }
                    var node = RecursionFindNode(item);
                    if (node != null)
                    {
                        return node;
                    }
                }
                return null;
            };
            foreach (var item in DataSource)
            {
                if (item.Id == nodeId)
                {
                    // A match at root level returns null at once, since a root has no parent node.
                    return null;
                }
                var findNode = RecursionFindNode(item);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }
        #endregion



    }
}
