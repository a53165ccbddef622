/*
 * Runs the table view's commands: choosing or dragging in the scope, the element types and the
 * rows, showing or hiding the criteria area, exporting to Excel, moving, deleting, removing and
 * adding rows, navigating back and forward, and locating a row in the project tree. The row
 * handlers keep three id lists in step (addItems, removeItems and sortItems) and pass each one,
 * joined with semicolons, to GetPropertyInfo under the keys additionalElements, excludeElement and
 * rowOrder. Scope and element types follow a similar pattern: rangeValue and the dictionaries hold
 * ids, Range and ElementType hold captions, and RefreshProperty receives the ids. Model edits run
 * between BeginTransactionCommandSet and EndTransactionCommandSet.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Svg;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Office.CustomUI;
using DocumentFormat.OpenXml.Wordprocessing;
using DynamicData;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Svg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 表格视图模型
    /// </summary>
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// 选择范围
        /// </summary>
        private async void SelectRange()
        {
            // For these two schema ids, the scope is a single item picked from a tree whose
            // FilterSchemaIds is the Block schema; other schemas use a multi-selection tree and
            // can hold several items.
            if (MainData.SchemaId == "9a77043a-1e14-4435-80c5-e829dfc4c136" || MainData.SchemaId == "33bdf8c5-fe12-4352-8082-0c1f7f6b719f")
            {
                ProjectTreeSingleSelectionView window = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel()
                {
                    IncludeUnspecified = false,
                    FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Block") },
                });
                window.Title = "选择范围";
                // 获取window为子集所需要的owner对象
                Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                // 获取对话框结果
                var result = await window.ShowDialog<string?>(owner);

                // A null result means the dialog closed without a choice, so the scope is left
                // unchanged.
                if (result != null)
                {
                    // 处理选择的数据  result为选择的数据Id
                    string dataid = result;
                    // rangeValue keeps the ids and Range keeps the captions; Range is built from
                    // RangeDic's values after GetRangeDicData has run on the same id string.
                    this.rangeValue = dataid;    // 获取数据结构和图纸范围                                                                
                    GetRangeDicData(dataid);
                    Range = string.Join(";", RangeDic.Values);
                    // The found item isn't read; the lookup only requires the table's own item to
                    // exist in the current work before the scope is stored.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out DataItem entity))
                    {
                        RefreshProperty("scope", dataid);  // 刷新属性值                                                                             
                    }
                }
            }
            else
            {
                MultiSelectionViewModel model = new MultiSelectionViewModel();
                // Existing scope ids are preselected in the dialog. For example, "a;b" becomes the
                // list ["a", "b"].
                if (rangeValue != null)
                {
                    model.SelectedDataIds = rangeValue.ToListBySplit(';').ToList();
                }
                ProjectTreeMultiSelectionView window = new ProjectTreeMultiSelectionView(model);
                window.Title = "选择范围";
                // 获取window为子集所需要的owner对象
                Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                // 获取对话框结果
                var results = await window.ShowDialog<List<string>?>(owner);

                if (results != null)
                {
                    // The chosen ids are stored in the same semicolon form, so ["a", "b"] gives
                    // "a;b". An empty list gives an empty string, and that still goes through to
                    // RefreshProperty.
                    string dataids = string.Join(";", results);
                    this.rangeValue = dataids;
                    GetRangeDicData(dataids);
                    Range = string.Join(";", RangeDic.Values);
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out DataItem entity))
                    {
                        RefreshProperty("scope", dataids);             // 刷新属性                                                                             
                    }
                }
            }

        }
        /// <summary>
        /// 过滤表格数据
        /// </summary>
        private void FilterTableRowData()
        {
            // With no table nothing is filtered; the text in _FilterText is passed as it is.
            _BaseTable?.FilterRowDataByText(_FilterText);
        }

        /// <summary>
        /// 元素类型行数据改变
        /// </summary>
        /// <param name="nodes"></param>
        public void SetElementTypeByDragNodeData(List<MTreeNodeEntity>? nodes)
        {
            // A null or empty drop changes nothing, and SyncDataToTable is not called either.
            if (nodes != null && nodes.Count > 0)
            {
                // These two schemas collect classifiers into ClassifierDic: Class-derived items
                // for the first and MetricSuite-derived items for the second. Every other schema
                // collects element types into ElementTypeDic.
                if (MainData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700" || MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
                {
                    foreach (var item in nodes)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem entity))
                        {
                            if (MainData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700")
                            {
                                if (CustomizationExtend.IsGeneralizationFrom(entity.SchemaId, CustomizationExtend.ToSchemaId("Class")))
                                {
                                    // ClassifierDic maps data id to value, and ElementType grows
                                    // by caption. For example, dropping A and then B gives "A;B;".
                                    ClassifierDic[item.DataId] = entity.Value;
                                    ElementType += entity.Value + ";";
                                }
                            }
                            else
                            {
                                if (CustomizationExtend.IsGeneralizationFrom(entity.SchemaId, CustomizationExtend.ToSchemaId("MetricSuite")))
                                {
                                    ClassifierDic[item.DataId] = entity.Value;
                                    ElementType += entity.Value + ";";
                                }
                            }
                        }
                    }
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out DataItem mainData))
                    {
                        // The stored value is the id list, such as "x;y", not the captions shown
                        // in ElementType.
                        RefreshProperty("classifier", string.Join(";", ClassifierDic.Keys));
                    }
                }
                else
                {
                    foreach (var item in nodes)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem entity))
                        {
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, entity.SchemaId, out CustomizationItem customization))
                            {
                                // Only the first customization target is used as the schema key
                                // for the element type.
                                string skey = customization.CustomizationTarget[0];
                                // A type already in ElementTypeDic is skipped, so dropping two
                                // items of the same type adds its caption once.
                                if (!ElementTypeDic.ContainsKey(skey))
                                {
                                    SchemaDataItem schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == skey);
                                    if (schemaDataItem != null)
                                    {
                                        // The dictionary maps schema id to NameAs, while
                                        // ElementType shows the customization's Caption.
                                        ElementTypeDic[schemaDataItem.Id] = schemaDataItem.NameAs;
                                        ElementType += customization.Caption + ";";
                                    }
                                }
                            }
                        }
                    }
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out DataItem mainData))
                    {
                        // The keys stored under rowElementType are schema ids, and AddData and
                        // SetTableRowByDragNodeData later test against them.
                        RefreshProperty("rowElementType", string.Join(";", ElementTypeDic.Keys));
                    }
                }
                // The table is synced after either branch, whether or not any type was accepted.
                SyncDataToTable();
            }
        }

        /// <summary>
        /// 改变范围值（需过滤）
        /// </summary>
        /// <param name="nodes"></param>
        public void SetRangeByDragNodeData(List<MTreeNodeEntity>? nodes)
        {


            // For the single-scope schemas, a drop of two or more nodes is ignored, and so is a
            // single node that doesn't derive from Block.
            if (MainData.SchemaId == "9a77043a-1e14-4435-80c5-e829dfc4c136" || MainData.SchemaId == "33bdf8c5-fe12-4352-8082-0c1f7f6b719f")
            {
                if (nodes != null && nodes.Count > 1)
                {
                    return;
                }
                if (nodes != null && nodes.Count == 1 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodes[0].DataId, out DataItem entity))
                {
                    if (!CustomizationExtend.IsGeneralizationFrom(entity.SchemaId, CustomizationExtend.ToSchemaId("Block")))
                    {
                        return;
                    }
                    // The single scope item is replaced, so the current scope is cleared before the merge.
                    rangeValue = string.Empty;
                    range = string.Empty;
                    RangeDic.Clear();
                }

            }
            // Dropped nodes are merged into the existing scope. The stored id and caption strings
            // are split back into lists, new entries are appended, and both are joined again.
            if (nodes != null && nodes.Count > 0)
            {
                List<string>? dataids = new List<string>();
                List<string> captions = new List<string>();
                if (!string.IsNullOrEmpty(rangeValue))
                {
                    dataids = rangeValue.ToListBySplit(';').ToList();
                }
                if (!string.IsNullOrEmpty(range))
                {
                    captions = range.ToListBySplit(';').ToList();
                }
                foreach (var item in nodes)
                {
                    // A node is skipped when its id already occurs in the stored scope string or
                    // isn't found in the current work.
                    if (!(rangeValue?.Contains(item.DataId) ?? false) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem entity))
                    {
                        if (!dataids.Contains(entity.Id))
                        {
                            dataids.Add(entity.Id);
                            // The caption goes into RangeDic as returned, but into the caption
                            // list as an empty string when it is null, so the two lists stay the
                            // same length.
                            RangeDic[entity.Id] = ExtendMethodService.GetCaptionOfNode(entity);
                            captions.Add(ExtendMethodService.GetCaptionOfNode(entity) ?? "");
                        }
                    }
                }
                // For example, rangeValue "a" with Range "A", after a drop of b captioned "B",
                // becomes "a;b" and "A;B".
                rangeValue = string.Join(";", dataids);
                Range = string.Join(";", captions);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out DataItem mainData))
                {
                    RefreshProperty("scope", rangeValue);
                }
            }
        }

        /// <summary>
        /// 改变表格行值(需过滤)
        /// </summary>
        public void SetTableRowByDragNodeData(List<MTreeNodeEntity>? nodes)
        {
            // Any exception is written to the console and swallowed, and rows already added stay
            // in the table.
            try
            {

                if (nodes != null && nodes.Count > 0)
                {
                    BaseTableViewModel? BaseTable = _BaseTable;
                    List<DataItem> dragEntitys = new List<DataItem>();// 拖入的元素
                    foreach (var item in nodes)
                    {
                        // Row drops are accepted only for this one table schema; for any other
                        // schema the loop adds nothing.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.DataId, out DataItem dragDataItem) && MainData.SchemaId == "4863bb54-6701-4473-b7f6-62ff92d72a3a")
                        {
                            bool IsElementType = false;

                            // A dragged item counts as a row when its schema derives from any
                            // element type key. When no element types are set, it must derive from
                            // Term instead.
                            if (ElementTypeDic.Count > 0)
                            {
                                foreach (var scheId in ElementTypeDic.Keys)
                                {
                                    if (CustomizationExtend.IsGeneralizationFrom(dragDataItem.SchemaId, scheId))
                                    {
                                        IsElementType = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                IsElementType = CustomizationExtend.IsGeneralizationFrom(dragDataItem.SchemaId, CustomizationExtend.ToSchemaId("Term"));
                            }
                            if (IsElementType && BaseTable != null)
                            {
                                // An id already present as a row is ignored, so dropping the same
                                // item twice adds one row.
                                if (!BaseTable.GetAllRows().Exists(o => o == dragDataItem.Id)) // 如果该行不存在
                                {
                                    BaseTable.AddRow(dragDataItem);  // 直接添加 刷新值
                                    dragEntitys.Add(dragDataItem);
                                    // Re-adding a previously removed item takes it out of the
                                    // excluded list and puts it into the added list.
                                    if (removeItems.Exists(o => o == dragDataItem.Id))
                                    {
                                        removeItems.RemoveAll(o => o == dragDataItem.Id);
                                    }
                                    if (!addItems.Exists(o => o == dragDataItem.Id))
                                    {
                                        addItems.Add(dragDataItem.Id);
                                    }
                                    // The new id is appended, so the dropped row goes last in the
                                    // stored row order.
                                    sortItems.Add(dragDataItem.Id);//添加排序节点

                                }
                            }
                        }
                    }
                    // The three lists are written only when at least one row was actually added.
                    if (dragEntitys.Count > 0)
                    {
                        GetPropertyInfo("excludeElement", string.Join(";", removeItems));
                        GetPropertyInfo("additionalElements", string.Join(";", addItems));
                        GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }


        }

        /// <summary>
        /// 隐藏设置栏
        /// </summary>
        private void HideSetArea()
        {
            // IsVisibleHead and IsShowSet are always set opposite to each other.
            // suppressCriteriaArea receives the bool's text, "False" here and "True" in
            // DisplaySetArea.
            IsVisibleHead = false;
            IsShowSet = true;   // 隐藏
            ExtendMethodService.TrySetDataPropertyValue(MainData, "suppressCriteriaArea", IsVisibleHead.ToString());
        }
        /// <summary>
        /// 展示设置栏
        /// </summary>
        private void DisplaySetArea()
        {
            IsVisibleHead = true;
            IsShowSet = false;   // 隐藏
            ExtendMethodService.TrySetDataPropertyValue(MainData, "suppressCriteriaArea", IsVisibleHead.ToString());
        }

        /// <summary>
        /// 导出表格数据
        /// </summary>
        private async void ExportTableData()
        {
            try
            {
                // The default file name comes from the table's value. For example, "Table1" gives
                // "Table1.xlsx".
                var saveFileDialog = new Avalonia.Controls.SaveFileDialog
                {
                    Title = "导出表格数据",
                    Filters = new List<FileDialogFilter>
                    {
                        new FileDialogFilter { Name = "Excel 文件", Extensions = new List<string> { "xlsx" } }
                    },
                    DefaultExtension = "xlsx",  // 添加默认扩展名
                    InitialFileName = MainData.Value + ".xlsx"  // 设置默认文件名
                };


                // 获取保存文件路径
                var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var filePath = await saveFileDialog.ShowAsync(window);

                // A null or blank path is treated as a cancel, and nothing is exported.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;  // 用户取消了保存
                }
                // Without a table the export writes an empty DataTable.
                DataTable dataTable = new DataTable();
                // 过滤后的行数据
                if (_BaseTable != null)
                {
                    dataTable = _BaseTable.GetTableDataToDataTable();
                }
                // The completion message appears only when the export call returns true; a false
                // return gives no message.
                if (ExcelHelpService.Instance().ExportDataTableToExcel(dataTable, filePath, MainData.Value))
                {
                    await SysMessageBox.Show(MainData.Value + "数据导出完成!", "提示");
                }

            }

            catch (Exception ex)
            {
                // Errors are only written to the console, and the user sees no message.
                Console.WriteLine("导出表格数据异常ExportTableData():" + ex.Message);
            }
        }

        /// <summary>
        /// 移动数据
        /// </summary>
        /// <param name="IsUp"></param>
        private void MoveData(bool IsUp)
        {
            if (_BaseTable != null)
            {
                // The set begins before the selection check, so the early return below must end it
                // too.
                WholeCommandService.Instance().BeginTransactionCommandSet("表格数据移动");
                if (_BaseTable.SelectedRow == null)
                {
                    _ = SysMessageBox.Show("请选择表格行数据!", "提示");
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                    return;
                }
                // A null row means no move was made, so neither the order nor the command is
                // updated.
                SysRow? row = _BaseTable.MoveSelectRow(IsUp);
                if (row != null)
                {
                    //移动行后需要重新刷新数据
                    sortItems = _BaseTable.GetAllRows();
                    // The whole order is replaced by the table's current row ids, not adjusted one
                    // step at a time.
                    GetPropertyInfo("rowOrder", string.Join(";", sortItems));

                    // The move command gets the row id and the direction, inside the same set as
                    // the rowOrder change.
                    BusinessCommandService.Instance().ExecuteCommand(new MatrixMoveRowOrColumnCommand(MainData, row.DataId, IsUp, true));
                }
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }

        }

        /// <summary>
        /// 后退
        /// </summary>
        private void btnDoBack_ItemClick()
        {
            // Back and forward history is keyed by this table's data id.
            GlobalInterfaceController.Instance().MainViewOperate.DoBackward(MainData.Id);
        }

        /// <summary>
        /// 前进
        /// </summary>
        private void btnDoForward_ItemClick()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoForward(MainData.Id);
        }

        /// <summary>
        /// 定位数的位置
        /// </summary>
        private void OnFixTreePosition()
        {
            if (_BaseTable != null)
            {
                // Only a selected row with a non-empty data id is located in the tree.
                SysRow? row = _BaseTable.SelectedRow;
                if (row != null && !string.IsNullOrEmpty(row.DataId))
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(row.DataId, "Central");
                }
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private void DeleteData()
        {
            if (_BaseTable != null)
            {
                SysRow? row = _BaseTable.SelectedRow;
                if (row != null)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, row.DataId, out DataItem entity))
                    {
                        // The set is named after the deleted item's value.
                        WholeCommandService.Instance().BeginTransactionCommandSet("删除模型数据：" + entity.Value);
                        List<Command.PropertyInfo> infos = new List<Command.PropertyInfo>();
                        // The Exists check keeps Remove from running on an absent id; Remove drops
                        // only the first match.
                        if (addItems.Exists(o => o == entity.Id))
                        {
                            addItems.Remove(entity.Id);
                        }
                        // The items under it go with it, so they leave the added list too.
                        if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(entity.Id, out List<DataItem> under))
                            addItems.RemoveAll(o => under.Exists(u => u.Id == o));

                        // The deleted id also leaves the row order.
                        sortItems.Remove(entity.Id); // 排序值移除

                        // Only additionalElements and rowOrder are rewritten here; excludeElement
                        // is left as it was, unlike in RemoveData.
                        Command.PropertyInfo? info = GetPropertyInfo("additionalElements", string.Join(";", addItems));
                        if (info != null)
                        {
                            infos.Add(info);
                        }
                        Command.PropertyInfo? sortInfo = GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                        if (sortInfo != null)
                        {
                            infos.Add(sortInfo);
                        }

                        // The tree node is deleted after the lists are updated. The table then
                        // reloads and the refresh command runs, all inside the same set.
                        GARVELIO.MelveRel.DataService.ProductTreeServiceProxyer.Instance().DeleteTreeNode(entity);
                        LoadDataSource();
                        BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));

                        WholeCommandService.Instance().EndTransactionCommandSet("");

                    }
                }
            }
        }

        /// <summary>
        /// 移除数据
        /// </summary>
        private void RemoveData()
        {
            // Removing only excludes the row from this table. The item stays in the model, unlike
            // in DeleteData.
            if (_BaseTable != null)
            {
                SysRow? row = _BaseTable.SelectedRow;
                if (row != null)
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("移除数据");
                    string dataId = row.DataId;
                    // An empty id or one already excluded skips the work, but the set is still
                    // ended below.
                    if (!string.IsNullOrEmpty(row.DataId) && !removeItems.Contains(dataId))
                    {
                        // The id moves from the added list to the excluded list and leaves the row
                        // order, so a later AddData or drop can move it back.
                        List<Command.PropertyInfo> propertyInfos = new List<Command.PropertyInfo?>();
                        if (addItems.Exists(o => o == dataId))
                        {
                            addItems.Remove(dataId);
                        }
                        if (!removeItems.Exists(o => o == dataId))
                        {
                            removeItems.Add(dataId);
                        }

                        sortItems.Remove(dataId);// 排序值移除
                        Command.PropertyInfo? propertyInfo2 = GetPropertyInfo("excludeElement", string.Join(";", removeItems));
                        if (propertyInfo2 != null)
                        {
                            propertyInfos.Add(propertyInfo2);
                        }
                        Command.PropertyInfo? propertyInfo = GetPropertyInfo("additionalElements", string.Join(";", addItems));
                        if (propertyInfo != null)
                        {
                            propertyInfos.Add(propertyInfo);
                        }

                        Command.PropertyInfo? sortInfo = GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                        if (sortInfo != null)
                        {
                            propertyInfos.Add(sortInfo);
                        }
                        // The table reloads before the refresh command so that the new lists take
                        // effect in the same set.
                        LoadDataSource();
                        BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));

                    }
                    WholeCommandService.Instance().EndTransactionCommandSet("");

                }
            }


        }

        /// <summary>
        /// 添加数据
        /// </summary>
        private async void AddData()
        {
            // Adding needs at least one element type or classifier. Without either, the command
            // does nothing.
            if ((ElementTypeDic?.Count > 0 || ClassifierDic?.Count > 0))
            {
                try
                {

                    SingleSelectionViewModel singleSelection = new SingleSelectionViewModel();
                    // For this schema the picker offers MetricInstance items; every other schema
                    // uses the element type keys, including when only ClassifierDic is filled.
                    singleSelection.FilterSchemaIds = MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413" ? new List<string>() { CustomizationExtend.ToSchemaId("MetricInstance") } : ElementTypeDic.Keys.ToList();
                    if (_BaseTable != null)
                    {
                        // Rows already in the table are passed as ExceptDatas so the picker leaves
                        // them out.
                        List<string> exceptDatas = _BaseTable.GetAllRows();
                        singleSelection.ExceptDatas = exceptDatas;
                    }

                    // 打开树数据视图
                    ProjectTreeSingleSelectionView window = new ProjectTreeSingleSelectionView(singleSelection);
                    window.Title = "选择添加的数据";

                    // 获取window为子集所需要的owner对象
                    Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    // 获取对话框结果
                    string? result = await window.ShowDialog<string?>(owner);
                    // The set begins only after a choice is made, so a cancelled dialog opens no
                    // transaction.
                    if (result != null)
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("添加表格数据");
                        List<Command.PropertyInfo?> infos = new List<Command.PropertyInfo?>();
                        List<DataItem> addEntitys = new List<DataItem>();
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, result, out DataItem selectedData))
                        {  // 获得选择的数据 
                            if (_BaseTable != null)
                            {
                                // CreateTableDataPId is cleared before AddRow adds the chosen
                                // item.
                                _BaseTable.CreateTableDataPId = string.Empty; //责任人需求任务管理表清空
                                _BaseTable.AddRow(selectedData); // 直接添加 自动刷新
                                addEntitys.Add(selectedData);
                            }
                            // As with drops, adding a previously removed item moves it from the
                            // excluded list to the added list and appends it to the row order.
                            if (removeItems.Exists(o => o == selectedData.Id))
                            {
                                removeItems.RemoveAll(o => o == selectedData.Id);
                            }
                            if (!addItems.Exists(o => o == selectedData.Id))
                            {
                                addItems.Add(selectedData.Id);
                            }
                            sortItems.Add(selectedData.Id);//添加排序节点
                        }
                        // addEntitys gets the item only when the lookup succeeds and a table
                        // exists, so the property writes and the refresh depend on both.
                        if (addEntitys.Count > 0)
                        {
                            Command.PropertyInfo? removeInfo = GetPropertyInfo("excludeElement", string.Join(";", removeItems));
                            if (removeInfo != null)
                            {
                                infos.Add(removeInfo);
                            }
                            Command.PropertyInfo? infoC = GetPropertyInfo("additionalElements", string.Join(";", addItems));
                            if (infoC != null)
                            {
                                infos.Add(infoC);
                            }
                            Command.PropertyInfo? sortInfo = GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                            if (sortInfo != null)
                            {
                                infos.Add(sortInfo);
                            }

                            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
                        }
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    }

                }

                catch (Exception ex)
                {
                    // Errors are written to the console with the message only.
                    Console.WriteLine("表格菜单栏AddData()异常:" + ex.Message);
                }
            }
        }
    }




}
