/*
 * Tree-node actions for the matrix view: moving, sorting and custom-ordering rows or columns,
 * deleting or removing selected nodes, showing properties, swapping axes and toggling header
 * visibility, plus static helpers that reshape node lists. Most actions read the current selection
 * from MelveRelMatrix, change the view first and then record the change through GetPropertyInfo,
 * RefreshProperty or a business command. Multi-step actions sit between BeginTransactionCommandSet
 * and EndTransactionCommandSet so their steps are grouped. The shared fields orderRow and orderCol
 * map a parent ID to its children's IDs in display order and are serialized to JSON.
 * ResetNodeOrder later consumes a map of that shape, and removeItemsRow and removeItemsCol
 * accumulate removed IDs across calls.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.Models;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        #region 私有方法

        /// <summary>
        /// Moves the selected node in the view, then rebuilds the saved order for the first
        /// selected node's parent from the siblings' current positions, so MoveTreeNode must run
        /// before the order is read.
        /// </summary>
        private void OnMoveUpDown(Boolean isUp)
        {
            // The transaction is closed at the end on every path, including when nothing is
            // selected.
            WholeCommandService.Instance().BeginTransactionCommandSet("数据移动");
            MelveRelMatrix.MoveTreeNode(isUp);

            MatrixTreeNode node = null;
            List<MatrixTreeNode> selectNodes = MelveRelMatrix.GetSelectedNode();
            if (selectNodes?.Count > 0)
            {
                node = selectNodes[0];
            }
            if (node != null)
            {
                // orderRow is created on first use; entries for other parents are kept and only
                // this parent's list is replaced.
                if (orderRow == null)
                    orderRow = new Dictionary<string, List<string>>();
                if (!orderRow.ContainsKey(node.PID))
                {
                    orderRow[node.PID] = new List<string>();
                }
                // Cleared and refilled rather than appended, so repeated moves do not duplicate
                // IDs; with siblings A, B, C and C moved up, the list becomes [A, C, B].
                orderRow[node.PID].Clear();
                // A root node has no Parent, so its siblings are the tree's top-level Nodes, but
                // the key is still node.PID.
                if (node.Parent == null)
                {
                    foreach (MatrixTreeNode catalog in node.Tree.Nodes)
                    {
                        orderRow[node.PID].Add(catalog.ID);
                    }
                }
                else
                {
                    foreach (MatrixTreeNode catalog in node.Parent.Nodes)
                    {
                        orderRow[node.PID].Add(catalog.ID);
                    }
                }

                List<Command.PropertyInfo> propertys = new List<Command.PropertyInfo>();
                // The whole orderRow map is serialized, not just this parent's entry, so orders
                // saved for other parents travel in the same value.
                var propRow = GetPropertyInfo("rowCustomOrder", JsonConvert.SerializeObject(orderRow));
                if (propRow != null)
                {
                    propertys.Add(propRow);
                }
                Command.PropertyInfo pRow = GetPropertyInfo("rowSortingMode", "Custom");
                if (pRow != null)
                {
                    propertys.Add(pRow);
                }
                // Runs the business-side move with the node ID and direction after the view has
                // already been updated.
                BusinessCommandService.Instance().ExecuteCommand(new MatrixMoveRowOrColumnCommand(MainData, node.ID, isUp, true));
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// Sorts in the view, then records the sorting mode for one axis only: columns when only
        /// columns are selected, rows when only rows are selected; with both or neither selected,
        /// no property is refreshed even though the view was sorted.
        /// </summary>
        private void OnOrder(Boolean isAsc)
        {
            MelveRelMatrix.SortTreeNode(isAsc);
            var mode = "Ascending";
            if (!isAsc)
            {
                mode = "Descending";
            }
            List<MatrixTreeNode> selectRowNodes = MelveRelMatrix.GetSelectedRowNodes();
            List<MatrixTreeNode> selectColumnNodes = MelveRelMatrix.GetSelectedColumnNodes();
            // Example: no rows and two columns selected with isAsc false sets columnSortingMode to
            // "Descending" and returns.
            if (selectRowNodes == null || selectRowNodes.Count == 0)
            {
                if (selectColumnNodes?.Count > 0)
                {
                    RefreshProperty("columnSortingMode", mode);
                    return;
                }
            }
            if (selectColumnNodes == null || selectColumnNodes.Count == 0)
            {
                if (selectRowNodes?.Count > 0)
                {
                    RefreshProperty("rowSortingMode", mode);
                    return;
                }
            }
        }

        /// <summary>
        /// Captures the current display order of the whole selected axis as its custom order, using
        /// the same one-axis selection rule as OnOrder.
        /// </summary>
        private void OnCustom()
        {
            // Walks the nodes depth first and appends each ID to the list under its PID, so each
            // list holds one parent's children in display order; a node with a null PID is skipped
            // together with its whole subtree.
            void getTreeNodeOrder(MatrixTreeNode[] treeNodes, Dictionary<string, List<string>> order)
            {
                // An empty child array, as for a leaf, ends the recursion.
                if (treeNodes != null && treeNodes.Length == 0)
                {
                    return;
                }
                foreach (MatrixTreeNode node in treeNodes)
                {
                    if (node.PID != null)
                    {
                        if (!order.ContainsKey(node.PID))
                        {
                            order[node.PID] = new List<string>();
                        }
                        order[node.PID].Add(node.ID);
                        // 递归
                        getTreeNodeOrder(node.Nodes.ToArray(), order);
                    }
                }
            }
            List<MatrixTreeNode> selectRowNodes = MelveRelMatrix.GetSelectedRowNodes();
            List<MatrixTreeNode> selectColumnNodes = MelveRelMatrix.GetSelectedColumnNodes();

            if (selectRowNodes == null || selectRowNodes.Count == 0)
            {
                if (selectColumnNodes?.Count > 0)
                {
                    // A new map replaces orderCol instead of being merged, so entries for nodes no
                    // longer shown are dropped.
                    orderCol = new Dictionary<string, List<string>>();
                    getTreeNodeOrder(MelveRelMatrix.GetHorNodes(), orderCol);
                    RefreshProperty("columnCustomOrder", JsonConvert.SerializeObject(orderCol));
                    RefreshProperty("columnSortingMode", "Custom");
                    return;
                }
            }
            if (selectColumnNodes == null || selectColumnNodes.Count == 0)
            {
                if (selectRowNodes?.Count > 0)
                {
                    orderRow = new Dictionary<string, List<string>>();
                    getTreeNodeOrder(MelveRelMatrix.GetVerNodes(), orderRow);
                    // Unlike the column branch, this call passes "ModifyMatrix" as a third
                    // argument.
                    RefreshProperty("rowCustomOrder", JsonConvert.SerializeObject(orderRow), "ModifyMatrix");
                    RefreshProperty("rowSortingMode", "Custom");
                }
            }
        }

        /// <summary>
        /// Deletes at most one thing, chosen in this order: a cell relation, then a row, then a
        /// column. Every chosen branch closes the transaction and returns true even if the data
        /// item is not found; false means nothing was selected.
        /// </summary>
        public Boolean OnDeleteTreeNode()
        {
            MatrixTreeNode columnTreeNode = null;
            MatrixTreeNode rowTreeNode = null;
            DataRelation dataRelation = null;

            //根节点不可删除
            List<MatrixTreeNode> selectColumnNodes = MelveRelMatrix.GetSelectedColumnNodes();
            List<MatrixTreeNode> selectRowNodes = MelveRelMatrix.GetSelectedRowNodes();
            DataRelation[] selectCellNodes = MelveRelMatrix.GetSelectedCellsRelations();
            if (selectColumnNodes?.Count > 0)
            {
                columnTreeNode = selectColumnNodes[0];
            }
            if (selectRowNodes?.Count > 0)
            {
                rowTreeNode = selectRowNodes[0];
            }
            // A cell relation is picked only when a row and a column are selected as well, so a
            // cell selection alone falls through to the row or column branches.
            if (columnTreeNode != null && rowTreeNode != null && selectCellNodes != null && selectCellNodes != null && selectCellNodes.Length != 0)
            {
                dataRelation = selectCellNodes[0];
            }
            WholeCommandService.Instance().BeginTransactionCommandSet("删除数据");
            if (dataRelation != null)
            {
                // If the relation's data item is not found in the current work, nothing is deleted
                // but true is still returned.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataRelation.ID, out DataItem relationData))
                {
                    //删除关系数据
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(relationData, TreeOperate.SelfDataDelete);
                    //从视图移除并更新展示数据
                    MelveRelMatrix.DeleteDataRelation(dataRelation.ID);
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return true;
            }

            if (rowTreeNode != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(rowTreeNode.ID, out DataItem rowData))
                {
                    //删除需求数据
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(rowData, TreeOperate.SelfDataDelete);

                    string rowId = rowTreeNode.ID;
                    // The Exists check keeps removeItemsRow free of duplicates, so the joined
                    // value lists each ID once, such as "r1;r2".
                    if (!removeItemsRow.Exists(o => o == rowId))
                    {
                        removeItemsRow.Add(rowId);
                    }
                    //保存属性
                    GetPropertyInfo("removeRowElement", string.Join(";", removeItemsRow));
                    //是否保存业务数据
                    BusinessCommandService.Instance().ExecuteCommand(new MatrixRemoveFormViewCommand(MainData, rowId, true));

                    //从视图移除并更新展示数据
                    MelveRelMatrix.DeletedNode(new MatrixTreeNode[] { rowTreeNode });
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return true;
            }

            // Unlike the row branch, this branch does not call DeleteTreeNode; it records the
            // column ID, runs the remove command and takes the node out of the view.
            if (columnTreeNode != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(columnTreeNode.ID, out DataItem columnData))
                {
                    string columnId = columnTreeNode.ID;
                    if (!removeItemsCol.Exists(o => o == columnId))
                    {
                        removeItemsCol.Add(columnId);
                    }
                    //保存属性
                    GetPropertyInfo("removeColumnElement", string.Join(";", removeItemsCol));
                    //是否保存业务数据
                    BusinessCommandService.Instance().ExecuteCommand(new MatrixRemoveFormViewCommand(MainData, columnId, false));

                    //从视图移除并更新展示数据
                    MelveRelMatrix.DeletedNode(new MatrixTreeNode[] { columnTreeNode });
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return true;
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
            return false;
        }

        /// <summary>
        /// Removes nodes from the view without deleting their data. Column and row are handled in
        /// turn, so one call can remove both. The result is the row ID if a row was selected, else
        /// the column ID, else an empty string.
        /// </summary>
        public string OnRemoveTreeNode()
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("从视图移除节点");
            string dataId = string.Empty;
            MatrixTreeNode columnTreeNode = null;
            MatrixTreeNode rowTreeNode = null;
            List<MatrixTreeNode> selectColumnNodes = MelveRelMatrix.GetSelectedColumnNodes();
            if (selectColumnNodes?.Count > 0)
            {
                columnTreeNode = selectColumnNodes[0];
            }
            if (columnTreeNode != null)
            {
                dataId = columnTreeNode.ID;
                string columnId = dataId;
                if (!removeItemsCol.Exists(o => o == columnId))
                {
                    removeItemsCol.Add(columnId);
                }
                //保存属性
                GetPropertyInfo("removeColumnElement", string.Join(";", removeItemsCol));
                //是否保存业务数据
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRemoveFormViewCommand(MainData, dataId, false));

                //从视图移除节点
                MelveRelMatrix.DeletedNode(new MatrixTreeNode[] { columnTreeNode });
            }

            List<MatrixTreeNode> selectRowNodes = MelveRelMatrix.GetSelectedRowNodes();
            if (selectRowNodes?.Count > 0)
            {
                rowTreeNode = selectRowNodes[0];
            }
            if (rowTreeNode != null)
            {
                dataId = rowTreeNode.ID;
                string rowId = dataId;
                if (!removeItemsRow.Exists(o => o == rowId))
                {
                    removeItemsRow.Add(rowId);
                }
                //保存属性
                GetPropertyInfo("removeRowElement", string.Join(";", removeItemsRow));
                //是否保存业务数据
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRemoveFormViewCommand(MainData, dataId, true));

                //从视图移除节点
                MelveRelMatrix.DeletedNode(new MatrixTreeNode[] { rowTreeNode });
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
            return dataId;
        }

        /// <summary>
        /// Opens the property form for the first selected node's data item and then asks the tree
        /// service to reposition that node with "Central"; nothing happens if there is no selection
        /// or the item is not found.
        /// </summary>
        public void OnShowProperty()
        {
            MatrixTreeNode node = null;
            List<MatrixTreeNode> selectNodes = MelveRelMatrix.GetSelectedNode();
            if (selectNodes?.Count > 0)
            {
                node = selectNodes[0];
            }
            if (node != null && SingleApp.Instance().CurrentWork.TryGetDataItem(node.ID, out var data))
            {
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(data);
                //尝试纠正节点位置
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(node.ID, "Central");
            }
        }

        private void OnDeleteTreeNodeCommand()
        {
            // treeList is regenerated only when OnDeleteTreeNode reports that a branch ran.
            if (OnDeleteTreeNode())
            {
                treeList = TreeListDataCacheService.Instance().GenerateTreeDataSourceExceptProfile();
            }
        }

        private void OnRemoveTreeNodeCommand()
        {
            // Unlike deletion, removal from the view leaves treeList as it is.
            OnRemoveTreeNode();
        }

        /// <summary>
        /// 行列互换
        /// </summary>
        private void OnChangeAxesCommand()
        {
            // The finally block closes the transaction even if ChangeAxes or the command throws.
            try
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("行列互换");
                ChangeAxes();
                BusinessCommandService.Instance().ExecuteCommand(new MatrixChangeAxesCommand(MainData));
            }
            finally
            {
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        private void OnHideScCommand()
        {
            // Hides the headers; OnShowScCommand passes true to show them again.
            SetHeadVisible(false);
        }

        private void OnShowScCommand()
        {
            SetHeadVisible(true);
        }

        #endregion

        /// <summary>
        /// Removes a node and, depth first, every entity whose OwnerId equals the removed one's
        /// DataId. FindAll returns a separate list, so removing from datas inside the loop does not
        /// disturb the iteration.
        /// </summary>
        internal static void RecursiveDeleteNode(MTreeNodeEntity parentNode, List<MTreeNodeEntity> datas)
        {
            datas.Remove(parentNode);
            foreach (var node in datas.FindAll(o => o.OwnerId == parentNode.DataId))
            {
                RecursiveDeleteNode(node, datas);
            }
        }

        /// <summary>
        /// 将节点的ID按照上次的顺序排序
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="order"></param>
        internal static void ResetNodeOrder(List<MTreeNodeEntity> datas, Dictionary<string, List<string>> order)
        {
            // For each owner in the map, its children are taken out of datas and appended again at
            // the end, first in saved order and then any unlisted children in their previous
            // order. Example: children [c, a, b] with saved order [a, b] are re-added as a, b, c.
            // IDs in the order that are no longer present are skipped. Owners handled later end up
            // after those handled earlier.
            if (order != null && order.Keys.Count > 0)
            {
                foreach (string ownerId in order.Keys)
                {
                    List<MTreeNodeEntity> children = datas.FindAll(o => o.OwnerId == ownerId);
                    datas.RemoveAll(o => o.OwnerId == ownerId);
                    if (children?.Count > 0)
                    {
                        foreach (string id in order[ownerId])
                        {
                            var node = children.Find(o => o.DataId == id);
                            if (node != null)
                            {
                                datas.Add(node);
                                children.Remove(node);
                            }
                        }
                        datas.AddRange(children);
                    }
                }
            }
        }

        /// <summary>
        /// 收缩已经干掉的树节点
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="collegedNodeIds"></param>
        internal static void ConstractCollegedTreeNode(List<MatrixTreeNode> datas, List<string> collegedNodeIds)
        {
            // Collapses each node whose ID is listed; IDs with no matching node are ignored, and
            // Find affects only the first match.
            if (collegedNodeIds != null && collegedNodeIds.Count > 0)
            {
                foreach (string id in collegedNodeIds)
                {
                    var node = datas.Find(o => o.ID == id);
                    if (node != null)
                    {
                        node.IsExpand = false;
                    }
                }
            }
        }

        /// <summary>
        /// 根据过滤模式过滤掉节点
        /// </summary>
        /// <param name="results"></param>
        /// <param name="types"></param>
        /// <param name="mode"></param>
        /// <param name="isIncludeSubtype"></param>
        /// <returns></returns>
        internal static List<MTreeNodeEntity> FilterTreeNodes(List<MTreeNodeEntity> results, List<string> types, string mode, bool isIncludeSubtype = false)
        {
            // In "Compact tree" mode a node of a listed kind is dropped when it has exactly one
            // child and that child's KindID matches none of the types; the child itself is kept.
            // The passed list is changed in place.
            if (mode == "Compact tree")
            {
                var removes = new List<string>();
                foreach (var item in results.Where(o => types.Contains(o.KindID)).ToList())
                {
                    var children = results.Where(o => o.Pid == item.Id).ToList();
                    if (children.Count == 1)
                    {
                        var child = children[0];
                        // FirstOrDefault yields null when no type passes IsGeneralizationFrom, and
                        // the second argument is the negation of isIncludeSubtype.
                        if (types.FirstOrDefault(p => child.KindID.IsGeneralizationFrom(p, !isIncludeSubtype)) == null)
                        {
                            removes.Add(item.Id);
                        }
                    }
                }
                results.RemoveAll(o => removes.Contains(o.Id));
            }
            else if (mode == "Full qualified name" || mode == "Hidden")
            {
                // Keeps only nodes whose kind matches a listed type, in a new list, and clears
                // every OwnerId so all nodes become top level. These entities are shared with the
                // caller's list, so the OwnerId changes are visible there too. Any other mode
                // value returns the input unchanged.
                results = results.Where(o => types.FirstOrDefault(p => o.KindID.IsGeneralizationFrom(p, !isIncludeSubtype)) != null).ToList();
                results.ForEach(o => o.OwnerId = string.Empty);
				if (mode == "Full qualified name")
				{
					// Names are replaced with what GetNameAndPath returns for each DataId, while
					// in "Hidden" mode names stay as they were.
					results.ForEach(o => o.Name = GARVELIO.MelveRel.Property.CommonMethod.GetNameAndPath(o.DataId));
                }
            }
            return results;
        }
    }
}
