/*
 * Builds the data for a relation diagram around the current context item and hands it to the
 * diagram business object. LoadDataSource resolves the depth and the context item, turns the
 * configured relation line descriptions into line patterns, and calls GetRelations to collect
 * candidate items within the chosen ranges and element types. It then has _relationBusiness
 * register the line types, lay out the tree and add the legend. After that it reapplies stored
 * per-node state: expanded and suppressed paths are shown or hidden unless they are also in the
 * removed list, and removed paths are deleted last. GetRelationsOld is a separate recursive walk
 * over source and target links that builds a tree directly, using CreateRelationItem for each
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using DataItem = MelveRel.AppFrame.Interface.DataItem;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 关系图
    /// </summary>
    public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// 加载数据源
        /// </summary>
        void LoadDataSource()
        {
            // The try/finally makes every early return below still clear isLoading and close the
            // progress window when IsShowProgress is set, so the view is not left in a loading
            // state.
            try
            {
                this.isLoading = true;
                if (((ITableMatrixOperate)this).IsShowProgress)
                {
                    ProgressService.Instance().Show("正在生成数据，请稍等...", "");
                }

                // Depth defaults to 1, and only a value that parses as a decimal above 1 changes
                // it. The cast truncates, so "2.7" gives 2, while "0", "1" or non-numeric text all
                // stay at 1.
                int iDepth = 1;
                decimal dDepth;
                if (decimal.TryParse(Depth.ToString(), out dDepth) && dDepth > 1)
                {
                    iDepth = (int)dDepth;
                }
                // Without a context id, or without a data item for it, there is nothing to center
                // the diagram on, so the load ends without touching the diagram.
                var currentItemId = _contextValue;
                if (string.IsNullOrEmpty(currentItemId))
                {
                    return;
                }
                DataItem currentItem;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(currentItemId, out currentItem) == false)
                {
                    return;
                }
                // Both pattern lists are rebuilt on every load, so patterns from an earlier
                // context do not carry over. _actualRelationLinePatterns starts empty here and is
                // the list the legend is built from later.
                this._relationLinePatterns = new List<RelationLinePattern>();
                this._actualRelationLinePatterns = new List<RelationLinePattern>();
                // Each configured relation line becomes one pattern with no end caps, and the
                // multiple-relation pattern is appended after them. When no line list is returned,
                // the patterns stay empty and the multiple-relation pattern is not added either.
                var tagDatas = GetRelationLineItemsByTagData();
                if (tagDatas != null)
                {
                    foreach (RelationLineItem languageInfo in tagDatas)
                    {
                        _relationLinePatterns.Add(new RelationLinePattern(languageInfo.Caption, languageInfo.Id, languageInfo.LineColor, languageInfo.LineWidth, languageInfo.LineDashStyle, LineCapType.None, LineCapType.None));
                    }
                    _relationLinePatterns.Add(new RelationLinePattern(_multipleRelationLine.Caption, _multipleRelationLine.Id, _multipleRelationLine.LineColor, _multipleRelationLine.LineWidth, _multipleRelationLine.LineDashStyle, LineCapType.None, LineCapType.None));
                }
                CustomSpecRelationLine();
                // GetRelations returns null when ElementTypeDic is missing, and the diagram then
                // gets no new line types, layout or legend.
                var relations = GetRelations(currentItem, iDepth);
                if (relations == null)
                {
                    return;
                }

                // The order here is to register the line types, lay out the tree to iDepth levels,
                // then add the legend, all on the same _relationBusiness instance.
                _relationBusiness.AddRelationType(_relationLinePatterns.ToArray());//添加关系连接数据
                _relationBusiness.CreateRelationLayout(relations, iDepth, _isCutElementNames, IsShowLegend);//生成对象视图。

                //添加关系图例
                _relationBusiness.AddRelationLegend(_actualRelationLinePatterns, true);
                // The removed list is created if missing because the expanded and suppressed
                // filters below call Contains on it.
                if (this._removedElements == null)
                {
                    this._removedElements = new List<string>();
                }
                // Each stored entry is a node path whose ids are joined by "->"; for example,
                // "A->B->C" becomes the array [A, B, C] passed to SetVisibleNode. Paths that are
                // also in the removed list are skipped, so they are not made visible before being
                // deleted.
                if (this._expandedElements != null)
                {
                    var expandedElements = this._expandedElements.Where(o => !this._removedElements.Contains(o)).ToList();
                    foreach (var expandedElement in expandedElements)
                    {
                        var elementIds = expandedElement.ToListBySplit("->").ToArray();
                        this._relationBusiness.SetVisibleNode(elementIds, true);
                    }
                }
                // Suppressed paths are applied after expanded ones, so a path present in both
                // lists is passed to SetVisibleNode with false last.
                if (this._suppressedElements != null)
                {
                    var suppressedElements = this._suppressedElements.Where(o => !this._removedElements.Contains(o)).ToList();
                    foreach (var suppressedElement in suppressedElements)
                    {
                        var elementIds = suppressedElement.ToListBySplit("->").ToArray();
                        this._relationBusiness.SetVisibleNode(elementIds, false);
                    }
                }
                //设置哪些数据项需要不显示
                if (this._removedElements.Count > 0)
                {
                    // Removals run after the visibility changes and cover every removed path,
                    // including the ones filtered out of the two loops above.
                    foreach (var removedElement in this._removedElements)
                    {
                        var elementIds = removedElement.ToListBySplit("->").ToArray();
                        this._relationBusiness.DeleteNode(elementIds, false);
                    }
                }

            }
            finally
            {
                this.isLoading = false;
                if (((ITableMatrixOperate)this).IsShowProgress)
                {
                    ProgressService.Instance().Close();
                }
            }
        }



        /// <summary>
        /// 获取关系(旧方法)
        /// </summary>
        /// <returns></returns>
        RelationItem GetRelationsOld()
        {
            // Returns null when there is no context id, when the context item cannot be found, or
            // when ElementTypeDic is missing. Otherwise the result is a root node for the context
            // item whose Items hold the relations reached from it.
            var currentItemId = _contextValue;
            if (string.IsNullOrEmpty(currentItemId))
            {
                return null;
            }
            DataItem currentItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(currentItemId, out currentItem) == false)
            {
                return null;
            }
            var runtimeRelationLines = new List<RelationLineItem>();
            // Only a ready-made RelationLineItem list is used here. Any other _relationDataValue
            // leaves the list empty, so no link finds a configuration and the root comes back with
            // no children.
            if (_relationDataValue is List<RelationLineItem> execs)
            {
                runtimeRelationLines = execs;
            }

            if (this.ElementTypeDic == null)
            {
                return null;
            }
            //要素类型 只要 key
            var elementTypes = this.ElementTypeDic.Select(o => o.Key).ToList();
            var rangeIds = new List<string>();
            if (this.RangeDic == null || this.RangeDic.Count == 0)
            {
                /////默认所在当前项目的所有要素
                rangeIds.Add(SingleApp.Instance().CurrentWork.ProjectMode.Key);
            }
            else
            {
                rangeIds = this.RangeDic.Select(o => o.Key).ToList();
            }
            //判断id是否在指定范围内，需要逐一向上匹配
            Func<string, bool> IsContain = id =>
            {
                // Walks up the OwnerId chain until an id in rangeIds is reached. If C is owned by
                // B and B is owned by range A, the loop checks C, then B, then A, and returns
                // true. It returns false when an item on the way cannot be found or has no owner.
                var nId = id;
                while (!rangeIds.Contains(nId))
                {
                    DataItem parentDataItem;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(nId, out parentDataItem))
                    {
                        nId = parentDataItem.OwnerId;
                    }
                    else
                    {
                        return false;
                    }
                    if (nId == null)
                    {
                        return false;
                    }
                }
                return true;
            };
            // Flat list of every node created so far across the whole walk, used to avoid adding
            // the same parent, child and line triple twice.
            var relationItems = new List<RelationItem>();

            // Declared before it is assigned so the lambda can refer to itself for the recursive
            // calls.
            Action<DataItem, RelationItem> FindChildByParent = null;
            //暂时向下遍历。
            FindChildByParent = (preNode, relationItem) =>
            {
                //查找连接关系
                var relationLine = new List<DataItem>();
                List<DataItem> sourceItem;
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(preNode.Id, out sourceItem))
                {
                    relationLine.AddRange(sourceItem);
                }
                List<DataItem> targetItem;
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(preNode.Id, out targetItem))
                {
                    relationLine.AddRange(targetItem);
                }

                // Distinct removes repeated entries from the combined source and target lists
                // before each link is examined.
                relationLine = relationLine.Distinct().ToList();
                foreach (var line in relationLine)
                {
                    // The first configured line whose Id the link's SchemaId generalizes from
                    // decides the direction. Links with no matching configuration are skipped.
                    var relationInfo = runtimeRelationLines.Find(o => line.SchemaId.IsGeneralizationFrom(o.Id, true));
                    if (relationInfo != null)
                    {
                        //判断方向
                        //查找目标要素  去除重复连接
                        if (relationInfo.Direction == "源到目标" && line.SourceId == preNode.Id)
                        {
                            // A target is followed only if it exists, lies within the ranges, is
                            // not in _removeItems, matches one of the element types, and its
                            // parent, child and line triple is new. The triple check ends
                            // recursion on cycles: for A to B by line1 and B to A by line2, the
                            // walk adds B, then A under B, then stops because A to B by line1 is
                            // already present.
                            DataItem targetNode;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(line.TargetId, out targetNode) &&
                                IsContain(targetNode.Id)&& !_removeItems.Contains(targetNode.Id) &&
                                elementTypes.Find(o => targetNode.SchemaId.IsGeneralizationFrom(o, !this._isIncludeSubtypes)) != null &&
                                relationItems.Exists(o => o.LineDescribe.PBusinessID == preNode.Id && o.BusinessID == targetNode.Id && o.LineDescribe.LineBusinessID == line.Id) == false)
                            {
                                var relationLineItem = CreateRelationItem(preNode.Id, targetNode, line, relationInfo);
                                relationItems.Add(relationLineItem);
                                relationItem.Items.Add(relationLineItem);
                                FindChildByParent(targetNode, relationLineItem);
                            }
                        }
                        else if (relationInfo.Direction == "目标到源" && line.TargetId == preNode.Id)
                        {
                            // Mirror of the previous case: the link is only walked from its target
                            // end back to its source.
                            DataItem sourceNode;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(line.SourceId, out sourceNode) &&
                                IsContain(sourceNode.Id) && !_removeItems.Contains(sourceNode.Id) &&
                                elementTypes.Find(o => sourceNode.SchemaId.IsGeneralizationFrom(o, !this._isIncludeSubtypes)) != null &&
                                relationItems.Exists(o => o.LineDescribe.PBusinessID == preNode.Id && o.BusinessID == sourceNode.Id && o.LineDescribe.LineBusinessID == line.Id) == false)
                            {
                                var relationLineItem = CreateRelationItem(preNode.Id, sourceNode, line, relationInfo);
                                relationItems.Add(relationLineItem);
                                relationItem.Items.Add(relationLineItem);
                                FindChildByParent(sourceNode, relationLineItem);
                            }
                        }
                        else if (relationInfo.Direction == "双向")
                        {
                            // For a two-way link, each end other than the current node is
                            // considered. The source end is added without recursing. If the source
                            // end fails the checks, the continue skips the target end of the same
                            // line as well.
                            if (line.SourceId != preNode.Id)
                            {
                                DataItem sourceNode;
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(line.SourceId, out sourceNode))
                                {
                                    if (IsContain(sourceNode.Id) && !_removeItems.Contains(sourceNode.Id) &&
                                        elementTypes.Find(o => sourceNode.SchemaId.IsGeneralizationFrom(o,
                                            !this._isIncludeSubtypes)) != null &&
                                        relationItems.Exists(o => o.LineDescribe.PBusinessID == preNode.Id &&
                                                                  o.BusinessID == sourceNode.Id &&
                                                                  o.LineDescribe.LineBusinessID == line.Id) == false)
                                    {
                                        var relationLineItem =
                                            CreateRelationItem(preNode.Id, sourceNode, line, relationInfo);
                                        relationItems.Add(relationLineItem);
                                        relationItem.Items.Add(relationLineItem);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            // The target end is added and recursed into. Recursing from target T
                            // meets the same line with T as preNode, so its source end can be
                            // added once under T, and no further recursion happens through this
                            // line.
                            if (line.TargetId != preNode.Id)
                            {
                                DataItem targetNode;
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(line.TargetId, out targetNode) && IsContain(targetNode.Id) &&
                                    !_removeItems.Contains(targetNode.Id) &&
                                    elementTypes.Find(o => targetNode.SchemaId.IsGeneralizationFrom(o, !this._isIncludeSubtypes)) != null &&
                                    relationItems.Exists(o => o.LineDescribe.PBusinessID == preNode.Id && o.BusinessID == targetNode.Id && o.LineDescribe.LineBusinessID == line.Id) == false)
                                {
                                    var relationLineItem = CreateRelationItem(preNode.Id, targetNode, line, relationInfo);
                                    relationItems.Add(relationLineItem);
                                    relationItem.Items.Add(relationLineItem);
                                    FindChildByParent(targetNode, relationLineItem);
                                }
                            }
                        }
                    }
                }
            };
            // The root uses the item's Value for both name and text and carries no line
            // description, unlike the child nodes made by CreateRelationItem.
            var currentRelationItem = new RelationItem(currentItem.Id, currentItem.Value, currentItem.Value, currentItem.SchemaId);
            FindChildByParent(currentItem, currentRelationItem);
            return currentRelationItem;
        }

        /// <summary>
        /// 获取关系线信息
        /// </summary>
        /// <returns></returns>
        List<RelationLineItem> GetRelationLineItemsByTagData()
        {
            // Returns the stored list itself when _relationDataValue already holds
            // RelationLineItem objects. It converts call expression specifications through
            // CallExpressionSpecDataService, and returns an empty list for any other value.
            var runtimeRelationLines = new List<RelationLineItem>();
            if (this._relationDataValue is List<RelationLineItem> execs)
            {
                runtimeRelationLines = execs;
            }
            else if(this._relationDataValue is List<callExpressionSpecification> execsrcs)
            {
                // For the conversion, the element types are the ElementTypeDic keys plus the
                // context item's schema id when it is not already listed.
                var elementTypes = this.ElementTypeDic.Select(o => o.Key).ToList();
                DataItem contextItem;
                if (this._contextValue != null && SingleApp.Instance().CurrentWork.TryGetDataItem(this._contextValue, out contextItem) && !elementTypes.Contains(contextItem.SchemaId))
                {
                    elementTypes.Add(contextItem.SchemaId);
                }
                runtimeRelationLines = GARVELIO.MelveRel.DataService.CallExpressionSpecDataService.Instance().CallExpressionData2RelationLineItems(execsrcs, elementTypes);
            }
            return runtimeRelationLines;
        }

        /// <summary>
        /// 获取关系树
        /// </summary>
        /// <param name="dataItem">当前投影要素</param>
        /// <param name="iDepth">关系深度</param>
        /// <returns></returns>
        RelationItem GetRelations(DataItem dataItem, int iDepth)
        {
            //关系展示样式
            var tagDatas = GetRelationLineItemsByTagData();

            // The configured lines are split into three lists by ClassicName or CriterItemExpType.
            // A line that passes the tests for two lists, such as ClassicName "关系" with type
            // ELEMT2ATTR, appears in both.
            var relationLines = new List<RelationLineItem>(); //关系线
            var attributeLines = new List<RelationLineItem>(); //属性线
            var classRelLines = new List<RelationLineItem>();//实现线等类别线

            if (tagDatas != null)
            {
                relationLines = tagDatas.Where(o => o.ClassicName == "关系" || o.CriterItemExpType == CriteriaItemType.ELEMT2ELMT).ToList();
                attributeLines = tagDatas.Where(o => o.ClassicName == "属性" || o.CriterItemExpType == CriteriaItemType.ELEMT2ATTR).ToList();
                classRelLines = tagDatas.FindAll(o => o.CriterItemExpType == CriteriaItemType.ELEMT2CLASSEREL).ToList();
            }
            // ElementTypeDic is checked only after the split, and a missing dictionary makes the
            // whole tree null, which LoadDataSource treats as nothing to draw.
            if (ElementTypeDic == null)
            {
                return null;
            }
            //要素类型 只要 key
            var elementTypes = ElementTypeDic.Select(o => o.Key).ToList();
            var rangeIds = new List<string>();
            if (RangeDic == null || RangeDic.Count == 0)
            {
                /////默认所在当前项目的所有要素
                rangeIds.Add(SingleApp.Instance().CurrentWork.ProjectMode.Key);
            }
            else
            {
                rangeIds = RangeDic.Select(o => o.Key).ToList();
            }
            // Candidates are the range items and their descendants that match the element types.
            // GetRelationItem then receives the context item, these candidates, iDepth and the
            // three line lists.
            var dataItems = GetDataItems(rangeIds, elementTypes);
            var relationItem = GetRelationItem(dataItem, dataItems, iDepth, relationLines, attributeLines, classRelLines);
            return relationItem;
        }

        /// <summary>
        /// 获取数据要素
        /// </summary>
        /// <returns></returns>
        List<DataItem> GetDataItems(List<string> ranges, List<string> elementTypes)
        {
            // Returns an empty list when either argument is null, and unknown range ids are
            // skipped. Items are deduplicated by Id, and the list keeps insertion order: each
            // range's own item first, then its matching descendants.
            var dataItems = new List<DataItem>();
            if (ranges == null || elementTypes == null)
            {
                return dataItems;
            }

            foreach (var rangeId in ranges)
            {
                DataItem rangeDataItem;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(rangeId, out rangeDataItem))
                {
                    // With no element types, every range item counts as a match. Otherwise the
                    // range item itself is added only when its schema generalizes from one of the
                    // types; for example, range P with types [T1, T2] is added if P's schema
                    // derives from T1 or T2.
                    var isFind = elementTypes?.Count > 0 ? false : true;
                    foreach (var elementType in elementTypes)
                    {
                        if (rangeDataItem.SchemaId.IsGeneralizationFrom(elementType, !this._isIncludeSubtypes))
                        {
                            isFind = true; break;
                        }
                    }
                    if (isFind && (dataItems.Exists(o => o.Id == rangeId) == false))
                    {
                        dataItems.Add(rangeDataItem);
                    }

                    // Descendants are collected only when the data access service can be obtained;
                    // without it, the result holds at most the range items themselves.
                    if (DataAccess.DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                    {
                        // An empty type list takes every item under the range through
                        // TryGetAllDataItemsByOwner. Otherwise items are fetched per type, so an
                        // item returned for both T1 and T2 is added only once, thanks to the Id
                        // check.
                        if (elementTypes?.Count == 0)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(rangeId, out var allDataItems))
                            {
                                foreach (var data in allDataItems)
                                {
                                    if (dataItems.Exists(o => o.Id == data.Id) == false)
                                    {
                                        dataItems.Add(data);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var elementType in elementTypes)
                            {
                                foreach (var data in dataItemAccess.GetAllDataItemsByGeneralSchemaId(rangeId, elementType, false, false))
                                {
                                    if (dataItems.Exists(o => o.Id == data.Id) == false)
                                    {
                                        dataItems.Add(data);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dataItems;
        }

        /// <summary>
        /// 创建关系节点模型。
        /// </summary>
        /// <param name="pBusinessID">父级对象ID</param>
        /// <param name="dataItem">对象项</param>
        /// <param name="line">关系连接</param>
        /// <param name="lineItem">关系描述连接</param>
        /// <returns></returns>
        RelationItem CreateRelationItem(string pBusinessID, DataItem dataItem, DataItem line, RelationLineItem lineItem)
        {
            // The node text comes from GetCaptionOfNode while the name stays the item's Value. A
            // null line gives an empty caption and line id, but lineItem and dataItem are always
            // dereferenced, so they must not be null. The LineDescribe records the link text
            // twice, the link id, the configured line's Id and Caption, and the parent id that
            // GetRelationsOld uses in its duplicate check.
            var text = dataItem.GetCaptionOfNode();
            var caption = line != null ? line.Value : string.Empty;
            var lineBusinessID = line != null ? line.Id : string.Empty;
            var lineDescribe = new LineDescribe(caption, caption, lineBusinessID, lineItem.Id, lineItem.Caption, pBusinessID);
            var relationItem = new RelationItem(dataItem.Id, dataItem.Value, text, dataItem.SchemaId, lineDescribe);
            return relationItem;
        }

    }
}
