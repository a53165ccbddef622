/*
 * Turns the settings stored on MainData into view-model state and rebuilds the matrix from them.
 * The settings methods read named properties (direction, show type, hidden criteria rows, subtype
 * flags, read-only) and have fallbacks for missing or unparsable values.
 * ITableMatrixOperate.RefreshCondition routes a changed property name to its setter and then calls
 * SetRecordData. The toolbar operations update the removed and collapsed id lists and then call
 * LoadDataSource. LoadDataSourceEx selects row and column nodes, filters, sorts and converts them,
 * then hands them to MelveRelMatrix on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix.Models;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels;

public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
{
    #region 设置参数
    /// <summary>
    /// 方向设值
    /// </summary>
    private void SetBtnDirectData()
    {
        // _isTriggerDirection is false only while the stored value is copied into SelectDirection,
        // and is set back to true at the end.
        _isTriggerDirection = false;
        if (ExtendMethodService.TryGetDataProperty(MainData, "direction", out DataProperty direct))
        {
            if (!string.IsNullOrEmpty(direct.Value))
            {
                SelectDirection = direct.Value;
            }
        }
        else
        {
            // A present but empty property leaves SelectDirection as it was; only a missing
            // property falls back to "Both".
            SelectDirection = "Both";
        }
        _isTriggerDirection = true;
    }

    /// <summary>
    /// 展示内容
    /// </summary>
    private void SetBtnDisplayElementData()
    {
        // Same guard pattern as SetBtnDirectData: an empty value keeps the current SelectShowType,
        // and a missing property gives "All".
        _isTriggerShowType = false;
        if (ExtendMethodService.TryGetDataProperty(MainData, "showElement", out DataProperty direct))
        {
            if (!string.IsNullOrEmpty(direct.Value))
            {
                SelectShowType = direct.Value;
            }
        }
        else
        {
            SelectShowType = "All";
        }
        _isTriggerShowType = true;
    }
    /// <summary>
    /// 展示编号
    /// </summary>
    private void SetBtnDisplayNumbersData()
    {
        if (ExtendMethodService.TryGetDataProperty(MainData, "showInnerDependencies", out DataProperty direct))
        {
            if (!string.IsNullOrEmpty(direct.Value))
            {
                bool.TryParse(direct.Value, out bool data);
            }
        }

    }

    /// <summary>
    /// 隐藏设置区
    /// </summary>
    private void SetBtnHideSetAreaData()
    {
        // Only "true" or "false" in any letter case changes anything; any other text leaves the
        // head and settings state untouched.
        if (ExtendMethodService.TryGetDataProperty(MainData, "suppressCriteriaArea", out DataProperty direct))
        {
            if (!string.IsNullOrEmpty(direct.Value))
            {
                if (direct.Value.ToString().ToLower() == "false")
                {
                    IsVisibleHead = true;
                    IsShowSet = false;
                    // The per-row hide flags come through dataPropertyAccess, while the suppress
                    // flag above comes through ExtendMethodService.
                    IsVisibleType = !GetHideState("hideType");
                    IsVisibleRange = !GetHideState("hideScope");
                    IsVisibleDependencyCriteria = !GetHideState("hideDependencyCriteria");
                    // With the area not suppressed, the head still hides when all three criteria
                    // rows are hidden, because it would otherwise be empty.
                    if (!IsVisibleType && !IsVisibleRange && !IsVisibleDependencyCriteria)
                    {
                        IsVisibleHead = false;
                        IsShowSet = true;
                    }
                }
                else if (direct.Value.ToString().ToLower() == "true")
                {
                    IsVisibleHead = false;
                    IsShowSet = true;
                }
            }
        }

    }

    /// <summary>
    /// 设置数据可见的状态
    /// </summary>
    private void SetHideCondition()
    {
        // A row is visible unless its hide property parses as true. Missing or unparsable values
        // count as not hidden.
        IsVisibleType = !GetHideState("hideType");
        IsVisibleRange = !GetHideState("hideScope");
        IsVisibleDependencyCriteria = !GetHideState("hideDependencyCriteria");

        bool flag = false;
        if (this.dataPropertyAccess != null)
        {
            // Only a value that parses as true stops here and keeps the head hidden; its rows are
            // set above, so 显示设置 shows them all. A missing, empty or unparsable value goes on to
            // the head checks below.
            if (bool.TryParse(this.dataPropertyAccess.GetDataPropertyBy(MainData, "suppressCriteriaArea")?.Value, out flag) && flag == true)
            {
                return;
            }
        }

        if (!IsVisibleType && !IsVisibleRange && !IsVisibleDependencyCriteria)
        {
            IsVisibleHead = false;
            IsShowSet = true;
        }
        else
        {
            IsVisibleHead = true;
            IsShowSet = false;
        }
        // This last assignment decides IsVisibleHead, so the branch above only determines
        // IsShowSet. For example, all rows hidden gives IsShowSet true, but the head still follows
        // IsPresentationVisibleHead.
        IsVisibleHead = IsPresentationVisibleHead;
    }
    private bool SetHide(string proName, bool isVisible)
    {
        // Returns the parsed flag. It stays false when dataPropertyAccess is null, the property is
        // missing, or its value does not parse.
        bool flag = false;
        if (this.dataPropertyAccess != null)
        {
            if (bool.TryParse(this.dataPropertyAccess.GetDataPropertyBy(MainData, proName)?.Value, out flag))
            {
                isVisible = !flag;
            }
        }
        return flag;
    }

    /// <summary>
    /// 获取是否被隐藏
    /// </summary>
    /// <param name="proName">相应属性</param>
    /// <returns></returns>
    private bool GetHideState(string proName)
    {
        bool flag = false;
        if (this.dataPropertyAccess != null)
        {
            // The TryParse result is not checked separately, because a failed parse already leaves
            // flag false.
            if (bool.TryParse(this.dataPropertyAccess.GetDataPropertyBy(MainData, proName)?.Value, out flag)) { }
        }
        return flag;
    }

    protected void SetRowTypeIncludeSubtypes()
    {
        // Reset first so that a missing property also means false. A failed TryParse writes false
        // as well.
        isRowTypeIncludeSubtypes = false;
        if (ExtendMethodService.TryGetDataProperty(MainData, "rowTypeIncludeSubtypes", out DataProperty data))
        {
            bool.TryParse(data?.Value, out isRowTypeIncludeSubtypes);
        }
    }

    protected void SetColumnTypeIncludeSubtypes()
    {
        isColumnTypeIncludeSubtypes = false;
        if (ExtendMethodService.TryGetDataProperty(MainData, "columnTypeIncludeSubtypes", out DataProperty data))
        {
            bool.TryParse(data?.Value, out isColumnTypeIncludeSubtypes);
        }
    }

    protected void SetReadOnly()
    {
        isReadOnly = false;
        if (ExtendMethodService.TryGetDataProperty(MainData, "readOnly", out DataProperty data))
        {
            bool.TryParse(data?.Value, out isReadOnly);
        }
    }

    #endregion

    #region 工具栏操作

    /// <summary>
    /// Each case re-reads one stored setting. The three hide properties share one handler because
    /// SetHideCondition recomputes all the rows together.
    /// </summary>
    void ITableMatrixOperate.RefreshCondition(string propertyName)
    {
        switch (propertyName)
        {
            case "rowScope":
                SetBtnRowRangeData();
                break;
            case "columnScope":
                SetBtnColRangeData();
                break;
            case "rowElementType":
                SetBtnRowElemenTypeData();
                break;
            case "columnElementType":
                SetBtnColElementTypeData();
                break;
            case "dependencyCriteria":
                SetBtnRelationData();
                break;
            case "direction":
                SetBtnDirectData();
                break;
            case "showElement":
                SetBtnDisplayElementData();
                break;
            case "suppressCriteriaArea":
                SetBtnHideSetAreaData();
                break;
            case "showInnerDependencies":
                SetBtnDisplayNumbersData();
                break;
            case "hideType":
            case "hideScope":
            case "hideDependencyCriteria":
                SetHideCondition();
                break;
            case "rowTypeIncludeSubtypes":
                SetRowTypeIncludeSubtypes();
                break;
            case "columnTypeIncludeSubtypes":
                SetColumnTypeIncludeSubtypes();
                break;
            case "readOnly":
                SetReadOnly();
                break;
        }
        // Runs for every name, including names not listed above, so any change gets recorded even
        // when no setting is re-read.
        SetRecordData();
    }

    void ITableMatrixOperate.RefreshDatas()
    {
        LoadDataSource();
    }
    void ITableMatrixOperate.RefreshDataByDisplayModel(TableDisplayMode mode)
    {
    }

    void ITableMatrixOperate.RemoveFormView(List<DataItem> dataItems, bool isRow)
    {
        if (isRow)
        {
            foreach (var item in dataItems)
            {
                // Ids are stored once, so removing an item that is already removed adds nothing.
                // The cast means each item must be a DataProperty.
                if (!removeItemsRow.Contains(((DataProperty)item).Id))
                {
                    removeItemsRow.Add(((DataProperty)item).Id);
                }
            }
        }
        else
        {
            foreach (var item in dataItems)
            {
                if (!removeItemsCol.Contains(((DataProperty)item).Id))
                {
                    removeItemsCol.Add(((DataProperty)item).Id);
                }
            }
        }
        LoadDataSource();
    }

    void ITableMatrixOperate.AddExisting(List<DataItem> dataItems, bool isRow)
    {
        if (isRow)
        {
            foreach (var item in dataItems)
            {
                // Removing an id that is not in the list does nothing, so re-adding items that are
                // already shown is harmless.
                removeItemsRow.Remove(((DataProperty)item).Id);
            }
        }
        else
        {
            foreach (var item in dataItems)
            {
                removeItemsCol.Remove(((DataProperty)item).Id);
            }
        }
        LoadDataSource();
    }

    void ITableMatrixOperate.MoveData(string id, bool isUp, bool isRow)
    {
        // The arguments are not read here. The move takes effect through SetRecordData followed by
        // a full reload.
        SetRecordData();
        LoadDataSource();
    }

    void ITableMatrixOperate.ChangeAxes()
    {
        // All axis-dependent settings are re-read before the state is recorded and the matrix is
        // rebuilt, so the reload sees the swapped axes.
        SetBtnRowRangeData();
        SetBtnColRangeData();
        SetBtnRowElemenTypeData();
        SetBtnColElementTypeData();
        SetBtnDirectData();
        SetRecordData();
        LoadDataSource();
    }

    void ITableMatrixOperate.NodeCollegeOrExpand(string id, bool isExpand, bool isRow)
    {
        if (isRow)
        {
            if (isExpand)
            {
                // Expanding removes the id from the collapsed list, and collapsing adds it.
                // CollegeOrExpandByPreset applies the list during the rebuild.
                if (collegeItemsRow.Contains(id))
                {
                    collegeItemsRow.Remove(id);
                }
            }
            else
            {
                collegeItemsRow.Add(id);
            }
        }
        else
        {
            if (isExpand)
            {
                if (collegeItemsCol.Contains(id))
                {
                    collegeItemsCol.Remove(id);
                }
            }
            else
            {
                collegeItemsCol.Add(id);
            }
        }
        LoadDataSource();
    }

    void ITableMatrixOperate.SetColumns()
    {
    }

    void ITableMatrixOperate.RemoveFormView(List<string> ids, bool isRemove)
    {

    }

    DataItem ITableMatrixOperate.getCurrentDataItem()
    {
        return MainData;
    }

    Diagram ITableMatrixOperate.GetCurrentDiagram()
    {
        return null;
    }

    bool ITableMatrixOperate.IsPresentation { get; set; }

    void ITableMatrixOperate.OnGrid()
    {
    }

    void ITableMatrixOperate.OnExpand()
    {
    }

    void ITableMatrixOperate.OnScale(double value)
    {
    }

    bool ITableMatrixOperate.IsShowProgress { get; set; }

    object ITableMatrixOperate.GetAllData()
    {
        return null;
    }
    IImage ITableMatrixOperate.SavePicture(string imgName)
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            // Measuring with infinite space lets the matrix take its full desired size rather than
            // the visible area, so the image is not clipped.
            MelveRelMatrix.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            MelveRelMatrix.Arrange(new Rect(MelveRelMatrix.DesiredSize));
        }, DispatcherPriority.Render);
        // Processes the queued render-priority jobs before the image is taken, so the capture
        // reflects the new layout.
        Dispatcher.UIThread.RunJobs(DispatcherPriority.Render);

        var image = MelveRelMatrix.GetImage(false);

        // The image is written to disk only when a name is given and the result is a
        // RenderTargetBitmap. It is returned either way.
        if (!string.IsNullOrEmpty(imgName))
        {
            if (image is RenderTargetBitmap render)
            {
                render.Save(imgName);
            }
        }
        return image;
    }

    void ITableMatrixOperate.HistoryOperUndo(ICommand command)
    {
    }

    void ITableMatrixOperate.HistoryOperRedo(ICommand command)
    {
    }

    void ITableMatrixOperate.ResetBackForwardEnable()
    {
        InitBackForwardEnable();
    }

    bool ITableMatrixOperate.ExportExcel(string path)
    {
        return false;
    }

    /// <summary>
    /// 加载展示数据源
    /// </summary>
    private void LoadDataSource()
    {
        this.LoadDataSourceEx();
    }
    /// <summary>
    /// 加载数据源实现
    /// </summary>
    /// <returns></returns>
    private void LoadDataSourceEx()
    {
        //判断节点排序规则
        string rowSortingMode = string.Empty;
        // These stay empty when dataPropertyAccess is null. A missing property yields null through
        // the ?. access.
        string colSortingMode = string.Empty;
        string rowOwnerDisplayMode = string.Empty;
        string columnOwnerDisplayMode = string.Empty;
        if (this.dataPropertyAccess != null)
        {
            rowSortingMode = this.dataPropertyAccess.GetDataPropertyBy(MainData, "rowSortingMode")?.Value;
            colSortingMode = this.dataPropertyAccess.GetDataPropertyBy(MainData, "columnSortingMode")?.Value;
            rowOwnerDisplayMode = this.dataPropertyAccess.GetDataPropertyBy(MainData, "rowOwnerDisplayMode")?.Value;
            columnOwnerDisplayMode = this.dataPropertyAccess.GetDataPropertyBy(MainData, "columnOwnerDisplayMode")?.Value;
        }
        // The tree comes from the shared cache and is re-fetched on every reload.
        treeList = TreeListDataCacheService.Instance().GenerateTreeDataSourceExceptProfile();

        // The line data region is generated on the UI thread before the line items are read from
        // _relationDataValue.
        Dispatcher.UIThread.Invoke(GenerateRelationLineDataRegion);

        _relationLineItems = GetRelationLineItemsByTagData();

        // The current direction index is copied into direction before the relations are computed.
        direction = SelectDirectionIndex;

        // Nodes in the row range whose type matches the row type keys, with subtypes included only
        // when the row flag is set.
        var rowNodes = GetDatasInRange(treeList, GetRange(_rowRangeValue), GetKeysFromDic(_rowElementTypeDic), isRowTypeIncludeSubtypes);
        // The rows and columns removed from the view (从视图删除, kept in removeRowElement/removeColumnElement) stay out.
        rowNodes.RemoveAll(o => removeItemsRow.Contains(o.DataId));
        rowNodes.FindAll(o => o.IsModelEntity).ForEach(o =>
        {
            RecursionVirtualConfig(o, rowNodes);
        });

        var colNodes = GetDatasInRange(treeList, GetRange(_colRangeValue), GetKeysFromDic(_colElementTypeDic), isColumnTypeIncludeSubtypes);
        colNodes.RemoveAll(o => removeItemsCol.Contains(o.DataId));
        colNodes.FindAll(o => o.IsModelEntity).ForEach(o =>
        {
            RecursionVirtualConfig(o, colNodes);
        });

        // The relations are filled after the line items are cleared on the UI thread.
        DataRelation[] dataRelations = null;
        Dispatcher.UIThread.Invoke(ClearRelationLineItem);
        dataRelations = GetDataRelations(rowNodes, colNodes);

        // The show-type filter runs on the range-selected nodes, before virtual-layer handling and
        // owner-display filtering.
        FilterByShowType(dataRelations, rowNodes, colNodes);

        //处理虚层数据
        GetVirtureNodes(treeList, rowNodes, "", GetRange(_rowRangeValue));
        GetVirtureNodes(treeList, colNodes, "", GetRange(_colRangeValue));

        //确定是否展示虚拟层
        rowNodes = FilterDataByOwnerDisplayMode(rowNodes, GetKeysFromDic(_rowElementTypeDic), rowOwnerDisplayMode, isRowTypeIncludeSubtypes);
        // The owner display mode for each axis decides which of the nodes handled above are kept.
        colNodes = FilterDataByOwnerDisplayMode(colNodes, GetKeysFromDic(_colElementTypeDic), columnOwnerDisplayMode, isColumnTypeIncludeSubtypes);

        #region 排序
        //根据sort参数排序
        rowNodes.Sort(new MTreeEntityCompare());
        // The ordering steps run in sequence: comparer sort, then the stored name order, then the
        // sorting mode from MainData.
        ReorderingByName(rowNodes, orderRow);//根据orderRow 顺序对行排序
        colNodes.Sort(new MTreeEntityCompare());
        ReorderingByName(colNodes, orderCol);//根据orderCol 顺序对列排序
        SortByRange(rowNodes, rowSortingMode, true);
        SortByRange(colNodes, colSortingMode, false);
        #endregion

        // Nodes for which ToMatrixTreeNode returns null cannot map to a DataItem; the conversion
        // happens in ConvertMTreeNodes2MatrixTreeNodes.
        rowTreeList = ConvertMTreeNodes2MatrixTreeNodes(rowNodes);
        colTreeList = ConvertMTreeNodes2MatrixTreeNodes(colNodes);
        CollegeOrExpandByPreset(rowTreeList, collegeItemsRow);
        CollegeOrExpandByPreset(colTreeList, collegeItemsCol);

        // Both the nodes and the relations are handed to the control in one UI-thread call.
        Dispatcher.UIThread.Invoke(() =>
        {
            MelveRelMatrix.AddMatrixTreeNode(rowTreeList.ToArray(), colTreeList.ToArray());
            MelveRelMatrix.AddDataRelation(dataRelations);
        });
    }
    private System.Collections.Generic.List<GARVELIO.MelveRel.CommonClass.RelationLineItem> GetRelationLineItemsByTagData()
    {
        var result = new System.Collections.Generic.List<RelationLineItem>();
        var lineItems = _relationDataValue as List<RelationLineItem>;
        // _relationDataValue is used as-is when it is already a list of line items. A list of
        // specifications is converted. Any other value yields an empty list.
        if (lineItems == null)
        {
            var callExpressionSpecifications = _relationDataValue as List<callExpressionSpecification>;
            if (callExpressionSpecifications != null)
            {
                List<string> keys = new();
                List<string> rowKeys = GetKeysFromDic(_rowElementTypeDic);
                List<string> columnKeys = GetKeysFromDic(_colElementTypeDic);

                // Merges the row and column type keys in first-seen order without duplicates. For
                // example, rows [A,B] and columns [B,C] give [A,B,C].
                foreach (var item in rowKeys)
                {
                    if (!keys.Contains(item))
                    {
                        keys.Add(item);
                    }
                }
                foreach (var item in columnKeys)
                {
                    if (!keys.Contains(item))
                    {
                        keys.Add(item);
                    }
                }
                //添加关系需求 特殊处理
                result = CallExpressionSpecDataService.Instance().CallExpressionData2RelationLineItems(callExpressionSpecifications, keys);
            }
        }
        else
        {
            result = lineItems;
        }
        return result;
    }
    /// <summary>
    /// 根据展示过滤器展示节点类型
    /// </summary>
    /// <param name="dataRelations"></param>
    /// <param name="rowNodes"></param>
    /// <param name="colNodes"></param>
    private void FilterByShowType(DataRelation[] dataRelations, List<MTreeNodeEntity> rowNodes, List<MTreeNodeEntity> colNodes)
    {
        // With All selected, nothing is removed.
        if (SelectShowTypeIndex == (int)ShowTypeEnum.All) { return; }

        // Both ends of every relation: a relation counts for the row and the column it joins, whichever end each
        // is (a 满足 runs block → requirement with blocks as rows or as columns). Duplicates are harmless because
        // only Contains is used.
        string[] exitDataIds = dataRelations.SelectMany(o => new[] { o.SrcID, o.TrgID }).ToArray();
        // Both names refer to the same array, so within each direction the branches differ only in
        // which node list they filter.
        string[] exitDataIds1 = exitDataIds;

        // Example: relation r1→c1, rows [r1,r2], columns [c1,c2]. OnlyShowSpecifiedEndpoints keeps
        // [r1] and [c1]. SpecifiedEndpointsNotDisplayed keeps [r2] and [c2]. OnlyAppearEndpoints
        // leaves the rows and keeps columns [c2]. InOncDua keeps rows [r2] and leaves the columns.
        if (SelectDirectionIndex == (int)DirectionEnum.LeftToRight)
        {
            if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyShowSpecifiedEndpoints)
            {
                rowNodes.RemoveAll(o => !exitDataIds.Contains(o.DataId));
                colNodes.RemoveAll(o => !exitDataIds1.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.SpecifiedEndpointsNotDisplayed)
            {
                rowNodes.RemoveAll(o => exitDataIds.Contains(o.DataId));
                colNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyAppearEndpoints)
            {
                colNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.InOncDua)
            {
                rowNodes.RemoveAll(o => exitDataIds.Contains(o.DataId));
            }
        }
        else if (SelectDirectionIndex == (int)DirectionEnum.RightToLeft)
        {
            if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyShowSpecifiedEndpoints)
            {
                rowNodes.RemoveAll(o => !exitDataIds1.Contains(o.DataId));
                colNodes.RemoveAll(o => !exitDataIds.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.SpecifiedEndpointsNotDisplayed)
            {
                rowNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId));
                colNodes.RemoveAll(o => exitDataIds.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyAppearEndpoints)
            {
                colNodes.RemoveAll(o => exitDataIds.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.InOncDua)
            {
                rowNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId));
            }
        }
        else if (SelectDirectionIndex == (int)DirectionEnum.Bidirectional)
        {
            // Direction values other than these three leave both lists unchanged. The relations
            // array itself is never filtered here, only the node lists.
            if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyShowSpecifiedEndpoints)
            {
                rowNodes.RemoveAll(o => !exitDataIds1.Contains(o.DataId) && !exitDataIds.Contains(o.DataId));
                colNodes.RemoveAll(o => !exitDataIds.Contains(o.DataId) && !exitDataIds1.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.SpecifiedEndpointsNotDisplayed)
            {
                rowNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId) || exitDataIds.Contains(o.DataId));
                colNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId) || exitDataIds.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.OnlyAppearEndpoints)
            {
                colNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId) || exitDataIds.Contains(o.DataId));
            }
            else if (SelectShowTypeIndex == (int)ShowTypeEnum.InOncDua)
            {
                rowNodes.RemoveAll(o => exitDataIds1.Contains(o.DataId) || exitDataIds.Contains(o.DataId));
            }
        }
    }

    /// <summary>
    /// 转换数据类型
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private MatrixTreeNode ToMatrixTreeNode(MTreeNodeEntity entity)
    {

        DataItem data = ExtendMethodService.TransfromDataItem(entity);
        // An entity that cannot be mapped to a DataItem gets no node.
        if (data == null) return null;
        // PID carries the owner id, which links a node to its parent in the matrix tree.
        return new MatrixTreeNode(
            entity.DataId,
            entity.Name,
            false)
        {
            Tag = data,
            PID = entity.OwnerId,
            Image = GetTreeNodeImage(data),
            IsVirtualNode = entity.VirtualNode
        };
    }

    /// <summary>
    /// 根据范围获取数据
    /// </summary>
    /// <param name="treeNodeEntities"></param>
    /// <param name="range"></param>
    /// <param name="types"></param>
    /// <param name="isIncludeSubtype"></param>
    /// <returns></returns>
    private List<MTreeNodeEntity> GetDatasInRange(List<MTreeNodeEntity> treeNodeEntities, string range, List<string> types, bool isIncludeSubtype = false)
    {
        List<MTreeNodeEntity> datas = new List<MTreeNodeEntity>();
        List<string> dataIds = new List<string>();
        // An empty or null range selects nothing.
        if (string.IsNullOrEmpty(range)) return datas;
        // The range is a ';'-separated list of root ids. Each root adds itself if its type
        // matches, then its subtree.
        string[] ids = range.Split(';');
        int length = ids.Length;
        for (int i = 0; i < length; i++)
        {
            MTreeNodeEntity t = treeNodeEntities.Find(o => o.DataId.Equals(ids[i]));
            // dataIds records every node already visited. If a listed root lies inside an earlier
            // root's subtree, it is skipped, so no node is added twice.
            if (t != null && !dataIds.Contains(t.DataId))
            {
                DataItem item = ExtendMethodService.TransfromDataItem(t);
                // A root that is hidden or cannot be mapped is skipped together with its whole
                // subtree.
                if (item != null && !ExtendMethodService.IsNotDisplayNode(item))
                {
                    //判断各包文档类型有没有选中的情况
                    if (types.Any(o => global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(item.SchemaId, o, !isIncludeSubtype, false)))
                    {
                        datas.Add(new MTreeNodeEntity(t));
                    }
                    // The root is marked visited and its subtree is walked even when its own type
                    // does not match, so matching descendants still get in.
                    dataIds.Add(((DataProperty)item).Id);
                    GetDatasInNodePath(t.DataId);
                }
            }
        }
        return datas;

        // 范围节点下属的元素：类型匹配的加入（isIncludeSubtype 时含子类型），逐层向下
        void GetDatasInNodePath(string ownerId)
        {
            foreach (MTreeNodeEntity sub in treeNodeEntities.FindAll(o => o.OwnerId == ownerId))
            {
                // A node that is already visited is skipped without descending, because its
                // subtree was walked when it was first reached.
                if (dataIds.Contains(sub.DataId)) continue;
                DataItem subItem = ExtendMethodService.TransfromDataItem(sub);
                // A hidden child is skipped along with all of its descendants, because the
                // recursion below is never reached for it.
                if (subItem == null || ExtendMethodService.IsNotDisplayNode(subItem)) continue;
                dataIds.Add(sub.DataId);
                // The types are schema ids (the type pickers write a kind's target); an item's SchemaId is its kind.
                if (types.Any(o => global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(subItem.SchemaId, o, !isIncludeSubtype, false)))
                {
                    datas.Add(new MTreeNodeEntity(sub));
                }
                // Depth-first walk: children that do not match the types are still descended into.
                GetDatasInNodePath(sub.DataId);
            }
        }
    }
    #endregion
}
