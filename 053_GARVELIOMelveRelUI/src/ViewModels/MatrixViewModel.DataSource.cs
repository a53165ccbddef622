/*
 * Prepares the row and column data for the matrix view. Model-entity subtrees are marked as
 * virtual owner layers, which are hidden when the owner display mode is "None". Nodes are then
 * reordered, either by a remembered per-owner order or by name, converted to matrix nodes, and
 * given their saved collapse state. GetDataRelations splits the configured line items into a
 * shared RelationFillState and passes it to Relationfill twice, so relations are found with rows
 * as sources and with columns as sources. The legend and relation colors are reset separately from
 * the relations themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.Models;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 矩阵数据源：行列节点的整理（虚层、排序、折叠）和关联关系的生成
    /// </summary>
    public partial class MatrixViewModel
    {
        /// <summary>
        /// 展示过滤器（ShowTypeSource 的下标）
        /// </summary>
        private enum ShowTypeEnum
        {
            All,
            OnlyShowSpecifiedEndpoints,
            SpecifiedEndpointsNotDisplayed,
            OnlyAppearEndpoints,
            InOncDua
        }

        /// <summary>
        /// 关系方向（DirectionSource 的下标）：0 行到列，1 列到行，2 双向
        /// </summary>
        private enum DirectionEnum
        {
            LeftToRight,
            RightToLeft,
            Bidirectional
        }

        /// <summary>
        /// 按依赖条件的关系线登记矩阵的关系颜色（图例）
        /// </summary>
        private void GenerateRelationLineDataRegion()
        {
            // Clearing first keeps colors from earlier criteria from piling up in the legend.
            MelveRelMatrix.ClearRelationType();
            foreach (RelationLineItem item in GetRelationLineItemsByTagData())
            {
                MelveRelMatrix.AddRelationColor(item.Caption, item.LineColor);
            }
        }

        /// <summary>
        /// 清空上次填出的关联关系和图例项
        /// </summary>
        private void ClearRelationLineItem()
        {
            // Relationfill adds a legend entry only when its Id is absent, so stale entries would
            // persist without this clear.
            _legendItems.Clear();
            MelveRelMatrix.ClearRelation();
        }

        /// <summary>
        /// 模型实体节点及其下属的模型实体节点作为虚层展示
        /// </summary>
        private void RecursionVirtualConfig(MTreeNodeEntity node, List<MTreeNodeEntity> nodes)
        {
            // The node is marked before the loop, so an ownership cycle back to it is filtered out
            // by the !VirtualNode test rather than recursing forever.
            node.VirtualNode = true;
            foreach (var sub in nodes.FindAll(o => o.IsModelEntity && !o.VirtualNode && o.OwnerId == node.DataId))
            {
                RecursionVirtualConfig(sub, nodes);
            }
        }

        /// <summary>
        /// 填出行列之间的关联关系：行作源、列作目标一遍，列作源、行作目标一遍
        /// </summary>
        private DataRelation[] GetDataRelations(List<MTreeNodeEntity> rowNodes, List<MTreeNodeEntity> colNodes)
        {
            var el = new RelationFillState { dataRelations = new List<DataRelation>(), items = new List<DataItem>() };
            // With no line items, all three flags below end up false and no relations are
            // produced.
            var relationDatas = _relationLineItems ?? new List<RelationLineItem>();
            el.relations = relationDatas.Where(o => o.ClassicName == "关系" || o.CriterItemExpType == CriteriaItemType.relationship).ToList();
            el.properties = relationDatas.Where(o => o.ClassicName == "属性" || o.CriterItemExpType == CriteriaItemType.property).ToList();
            el.metaChainProperties = relationDatas.FindAll(o => o.CriterItemExpType == CriteriaItemType.propertyToOwner);
            el.existRelation = el.relations.Count > 0;
            el.existMetaChain = el.metaChainProperties.Count > 0;
            // Because of short-circuiting, the service is requested only when property items
            // exist; if it cannot be obtained, the whole property pass is skipped.
            el.existProperty = el.properties.Count > 0 && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out el.dataPropertyAccess);

            Relationfill(rowNodes, colNodes, ref el);
            // The duplicate checks in Relationfill keep an element seen from both sides from being
            // added twice under the same caption.
            Relationfill(colNodes, rowNodes, ref el);
            return el.dataRelations.ToArray();
        }

        /// <summary>
        /// 按所属显示方式处理虚层（所属节点）："None" 不展示所属节点，其他值照常展示
        /// </summary>
        private List<MTreeNodeEntity> FilterDataByOwnerDisplayMode(List<MTreeNodeEntity> nodes, List<string> types, string ownerDisplayMode, bool isIncludeSubtype)
        {
            // The comparison ignores case, so "none" also hides virtual nodes.
            if (string.Equals(ownerDisplayMode, "None", StringComparison.OrdinalIgnoreCase))
            {
                return nodes.FindAll(o => !o.VirtualNode);
            }
            return nodes;
        }

        /// <summary>
        /// 按记住的自定义顺序（所属 id -> 子节点 id 列表）重排同一所属下的节点；未记住的排在后面，保持原顺序
        /// </summary>
        private void ReorderingByName(List<MTreeNodeEntity> nodes, Dictionary<string, List<string>> order)
        {
            if (order == null || order.Count == 0)
            {
                return;
            }
            // Example: with order {"P": ["c","a"]} and nodes a, b, c owned by P, c gets 0, a gets
            // 1 and b gets int.MaxValue, giving c, a, b. A node with a null or unlisted owner
            // sorts to the end.
            var sorted = nodes.Select((node, index) => (node, index)).OrderBy(o =>
            {
                int pos = o.node.OwnerId != null && order.TryGetValue(o.node.OwnerId, out var ids) ? ids.IndexOf(o.node.DataId) : -1;
                return pos < 0 ? int.MaxValue : pos;
            }).ThenBy(o => o.index).Select(o => o.node).ToList();
            // The list is refilled in place so the caller's reference sees the new order.
            nodes.Clear();
            nodes.AddRange(sorted);
        }

        /// <summary>
        /// 按排序方式（Ascending/Descending，按名称）排序；Custom 或未设置时保持自定义顺序
        /// </summary>
        private void SortByRange(List<MTreeNodeEntity> nodes, string sortingMode, bool isRow)
        {
            List<MTreeNodeEntity> sorted;
            if (sortingMode == "Ascending")
            {
                // Names compare by the current culture, and OrderBy is stable, so equal names keep
                // their earlier order.
                sorted = nodes.OrderBy(o => o.Name, StringComparer.CurrentCulture).ToList();
            }
            else if (sortingMode == "Descending")
            {
                sorted = nodes.OrderByDescending(o => o.Name, StringComparer.CurrentCulture).ToList();
            }
            else
            {
                // Any other value, including null or "Custom", leaves the list as it is.
                return;
            }
            nodes.Clear();
            nodes.AddRange(sorted);
        }

        /// <summary>
        /// 树节点转成矩阵节点（转不成数据项的丢弃）
        /// </summary>
        private List<MatrixTreeNode> ConvertMTreeNodes2MatrixTreeNodes(List<MTreeNodeEntity> nodes)
        {
            // A node for which ToMatrixTreeNode returns null is dropped.
            return nodes.Select(ToMatrixTreeNode).Where(o => o != null).ToList();
        }

        /// <summary>
        /// 按记住的折叠节点设置展开状态
        /// </summary>
        private void CollegeOrExpandByPreset(List<MatrixTreeNode> nodes, List<string> collapsedIds)
        {
            foreach (var node in nodes)
            {
                // Every node's state is overwritten: listed IDs collapse and all others expand.
                node.IsExpand = !collapsedIds.Contains(node.ID);
            }
        }
    }

    /// <summary>
    /// 矩阵用的树数据
    /// </summary>
    internal static class TreeListDataCacheServiceMatrixExtend
    {
        /// <summary>
        /// 当前工程模型树的全部节点（平铺，不含 Profile 等辅助资源）
        /// </summary>
        public static List<MTreeNodeEntity> GenerateTreeDataSourceExceptProfile(this TreeListDataCacheService service)
        {
            service.GenerateFullTreeDataSource(out var allDataList);
            // Returns the list produced through the out parameter; the call's own return value is
            // not used.
            return allDataList;
        }
    }
}
