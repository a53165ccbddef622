/*
 * Builds the relation list that the matrix view draws between source (row) nodes and target nodes,
 * and appends context menu sections for relations and navigation. Relationfill walks each
 * non-virtual source node through up to three passes: stored relation items, property values
 * holding target ids, and meta-chain walks. Each pass adds DataRelation entries to the shared
 * RelationFillState and each relation kind that qualifies to _legendItems. Dedup rules differ by
 * pass, so an earlier pass can stop a later one from adding the same relation name for the same
 * element. The two menu helpers append to contextMenu in call order.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;
using MelveRel.DiagramMap.Core;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// 填充数据关联关系
        /// </summary>
        /// <param name="sourceNodes"></param>
        /// <param name="targetNodes"></param>
        /// <param name="el"></param>
        private void Relationfill(List<MTreeNodeEntity> sourceNodes, List<MTreeNodeEntity> targetNodes, ref RelationFillState el)
        {
            foreach (MTreeNodeEntity rows in sourceNodes)
            {
                // Virtual nodes have no data item behind them and are skipped in every pass.
                if (rows.VirtualNode) { continue; }
                // Pass one uses stored relation items whose source is this node; it runs only when
                // el.existRelation is set and the lookup succeeds.
                if (el.existRelation && SingleApp.Instance().CurrentWork.TryGetDataItemBySource(rows.DataId, out el.items))
                {
                    foreach (DataItem sub in el.items)
                    {
                        string relName = string.Empty;
                        RelationLineItem relation = null;
                        // Only the first relation kind whose schema matches is used, so the order
                        // of el.relations decides the caption when several kinds match.
                        foreach (RelationLineItem r in el.relations)
                        {
                            if (((DataProperty)sub).SchemaId.IsGeneralizationFrom(r.Id, true, false))
                            {
                                relName = r.Caption;
                                relation = r;
                                break;
                            }
                        }
                        // relName is non-empty only when relation was set, so relation is non-null
                        // below. This pass dedups on the relation item's own Id plus the caption.
                        if (!string.IsNullOrEmpty(relName) && el.dataRelations.Find(o => o.ID == ((DataProperty)sub).Id && o.RelationName == relName) == null)
                        {
                            // Only the first target node with the item's TargetId is used; if the
                            // target is not in the column tree, nothing is added.
                            MTreeNodeEntity targetNode = targetNodes.Find(s => s.DataId == ((DataItem)sub).TargetId);
                            if (targetNode != null)
                            {
                                // "源到目标" (source to target) gives row → target, "目标到源" (target to
                                // source) gives target → row, and any other value adds both, e.g.
                                // row A and target B yield A→B and B→A with the same Id.
                                switch (relation.Direction)
                                {
                                    case "源到目标":
                                        DataRelation dataRelation1 = new DataRelation(((DataProperty)sub).Id, relName, relName, rows.DataId, targetNode.DataId);
                                        // Only this pass stores the relation item's SchemaId in
                                        // Tag.
                                        dataRelation1.Tag = ((DataProperty)sub).SchemaId;
                                        el.dataRelations.Add(dataRelation1);
                                        break;
                                    case "目标到源":
                                        DataRelation dataRelation2 = new DataRelation(((DataProperty)sub).Id, relName, relName, targetNode.DataId, rows.DataId);
                                        dataRelation2.Tag = ((DataProperty)sub).SchemaId;
                                        el.dataRelations.Add(dataRelation2);
                                        break;
                                    default:
                                        DataRelation dataRelation3 = new DataRelation(((DataProperty)sub).Id, relName, relName, rows.DataId, targetNode.DataId);
                                        dataRelation3.Tag = ((DataProperty)sub).SchemaId;
                                        el.dataRelations.Add(dataRelation3);
                                        DataRelation dataRelation4= new DataRelation(((DataProperty)sub).Id, relName, relName, targetNode.DataId, rows.DataId);
                                        dataRelation4.Tag= ((DataProperty)sub).SchemaId;
                                        el.dataRelations.Add(dataRelation4);

                                        break;

                                }
                                // The legend holds one entry per relation kind Id, however many
                                // relations use it.
                                if (_legendItems.FirstOrDefault(o => o.Id == relation.Id)==null)
                                {
                                    _legendItems.Add(relation);
                                } 
                            }
                        }
                    }
                }

                if (el.existProperty)
                {
                    // If the item or its schema properties cannot be resolved, continue moves to
                    // the next source node, so the meta-chain pass is also skipped for this row.
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(rows.DataId, out DataItem item) || !SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(((DataProperty)item).Id, out List<SchemaPropertyItem> properties)) { continue; }
                    foreach (RelationLineItem property in el.properties)
                    {
                        // Here the relation Id is the source element's Id, so any earlier relation
                        // with the same element and caption blocks every endpoint of this
                        // property.
                        if (el.dataRelations.Find(o => o.ID == ((DataProperty)item).Id && o.RelationName == property.Caption) != null) { continue; }
                        SchemaPropertyItem scheme = properties.Find(o => ((SchemaItem)o).Id == property.Id);
                        if (scheme == null) { continue; }
                        // The property value is read as a ";"-separated id list; for example "a;b"
                        // links this row to target nodes a and b if they exist and are not
                        // virtual.
                        string propertyValue = el.dataPropertyAccess.GetRealValueOfProperty(item, scheme);
                        if (string.IsNullOrEmpty(propertyValue)) { continue; }
                        var ids = propertyValue.ToListBySplit(";");
                        var results= targetNodes.Where(o => o.VirtualNode == false && ids.Contains(o.DataId)).ToList();
                        // When no target matches, continue also skips adding this property to the
                        // legend.
                        if(results.Count <= 0) { continue; }
                        foreach (MTreeNodeEntity endPoint in results)
                        {
                            switch (property.Direction)
                            {
                                case "源到目标":
                                    DataRelation dataRelation1 = new DataRelation(((DataProperty)item).Id, property.Caption, property.Caption, rows.DataId, endPoint.DataId);
                                    el.dataRelations.Add(dataRelation1);
                                    break;
                                case "目标到源":
                                    DataRelation dataRelation2 = new DataRelation(((DataProperty)item).Id, property.Caption, property.Caption, endPoint.DataId, rows.DataId);
                                    el.dataRelations.Add(dataRelation2);
                                    break;
                                default:
                                    DataRelation dataRelation3 = new DataRelation(((DataProperty)item).Id, property.Caption, property.Caption, rows.DataId, endPoint.DataId);
                                    el.dataRelations.Add(dataRelation3);
                                    DataRelation dataRelation4 = new DataRelation(((DataProperty)item).Id, property.Caption, property.Caption, endPoint.DataId, rows.DataId);
                                    el.dataRelations.Add(dataRelation4);
                                    break;
                            }
                        }
                        if(_legendItems.FirstOrDefault(o => o.Id == property.Id) == null)
                        {
                            _legendItems.Add(property);
                        }
                    }
                }

                // Pass three follows each meta chain from the source item, and each step's output
                // feeds the next step.
                if (el.existMetaChain)
                {
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(rows.DataId, out DataItem item)) { continue; }
                    foreach (RelationLineItem chainProperty in el.metaChainProperties)
                    {
                        List<MetaChainItem> chainList = chainProperty.MetaChainItems;
                        var result = new List<DataItem>();
                        // Step 0 starts from the source item; each later step is applied to every
                        // item from the previous step, e.g. a two-step chain reads a property of
                        // the source, then a property of each item found.
                        for (int i = 0; i < chainList.Count; i++)
                        {
                            if (i == 0)
                            {
                                // The first step's result is not deduplicated; later steps drop
                                // items whose Id is already collected.
                                result = GetDataItemByMetaChainItem(chainList[i], item);
                            }
                            else
                            {
                                var lastResult = new List<DataItem>();
                                foreach (var resultData in result)
                                {
                                    var temp = GetDataItemByMetaChainItem(chainList[i], resultData);
                                    // A step that yields nothing for one item adds nothing for it;
                                    // if every item yields nothing, result becomes empty and the
                                    // remaining steps produce nothing.
                                    if (temp?.Count > 0)
                                    {
                                        foreach (var satData in temp)
                                        {
                                            if (!lastResult.Exists(o => ((DataProperty)o).Id == ((DataProperty)satData).Id))
                                            {
                                                lastResult.Add(satData);
                                            }
                                        }
                                    }
                                }
                                result = lastResult;
                            }
                        }
                        // The legend entry below is added even when the chain reached no items,
                        // unlike in the property pass.
                        if (result.Count > 0)
                        {
                            var VerDataIds = result.Select(x => ((DataProperty)x).Id).ToList();
                            var results = targetNodes.FindAll(o => o.VirtualNode == false && VerDataIds.Contains(o.DataId)).ToList();
                            // FindAll never returns null, so this continue runs only on an empty
                            // match and also skips the legend update for this chain.
                            if (results?.Count <= 0) { continue; }
                            foreach (MTreeNodeEntity endPoint in results)
                            {
                                switch (chainProperty.Direction)
                                {
                                    case "源到目标":
                                        DataRelation dataRelation1 = new DataRelation(((DataProperty)item).Id, chainProperty.Caption, chainProperty.Caption, rows.DataId, endPoint.DataId);
                                        // All endpoints share the source element's Id, so
                                        // DataRelationLAdd dedups on Id plus both endpoints rather
                                        // than on the caption.
                                        DataRelationLAdd(dataRelation1, ref el);
                                        break;
                                    case "目标到源":
                                        DataRelation dataRelation2 = new DataRelation(((DataProperty)item).Id, chainProperty.Caption, chainProperty.Caption, endPoint.DataId, rows.DataId);
                                        DataRelationLAdd(dataRelation2, ref el);
                                        break;
                                    default:
                                        DataRelation dataRelation3 = new DataRelation(((DataProperty)item).Id, chainProperty.Caption, chainProperty.Caption, rows.DataId, endPoint.DataId);
                                        DataRelationLAdd(dataRelation3, ref el);
                                        DataRelation dataRelation4 = new DataRelation(((DataProperty)item).Id, chainProperty.Caption, chainProperty.Caption, endPoint.DataId, rows.DataId);
                                        DataRelationLAdd(dataRelation4, ref el);
                                        break;
                                }
                            }
                        }
                        if (_legendItems.FirstOrDefault(o => o.Id == chainProperty.Id) == null)
                        {
                            _legendItems.Add(chainProperty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过元类型链获取目标数据元素
        /// </summary>
        /// <param name="chainItem"></param>
        /// <param name="ProData"></param>
        /// <returns></returns>
        internal static List<DataItem> GetDataItemByMetaChainItem(MetaChainItem chainItem, DataItem ProData)
        {
            // Returns an empty list when either chain field is empty, the item's schema does not
            // derive from the chain's meta type, the property service is unavailable, or the value
            // is empty.
            var result = new List<DataItem>();
            if (!string.IsNullOrEmpty(chainItem.MetaClassOrStereotypeName) && !string.IsNullOrEmpty(chainItem.PropertyName))
            {
                string chainMetaType = chainItem.MetaClassOrStereotypeName;
                string chainPropertyName = chainItem.PropertyName;
                // The chain's meta class or stereotype name is turned into a local schema id
                // before the generalization check.
                if (((DataProperty)ProData).SchemaId.IsGeneralizationFrom(chainMetaType.ToSchemaId(SchemaOrigin.Local), false, false))
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
                    {
                        // Unlike Relationfill, the property is looked up by name, not by schema
                        // property item.
                        var propertyValue = service.GetRealValueOfProperty(ProData, chainPropertyName);
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            var targetIds = GeneralExtensionClass.ToListBySplit(propertyValue, ";").ToList();
                            foreach (var targetId in targetIds)
                            {
                                // Ids that do not resolve to a data item in the current work are
                                // dropped silently, and duplicate ids in the value produce
                                // duplicate entries.
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(targetId, out var satData))
                                {
                                    result.Add(satData);
                                }
                            }
                        }
                    }
            }
            return result;
        }

        /// <summary>
        /// Adds a relation unless one with the same Id, source and target is already present; a
        /// null relation is ignored.
        /// </summary>
        private void DataRelationLAdd(DataRelation relation, ref RelationFillState el)
        {
            if (relation == null)
            {
                return;
            }
            // The relation name is not part of the key, so two chain kinds linking the same
            // element to the same endpoint keep only the first one added.
            if (!el.dataRelations.Exists(o => o.ID == relation.ID && o.SrcID == relation.SrcID && o.TrgID == relation.TrgID))
            {
                el.dataRelations.Add(relation);
            }
        }

        private void AddLoadRelationContextMenu(List<MenuItem> lst, string barHeaderItemCaption)
        {
            // Adds nothing in read-only mode or for an empty list, so no bare header or separator
            // appears.
            if (!isReadOnly && lst.Count > 0)
            {
                // The disabled item with a light gray background acts as a section heading above
                // the supplied items.
                MenuItem SimpleRelation = new MenuItem()
                {
                    Header = barHeaderItemCaption,
                    IsEnabled = false,
                    Background = new SolidColorBrush(Color.FromRgb(240, 242, 245))
                };
                contextMenu.Items.Add(SimpleRelation);
                contextMenu.Items.Add(new Separator());
                // The given MenuItem instances are added directly, so their handlers stay
                // attached.
                foreach (MenuItem item in lst)
                {
                    contextMenu.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Not gated by isReadOnly, since navigation does not change data.
        /// </summary>
        private void AddLoadNavigationContextMenu(List<MenuItem> delList)
        {
            if (delList.Count > 0)
            {
                // "导航" (navigation) is the disabled section heading for this group.
                MenuItem Navigation = new MenuItem()
                {
                    Header = "导航",
                    IsEnabled = false,
                    Background = new SolidColorBrush(Color.FromRgb(240, 242, 245))
                };
                contextMenu.Items.Add(Navigation);
                contextMenu.Items.Add(new Separator());
                foreach (MenuItem item in delList)
                {
                    // A new item copies only the Icon and Header of each entry; the entry itself
                    // is not added, and its Tag moves to the two children below.
                    MenuItem SchemaMenuItem = new MenuItem()
                    {
                        Icon = item.Icon,
                        Header = item.Header
                    };
                    contextMenu.Items.Add(SchemaMenuItem);

                    // "属性" (properties) carries the entry's Tag so PropertyBar_Click gets the same
                    // Tag as the source entry.
                    MenuItem PropertyBar = new MenuItem()
                    {
                        Tag = item.Tag,
                        Header = "属性"
                    };
                    PropertyBar.Click += PropertyBar_Click;
                    SchemaMenuItem.Items.Add(PropertyBar);

                    // "在工程模型中定位" (locate in the project model) also carries the Tag so
                    // FixTreePositionBar_Click gets it.
                    MenuItem FixTreePositionBar = new MenuItem()
                    {
                        Tag = item.Tag,
                        Header = "在工程模型中定位"
                    };
                    FixTreePositionBar.Click += FixTreePositionBar_Click;
                    SchemaMenuItem.Items.Add(FixTreePositionBar);
                }
            }
        }

    }
}
