/*
 * Comparers for sorting and matching tree, matrix, schema and data entries. Most orderings are
 * passed to CompareDataItemAB or CompareSchemaAB on the current work, along with a schema
 * sort-value dictionary. Each comparer class loads that dictionary lazily on its first Compare and
 * keeps it in its own static field. SchemaPropertyCompare instead ranks property names from a
 * fixed table. The equality comparer and the name comparer at the end use only the node's own
 * fields.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService {
    public class DataItemCompare : IComparer<DataItem> {
        /// <summary>
        /// Static, so all instances of this comparer share one dictionary. It is fetched once and
        /// then reused, and while it stays null each Compare asks the current work again.
        /// </summary>
        private static Dictionary<string, int> dic;
        public int Compare(DataItem x, DataItem y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            return SingleApp.Instance().CurrentWork.CompareDataItemAB(x.SchemaId, y.SchemaId, x.SortIndex, y.SortIndex, x.Value, y.Value, dic);
        }
    }

    public class CustomizationCompare : IComparer<CustomizationItem> {
        private static Dictionary<string, int> dic;
        public int Compare(CustomizationItem x, CustomizationItem y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            return SingleApp.Instance().CurrentWork.CompareSchemaAB(x.Id, y.Id, dic);
        }
    }

    public class MetaDiagramCompare : IComparer<MetaDiagram> {
        private static Dictionary<string, int> dic;
        public int Compare(MetaDiagram x, MetaDiagram y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            return SingleApp.Instance().CurrentWork.CompareSchemaAB(x.Id, y.Id, dic);
        }
    }

    public class SchemaPropertyCompare : IComparer<SchemaPropertyItem> {
        public int Compare(SchemaPropertyItem x, SchemaPropertyItem y) {

            // Names found in the table rank from 0 to 19, while any other name, or a null name,
            // keeps 100 and so sorts after them. For example, "type" (2) against "owner" (3) gives
            // -1, and an unknown name against "name" gives 100 against 0, so 1.
            int xOrder = 100;
            int yOrder = 100;//后面的默认权重为100，之前100个是手动排序的，后面动态才数据排序

            if (x.Name != null && dic.TryGetValue(x.Name, out int xValue)) {
                xOrder = xValue;
            }

            if (y.Name != null && dic.TryGetValue(y.Name, out int yValue)) {
                yOrder = yValue;
            }

            // 根据 Order 字段进行比较
            if (xOrder == yOrder)
                return 0;
            if (xOrder > yOrder)
                return 1;
            return -1;
        }

        // 静态字典，显式初始化
        private static Dictionary<string, int> dic = new Dictionary<string, int>
        { 
            { "name", 0 },
            { "qualifiedName", 1 },
            { "type", 2 },
            { "owner", 3 },
            { "defaultValue", 4 },
            { "multiplicity", 5 },
            { "Applied Stereotype", 6 },
            { "visibility", 7 },
            { "behavior", 8 },
            { "useCase", 9},
            { "isLeaf", 10 },
            { "isActive", 11 },
            { "isAbstract", 12 },
            { "isReadOnly", 13 },
            { "isStatic", 14 },
            { "isDerived", 15 },
            { "isOrdered", 16 },
            { "isUnique", 17 },
            { "Image", 18 },
            { "To Do", 19 }
        };
    }

    public class MapsetModelCompare : IComparer<MapSetModel> {
        private static Dictionary<string, int> dic;
        public int Compare(MapSetModel x, MapSetModel y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues( out dic);
            }
            return SingleApp.Instance().CurrentWork.CompareDataItemAB(x.SchemaId, y.SchemaId, x.SortIndex, y.SortIndex, x.Value, y.Value, dic);
        }
    }
    public class DataItemNameCompare : IComparer<DataItem> {
        private static Dictionary<string, int> dic;
        public int Compare(DataItem x, DataItem y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            // Passes 0 for both sort indexes, so the items' SortIndex values never reach the
            // comparison; only the schema ids and values are given.
            return SingleApp.Instance().CurrentWork.CompareDataItemAB(x.SchemaId, y.SchemaId, 0, 0, x.Value, y.Value, dic);
        }
    }

    public class MTreeNodeEqualityCompare : IEqualityComparer<MTreeNodeEntity> {
        public bool Equals(MTreeNodeEntity x, MTreeNodeEntity y) {
            // An empty or null DataId on either side makes the nodes unequal, even to themselves;
            // otherwise both DataId and OwnerId must match.
            if (string.IsNullOrEmpty(x.DataId) || string.IsNullOrEmpty(y.DataId)) {
                return false;
            }
            if (x.DataId == y.DataId && x.OwnerId == y.OwnerId) {
                return true;
            }
            return false;
        }

        public int GetHashCode(MTreeNodeEntity obj) {
            return obj == null ? 0 : obj.ToString().GetHashCode();
        }
    }

    public class MatrixNodeCompare : IComparer<MatrixNodeData> {
        private static Dictionary<string, int> dic;
        public int Compare(MatrixNodeData x, MatrixNodeData y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            // Null names are passed as empty strings, so the comparison never receives null.
            return SingleApp.Instance().CurrentWork.CompareSchemaAB(x.Type, y.Type, x.Name ?? "", y.Name ?? "", dic);
        }
    }

    public class MTreeEntityCompare : IComparer<MTreeNodeEntity> {
        private static Dictionary<string, int> dic;
        public int Compare(MTreeNodeEntity x, MTreeNodeEntity y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            // A node whose State is exactly DELETED sorts after one that carries the NEW or INIT
            // flag: x DELETED against y NEW returns 1. The next check mirrors this with -1.
            if(x.State == TreeState.DELETED) {
                if ((y.State & TreeState.NEW) == TreeState.NEW ||(y.State & TreeState.INIT) == TreeState.INIT) {
                    return 1;
                }
            }

            if (y.State == TreeState.DELETED) {
                if ((x.State & TreeState.NEW) == TreeState.NEW || (x.State & TreeState.INIT) == TreeState.INIT) {
                    return -1;
                }
            }
            // All other pairs, including a deleted node against one without those flags, fall
            // through to ordering by kind, index and name.
            return SingleApp.Instance().CurrentWork.CompareDataItemAB( x.KindID, y.KindID, x.Index, y.Index, x.Name ?? "", y.Name ?? "", dic);
        }
    }

    public class DifferentNodeEntityCompare : IComparer<DifferentNodeEntity> {
        private static Dictionary<string, int> dic;
        public int Compare(DifferentNodeEntity x, DifferentNodeEntity y) {
            if (dic == null) {
                SingleApp.Instance().CurrentWork.TryGetSchemaSortValues(out dic);
            }
            return SingleApp.Instance().CurrentWork.CompareDataItemAB(x.KindID, y.KindID, x.Index, y.Index, x.Name ?? "", y.Name ?? "", dic);
        }
    }

    public class MTreeEntityNameCompare : IComparer<MTreeNodeEntity> {
        /// <summary>
        /// string.Compare uses the current culture's rules, so the order can differ between
        /// cultures.
        /// </summary>
        public int Compare(MTreeNodeEntity x, MTreeNodeEntity y) {
            // A null name sorts first.
            return string.Compare(x.Name, y.Name);
        }
    }
}
