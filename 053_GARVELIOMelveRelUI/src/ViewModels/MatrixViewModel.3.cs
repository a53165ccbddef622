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
    public partial class MatrixViewModel : global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel, GARVELIO.MelveRel.Interface.ITableMatrixOperate
    {
        private List<string> GetKeysFromDic(Dictionary<string, string> tags)
        {
            List<string> lstStrs = new List<string>();

            if (tags != null)
                lstStrs = tags.Select(o => o.Key).ToList();

            return lstStrs;
        }

        private string GetRange(string str)
        {
            // An empty scope becomes the project root only when the matrix property
            // takeWholeModelAsScope parses as true. Otherwise the empty value is returned
            // unchanged.
            if (string.IsNullOrEmpty(str) && dataPropertyAccess != null)
            {
                //从当前模型根节点算起
                bool isWholeModel;
                var wholeModelValue = dataPropertyAccess.GetDataPropertyBy(MainData, "takeWholeModelAsScope")?.Value;
                if (bool.TryParse(wholeModelValue, out isWholeModel))
                {
                    if (isWholeModel)
                    {
                        str = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                    }
                }
            }

            return str;
        }

        private void GetChildren(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> source, string pid, ref List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> results)
        {
            //根节点没有父节点
            //由于数据非从根节点查起，只需要一个方向的包含
            List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> childrens = source.FindAll(a => { return a.Pid == pid; });

            foreach (var item in childrens)
            {
                //添加到下一级结果集中
                if (results.Find(a => { return a.Id == item.Id; }) == null)
                {
                    results.Add(item);
                }
            }
            // Recursion runs after the whole level has been added, so results is ordered
            // breadth-first within each level. A cycle in Pid links would recurse without end.
            foreach (GARVELIO.MelveRel.CommonClass.MTreeNodeEntity item in childrens)
            {
                this.GetChildren(source, item.Id, ref results);
            }
        }
        /// <summary>
        /// 根据选取的类型，范围，获取相应的虚拟节点
        /// </summary>
        /// <param name="source">所有节点集合</param>
        /// <param name="results">已选节点集合</param>
        /// <param name="types">已选节点类型，用于比较当前类型与已选类型的父子关系</param>
        /// <param name="range">已选节点范围</param>
        private void GetVirtureNodes(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> source, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> results, string types, string range)
        {
            //生成新的不重复的虚拟节点集合
            List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> newNodes = new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>();
            foreach (var node in results)
            {
                //过滤掉已经曝光的节点
                if (!results.Exists(o => o.DataId == node.OwnerId))
                {
                    //range不包含的过程，节点添加到新数据集中
                    if (!range.Contains(node.DataId))
                    {
                        GetParent(node);
                    }
                    else if (node.OwnerId != null && range.Contains(node.DataId) && range.Contains(node.OwnerId))
                    {
                        //range包含的过程中，过滤掉已选节点为范围内的节点
                        //存在已选中的大类型，根据树状图结构得出所有子节点
                        GetParent(node);
                    }
                }
            }

            #region 递归获得父节点
            void GetParent(GARVELIO.MelveRel.CommonClass.MTreeNodeEntity d)
            {
                //从第一个节点开始查找，添加虚拟节点并递归查找相关父节点
                GARVELIO.MelveRel.CommonClass.MTreeNodeEntity item = source.Find(e=> { return e.DataId == d.OwnerId; });
                // A parent is added as a virtual copy once per DataId, and only when it converts
                // to a DataItem. The copy is a new object, so Distinct below compares references
                // unless MTreeNodeEntity overrides equality.
                if (item != null && !newNodes.Exists(o => { return o.DataId == item.DataId; }) && item.TransfromDataItem() != null)
                {
                    //虚拟节点未进入集合时
                    GARVELIO.MelveRel.CommonClass.MTreeNodeEntity newItem = new GARVELIO.MelveRel.CommonClass.MTreeNodeEntity(item);
                    newItem.VirtualNode = true;
                    newNodes.Add(newItem);

                    //包含或者添加的节点的父节点已经添加了，则不再递归
                    if (!range.Contains(item.DataId) && !results.Exists(o => o.DataId == item.OwnerId) && !newNodes.Exists(o => o.DataId == item.OwnerId))
                    {
                        //递归
                        GetParent(item);
                    }
                }
            }
            #endregion

            //获得非重复节点
            results.AddRange(newNodes.Distinct());
        }

        private bool CheckProcess()
        {
            return true;
        }

        /// <summary>
        /// 获得树图标
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private Avalonia.Media.Imaging.Bitmap GetTreeNodeImage(global::MelveRel.AppFrame.Interface.DataItem item)
        {
            string schemaid = item.SchemaId;

            return GARVELIO.MelveRel.DataService.ImageProvider.Instance().GetImageBySchemaId(schemaid);
        }

        private global::MelveRel.Controls.Matrix.Models.DataRelation[] GetRelations(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> rowNodes, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> colNodes)
        {
            List<global::MelveRel.Controls.Matrix.Models.DataRelation> dataRelations = new List<global::MelveRel.Controls.Matrix.Models.DataRelation>();

            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> relationDatas = GetRelationLineItemsByTagData();
            // With no relation items the result is empty and neither the legend nor the matrix
            // colours are touched.
            if (relationDatas == null || relationDatas?.Count == 0)//无关系集合直接返回空
            {
                return dataRelations.ToArray();
            }

            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> relations = relationDatas.Where(o => o.ClassicName == "关系" || o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship).ToList();
            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> properties = relationDatas.Where(o => o.ClassicName == "属性" || o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.property).ToList();
            List<GARVELIO.MelveRel.CommonClass.RelationLineItem> metaChainProperties = relationDatas.FindAll(o => o.CriterItemExpType == GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner).ToList();

            var existMetaChain = metaChainProperties?.Count > 0;
            var existRelation = relations?.Count > 0;
            var existProperty = false;

            // The legend is reset on every call, and the early return above leaves the previous
            // legend unchanged.
            _legendItems = new List<GARVELIO.MelveRel.CommonClass.RelationLineItem>();

            GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess dataPropertyAccess = null;
            if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess>(out dataPropertyAccess))
            {
                if (properties?.Count > 0)
                {
                    existProperty = true;
                }
            }

            #region AddBusinessLine
            void AddBusinessLine(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> tableNodeAs, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> tableNodeBs)
            {
                List<GARVELIO.MelveRel.CommonClass.RelationLineItem> intersections = relationDatas.FindAll(n =>
                {
                    // Because && binds tighter than ||, an item whose CriterItemExpType is
                    // relationship is taken even when existRelation is false. Only a match made on
                    // the caption "关系" depends on the flag.
                    if (existRelation && n.ClassicName == "关系" || n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship)
                        return true;
                    // The same precedence applies here. A property-typed item enters this branch
                    // whatever existProperty holds. It is then kept only when its ClassicName is
                    // one of the three names below, so an item kept only for the caption "属性" is
                    // still dropped unless its name is also listed.
                    if (existProperty && n.ClassicName == "属性" ||n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property)
                    {
                        string propStr = n.ClassicName;
                        if (propStr == "property_original_data_value" || propStr == "property_dictionary_data_value" || propStr == "wrpelement")
                            return true;
                        return false;
                    }
                    // As above, a propertyToOwner-typed item is taken without regard to
                    // existMetaChain.
                    if (existMetaChain && n.ClassicName == "元链接至目标" ||n.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner)
                        return true;
                    return false;
                });

                foreach (var item in intersections)
                {
                    string itemStr = item.Caption;
                    if (!_legendItems.Exists(t => t.Caption == itemStr))//关系添加去重
                        _legendItems.Add(item);

                    var allDataRelations = new List<global::MelveRel.Controls.Matrix.Models.DataRelation>();
                    if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship)
                    {
                        // dataRelations is the list this method is filling. On the first call for
                        // the row-to-column pass it is empty, so this candidate set holds only
                        // relations added by earlier items or by the earlier pass.
                        var relationSource = dataRelations.Where(o => o.Source.ElementType == item.FromNodeType);
                        var relationTarget = dataRelations.Where(o => o.Target.ElementType == item.ToNodeType);
                        allDataRelations = relationTarget.Concat(relationSource).Distinct().ToList();
                    }

                    //创建交集nodesets
                    if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.property)
                    {
                        // A property relation qualifies only if both element types match and the
                        // source tags hold the item Id as a key while the target tags hold the
                        // item Tag as a key.
                        var allIntersections = dataRelations.Where(d => d.Source.ElementType == item.FromNodeType && d.Target.ElementType == item.ToNodeType && GetKeysFromDic(d.Source.Tags).Contains(item.Id) && GetKeysFromDic(d.Target.Tags).Contains(item.Tag));
                        allDataRelations = allIntersections.ToList();
                    }


                    var matchedPairNodes = new List<Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>>(); //记录已经匹配过的节点对

                    foreach (var srcNode in tableNodeAs)
                    {
                        foreach (var targetNode in tableNodeBs)
                        {
                            if ((item.Direction == EnumDirectionType.Dual.ToString() && srcNode.DataId == targetNode.DataId))
                                continue;

                            // && binds tighter than ||, so the reversed-pair test applies to every
                            // direction; only the forward-pair test is limited to Dual items. A
                            // pair matched as (A,B) is skipped when later seen as (B,A).
                            if ((item.Direction == EnumDirectionType.Dual.ToString() && matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId) || matchedPairNodes.Exists(t => t.Item2.DataId == srcNode.DataId && t.Item1.DataId == targetNode.DataId)))
                                continue;

                            var fromNode = srcNode.TransfromDataItem();
                            var toNode = targetNode.TransfromDataItem();

                            List<global::MelveRel.Controls.Matrix.Models.DataRelation> relationOfSubNodes;
                            //基于关系类型
                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.relationship && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType)
                            {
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
                                // This first test only checks that some relation exists for this
                                // pair of element tags. The Find calls below then need an exact
                                // DataId match, and the pair is skipped when none is found.
                                if (allDataRelations.Exists(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag))//判定是否所选属性类型连线是否存在  联合判定属性类型 
                                {
                                    AssemblyData? srcData;
                                    // Source and Target come from separate Find calls with the
                                    // same predicate, so both resolve to the same relation, the
                                    // first match.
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
                                        // This replaces the tags on the AssemblyData that is
                                        // shared with the relation found in allDataRelations, so
                                        // the earlier entry now keeps only the item Id key and the
                                        // item Tag key.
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
                                // relateExp is used without a null check. The caller passes it
                                // only when item.Exp is not null.
                                global::MelveRel.AppFrame.Interface.DataProperty dataProperty = dataPropertyAccess.GetDataPropertyBy(dataId, relateExp.MemberExpression);

                                if (dataProperty != null)
                                {
                                    Dictionary<string, string> tag = new Dictionary<string, string>();
                                    tag.Add(dataProperty.Id, dataProperty.Name);

                                    if (fromNode.ElementType == relationOfSubNode.Source.ElementType)
                                    {
                                        relationOfSubNode.Source.Tags = tag;
                                    }
                                    else if (toNode.ElementType == relationOfSubNode.Target.ElementType)
                                    {
                                        relationOfSubNode.Target.Tags = tag;
                                    }

                                    // For a Change connector the enum value is swapped: the source
                                    // shows the item Tag with its Caption and the target shows the
                                    // property. This overrides the tags set just above.
                                    if (relateExp.SubConnector == "{0}.Change({1})")
                                    {
                                        if (fromNode.ElementType == relationOfSubNode.Source.ElementType)
                                        {
                                            //枚举属性值对调
                                            relationOfSubNode.Source.Tags = new Dictionary<string, string> { { item.Tag, item.Caption } };
                                            relationOfSubNode.Target.Tags = new Dictionary<string, string> { { dataProperty.Id, dataProperty.Name } };
                                        }
                                    }

                                    // Only member expressions that start with "Property" add a
                                    // "name-property=value" line to Metadata. The lines accumulate
                                    // with each call, since += appends.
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
                                    var relationOfSubNode = allDataRelations.Find(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag);

                                    if (relationOfSubNode == null)
                                        continue;
                                    var relateExp = item.Exp;//获得当前item对应显示要素

                                    bool addedFromNodeData = false; //标记已经添加与数据相关属性信息
                                    bool addedToNodeData = false;

                                    // The matchedPairNodes test here runs after the property block
                                    // above, so a pair already added there is not added a second
                                    // time.
                                    if (fromNode.ElementType == relationOfSubNode.Source.ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                                    {
                                        addDataRelations(srcNode.DataId, relationOfSubNode, relateExp);
                                        dataRelations.Add(relationOfSubNode);
                                        matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));

                                    }

                                    // After the branch above adds (srcNode, targetNode), this test
                                    // is false, so for one pair this branch runs only when the
                                    // source branch did not. The pair is then recorded reversed as
                                    // (targetNode, srcNode).
                                    if (toNode.ElementType == relationOfSubNode.Target.ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                                    {
                                        addDataRelations(targetNode.DataId, relationOfSubNode, relateExp);

                                        dataRelations.Add(relationOfSubNode);
                                        matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(targetNode, srcNode));
                                    }
                                }
                                if (item.Exp == null)
                                {
                                    var relationOfSubNode = allDataRelations.Find(ele => ele.Source.ElementType == srcNode.ElementTag && ele.Target.ElementType == targetNode.ElementTag);

                                    if (relationOfSubNode == null)
                                        continue;

                                    dataRelations.Add(relationOfSubNode);
                                    matchedPairNodes.Add(new Tuple<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity, GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(srcNode, targetNode));
                                }
                            }

                            if (item.CriterItemExpType ==GARVELIO.MelveRel.CommonClass.CriteriaItemType.propertyToOwner && item.FromNodeType == srcNode.TransfromDataItem().ElementType && item.ToNodeType == targetNode.TransfromDataItem().ElementType && !matchedPairNodes.Exists(t => t.Item1.DataId == srcNode.DataId && t.Item2.DataId == targetNode.DataId))
                            {
                                // FirstOrDefault on a string-keyed pair sequence returns a default
                                // pair whose Value is null, so a missing key yields null here.
                                var datactions = item.Actions.Where(o => o.Key == "dataaction")?.FirstOrDefault().Value ?? null;
                                var datasharpaction = item.Actions.Where(o => o.Key == "sharpaction")?.FirstOrDefault().Value ?? null;
                                if (datactions != null)
                                {
                                    var jBkuo = DataService.PropertyActionService.Instance().GetDataActionsFromJsonPacket(datactions);
                                    void relationAction(global::MelveRel.AppFrame.Interface.DataItemAction action)
                                    {
                                        string condition = action.Condition;
                                        if (condition != null)
                                        {
                                            // The condition is split on both && and ||, so each
                                            // clause is handled on its own and the logical
                                            // operators have no effect.
                                            string[] checkconditions = condition.Split(new string[] { "&&", "||" }, StringSplitOptions.RemoveEmptyEntries);
                                            foreach (var ic in checkconditions)
                                            {
                                                string[] cond = ic.Trim().Split(new string[] { "==" }, StringSplitOptions.RemoveEmptyEntries);
                                                if (cond.Length != 2)
                                                    continue;
                                                //关系选项
                                                string left = cond[0].Trim();
                                                // The first and last characters of the right operand
                                                // are removed as quote marks. For example "'abc'"
                                                // becomes "abc". An operand shorter than two
                                                // characters makes Remove throw.
                                                string right = cond[1].Trim().Remove(cond[1].Trim().Length - 1, 1).Remove(0, 1);

                                                bool isMatched = false;

                                                Dictionary<string, string> tags = srcNode.Tags;
                                                // A right side of userInput sets nothing. The value
                                                // is left for the user to enter.
                                                if (right != "userInput")
                                                {
                                                    if (tags != null)
                                                    {
                                                        foreach (KeyValuePair<string, string> kvPair in tags)
                                                        {
                                                            // Left is matched by substring against each tag key.
                                                            // Every tagged item whose key occurs in left gets
                                                            // left set to right.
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
                                                            srcNode.Tags = srcNode.Tags.ToDictionary(t=>t.Key,t=>t.Key == item.Id ? item.Name : t.Value);
                                                    }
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

                                    foreach (var jBkuoItem in jBkuo)
                                    {
                                        dataPropertyAccess.GetDataPropertyBy(srcNode.DataId, "ArchState").TryGetMasterDataReferenceBy(jBkuoItem.ActionOfString);

                                        relationAction(jBkuoItem.ActionOfString);
                                        relationAction(jBkuoItem.ActionOfArray);
                                    }
                                }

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

            // The two calls are symmetric, so relations are found in both orientations. The second
            // pass sees the relations the first one added, through the candidate sets and
            // matchedPairNodes.
            AddBusinessLine(rowNodes, colNodes);
            AddBusinessLine(colNodes, rowNodes);

            // The legend is rebuilt from scratch. _legendItems holds one entry per Caption, so
            // each colour is registered once.
            MelveRelMatrix.ClearRelationType();
            foreach (GARVELIO.MelveRel.CommonClass.RelationLineItem legend in _legendItems.ToList())
            {
                MelveRelMatrix.AddRelationColor(legend.Caption, legend.LineColor);
            }

            return dataRelations.ToArray();
        }
        #region 运行界面
        private void cmbRelationDeriction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MainData != null && SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
            {
            }
        }

        private void cmbShowType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MainData != null && SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
            {
            }
        }

        private async void SelectRowElementType()
        {
            GARVELIO.MelveRel.PubControl.Views.ElementTypeMultiSelectionView wnd = new(new GARVELIO.MelveRel.PubControl.ViewModels.ElementTypeMultiSelectionViewModel() { SelectedDataIds = _rowElementTypeDic.Keys.ToList() });
            wnd.Title = "选择元素类型";
            var dlgResult = await wnd.ShowDialog<Dictionary<string, string>>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classic ? classic.MainWindow : null);

            if (dlgResult != null)
            {
                // The display text holds captions while the saved property holds keys, both joined
                // with ';'.
                RowElementType = string.Join(';', dlgResult.Values);
                _rowElementTypeDic = dlgResult;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    RefreshProperty("rowElementType", string.Join(';', _rowElementTypeDic.Keys));
                }
            }
        }

        private async void SelectColElementType()
        {
            GARVELIO.MelveRel.PubControl.Views.ElementTypeMultiSelectionView wnd = new(new GARVELIO.MelveRel.PubControl.ViewModels.ElementTypeMultiSelectionViewModel() { SelectedDataIds = _colElementTypeDic.Keys.ToList() });
            wnd.Title = "选择元素类型";
            var dlgResult = await wnd.ShowDialog<Dictionary<string, string>>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classic ? classic.MainWindow : null);

            if (dlgResult != null)
            {
                ColElementType = string.Join(';', dlgResult.Values);
                _colElementTypeDic = dlgResult;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    RefreshProperty("columnElementType", string.Join(';', _colElementTypeDic.Keys));
                }
            }
        }

        private async void SelectRowRange()
        {
            GARVELIO.MelveRel.PubControl.ViewModels.MultiSelectionViewModel multiSelectionViewModel = new();

            if (_rowRangeValue != null)
                multiSelectionViewModel.SelectedDataIds = _rowRangeValue.ToListBySplit(';').ToList();
            GARVELIO.MelveRel.PubControl.Views.ProjectTreeMultiSelectionView wnd = new(multiSelectionViewModel);
            wnd.Title = "选择范围";
            var lst = await wnd.ShowDialog<List<string>>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classic ? classic.MainWindow : null);
            if (lst != null)
            {
                string strInfo = string.Join(';', lst);
                // RowRange shows the names and _rowRangeValue keeps the ids. Both are set before
                // saving so the two stay aligned.
                RowRange = GetRangeText(strInfo);
                _rowRangeValue = strInfo;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    RefreshProperty("rowScope", strInfo);
                }
            }
        }

        private async void SelectColRange()
        {
            GARVELIO.MelveRel.PubControl.ViewModels.MultiSelectionViewModel multiSelectionViewModel = new();

            if (_colRangeValue != null)
                multiSelectionViewModel.SelectedDataIds = _colRangeValue.ToListBySplit(';').ToList();
            GARVELIO.MelveRel.PubControl.Views.ProjectTreeMultiSelectionView wnd = new(multiSelectionViewModel);
            wnd.Title = "选择范围";
            var lst = await wnd.ShowDialog<List<string>>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classic ? classic.MainWindow : null);
            if (lst != null)
            {
                string strInfo = string.Join(';', lst);
                ColRange = GetRangeText(strInfo);
                _colRangeValue = strInfo;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    RefreshProperty("columnScope", strInfo);
                }
            }
        }

        private void btnShow_Click(object sender, EventArgs e)
        {
            if (!CheckProcess())
            {
                return;
            }
            LoadDataSource();
        }

        #endregion

        #region 接口操作
        /// <summary>
        /// 根据选取阵列节点设置阵列交集元素类型
        /// </summary>
        public void SetElementTypeByNodeData(bool isRow, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> nodeEntitys)
        {
            if (nodeEntitys != null && nodeEntitys.Count > 0)
            {
                foreach (var node in nodeEntitys)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out global::MelveRel.AppFrame.Interface.DataItem item) &&
                    CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, item.SchemaId, out global::MelveRel.AppFrame.Interface.CustomizationItem customizationItem))
                    {
                        // Only the first customization target is used as the type key, and
                        // duplicates are ignored.
                        string schemaItemId = customizationItem.CustomizationTarget[0];

                        if (isRow)
                        {
                            if (!_rowElementTypeDic.ContainsKey(schemaItemId))
                            {
                                _rowElementTypeDic.Add(schemaItemId, customizationItem.Caption);
                                // A caption is appended with a trailing ';', unlike the Join used
                                // in the dialog path, so the display text may end in ';'.
                                RowElementType = RowElementType + customizationItem.Caption + ";";
                            }
                        }
                        else
                        {
                            if (!_colElementTypeDic.ContainsKey(schemaItemId))
                            {
                                _colElementTypeDic.Add(schemaItemId, customizationItem.Caption);
                                ColElementType = ColElementType + customizationItem.Caption + ";";
                            }
                        }
                    }
                }

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    var value = isRow ? string.Join(';', _rowElementTypeDic?.Keys.ToList()) : string.Join(';', _colElementTypeDic?.Keys.ToList());
                    RefreshProperty(isRow ? "rowElementType" : "columnElementType", value);
                }
            }
        }

        public void SetRangeByNodeData(bool isRow, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> nodes)
        {
            if (nodes != null && nodes.Count > 0)
            {
                List<string> rowOrColIds = new List<string>();
                List<string> rowOrColNames = new List<string>();

                if (isRow)
                {
                    if (!string.IsNullOrEmpty(_rowRangeValue))
                    {
                        rowOrColIds = _rowRangeValue.ToListBySplit(';').ToList();
                    }
                    if (!string.IsNullOrEmpty(RowRange))
                    {
                        rowOrColNames = RowRange.ToListBySplit(';').ToList();
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(_colRangeValue))
                    {
                        rowOrColIds = _colRangeValue.ToListBySplit(';').ToList();
                    }
                    if (!string.IsNullOrEmpty(ColRange))
                    {
                        rowOrColNames = ColRange.ToListBySplit(';').ToList();
                    }
                }

                string value = string.Empty;
                foreach (var node in nodes)
                {
                    // This skips ids already in scope, so the id list and the name list grow in
                    // step.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out global::MelveRel.AppFrame.Interface.DataItem item) && !rowOrColIds.Contains(node.DataId))
                    {
                        rowOrColIds.Add(item.Id);
                        rowOrColNames.Add(item.GetCaptionOfNode());
                    }
                }
                if (isRow)
                {
                    _rowRangeValue = string.Join(';', rowOrColIds);
                    value = _rowRangeValue;
                    RowRange = string.Join(';', rowOrColNames);
                }
                else
                {
                    _colRangeValue = string.Join(';', rowOrColIds);
                    value = _colRangeValue;
                    ColRange = string.Join(';', rowOrColNames);
                }

                RefreshProperty(isRow ? "rowScope" : "columnScope", value);
            }
        }

        public void SetRelationByNodeData(List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> nodes)
        {
            if (nodes != null && nodes.Count > 0)
            {
                List<GARVELIO.MelveRel.CommonClass.RelationLineItem> lstRelation = new List<GARVELIO.MelveRel.CommonClass.RelationLineItem>();
                foreach (var node in nodes)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out global::MelveRel.AppFrame.Interface.DataItem item) && item.GetDataType() == GARVELIO.MelveRel.CommonClass.EnumDataType.Relationship &&
                    CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, item.SchemaId, out global::MelveRel.AppFrame.Interface.CustomizationItem customizationItem))
                    {
                        // Relations are deduplicated by their schema key before they are turned
                        // into call expressions.
                        string skey = customizationItem.CustomizationTarget[0];
                        if (!lstRelation.Select(o => o.Id).Contains(skey))
                        {

                            var schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == skey);
                            if (schemaItem != null)
                            {
                                GARVELIO.MelveRel.CommonClass.RelationLineItem relation = new GARVELIO.MelveRel.CommonClass.RelationLineItem()
                                {
                                    Id = schemaItem.Id,
                                    SchemaId = customizationItem.Id,
                                    Caption = customizationItem.Caption,
                                    IsApply = true,
                                    Direction = "源到目标",
                                    LineColor = Avalonia.Media.Colors.Black,
                                    LineWidth = 1,
                                    LineDashStyle = new Avalonia.Media.DashStyle(null, 0),
                                    ClassicName = "关系"
                                };
                                lstRelation.Add(relation);
                            }
                        }
                    }
                }
                if (lstRelation.Count > 0)
                {
                    List<GARVELIO.MelveRel.CommonClass.callExpressionSpecification> callExps = GARVELIO.MelveRel.DataService.CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(lstRelation, null);

                    // The display text holds captions while the property stores the call
                    // expressions as JSON.
                    RelationData = string.Join(";", lstRelation?.Select(o => o.Caption));
                    _relationDataValue = callExps;
                    RefreshProperty("dependencyCriteria", Newtonsoft.Json.JsonConvert.SerializeObject(callExps));
                }
            }
        }
        #endregion

        /// <summary>
        /// 设置按钮可用性
        /// </summary>
        private void SetButtonEnable()
        {
        }

        private void FillConditionData()
        {
            SetBtnRowRangeData();
            SetBtnColRangeData();
            SetBtnRowElemenTypeData();
            SetBtnColElementTypeData();
            SetBtnRelationData();
            SetBtnDirectData();
            SetBtnDisplayElementData();
            SetBtnDisplayNumbersData();
            SetBtnHideSetAreaData();

            SetRecordData();
            SetHideCondition();

            SetRowTypeIncludeSubtypes();
            SetColumnTypeIncludeSubtypes();
            SetReadOnly();

            // The matrix loads only when both row and column types are set.
            if (!string.IsNullOrEmpty(RowElementType) && !string.IsNullOrEmpty(ColElementType))
            {
                LoadDataSource();
            }
        }

        private void OpenProperty()
        {
        }

        /// <summary>
        /// 刷新属性
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        private void RefreshProperty(string propertyName, string newValue, string command = "")
        {
            // 相应属性是否可编辑，不可编辑则退出
            if (!isEditable)
            {
                return;
            }

            //获取原属性值
            String OldValue = null;
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(MainData, propertyName, out global::MelveRel.AppFrame.Interface.DataProperty dataProperty))
            {
                OldValue = dataProperty.Value;
            }

            // A write is made only when the value changes. The set and the refresh command share
            // one transaction, so an undo reverts them together.
            if (newValue != OldValue)
            {
                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");

                //设置属性，执行命令语句
                GARVELIO.MelveRel.Extend.ExtendMethodService.TrySetDataPropertyValue(MainData, propertyName, newValue);
                // dataProperty is null when the property lookup fails, and this line then throws.
                GARVELIO.MelveRel.Command.BusinessDataCommand.BusinessCommandService.Instance().ExecuteCommand(new GARVELIO.MelveRel.Command.BusinessDataCommand.MatrixRefreshConditionCommand(MainData, dataProperty.SchemaId));

                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        private GARVELIO.MelveRel.Command.PropertyInfo GetPropertyInfo(string propertyName, string newValue)
        {
            // 相应属性是否可编辑，不可编辑则退出
            if (!isEditable)
            {
                return null;
            }

            //获取原属性值
            String OldValue = null;
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(MainData, propertyName, out global::MelveRel.AppFrame.Interface.DataProperty dataProperty))
            {
                OldValue = dataProperty.Value;
            }

            // Null means there is nothing to record: the item is not editable, the property is
            // missing, or the value is unchanged.
            if (dataProperty == null || OldValue == newValue)
            {
                return null;
            }

            //设置属性，执行命令语句
            GARVELIO.MelveRel.Extend.ExtendMethodService.TrySetDataPropertyValueBy(MainData, dataProperty.SchemaId, newValue);

            global::MelveRel.AppFrame.Interface.DataItem item = null;
            GARVELIO.MelveRel.DataService.GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId, item);

            //返回命令
            return new GARVELIO.MelveRel.Command.PropertyInfo(dataProperty, OldValue, newValue);
        }
    }
}
