/*
 * Builds the row and column node sets of a relation matrix and keeps its selection settings in
 * step with the properties stored on MainData. Dialog handlers and the ITableMatrixOperate entry
 * points keep each setting in two forms: display text (RowElementType, ColElementType, RowRange,
 * ColRange, RelationData) and the keys or ids the loader reads (_rowElementTypeDic,
 * _colElementTypeDic, _rowRangeValue, _colRangeValue, _relationDataValue). Every change ends in
 * RefreshProperty, which writes the stored value inside one command transaction. FillConditionData
 * reads every setting back and then loads the matrix. GetChildren and GetVirtureNodes walk the
 * owner tree to add descendants and virtual parent nodes.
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
    public partial class MatrixViewModel : global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel, GARVELIO.MelveRel.Interface.ITableMatrixOperate
    {
        /// <summary>
        /// Returns the keys in the dictionary's enumeration order. A null dictionary gives an empty
        /// list, not null, so callers can use Any or Contains on the result directly.
        /// </summary>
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
                // A missing property gives a null Value here, and bool.TryParse(null) returns
                // false, so the scope stays empty.
                var wholeModelValue = dataPropertyAccess.GetDataPropertyBy(MainData, "takeWholeModelAsScope")?.Value;
                if (bool.TryParse(wholeModelValue, out isWholeModel))
                {
                    if (isWholeModel)
                    {
                        // bool.TryParse ignores case. An empty scope with "True" becomes the
                        // project root key, while "False" or "yes" leaves it as "".
                        str = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Adds every descendant of pid to results, skipping ids that are already present. Example:
        /// with B and C under A, D under B, F under D and E under C, a call for A gives [B, C, D,
        /// F, E].
        /// </summary>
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
            // Enumerates results without changing it. New parents go into newNodes and are
            // appended only after the loop, because adding to a List during foreach throws. A node
            // whose owner is already in results is skipped, since its parent is already visible.
            foreach (var node in results)
            {
                //过滤掉已经曝光的节点
                if (!results.Exists(o => o.DataId == node.OwnerId))
                {
                    //range不包含的过程，节点添加到新数据集中
                    if (!range.Contains(node.DataId))
                    {
                        // Example: node N with owner P is not a scope id, and P is not in results.
                        // GetParent adds a virtual copy of P and then climbs to P's owner.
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
            // Climbs the owner chain from d. It stops when the owner is not in source, has already
            // been added, or does not convert to a DataItem. It also stops when the owner is a
            // scope id, or when the owner's own owner is already in results or newNodes.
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
                    // The flag marks this copy as a structural parent. ToMatrixTreeNode copies it
                    // into IsVirtualNode.
                    newItem.VirtualNode = true;
                    // Adding the copy before the recursive call lets the Exists checks in deeper
                    // calls see it, which stops the same parent being added twice.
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

            // The icon is looked up by schema id alone, so all items of one kind share the same
            // image.
            return GARVELIO.MelveRel.DataService.ImageProvider.Instance().GetImageBySchemaId(schemaid);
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

        /// <summary>
        /// The dialog result maps type keys to captions. A null result leaves both the display text
        /// and the dictionary unchanged, and nothing is written.
        /// </summary>
        private async void SelectRowElementType()
        {
            // The dialog opens with the current row type keys preselected.
            GARVELIO.MelveRel.PubControl.Views.ElementTypeMultiSelectionView wnd = new(new GARVELIO.MelveRel.PubControl.ViewModels.ElementTypeMultiSelectionViewModel() { SelectedDataIds = _rowElementTypeDic.Keys.ToList() });
            wnd.Title = "选择元素类型";
            // Under a classic desktop lifetime the main window owns the dialog. Otherwise the
            // owner passed is null.
            var dlgResult = await wnd.ShowDialog<Dictionary<string, string>>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime classic ? classic.MainWindow : null);

            if (dlgResult != null)
            {
                // The display text holds captions while the saved property holds keys, both joined
                // with ';'.
                RowElementType = string.Join(';', dlgResult.Values);
                // The dictionary is replaced as a whole, so types cleared in the dialog are
                // dropped. SetElementTypeByNodeData, by contrast, only adds.
                _rowElementTypeDic = dlgResult;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    // Example: {"k1":"Block","k2":"Part"} shows "Block;Part" and stores "k1;k2" as
                    // rowElementType.
                    RefreshProperty("rowElementType", string.Join(';', _rowElementTypeDic.Keys));
                }
            }
        }

        /// <summary>
        /// Mirrors SelectRowElementType for the column axis and writes columnElementType.
        /// </summary>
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

            // The stored id string is split on ';' so the tree dialog opens with the current scope
            // checked.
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
                // _rowRangeValue is the id string that LoadDataSourceEx passes to GetRange and
                // GetDatasInRange.
                _rowRangeValue = strInfo;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    RefreshProperty("rowScope", strInfo);
                }
            }
        }

        /// <summary>
        /// Mirrors SelectRowRange for the column axis and writes columnScope.
        /// </summary>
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
            // Rebuilds the whole matrix from the current in-memory settings.
            LoadDataSource();
        }

        #endregion

        #region 接口操作
        /// <summary>
        /// 根据选取阵列节点设置阵列交集元素类型
        /// </summary>
        public void SetElementTypeByNodeData(bool isRow, List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity> nodeEntitys)
        {
            // A null or empty list does nothing and writes nothing. Otherwise the type of each
            // node is added to the chosen axis, and existing types are kept.
            if (nodeEntitys != null && nodeEntitys.Count > 0)
            {
                foreach (var node in nodeEntitys)
                {
                    // A node is skipped when its data item cannot be found or its schema has no
                    // customization item.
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
                                // Example: RowElementType "Block;" plus the caption "Part" becomes
                                // "Block;Part;".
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

                // The full key set is written even when no new key was added. RefreshProperty then
                // skips the write if the value is unchanged.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out global::MelveRel.AppFrame.Interface.DataItem dataItem))
                {
                    var value = isRow ? string.Join(';', _rowElementTypeDic?.Keys.ToList()) : string.Join(';', _colElementTypeDic?.Keys.ToList());
                    RefreshProperty(isRow ? "rowElementType" : "columnElementType", value);
                }
            }
        }

        /// <summary>
        /// Merges the dropped nodes into the axis scope. It starts from the current id list and
        /// name list and appends to both.
        /// </summary>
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
                        // Ids come from the stored value and names from the display text. Both are
                        // split on ';' so that new entries are appended at the same positions.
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
                        // Example: ids "a;b" with names "A;B" plus a dropped node c become "a;b;c"
                        // and "A;B;C".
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

                // This write does not depend on the TryGetDataItem check on MainData that the
                // dialog paths use.
                RefreshProperty(isRow ? "rowScope" : "columnScope", value);
            }
        }

        /// <summary>
        /// Only nodes whose data type is Relationship and whose schema has a customization item are
        /// used. Each distinct relation kind becomes one RelationLineItem with fixed defaults:
        /// black, width 1, solid line, applied.
        /// </summary>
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
                        // relation.Id is set to schemaItem.Id, which equals skey because of the
                        // lookup below, so this check removes repeated kinds.
                        if (!lstRelation.Select(o => o.Id).Contains(skey))
                        {

                            var schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == skey);
                            // A key with no entry in SchemaDatas is skipped and adds no relation.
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
                // When no relation survives, nothing changes. Otherwise the relation setting is
                // replaced, not merged with what was there before.
                if (lstRelation.Count > 0)
                {
                    List<GARVELIO.MelveRel.CommonClass.callExpressionSpecification> callExps = GARVELIO.MelveRel.DataService.CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(lstRelation, null);

                    // The display text holds captions while the property stores the call
                    // expressions as JSON.
                    RelationData = string.Join(";", lstRelation?.Select(o => o.Caption));
                    // A list of callExpressionSpecification is kept here.
                    // GetRelationLineItemsByTagData turns it back into line items using the
                    // current row and column type keys.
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

        /// <summary>
        /// Loads every stored setting into view state before the single load at the end, which
        /// reads the scopes, types, direction, show type and subtype flags set here.
        /// </summary>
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
            // This runs after SetBtnHideSetAreaData and recomputes the three criteria visibilities
            // and IsVisibleHead, so its values are the ones that remain.
            SetHideCondition();

            // Both subtype flags and the read-only flag are set before LoadDataSource, because
            // GetDatasInRange and FilterDataByOwnerDisplayMode receive the subtype flags.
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
            // When the property is missing, OldValue stays null, so any non-null newValue counts
            // as a change.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(MainData, propertyName, out global::MelveRel.AppFrame.Interface.DataProperty dataProperty))
            {
                OldValue = dataProperty.Value;
            }

            // A write is made only when the value changes. The set and the refresh command share
            // one transaction, so an undo reverts them together.
            if (newValue != OldValue)
            {
                // The set and the refresh command run between Begin and End so that they form a
                // single transaction.
                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");

                //设置属性，执行命令语句
                GARVELIO.MelveRel.Extend.ExtendMethodService.TrySetDataPropertyValue(MainData, propertyName, newValue);
                // dataProperty is null when the property lookup fails, and this line then throws.
                GARVELIO.MelveRel.Command.BusinessDataCommand.BusinessCommandService.Instance().ExecuteCommand(new GARVELIO.MelveRel.Command.BusinessDataCommand.MatrixRefreshConditionCommand(MainData, dataProperty.SchemaId));

                // EndTransactionCommandSet is called only on the path that began a transaction, so
                // an unchanged value opens none.
                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// Unlike RefreshProperty, this sets the value by schema id with no transaction and then
        /// refreshes the property row. It returns a PropertyInfo that holds the property with its
        /// old and new values.
        /// </summary>
        private GARVELIO.MelveRel.Command.PropertyInfo GetPropertyInfo(string propertyName, string newValue)
        {
            // 相应属性是否可编辑，不可编辑则退出
            if (!isEditable)
            {
                return null;
            }

            //获取原属性值
            String OldValue = null;
            // The lookup fills dataProperty. The null check below relies on it when the property
            // is missing.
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
