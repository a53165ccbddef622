/*
 * Decides whether the focused tree node may move up or down, keeps the flat AllDataSource list in
 * step with node adds, edits and deletions, and applies cooperative lock state to nodes.
 * ResetTreeNodeState reads lock and add records from CooperatingServiceProxyer and passes each
 * matching node to RecursiveChildNodesState, which rewrites State and the lock-opacity Style flag
 * and may descend into children. RemoveTreeNode searches a subtree for a data id, detaches the
 * first match and routes it through UpdateAllDataSource. Other helpers climb parent or owner
 * chains to find a lock held by the current user or an enclosing time event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.Tree.ViewModels
{
    public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        #region #### 获取树节点各项数据源 ####

        #region #### 上移 下移 ####
        /// <summary>
        /// 是否可上移
        /// </summary>
        /// <returns></returns>
        protected bool IsAllowMoveUp()
        {
            //必须要有焦点元素
            if (FocusedNodeEntity == null)
            {
                return false;
            }

            //该元素不能操作移动时
            if (!IsEnableBy(FocusedNodeEntity))
            {
                return false;
            }
            // The up check passes true and the down check passes false to FindBrotherNodeBy. When
            // no sibling is returned, both following branches fail and the result is false.
            var sameEntity = FindBrotherNodeBy(FocusedNodeEntity.Id, true);
            // Nodes whose KindID generalizes from the Region schema are never movable, even when a
            // sibling exists.
            if (FocusedNodeEntity != null
                && sameEntity != null
                && FocusedNodeEntity.KindID.IsGeneralizationFrom("Region".ToSchemaId()))
            {
                return false;
            }

            // The move is allowed only when the sibling matches on State, KindID and Pid. For
            // example, a node with State 0 next to a sibling with State 2 cannot move.
            if (FocusedNodeEntity != null && sameEntity != null
                && FocusedNodeEntity.State == sameEntity.State
                && FocusedNodeEntity.KindID == sameEntity.KindID
                && FocusedNodeEntity.Pid == sameEntity.Pid)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否可下移
        /// </summary>
        /// <returns></returns>
        protected bool IsAllowMoveDown()
        {
            //必须要有焦点元素
            if (FocusedNodeEntity == null)
            {
                return false;
            }

            //该元素不能操作移动时
            if (!IsEnableBy(FocusedNodeEntity))
            {
                return false;
            }
            // Same rules as the up check, with false selecting the sibling on the other side.
            var sameEntity = FindBrotherNodeBy(FocusedNodeEntity.Id, false);
            if (FocusedNodeEntity != null
                && sameEntity != null
                && FocusedNodeEntity.KindID.IsGeneralizationFrom("Region".ToSchemaId()))
            {
                return false;
            }

            if (FocusedNodeEntity != null && sameEntity != null
                && FocusedNodeEntity.State == sameEntity.State
                && FocusedNodeEntity.KindID == sameEntity.KindID
                && FocusedNodeEntity.Pid == sameEntity.Pid)
            {
                return true;
            }

            return false;
        }
        #endregion

        #endregion

        /// <summary>
        /// 底图是否启用
        /// </summary>
        /// <returns></returns>
        private bool IsVisibleOfProfile()
        {
            // Only the first root in DataSource is inspected. An empty or null DataSource, or a
            // null first root, yields false.
            if (DataSource != null && DataSource.Count > 0)
            {
                var root = DataSource[0];
                if (root == null)
                {
                    return false;
                }

                foreach (var node in root.SubNodes)
                {
                    // One direct child with State exactly 1 is enough; deeper levels are not
                    // searched.
                    if (node.State == 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="entity"></param>
        protected void UpdateAllDataSource(MTreeNodeEntity entity, UpdateKind kind)
        {
            // Add appends without checking for an existing DataId, so repeated adds leave
            // duplicates. Any kind other than Add or Modify removes the entity together with all
            // its descendants.
            if (kind == UpdateKind.Add)
            {
                AllDataSource.Add(entity);
            }
            else if (kind == UpdateKind.Modify)
            {
                // Modify replaces every entry sharing the DataId with the single new entity; if
                // none existed, this behaves as an add.
                AllDataSource.RemoveAll(o => o.DataId == entity.DataId);
                AllDataSource.Add(entity);
            }
            else
            {
                //递归移除其所有子项
                RecursiveRemove(entity);
            }
        }

        /// <summary>
        /// 处理协同状态
        /// </summary>
        /// <returns></returns>
        protected async Task ResetTreeNodeState()
        {
            if (Global.IsProfileMode)
            {
                return;
            }

            // Lock styling applies only outside profile mode and in full-project cooperation; in
            // any other mode node states are left as they are.
            if (DataStorageService.Instance().ProjectMode != ProjectMode.FullProjectCooperate)
            {
                return;
            }
            foreach (var lockDetail in CooperatingServiceProxyer.Instance().AllLockingInfo)
            {
                // Lock records with no matching node, or for which TryRefreshTreeNode fails, are
                // skipped. The out values are passed in the order isCurrentLock, isLock, so
                // isCurrentLock drives lockChild and isLock drives isCurrent.
                var node = FindNodeBy(lockDetail.LockDataId);
                // 刷新父域节点
                if (node != null && CooperatingServiceProxyer.Instance().TryRefreshTreeNode(node, out string name,
                        out bool isLock, out bool isCurrentLock))
                {
                    node.Name = name;
                    await RecursiveChildNodesState(node, isCurrentLock, isLock);
                }
            }

            #region 处理添加状态

            // Each node recorded as newly added is reset to State 0 and loses its new-add marker;
            // ids with no node are ignored.
            foreach (var added in CooperatingServiceProxyer.Instance().AddInfo)
            {
                var node = FindNodeBy(added);
                if (node == null)
                {
                    continue;
                }

                node.State = 0;
                // The flag is XOR-ed only after testing that it is set, so the toggle always
                // clears it and never turns it on.
                if ((node.Style & TreeNodeStyle.MarkNewAdd) == TreeNodeStyle.MarkNewAdd)
                {
                    node.Style ^= TreeNodeStyle.MarkNewAdd;
                }
            }

            #endregion
        }

        /// <summary>
        /// 递归树中子节点的协同状态
        /// </summary>
        protected async Task RecursiveChildNodesState(MTreeNodeEntity curNode,bool lockChild,bool isCurrent)
        {
            //锁定动作来源于当前节点，then,当前节点的子节点也应与该节点的联动
            if (curNode.State != Global.EmptyNode && (curNode.State & (int)DataLockKind.Lock) != (int)DataLockKind.Lock)
            {
                // Nodes in the EmptyNode state or carrying the Lock bit keep their State. Any
                // other node is overwritten with 0 when isCurrent is true and with
                // LockInOtherProfile otherwise, which discards its earlier bits.
                curNode.State = isCurrent ? 0 : (int)DataLockKind.LockInOtherProfile;
            }


            // Opacity is added when the LockInOtherProfile, UnLock or Lock bit is set. It is
            // removed only when none of these is set and the flag is present; for example, a node
            // just reset to 0 that carries the flag loses it.
            if ((curNode.State & (int)DataLockKind.LockInOtherProfile) == (int)DataLockKind.LockInOtherProfile)
            {
                curNode.Style |= TreeNodeStyle.DataLockIconOpacity;
            }
            else if ((curNode.State & (int)DataLockKind.UnLock) == (int)DataLockKind.UnLock
                     || (curNode.State & (int)DataLockKind.Lock) == (int)DataLockKind.Lock)
            {
                curNode.Style |= TreeNodeStyle.DataLockIconOpacity;
            }
            else if ((curNode.Style & TreeNodeStyle.DataLockIconOpacity) == TreeNodeStyle.DataLockIconOpacity)
            {
                curNode.Style ^= TreeNodeStyle.DataLockIconOpacity;
            }

            //关联的子节点是否也应切换状态
            if (lockChild)
            {
                // Children are visited only when lockChild is true. A child with the UnLock or
                // Lock bit, or in the EmptyNode state, is skipped together with its whole subtree.
                foreach (var node in curNode.SubNodes)
                {
                    //已锁定的不做处理
                    if ((node.State & (int)DataLockKind.UnLock) == (int)DataLockKind.UnLock
                        || (node.State & (int)DataLockKind.Lock) == (int)DataLockKind.Lock
                        || node.State == Global.EmptyNode)
                    {
                        continue;
                    }

                    if (CooperatingServiceProxyer.Instance().TryRefreshTreeNode(node, out string childNodeName,
                            out bool childLock, out bool childCurrentLock))
                    {
                        node.Name = childNodeName;

                        // A child with its own lock record is restyled from that record, again in
                        // the order current-lock, then lock.
                        await RecursiveChildNodesState(node, childCurrentLock, childLock);
                    }
                    else
                    {
                        // A child without its own record inherits the parent's flags. Because
                        // lockChild is true on this path, the descent continues into that child's
                        // children.
                        await RecursiveChildNodesState(node, lockChild,isCurrent);
                    }
                }
            }
        }

        /// <summary>
        /// 递归子项
        /// </summary>
        /// <param name="node"></param>
        private void RecursiveRemove(MTreeNodeEntity node)
        {
            //移除当前项
            AllDataSource.Remove(node);
            // The node is removed from the list before its children. Each child is removed whether
            // or not the node itself was in the list.
            foreach (var subEntity in node.SubNodes)
            {
                RecursiveRemove(subEntity);
            }
        }

        #region #### IProductTreeService成员 ####

        /// <summary>
        /// 移除指定的树项
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dataId"></param>
        public void RemoveTreeNode(MTreeNodeEntity parent, string dataId)
        {
            try
            {
                // This is a depth-first search with an explicit stack. Parent is pushed first and
                // popped last, so the loop ends once parent's subtree is exhausted without a
                // match. With children A and B, B and its subtree are searched before A. Only the
                // first node with a matching DataId is removed, and any exception ends the search
                // silently.
                Stack<MTreeNodeEntity> stack = new Stack<MTreeNodeEntity>();
                var currentNode = parent;
                stack.Push(parent);
                while (stack.Count > 0)
                {
                    // Copying SubNodes into a list allows the match to be removed from
                    // currentNode.SubNodes while its children are being looped over.
                    var nodes = currentNode.SubNodes.ToList();
                    // 遍历当前节点的子项
                    if (nodes.Count > 0)
                    {
                        bool flag = false;
                        foreach (var node in nodes)
                        {
                            if (node.DataId == dataId)
                            {
                                currentNode.SubNodes.Remove(node);
                                // The Delete kind also strips the removed node's descendants from
                                // AllDataSource.
                                UpdateAllDataSource(node, UpdateKind.Delete);
                                // 母线-单个子节点删除，母线节点也要删除
                                if (currentNode.VirtualNode && currentNode.SubNodes.Count() == 0)
                                {
                                    // A virtual node left with no children is detached from its
                                    // own parent as well; this step does not touch AllDataSource.
                                    FindParentNodeBy(currentNode.Id).SubNodes.Remove(currentNode);
                                }

                                flag = true;
                                break;
                            }

                            stack.Push(node);
                        }

                        if (flag)
                            break;
                        // After a node's children have been scanned without a match, the most
                        // recently pushed node becomes current, so the last child is explored
                        // first.
                        currentNode = stack.Pop();
                    }
                    else
                    {
                        // A node without children adds nothing to the stack; the next stacked node
                        // is taken.
                        currentNode = stack.Pop();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion
        #region <<私有函数>>

        /// <summary>
        /// 递归查询绑定的当前用户锁定是否完毕
        /// </summary>
        /// <param name="entity">查询的节点</param>
        /// <returns>true-释放完成 false-释放未完成</returns>
        private bool IsUnLock(MTreeNodeEntity entity)
        {
            // The helper climbs iteratively. It returns false at the first node, starting with
            // entity itself, that has a lock record for the current user. It returns true once
            // FindParentNodeBy returns null above the root. For example, if entity is unlocked but
            // its parent is locked by the current user, the result is false.
            bool recursiveFind(MTreeNodeEntity node)
            {
                // 当前用户对该节点无锁定信息时，继续向上查找父节点
                while (!CooperatingServiceProxyer.Instance().AllLockingInfo.Exists(o =>
                           o.LockDataId == node.DataId
                           && o.LockAccount == CooperatingServiceProxyer.Instance().CurrentUser))
                {
                    node = FindParentNodeBy(node.Id);
                    if (node == null)
                        return true;
                }

                return false;
            }

            return recursiveFind(entity);
        }

        /// <summary>
        /// 折叠选择节点的所有子节点
        /// </summary>
        /// <param name="entity"></param>
        private void CollapseNode(MTreeNodeEntity entity)
        {
            // Only descendants are collapsed; entity's own IsExpanded is left unchanged.
            foreach (var item in entity.SubNodes)
            {
                item.IsExpanded = false;
                CollapseNode(item);
            }
        }

        #endregion

        private DataItem GetTimeEvent(DataItem dataItem)
        {
            DataItem timeEvent = null;
            // Climbs the owner chain through OwnerId, starting with dataItem itself. The first
            // item whose schema generalizes from TimeEvent is returned. The result is null when
            // dataItem is null or an owner lookup fails.
            while (dataItem is not null)
            {
                if (dataItem.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
                {
                    timeEvent = dataItem;
                    break;
                }
                else if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out dataItem))
                {
                    break;
                }
            }
            return timeEvent;
        }
    }
}
