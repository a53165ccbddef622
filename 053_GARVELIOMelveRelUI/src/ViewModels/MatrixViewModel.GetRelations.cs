/*
 * Builds the matrix's cell relations between row and column tree nodes from the relation line
 * items that GetRelationLineItemsByTagData returns, and registers a legend color for each distinct
 * caption. The items are sorted into relationship, property and propertyToOwner kinds. The local
 * AddBusinessLine then checks each selected item against every source/target node pair and appends
 * matching DataRelation objects to one shared list, which is also its pool of candidate relations.
 * It runs twice, rows to columns and then columns to rows, so the second pass sees everything the
 * first one added, while propertyToOwner items write property values into data items instead of
 * adding cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.Controls.Matrix.Models;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    // GetRelations, moved here verbatim from MatrixViewModel.Selection.cs: nothing calls it, and it is written
    // against a relation model no part has (AssemblyData ends, PropertyActionService, DataItemAction,
    // ShortcutProvider), so this file stays out of the build. LoadDataSourceEx fills relations through
    // Relationfill (MatrixViewModel.FillRelations.cs).
    public partial class MatrixViewModel
    {
        /// <summary>
        /// Returns the relations to show for the given row and column nodes. It also rebuilds
        /// _legendItems and the matrix legend, and for propertyToOwner items it may change data
        /// property values in the current work.
        /// </summary>
        private global::MelveRel.Controls.Matrix.Models.DataRelation[] GetRelations(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> rowNodes, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> colNodes)
        {
            List<global::MelveRel.Controls.Matrix.Models.DataRelation> dataRelations = new List<global::MelveRel.Controls.Matrix.Models.DataRelation>();

            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> relationDatas = GetRelationLineItemsByTagData();
            // The second condition repeats the null test. A null or empty list gives an empty
            // array and leaves _legendItems and the matrix legend as they were, because the reset
            // comes later.
            if (relationDatas == null || relationDatas?.Count == 0)//无关系集合直接返回空
            {
                return dataRelations.ToArray();
            }

            // Each list takes an item either by its caption text or by its criteria type. An item
            // whose ClassicName and type disagree, such as caption "关系" with type property, lands
            // in both relations and properties.
            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> relations = relationDatas.Where(o => o.ClassicName == "关系" || o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship).ToList();
            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> properties = relationDatas.Where(o => o.ClassicName == "属性" || o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.property).ToList();
            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> metaChainProperties = relationDatas.FindAll(o => o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner).ToList();

            // These flags only gate the caption-based tests in AddBusinessLine. existProperty
            // stays false unless the data property access service is found, even when property
            // items exist.
            var existMetaChain = metaChainProperties?.Count > 0;
            var existRelation = relations?.Count > 0;
            var existProperty = false;

            // Reset on each call so the legend lists only captions met in this run.
            // AddBusinessLine fills it, and the loop at the end of the method reads it.
            _legendItems = new List<GARVELIO.MelveRel.CommonClass.RelationLineItem>();

            GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess dataPropertyAccess = null;
            // dataPropertyAccess is captured by addDataRelations and by the action loop below;
            // when the service is not found it stays null.
            if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess>(out dataPropertyAccess))
            {
                if (properties?.Count > 0)
                {
                    existProperty = true;
                }
            }

            #region AddBusinessLine
            // tableNodeAs take the source role and tableNodeBs the target role. Every selected
            // item is checked against every ordered pair, so the work grows with items × rows ×
            // columns.
            void AddBusinessLine(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> tableNodeAs, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> tableNodeBs)
            {
                List<GARVELIO.MelveRel.CommonClass.RelationLineItem> intersections = relationDatas.FindAll(n =>
                {
                    // && binds before ||, so an item of type relationship passes whatever
                    // existRelation is; only the caption test against "关系" depends on the flag.
                    if (existRelation && n.ClassicName == "关系" || n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship)
                        return true;
                    // Once this branch is entered, the item passes only when its ClassicName is
                    // one of the three value names, so a property item captioned "属性" is filtered
                    // out here.
                    if (existProperty && n.ClassicName == "属性" ||n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property)
                    {
                        string propStr = n.ClassicName;
                        if (propStr == "property_original_data_value" || propStr == "property_dictionary_data_value" || propStr == "wrpelement")
                            return true;
                        return false;
                    }
                    // As with the relationship test, items of type propertyToOwner pass regardless
                    // of existMetaChain.
                    if (existMetaChain && n.ClassicName == "元链接至目标" ||n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner)
                        return true;
                    return false;
                });

                // Items are handled in list order. Relations added for one item become candidates
                // for the next, because allDataRelations is drawn from dataRelations itself.
                foreach (var item in intersections)
                {
                    string itemStr = item.Caption;
                    // Legend entries are unique by Caption: the first item with a caption supplies
                    // its LineColor, and later items with the same caption are not added.
                    if (!_legendItems.Exists(t => t.Caption == itemStr))//关系添加去重
                        _legendItems.Add(item);

                    // Stays empty for propertyToOwner items, which add no cells.
                    var allDataRelations = new List<global::MelveRel.Controls.Matrix.Models.DataRelation>();
                    if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship)
                    {
                        // The pool is the union of relations whose source type or whose target
                        // type matches, so one matching end is enough, and Distinct drops a
                        // relation met by both queries. On the first item of the first pass
                        // dataRelations is still empty, so this pool is empty too.
                        var relationSource = dataRelations.Where(o => o.Source.ElementType == item.FromNodeType);
                        var relationTarget = dataRelations.Where(o => o.Target.ElementType == item.ToNodeType);
                        allDataRelations = relationTarget.Concat(relationSource).Distinct().ToList();
                    }

                    //创建交集nodesets
                    if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property)
                    {
                        // For property items both ends must match in type, the item's Id must be a
                        // tag key on the source, and its Tag must be a tag key on the target. For
                        // example, Id "p1" and Tag "p2" keep only relations whose source tags hold
                        // key p1 and whose target tags hold key p2.
                        var allIntersections = dataRelations.Where(d => d.Source.ElementType == item.FromNodeType && d.Target.ElementType == item.ToNodeType && GetKeysFromDic(d.Source.Tags).Contains(item.Id) && GetKeysFromDic(d.Target.Tags).Contains(item.Tag));
                        allDataRelations = allIntersections.ToList();
                    }


                    // This list is local to one item in one pass, so a pair matched for one item
                    // can be matched again for the next item or in the second pass.
                    var matchedPairNodes = new List<Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>>(); //记录已经匹配过的节点对

                    foreach (var srcNode in tableNodeAs)
                    {
                        foreach (var targetNode in tableNodeBs)
                        {
                            // For Dual items a node is never paired with itself.
                            if ((item.Direction == EnumDirectionType.Dual.ToString() && srcNode.DataId == targetNode.DataId))
                                continue;

                            // Because && binds before ||, the reversed pair is skipped for any
                            // direction, while the same-order pair is skipped only for Dual items.
                            // For example, once (A,B) is recorded, (B,A) is skipped even for a
                            // one-way item.
                            if ((item.Direction == EnumDirectionType.Dual.ToString() && matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId) || matchedPairNodes.Exists(t => t.Item2.DataId == srcNode.DataId && t.Item1.DataId == targetNode.DataId)))
                                continue;

                            var fromNode = srcNode.TransfromDataItem();
                            var toNode = targetNode.TransfromDataItem();

                            List<global::MelveRel.Controls.Matrix.Models.DataRelation> relationOfSubNodes;
                            //基于关系类型
                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType)
                            {
                                // Every pool relation joining exactly these two nodes by DataId
                                // becomes a cell, and the pair is recorded once per relation.
                                relationOfSubNodes = allDataRelations.FindAll(ele => ele.Source.DataId == srcNode.DataId && ele.Target.DataId == targetNode.DataId);
                                foreach (var tableItem in relationOfSubNodes)
                                {
                                    dataRelations.Add(tableItem);
                                    matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));
                                }
                            }

                            //基于属性类型
                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType)
                            {
                                // This type test compares ElementType with the nodes' ElementTag,
                                // while the DataId lookup below picks the actual relation. When no
                                // relation joins the two nodes, continue moves on to the next
                                // target node, so the later blocks do not run for this pair.
                                if (allDataRelations.Exists(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag))//判定是否所选属性类型连线是否存在  联合判定属性类型 
                                {
                                    AssemblyData? srcData;
                                    srcData = allDataRelations.Find(ele => ele.Source.DataId == srcNode.DataId && ele.Target.DataId == targetNode.DataId)?.Source;
                                    AssemblyData? targetData;
                                    targetData = allDataRelations.Find(ele => ele.Source.DataId == srcNode.DataId && ele.Target.DataId == targetNode.DataId)?.Target;

                                    if (srcData == null || targetData == null)
                                    {
                                        continue;
                                    }

                                    global::MelveRel.Controls.Matrix.Models.DataRelation dataRelation = new global::MelveRel.Controls.Matrix.Models.DataRelation();
                                    if (srcData != null && targetData != null)
                                    {
                                        // Each side's tags are cut down to the single entry the
                                        // item names: item.Id on the source and item.Tag on the
                                        // target. The cut-down ends then form a new DataRelation.
                                        srcData.Tags = srcData.Tags.Where(o => o.Key == item.Id).ToDictionary(o => o.Key, o => o.Value);
                                        targetData.Tags = targetData.Tags.Where(o => o.Key == item.Tag).ToDictionary(o => o.Key, o => o.Value);
                                        dataRelation.Source = srcData;
                                        dataRelation.Target = targetData;
                                        dataRelations.Add(dataRelation);
                                        matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));
                                    }
                                }
                            }

                            //添加关联属性自身属性值
                            void addDataRelations(string dataId, global::MelveRel.Controls.Matrix.Models.DataRelation relationOfSubNode, GARVELIO.MelveRel.CommonClass.callExpressionSpecification? relateExp)
                            {
                                // Reads the property of the node named by
                                // relateExp.MemberExpression, and changes nothing when it is
                                // absent. relateExp must not be null here; the caller checks
                                // item.Exp before calling.
                                global::MelveRel.AppFrame.Interface.DataProperty dataProperty = dataPropertyAccess.GetDataPropertyBy(dataId, relateExp.MemberExpression);

                                if (dataProperty != null)
                                {
                                    Dictionary<string, string> tag = new Dictionary<string, string>();
                                    tag.Add(dataProperty.Id, dataProperty.Name);

                                    // The property tag replaces the whole tag set of the side
                                    // whose type matches fromNode's, or else of the side whose
                                    // type matches toNode's.
                                    if (fromNode.ElementType == relationOfSubNode.Source.ElementType)
                                    {
                                        relationOfSubNode.Source.Tags = tag;
                                    }
                                    else if (toNode.ElementType == relationOfSubNode.Target.ElementType)
                                    {
                                        relationOfSubNode.Target.Tags = tag;
                                    }

                                    // For the Change connector, the source side shows the item's
                                    // own Tag and Caption and the target side shows the property,
                                    // which is the swap named in the comment below.
                                    if (relateExp.SubConnector == "{0}.Change({1})")
                                    {
                                        if (fromNode.ElementType == relationOfSubNode.Source.ElementType)
                                        {
                                            //枚举属性值对调
                                            relationOfSubNode.Source.Tags = new Dictionary<string, string> { { item.Tag, item.Caption } };
                                            relationOfSubNode.Target.Tags = new Dictionary<string, string> { { dataProperty.Id, dataProperty.Name } };
                                        }
                                    }

                                    // For a MemberExpression starting with "Property", one line is
                                    // appended to the Metadata of the side whose DataId equals
                                    // dataId. For example, node "Pump" with property "Mass" of
                                    // value 10 adds "Pump-Mass=10\r\n".
                                    if (relateExp.MemberExpression.StartsWith("Property"))
                                    {
                                        if (relationOfSubNode.Source.DataId == dataId)
                                        {
                                            relationOfSubNode.Source.Metadata += $"{fromNode.Name}-{dataProperty.Name}={dataProperty.Value}" + "\r\n";
                                        }
                                        else if (relationOfSubNode.Target.DataId == dataId)
                                        {
                                            relationOfSubNode.Target.Metadata += $"{toNode.Name}-{dataProperty.Name}={dataProperty.Value}" + "\r\n";
                                        }
                                    }
                                }
                            }

                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType)
                            {
                                if (item.Exp != null)
                                {
                                    // Takes the first pool relation whose ends match the two
                                    // nodes' ElementTag values, not one bound to these DataIds, so
                                    // the same relation object can be filled and added for several
                                    // pairs.
                                    var relationOfSubNode = allDataRelations.Find(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag);

                                    if (relationOfSubNode == null)
                                        continue;
                                    var relateExp = item.Exp;//获得当前item对应显示要素

                                    bool addedFromNodeData = false; //标记已经添加与数据相关属性信息
                                    bool addedToNodeData = false;

                                    // At most one side is applied. Once the source side records
                                    // (srcNode, targetNode), the check before the target side
                                    // finds that pair and skips, so the target side runs only when
                                    // the source types differ.
                                    if (fromNode.ElementType == relationOfSubNode.Source.ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                                    {
                                        addDataRelations(srcNode.DataId, relationOfSubNode, relateExp);
                                        dataRelations.Add(relationOfSubNode);
                                        matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));

                                    }

                                    // This side records the pair with its two nodes swapped,
                                    // unlike the other blocks.
                                    if (toNode.ElementType == relationOfSubNode.Target.ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                                    {
                                        addDataRelations(targetNode.DataId, relationOfSubNode, relateExp);

                                        dataRelations.Add(relationOfSubNode);
                                        matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(targetNode, srcNode));
                                    }
                                }
                                // Without an expression, the first pool relation matching the
                                // ElementTag types is added as it is, and this step does not
                                // consult matchedPairNodes before adding.
                                if (item.Exp == null)
                                {
                                    var relationOfSubNode = allDataRelations.Find(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag);

                                    if (relationOfSubNode == null)
                                        continue;

                                    dataRelations.Add(relationOfSubNode);
                                    matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));
                                }
                            }

                            // propertyToOwner items write values into data items instead of adding
                            // cells. The pair is still checked against matchedPairNodes, although
                            // this block records none.
                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                            {
                                // Only the first entry keyed "dataaction" or "sharpaction" counts;
                                // a missing key leaves the value null and its block is skipped.
                                var datactions = item.Actions.Where(o => o.Key == "dataaction")?.FirstOrDefault().Value ?? null;
                                var datasharpaction = item.Actions.Where(o => o.Key == "sharpaction")?.FirstOrDefault().Value ?? null;
                                if (datactions != null)
                                {
                                    // PropertyActionService parses the action text into the items
                                    // that the loop below walks.
                                    var jBkuo = DataService.PropertyActionService.Instance().GetDataActionsFromJsonPacket(datactions);
                                    void relationAction(global::MelveRel.AppFrame.Interface.DataItemAction action)
                                    {
                                        string condition = action.Condition;
                                        if (condition != null)
                                        {
                                            // "&&" and "||" both act only as separators, so every
                                            // clause is applied whichever operator joins it. For
                                            // example, a == "x" || b == "y" sets both a and b.
                                            string[] checkconditions = condition.Split(new string[] { "&&", "||" }, StringSplitOptions.RemoveEmptyEntries);
                                            foreach (var ic in checkconditions)
                                            {
                                                string[] cond = ic.Trim().Split(new string[] { "==" }, StringSplitOptions.RemoveEmptyEntries);
                                                if (cond.Length != 2)
                                                    continue;
                                                //关系选项
                                                string left = cond[0].Trim();
                                                // right loses its first and last characters, the
                                                // quotes around the value: Kind == "Big" gives left
                                                // "Kind" and right "Big". A right side shorter than
                                                // two characters makes Remove throw.
                                                string right = cond[1].Trim().Remove(cond[1].Trim().Length - 1, 1).Remove(0, 1);

                                                bool isMatched = false;

                                                Dictionary<string, string> tags = srcNode.Tags;
                                                // A clause whose value is the literal userInput
                                                // leaves the data unchanged.
                                                if (right != "userInput")
                                                {
                                                    if (tags != null)
                                                    {
                                                        foreach (KeyValuePair<string, string> kvPair in tags)
                                                        {
                                                            // A tag key matches when it occurs anywhere inside
                                                            // left, not only when the two are equal. The data
                                                            // item with that key then has property left set to
                                                            // right.
                                                            if (left.Contains(kvPair.Key))
                                                            {
                                                                if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(kvPair.Key, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                                                                {
                                                                    dataItem.TrySetDataPropertyValueBy(left, right);
                                                                    isMatched = true;
                                                                }
                                                            }
                                                        }
                                                        // After a match, the tag entry keyed item.Id is
                                                        // relabeled with item.Name, and the other entries
                                                        // keep their values.
                                                        if (isMatched)
                                                            srcNode.Tags = srcNode.Tags.ToDictionary(t=>t.Key,t=>t.Key == item.Id ? item.Name : t.Value);
                                                    }
                                                    // isMatched is not reset here, so a match on the
                                                    // source side also relabels the target's item.Tag
                                                    // entry.
                                                    tags = targetNode.Tags;
                                                    if (tags != null)
                                                    {
                                                        foreach (KeyValuePair<string, string> kvPair in tags)
                                                        {
                                                            if (left.Contains(kvPair.Key))
                                                            {
                                                                if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(kvPair.Key, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                                                                {
                                                                    dataItem.TrySetDataPropertyValueBy(left, right);
                                                                    isMatched = true;
                                                                }
                                                            }
                                                        }
                                                        if (isMatched)
                                                            targetNode.Tags = targetNode.Tags.ToDictionary(t => t.Key, t => t.Key == item.Tag ? item.Name : t.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Each parsed item runs its string action and then its array
                                    // action, both through the same condition handling.
                                    foreach (var jBkuoItem in jBkuo)
                                    {
                                        dataPropertyAccess.GetDataPropertyBy(srcNode.DataId, "ArchState").TryGetMasterDataReferenceBy(jBkuoItem.ActionOfString);

                                        relationAction(jBkuoItem.ActionOfString);
                                        relationAction(jBkuoItem.ActionOfArray);
                                    }
                                }

                                // The sharpaction text is run as a command only when a
                                // ShortcutProvider service can be obtained.
                                if (datasharpaction != null)
                                {
                                    ShortcutProvider? shortcutProvider;
                                    if (App.Current.TryGetService(out shortcutProvider))
                                    {
                                        shortcutProvider?.CommandExecuter.ExcuteCommand(datasharpaction);
                                    }
                                }
                                //特殊数据action
                            }
                        }
                    }
                }
            }
            #endregion

            // First pass: rows act as sources and columns as targets.
            AddBusinessLine(rowNodes, colNodes);
            // Second pass with the roles swapped. Its pools also include the relations the first
            // pass added, and the returned array holds both passes' additions in order.
            AddBusinessLine(colNodes, rowNodes);

            // The matrix legend is cleared and rebuilt from _legendItems, with one color per
            // distinct caption.
            MelveRelMatrix.ClearRelationType();
            foreach (GARVELIO.MelveRel.CommonClass.RelationLineItem legend in _legendItems.ToList())
            {
                MelveRelMatrix.AddRelationColor(legend.Caption, legend.LineColor);
            }

            return dataRelations.ToArray();
        }
    }
}
