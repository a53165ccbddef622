/*
 * Builds a forecast table whose rows are data items and whose columns are one fixed 技术领域 column
 * plus one column per chosen period. ModifyTableActualPhaseColumns must run before
 * GetTableColumns, because it fills the TableColumns list that GetTableColumns filters. Each
 * period column carries its period id from TableColumnEntity.DataId to SysColumn.Tag.
 * CreateSysCellBy reads that tag to list, for each row, the targets of Forecast relations whose
 * forecastPeriod matches the period, and shows them in a multi-select editor. The editor's add and
 * remove handlers create or delete those Forecast relations, so cell contents are derived from
 * relations whenever a cell is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.TableViewModels;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 预测-动态表格
    /// </summary>
    public class RoadmapForecastTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Columns in display order, rebuilt by ModifyTableActualPhaseColumns; null until that
        /// method first runs, so GetTableColumns depends on it having been called.
        /// </summary>
        private List<TableColumnEntity> TableColumns;

        public RoadmapForecastTableViewModel()
        {
        }

        // 初始化数据
        protected override void InitData()
        {
            var customIds = GetCustomIds();
            // An existing fixedCols list is kept as it is, while CustomHideColumns is replaced on
            // every call.
            if(fixedCols==null)
            fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("技术领域", GetSchemaProperty(customIds, "name")?.Id,""),
            };

            // 初始化隐藏列
            CustomHideColumns = new List<TableColumnEntity>()
            {
                new TableColumnEntity("元素ID", GetSchemaProperty(customIds, "id")?.Id,""),
            };
        }
        // 动态列
        public override void ModifyTableActualPhaseColumns(List<string> chooseDataIds)
        {
            TableColumns = new List<TableColumnEntity>();

            // fixedCols may still hold period columns from an earlier call; the RemoveAll calls
            // below strip them from both lists before new period columns are added.
            TableColumns.AddRange(fixedCols);

            // With no periods chosen, only the 技术领域 column is kept and no period columns are
            // added.
            if (chooseDataIds.Count == 0)
            {
                fixedCols.RemoveAll(o => o.Caption != "技术领域");
                TableColumns.RemoveAll(o => o.Caption != "技术领域");
                return;
            }
            else
            {
                // 只保留技术领域
                fixedCols.RemoveAll(o => o.Caption != "技术领域");
                TableColumns.RemoveAll(o => o.Caption != "技术领域");
                // Each chosen id that resolves to a data item becomes one column whose caption is
                // the item's Value, optionally followed by its date range.
                foreach (var itemId in chooseDataIds)
                {
                    // Ids that do not resolve to a data item produce no column.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(itemId, out DataItem valSchema))
                    {
                        var name = valSchema.Value;
                        string forcastStartDate = string.Empty;
                        string forcastEndDate = string.Empty;
                        // startDate holds either a guid pointing to another item whose "value"
                        // property has the date, or the date text itself.
                        if (valSchema.TryGetDataProperty("startDate", out DataProperty startDateProp))
                        {
                            if (startDateProp.Value.IsGuid())
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(startDateProp.Value, out DataItem startDateItem))
                                {
                                    if (startDateItem.TryGetDataProperty("value", out DataProperty valueProp))
                                        forcastStartDate = valueProp.Value;
                                }
                            }
                            else
                                forcastStartDate = startDateProp.Value;
                            // If the date property exists but cannot be resolved, the value stays
                            // empty and is not parsed; a present date must be parseable.
                            // Example: "2024-03-05 08:00" becomes "2024-03-05".
                            if (!string.IsNullOrEmpty(forcastStartDate))
                                forcastStartDate = DateTime.Parse(forcastStartDate).ToString("yyyy-MM-dd");
                        }
                        // endDate follows the same rule as startDate: either a guid to an item
                        // with a "value" property, or the date text.
                        if (valSchema.TryGetDataProperty("endDate", out DataProperty endDateProp))
                        {
                            if (endDateProp.Value.IsGuid())
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(endDateProp.Value, out DataItem endDateItem))
                                {
                                    if (endDateItem.TryGetDataProperty("value", out DataProperty valueProp))
                                        forcastEndDate = valueProp.Value;
                                }
                            }
                            else
                                forcastEndDate = endDateProp.Value;
                            if (!string.IsNullOrEmpty(forcastEndDate))
                                forcastEndDate = DateTime.Parse(forcastEndDate).ToString("yyyy-MM-dd");
                        }
                        string resultName = name;
                        // Dates go into the caption only when both of them resolve; otherwise the
                        // bare name is used. For example, name "P 1" with start S and end E gives
                        // "P 1(从S至E)", which becomes "P1(从S至E)" after the space removal below.
                        if (!string.IsNullOrEmpty(forcastStartDate) && !string.IsNullOrEmpty(forcastEndDate))
                        {
                            resultName = $"{name}(从{forcastStartDate}至{forcastEndDate})";
                        }

                        // The caption, with every space removed, is also used as the SysColumn
                        // key. The third argument, the period id, later becomes the column's Tag.
                        TableColumnEntity tableModel = new TableColumnEntity(resultName.Replace(" ", ""), "", valSchema.Id);
                        // Because fixedCols was trimmed just above, this check only catches an id
                        // listed twice in chooseDataIds; only the first occurrence adds a column.
                        if (!fixedCols.Exists(o => !string.IsNullOrEmpty(o.DataId) && o.DataId == valSchema.Id))
                        {
                            fixedCols.Add(tableModel);
                            TableColumns.Add(tableModel);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Filters by caption: every column whose caption appears in hideCols is left out, and the
        /// remaining columns keep the order of TableColumns.
        /// </summary>
        public override List<TableColumnEntity> GetTableColumns(List<string> cols, List<string> hideCols)
        {
            List<TableColumnEntity> result = new List<TableColumnEntity>();
            foreach (var col in TableColumns)
            {
                if (hideCols.Contains(col.Caption))
                    continue;
                else
                    result.Add(col);
            }

            return result;
        }

        public override void ResetTableHideColumns(List<string> ConfigHideClos)
        {
        }

        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            // Tag is set only when DataId is nonempty and resolves to an item, which here means
            // period columns. The 技术领域 column has an empty DataId, so its Tag stays unset. Key is
            // the caption in both cases.
            if (!string.IsNullOrEmpty(tableColumn.DataId) && SingleApp.Instance().CurrentWork.TryGetDataItem(tableColumn.DataId, out DataItem dataItem))
            {
                sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                sysColumn.Tag = tableColumn.DataId;
            }
            return sysColumn;
        }

        // 返回某行配置的数据
        public override List<DataItem> GetConfigRowData(List<DataItem> ListData, DataItem mainData)
        {
            var result = new List<DataItem>();
            // options holds ';'-separated ids. Ids that do not resolve, or are already in
            // ListData, are skipped. A row without options, or with a null value, yields an empty
            // list.
            if (mainData != null && mainData.TryGetDataProperty("options", out DataProperty options))
            {
                List<string> list = options.Value?.ToListBySplit(';').ToList() ?? new List<string>();
                foreach (var o in list)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(o, out DataItem dataItem) && !ListData.Exists(optionItem => optionItem.Id == dataItem.Id))
                    {
                        result.Add(dataItem);
                    }
                }
            }
            return result;
        }


        // 特定列生成
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell result = new SysCell();
            result.RowId = data.Id;
            result.ColumnId = column.Key;
            result.ColumnCaption = column.Caption;
            // These columns get the base class cell, which replaces the RowId and ColumnId set
            // above.
            if (column.Caption == "技术领域" || column.Caption == "#")
            {
                result = base.CreateSysCellBy(data, column);
            }
            else
            {
                // key is the period id taken from the column Tag. When the Tag is missing, no
                // forecast matches and the editor starts empty.
                string key = column.Tag?.ToString();
                List<string> listId = new List<string>();
                if (GetForecastRelationData(data, out List<DataItem> forecastDatas))
                {
                    foreach (var forecast in forecastDatas)
                    {
                        // The match is a substring test on the forecastPeriod text, so a value
                        // "X;Y" matches the key "Y".
                        if (forecast.TryGetDataProperty("forecastPeriod", out DataProperty forecastPeriod) && !string.IsNullOrEmpty(key) && forecastPeriod.Value.Contains(key))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(forecast.TargetId, out DataItem target))
                                listId.Add(target.Id);
                        }
                    }
                }
                // The editor keeps the row in MainData and the period key in TagData; both
                // handlers read these values back to find or create relations.
                TableMultiElementAddDeleteEditor multiSelectEdit = new TableMultiElementAddDeleteEditor();
                multiSelectEdit.InstantiatedEditor();
                multiSelectEdit.MainData = data;
                multiSelectEdit.TagData = key;
                multiSelectEdit.SetDefaultValue(string.Join(";", listId.ToList()));
                result.Editor = multiSelectEdit;
                // 增删
                multiSelectEdit.CreateNewElementDataAction += multiSelectEdit_AddItemEx;
                multiSelectEdit.DeleteElementDataAction += MultiSelectEdit_RemoveItem;
            }
            return result;
        }

        // 添加关联数据
        private async void multiSelectEdit_AddItemEx(TableMultiElementAddDeleteEditor editor)
        {
            // Opens a project-tree dialog limited to Standard, Protocol and ProtocolStack schemas,
            // with the cell's current ids preselected. It then turns the difference between the
            // old and new selection into created and deleted Forecast relations for this row and
            // period.
            var oldListValue = new List<string>();
            var key = editor.TagData?.ToString();
            var owner = ((DataProperty)editor.MainData).Id;
            var filterIds = new List<string>()
            {
                "Standard".ToSchemaId(),
                "Protocol".ToSchemaId(),
                "ProtocolStack".ToSchemaId(),
            };
            var config = new MultiSelectionViewModel()
            {
                FilterSchemaIds = filterIds
            };
            if (editor.Value != null)
            {
                oldListValue = editor.Value.ToString().ToListBySplit(';').ToList();
                config.SelectedDataIds = oldListValue;
            }
            var add = new ProjectTreeMultiSelectionView(config)
            {
                Title = "选择数据"
            };
            // A null result means the dialog closed without a choice, and nothing changes.
            var values = await add.ShowDialog<List<string>>((Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow);

            if (values != null)
            {
                List<string> newDatas = values;
                List<string> oldDatas = oldListValue;//当前值
                List<string> removeDatas = new List<string>();
                // Example: old [A,B] and new [B,C] give added [C] and removed [A]; B is untouched.
                var userSelectedDataIds = newDatas.Except(oldDatas).ToList();
                if (oldDatas != null)
                {
                    var removeListData = oldDatas.Except(newDatas);
                    removeDatas = removeListData?.ToList();
                }
                if (userSelectedDataIds?.Count > 0)
                {
                    foreach (string id in userSelectedDataIds)
                    {
                        var methodNameEx = "Forecast".ToSchemaId();
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(owner, out DataItem targetData))
                        {
                            // Each added target gets a new Forecast relation under the row's
                            // OwnerId, going from the row to the target and tagged with this
                            // period key.
                            DataCreationService.GetService<IRelationalDataCreation>(methodNameEx).CreateNew(targetData.OwnerId, owner, id).TrySetDataPropertyValue("forecastPeriod", key);
                        }
                    }
                }
                if (removeDatas.Count > 0)
                {
                    foreach (string id in removeDatas)
                    {

                        // Only forecast links owned by this row to this target whose
                        // forecastPeriod contains this period's id are deleted.
                        if (GetForecastRelationData(editor.MainData, out List<DataItem> datas))
                        {
                            foreach (var forecastData in datas)
                            {
                                if (forecastData.TargetId == id && forecastData.TryGetDataProperty("forecastPeriod", out DataProperty forecastPeriod) && forecastPeriod.Value.Contains(key))
                                {
                                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(forecastData);
                                }
                            }
                        }
                    }
                }
                // The editor value is replaced with the items for the whole new selection; ids
                // that no longer resolve are dropped.
                List<DataItem> result = new List<DataItem>();
                foreach (string id in newDatas)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem relationData))
                    {
                        result.Add(relationData);
                    }
                }
                editor.AddEditorValue(result);
            }
        }
        // 移除关联数据
        private void MultiSelectEdit_RemoveItem(TableMultiElementAddDeleteEditor editor, string dataId)
        {
            // Handles a single removal from the editor; an empty dataId deletes nothing.
            var key = editor.TagData?.ToString();
            // Same rule as the dialog path: links are found by owning row, target and period key.
            if (!string.IsNullOrEmpty(dataId) && GetForecastRelationData(editor.MainData, out List<DataItem> datas))
            {
                foreach (var forecastData in datas)
                {
                    if (forecastData.TargetId == dataId && forecastData.TryGetDataProperty("forecastPeriod", out DataProperty forecastPeriod) && forecastPeriod.Value.Contains(key))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(forecastData);
                    }
                }
            }
        }
        // 获取关联预测数据
        private bool GetForecastRelationData(DataItem RowData, out List<DataItem> targetDataRelations)
        {
            // Collects relations whose source is the row and whose schema derives from Forecast,
            // with no duplicate ids. Returns false with an empty list when none are found.
            targetDataRelations = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(RowData.Id, out List<DataItem> UnAnalyDatas))
            {
                foreach (var relation in UnAnalyDatas)
                {
                    if (relation.SchemaId.IsGeneralizationFrom("Forecast".ToSchemaId())
                        && !targetDataRelations.Exists(o => o.Id == relation.Id))
                    {
                        targetDataRelations.Add(relation);
                    }
                }
            }
            return targetDataRelations.Count > 0;
        }

        private bool GetSourceDataByTargetOfForecast(string targetId, out List<DataItem> forecastData)
        {
            // Mirrors GetForecastRelationData, but looks up relations by target id instead of
            // source id, with the same Forecast filter and the same duplicate check.
            forecastData = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetId, out List<DataItem> UnAnalyDatas))
            {
                foreach (var data in UnAnalyDatas)
                {
                    if (data.SchemaId.IsGeneralizationFrom("Forecast".ToSchemaId())
                        && !forecastData.Exists(o => o.Id == data.Id))
                    {
                        forecastData.Add(data);
                    }
                }
            }
            return forecastData.Count > 0;
        }
    }
}
