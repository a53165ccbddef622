/*
 * Builds the child rows of a relation-map tree and handles what happens after nodes are removed,
 * deleted, expanded or collapsed on the diagram. The Get…RelationItems methods each follow one
 * chain of model properties from a data item: node to behavior, attribute to part property, or
 * slot to value to instance. Each keeps only targets that resolve in the current work, appear in
 * the caller's dataItems list and generalize from an ElementTypeDic key, and turns every hit into
 * a RelationItem whose LineDescribe comes from a relation pattern looked up by name. Each pattern
 * used is recorded once in _actualRelationLinePatterns, so the legend can be refreshed when that
 * list grows. Removal and expand/collapse run inside a WholeCommandService command set and store
 * the _removedElements, _expandedElements and _suppressedElements lists as JSON properties. Each
 * entry in those lists is a node's business IDs joined with "->".
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using PropertyInfo = GARVELIO.MelveRel.Command.PropertyInfo;

namespace GARVELIO.MelveRel.UI.ViewModels;

public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
{
    #region 获取影响关系树Node
    /// <summary>
    /// Reads the "node" property of data as a GUID list and keeps each id that resolves to a
    /// CallBehaviorAction. It then follows that action's "behavior" property and emits one tuple
    /// per behavior that is an element type and is present in dataItems. The tuples are always
    /// returned. The items are appended to mainRelationItem.Items only when isAdd is true, so a
    /// caller can collect candidates without changing the tree. For example, two ids where only one
    /// is a CallBehaviorAction with a listed behavior yield exactly one tuple.
    /// </summary>
    private List<Tuple<DataItem, RelationItem>> GetActivityRelationItems(RelationItem mainRelationItem, DataItem data,
        List<DataItem> dataItems, bool isAdd = true)
    {
        List<Tuple<DataItem, RelationItem>> varTuplesList = new List<Tuple<DataItem, RelationItem>>();
        // With no property service the method returns an empty list rather than null, so callers
        // can always iterate the result.
        if (!DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
        {
            return varTuplesList;
        }
       
        string strIds = dataPropertyAccess.GetRealValueOfProperty(data, "node");
        // An empty property, or text that does not parse as GUIDs, produces no relations.
        if (string.IsNullOrEmpty(strIds) || !strIds.IsGuids(out var ids))
        {
            return varTuplesList;
        }

        foreach (var s in ids)
        {
            // Ids that no longer resolve in the current work are skipped instead of failing the
            // whole lookup.
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(s, out var actionData))
            {
                continue;
            }

            if (actionData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction"), false, false))
            {
                var behaviorId = dataPropertyAccess.GetRealValueOfProperty(actionData, "behavior");
                if (!string.IsNullOrEmpty(behaviorId) && SingleApp.Instance().CurrentWork.TryGetDataItem(behaviorId, out var behaviorItem) && IsGeneralizationFromElementTypes(behaviorItem))
                {
                    // Only behaviors already in the filtered dataItems set become tree children.
                    if (dataItems.Exists(o => o.Id == behaviorId))
                    {
                        var behaviorLinePattern = _relationLinePatterns?.Count > 0 ? _relationLinePatterns[0] : null;

                        //获取关系连线
                        behaviorLinePattern = _relationLinePatterns.Find(o => o.RelationName == "调用行为动作的行为");
                        
                        if (behaviorLinePattern != null)
                        {
                            //添加连线
                            if (!_actualRelationLinePatterns.Exists(o => o.PatternID == behaviorLinePattern.PatternID))
                            {
                                _actualRelationLinePatterns.Add(behaviorLinePattern);
                            }

                            // The LineDescribe records the pattern and uses data (the owner of the
                            // "node" property) as the other end of the line, not the action found
                            // in between.
                            LineDescribe behaviorLineDescribe = new LineDescribe(behaviorLinePattern.RelationName,
                                behaviorLinePattern.RelationName, "", behaviorLinePattern.PatternID, data.Value,
                                data.Id);

                            RelationItem behaviorRelationItem = new RelationItem(behaviorItem.Id, behaviorItem.Value, ExtendMethodService.GetCaptionOfNode(behaviorItem),
                                behaviorItem.SchemaId, behaviorLineDescribe);
                            varTuplesList.Add(new Tuple<DataItem, RelationItem>(behaviorItem, behaviorRelationItem));
                            if (isAdd)
                            {
                                mainRelationItem.Items.Add(behaviorRelationItem);
                            }
                        }
                    }
                }
            }
        }

        return varTuplesList;
    }

    private List<Tuple<DataItem, RelationItem>> GetStructureDecRelationItems(RelationItem mainRelationItem,
        DataItem data, List<DataItem> dataItems, bool isAdd = true)
    {
        // Collects part properties listed in the "attribute" property and adds each one through
        // AddRelationItem, using data.Id as the parent. The tuples and isAdd behave as in
        // GetActivityRelationItems.
        var retTuplesList = new List<Tuple<DataItem, RelationItem>>();
        if (!DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
        {
            return retTuplesList;
        }
        var _tmpData = data;
        // For a PartProperty that has a resolvable "type", the attributes are read from that type.
        // Lines are still attached to the original data, because data.Id, not _tmpData, is passed
        // as the parent.
        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty"), false, false) && 
            data.TryGetDataProperty("type", out var typeProperty) && 
            SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out var structureData))
        {
            _tmpData = structureData; //查找结构
        }
        
        var strIds = dataPropertyAccess.GetRealValueOfProperty(_tmpData,"attribute");
        // If the attribute value does not parse as GUIDs, an empty list is returned.
        if (!strIds.IsGuids(out var ids))
        {
            return retTuplesList;
        }

        foreach (var item in ids)
        {
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(item, out var dataItem))
            {
                continue;
            }

            // A child is added only if it is in the filtered set and is itself a PartProperty.
            if (dataItems.Exists(o => o.Id == item) && 
                dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty"), false, false))
            {
                AddRelationItem(mainRelationItem, item, data.Id, retTuplesList, isAdd);
            }
        }

        return retTuplesList;
    }

    /// <summary>
    /// Builds one RelationItem for currentDataId, with its line described from the parent item. It
    /// returns silently if either id fails to resolve, if the child is not an element type, or if
    /// the named pattern is missing.
    /// </summary>
    private void AddRelationItem(RelationItem mainRelationItem, string currentDataId, string ParentdataId,
        List<Tuple<DataItem, RelationItem>> tuples, bool isAdd = true)
    {
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(ParentdataId, out var ParentData))
        {
            return;
        }
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(currentDataId, out var currentData))
        {
            return;
        }

        if (!IsGeneralizationFromElementTypes(currentData))
        {
            return;
        }
        var elementLinePattern = _relationLinePatterns?.Count>0 ? _relationLinePatterns[0] : null;

        //获取关系连线
        elementLinePattern = _relationLinePatterns.Find(o => o.RelationName == "组成部分属性类型包含的组成部分属性");

        if (elementLinePattern != null)
        {
            //添加连线
            if (!_actualRelationLinePatterns.Exists(o => o.PatternID == elementLinePattern.PatternID))
            {
                _actualRelationLinePatterns.Add(elementLinePattern);
            }

            LineDescribe elementDescribe = new LineDescribe(elementLinePattern.RelationName,
                elementLinePattern.RelationName, "", elementLinePattern.PatternID, ParentData.Value,
                ParentData.Id);

            RelationItem elementRelationItem = new RelationItem(currentData.Id, currentData.Value,
                ExtendMethodService.GetCaptionOfNode(currentData), currentData.SchemaId,elementDescribe);

            // Tuples are de-duplicated by the child's id, so a child reached twice is returned
            // once. This check does not apply to mainRelationItem.Items.
            if (!tuples.Exists(o=>o.Item1.Id == currentData.Id))
            {
                tuples.Add(new Tuple<DataItem, RelationItem>(currentData, elementRelationItem));
            }
            if (isAdd)
            {
                mainRelationItem.Items.Add(elementRelationItem);
            }
        }
       
    }

    /// <summary>
    /// Finds instances referenced through slot values. For a Package, the package itself and every
    /// InstanceSpecification found under it are scanned. For any other item, only the item itself
    /// is scanned. The path is slot ids, then each slot's "value" ids, then each value's "instance"
    /// property. The resulting instance must resolve, be in dataItems and be an element type.
    /// </summary>
    private List<Tuple<DataItem, RelationItem>> GetInstanceRelationItems(RelationItem mainRelationItem,
        DataItem data, List<DataItem> dataItems, bool isAdd = true)
    {
        List<Tuple<DataItem, RelationItem>> varTuplesList = new List<Tuple<DataItem, RelationItem>>();
        // The list starts with data so that a non-package item is still scanned for its own slots.
        List<DataItem> _datasList = new List<DataItem>() { data };
        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package"), false, false) &&
            DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
        {
            var childDatas = dataItemAccess.GetAllDataItemsByGeneralSchemaId(data.Id,
                CustomizationExtend.ToSchemaId("InstanceSpecification"), false, false);
            if (childDatas?.Count>0)
            {
                // The child specifications are added only when the lookup returned a non-empty
                // list.
                _datasList.AddRange(childDatas);
            }
        }

        foreach (var d in _datasList)
        {
            // The property service is fetched again for each scanned item. If it is unavailable,
            // that item is skipped rather than ending the whole method.
            var pDataPropertyAccess = DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess);
            if (!pDataPropertyAccess)
            {
                continue;
            }
           
            string strIds = dataPropertyAccess.GetRealValueOfProperty(d, "slot");
            if (!strIds.IsGuids(out var ids))
            {
                continue;
            }

            foreach (var s in ids)
            {
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(s, out var actionData))
                {
                    continue;
                }

                // Each slot's "value" property must parse as GUIDs, otherwise the slot is skipped.
                var strValueIds = dataPropertyAccess.GetRealValueOfProperty(actionData, "value");
                if (!strValueIds.IsGuids(out var valueIds))
                {
                    continue;
                }

                foreach (var valueId in valueIds)
                {
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(valueId, out var valueData))
                    {
                        continue;
                    }

                    if (!valueData.TryGetDataProperty("instance", out var instanceProperty))
                    {
                        continue; //没有实例属性，继续往下走
                    }

                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(instanceProperty.Value, out var InstanceData))
                    {
                        continue; 
                    }
                    if (!dataItems.Exists(o => o.Id == InstanceData.Id))
                    {
                        continue;
                    }
                    if (!IsGeneralizationFromElementTypes(InstanceData))
                    {
                        continue;
                    }
                    var instanceLinePattern = _relationLinePatterns?.Count>0 ? _relationLinePatterns[0] : null;

                    //获取关系连线
                    instanceLinePattern = _relationLinePatterns.Find(o => o.RelationName == "实例值");

                    if (instanceLinePattern != null)
                    {
                        //添加连线
                        if (!_actualRelationLinePatterns.Exists(o => o.PatternID == instanceLinePattern.PatternID))
                        {
                            _actualRelationLinePatterns.Add(instanceLinePattern);
                        }

                        // The line's other end is d, the specification that owns the slot. For a
                        // package this is the child specification, not the package itself.
                        LineDescribe behaviorLineDescribe = new LineDescribe(instanceLinePattern.RelationName,
                            instanceLinePattern.RelationName, "", instanceLinePattern.PatternID, d.Value,
                            d.Id);

                        // Unlike the other builders, the caption here is the instance's Value
                        // rather than GetCaptionOfNode.
                        RelationItem behaviorRelationItem = new RelationItem(InstanceData.Id, InstanceData.Value,
                            InstanceData.Value, InstanceData.SchemaId, behaviorLineDescribe);
                        varTuplesList.Add(new Tuple<DataItem, RelationItem>(InstanceData, behaviorRelationItem));

                        if (isAdd)
                        {
                            mainRelationItem.Items.Add(behaviorRelationItem);
                        }
                    }
                }
                
            }
           
        }

        return varTuplesList;
    }

    /// <summary>
    /// 判断数据是否继承元素
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private bool IsGeneralizationFromElementTypes(DataItem data)
    {
        // Returns true at the first ElementTypeDic key the schema generalizes from. An empty
        // dictionary makes every item fail this check.
        bool isGeneralization = false;
        foreach (var sub in ElementTypeDic.Keys) //元素包括ElementTypeDic
        {
            if (data.SchemaId.IsGeneralizationFrom(sub, false, false))
            {
                isGeneralization = true;
                break;
            }
        }

        return isGeneralization;
    }

    #endregion

    #region 做关系映射的自定义逻辑
    private void CustomSpecRelationLine()
    {
        RelationLinePattern pattern = null;
        if (pattern!=null && !_relationLinePatterns.Exists(o => o.RelationName == pattern.RelationName))
        {
            _relationLinePatterns.Add(pattern);
        }
    }

    #endregion

    #region 增删改节点之后执行

    /// <summary>
    /// 将节点从视图移除的操作
    /// </summary>
    private void RemoveFromView()
    {
        // With nothing selected, the method returns before a command set is opened, so no empty
        // set is created.
        if (relationDiagram.Selections.Length == 0)
        {
            return;
        }
        List<string> strElementIds = new List<string>();
        // The view removal and the removedElements property update are grouped into one command
        // set.
        WholeCommandService.Instance().BeginTransactionCommandSet("从视图移除");
        foreach (var element in relationDiagram.Selections)
        {
            var node = element as RelationNode;
            if (node != null)
            {
                // UpdateRemovedElements returns an empty string for paths already recorded, so
                // strElementIds counts only newly removed nodes.
                var ids = UpdateRemovedElements(node);
                if (!string.IsNullOrEmpty(ids))
                {
                    strElementIds.Add(ids);
                }
            }
        }
        //原来的执行逻辑
        _relationBusiness.DeleteNode(false);
        // The property is rewritten only when a new path was added, and it always stores the whole
        // _removedElements list.
        if (strElementIds.Count > 0)
        {
            GetPropertyInfo("removedElements", JsonConvert.SerializeObject(_removedElements));
        }

        WholeCommandService.Instance().EndTransactionCommandSet("");

    }

    /// <summary>
    /// 将节点的真实数据删除
    /// </summary>
    private void DeleteFromModel()
    {
        // As with RemoveFromView, an empty selection exits before a command set is opened.
        if (relationDiagram.Selections.Length == 0)
        {
            return;
        }
        //将视图移除的节点，将数据也删除了
        List<DataItem> dataItems = new List<DataItem>();
        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据");
        foreach (var element in relationDiagram.Selections)
        {
            // Selections whose BusinessID does not resolve are left out of the model deletion but
            // are still removed from the view by DeleteNode below.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(element.BusinessID, out var dataItem))
            {
                dataItems.Add(dataItem);
            }
        }
        if (dataItems.Count > 0)
        {
             // The model items are deleted through the product tree first, and then the diagram
             // nodes are removed, all inside the same command set.
             ProductTreeServiceProxyer.Instance().DeleteTreeNodes(dataItems, TreeOperate.DeleteIn);
        }
        _relationBusiness.DeleteNode(false);
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    /// <summary>
    /// Rebuilds RangeDic from semicolon-separated ids, mapping each resolvable id with a non-empty
    /// caption to that caption. For example, "a;b;a" adds a and b once each. Any exception leaves
    /// RangeDic with whatever entries were added before it occurred.
    /// </summary>
    private void GetRangeDicData(string ids)
    {
        try
        {
            RangeDic.Clear();
            //范围
            foreach (var id in ids.Split(';'))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var rangeData))
                {
                    var rangeCaption = ExtendMethodService.GetCaptionOfNode(rangeData);
                    if (!string.IsNullOrEmpty(rangeCaption) && !RangeDic.Keys.Contains(id))
                    {
                        RangeDic.Add(id, rangeCaption);
                    }
                }
            }
        }
        catch (Exception)
        {
            
        }
    }

    #endregion

    #region 获取基于主体元素的自定义类型schemaId
    /// <summary>
    /// Returns at most one schema id: that of the item named by MainData's "contextElement"
    /// property. The list is empty if the property is missing or does not resolve.
    /// </summary>
    private List<string> GetCustomIdsByElement()
    {
        List<string> schemas = new List<string>();
        if (MainData.TryGetDataProperty("contextElement", out var contextElementProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(contextElementProperty.Value, out var contextElementData))
        {
            schemas.Add(contextElementData.SchemaId);
        }

        return schemas;
    }
    #endregion

    #region 关系树展开和折叠节点
    /// <summary>
    /// 根据当前节点列表打开或关闭节点
    /// </summary>
    /// <param name="node"></param>
    /// <param name="isExpand"></param> 
    private void OpenOrCloseNode(RelationNode node, bool isExpand)
    {
        // The key joins the business IDs returned for the node with "->", for example A and B give
        // "A->B". The same key format is used in all three stored lists.
        var ids = string.Join("->", _relationBusiness.GetBusinessIDS(node));
        WholeCommandService.Instance().BeginTransactionCommandSet("节点收缩/展开");
        List<PropertyInfo> propertyInfos = new List<PropertyInfo>();
        if (isExpand)
        {
            // If the key is already expanded, the command set is closed before returning, so every
            // Begin call is matched by an End call.
            if (_expandedElements.Exists(o => o == ids))
            {
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return;
            }
            _expandedElements.Add(ids);
            // Removes every suppressed entry that contains this key as a substring. Expanding
            // "A->B" therefore also clears a suppressed "A->B->C".
            int suppressedPropertyChanged = _suppressedElements.RemoveAll(o => o.Contains(ids));

            var expandedProperty = GetPropertyInfo("expandedElements", JsonConvert.SerializeObject(_expandedElements));
            if (expandedProperty != null)
            {
                propertyInfos.Add(expandedProperty);
            }

            // The suppressedElements property is written only if expanding actually removed
            // suppressed entries.
            if (suppressedPropertyChanged > 0)
            {
                var suppressedProperty = GetPropertyInfo("suppressedElements", JsonConvert.SerializeObject(_suppressedElements));
                if (suppressedProperty != null)
                {
                    propertyInfos.Add(suppressedProperty);
                }
            }
        }
        else
        {
            // The collapse branch mirrors the expand branch. A key already suppressed ends the
            // command set and returns.
            if (_suppressedElements.Exists(o => o == ids))
            {
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return;
            }
            _suppressedElements.Add(ids);
            // Collapsing drops every expanded entry containing this key, and expandedElements is
            // rewritten only if something was removed.
            if (_expandedElements.RemoveAll(o => o.Contains(ids)) > 0)
            {
                var expandedProperty = GetPropertyInfo("expandedElements", JsonConvert.SerializeObject(_expandedElements));
                if (expandedProperty != null)
                {
                    propertyInfos.Add(expandedProperty);
                }
            }

            var suppressedProperty = GetPropertyInfo("suppressedElements", JsonConvert.SerializeObject(_suppressedElements));
            if (suppressedProperty != null)
            {
                propertyInfos.Add(suppressedProperty);
            }
        }

        // GetPropertyInfo can return null, so the command runs only when at least one property
        // change was built.
        if (propertyInfos.Count > 0)
        {
            BusinessCommandService.Instance().ExecuteCommand(new CollapsedBusinessNodeCommand(MainData, ids,
                isExpand, true, propertyInfos.ToArray()));
        }
        
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    /// <summary>
    /// 更新字段：从视图移除的节点
    /// </summary>
    /// <param name="node"></param>
    private string UpdateRemovedElements(RelationNode node)
    {
        // Returns the new path key, or an empty string if the path is already recorded. This keeps
        // _removedElements free of duplicates.
        var ids = string.Join("->", _relationBusiness.GetBusinessIDS(node));
        if (_removedElements.Exists(o => o == ids))
        {
            return string.Empty;
        }
        _removedElements.Add(ids);
        return ids;
    }

    /// <summary>
    /// 全部展开恢复布局时如果需要保留手动折叠/展开的分支和隐藏的元素
    /// </summary>
    private async void IsPreserveElement()
    {
        // Asks the question only when any stored list is non-empty. Null lists count as empty.
        // Answering No clears each non-empty list and blanks its property. Any other answer keeps
        // everything.
        if (_expandedElements?.Count > 0 || _suppressedElements?.Count > 0 || _removedElements?.Count > 0)
        {
            var result = await SysMessageBox.Show("将恢复布局。在图中保留手动折叠/展开的分支和隐藏的元素？", "询问",
                SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
            if (result == SysDialogResult.No)
            {
                if (_expandedElements?.Count > 0)
                {
                    _expandedElements.Clear();
                    RefreshProperty("expandedElements", "");
                }
                if (_suppressedElements?.Count > 0)
                {
                    _suppressedElements.Clear();
                    RefreshProperty("suppressedElements", "");
                }
                if (_removedElements?.Count > 0)
                {
                    _removedElements.Clear();
                    RefreshProperty("removedElements", "");
                }
            }
        }

    }

    /// <summary>
    /// 设置条件筛选区域是否可见
    /// </summary>
    /// <param name="isVisible"></param>
    private void SetHeadVisible(bool isVisible)
    {
        // The filter header and the settings toggle are shown in opposite states. The header state
        // is stored as "True" or "False".
        IsVisibleHead = isVisible;
        IsShowSet = !isVisible;
        RefreshProperty("filterAreaExpanded", isVisible.ToString());
    }

    /// <summary>
    /// 是否显示图例区域
    /// </summary>
    private void ShowLegend()
    {
        // Toggles the legend, stores the new state, and then applies it to the diagram.
        IsShowLegend = !IsShowLegend;
        RefreshProperty("showLegend", IsShowLegend.ToString());
        _relationBusiness.SetLegendVisible(IsShowLegend);
    }
    #endregion

    #region 过滤条件绑定事件
    /// <summary>
    /// 元素类型改变事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnElementType_TextChanged(object sender, EventArgs e)
    {
        // Changing the element type or the range triggers a full reload of the data source.
        LoadDataSource();
    }

    /// <summary>
    /// 范围改变事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRange_TextChanged(object sender, EventArgs e)
    {
        LoadDataSource();
    }
    #endregion

    #region 关系树绑定事件
    private void FormRelationMap_Load(object sender, EventArgs e)
    {
        // Disables the intersect pattern on diagram lines, so lines that cross are not bent.
        relationDiagram.AllowLineIntersectPattern = false; //连线交叉，不做弯曲
        if (relationDiagram.DisplayWidth > 500)
        {
            _ = relationDiagram.DisplayWidth;
        }
    }
    #endregion
   
    #region 过滤条件事件
    private void GroupBox1_Click(object sender, EventArgs e)
    {
    }
    #endregion

    #region 关系业务事件
    /// <summary>
    /// Supplies the children of a node when the diagram asks for them. It resolves the node's
    /// BusinessID and builds one level with GetRelations(data, 1). An unresolved id returns null,
    /// the default for an array.
    /// </summary>
    private RelationItem[] _relationBusiness_GetChildNRelationItems(RelationNode node)
    {
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(((BaseElement)node).BusinessID, out var data))
        {
            return default;
        }

        int cntTempPattern = _actualRelationLinePatterns.Count;
        var relationItem = GetRelations(data, 1);

        // The count taken before the call shows whether building these children recorded new
        // patterns. For example, 3 patterns before and 4 after causes the legend to be rebuilt
        // from the full list.
        if (_actualRelationLinePatterns.Count != cntTempPattern)
        {
            _relationBusiness.AddRelationLegend(_actualRelationLinePatterns, true);
        }

        return relationItem.Items.ToArray();
    }

    private void RelationBusiness_OpenOrCloseNodeEventHandle(RelationNode node, bool isExpand)
    {
        // Forwards diagram expand/collapse events so that the state is stored through
        // OpenOrCloseNode.
        OpenOrCloseNode(node, isExpand);
    }
    #endregion

    #region 右键事件
    private void ViewProperty()
    {
        // Opens the common property tab for MainData, the item this map is built on.
        GlobalInterfaceController.Instance()
            .MainViewOperate.OpenPropertyForm(MainData, PropertyTabType.CommonProperty);
    }

    private void LockLayout()
    {
        // Asks the product tree to fix MainData's node position using the "Central" setting.
        ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
    }
    #endregion
}
