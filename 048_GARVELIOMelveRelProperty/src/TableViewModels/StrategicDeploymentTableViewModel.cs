/*
 * Turns chosen data items into table columns and fills each cell from relations in the current
 * work. Items whose schema derives from one of the phase schemas become columns captioned with a
 * date range, and capability items become editable fixed columns. ModifyTableActualPhaseColumns
 * must run first: it builds TableColumns and fixedCols, which GetTableColumns, GetSpecialSysColumn
 * and CreateSysCellBy then read. The column's data id travels in SysColumn.Tag into each cell.
 * Capability cells list resources or versions linked to the row through milestone and Exhibits
 * relations, and their add and remove callbacks create or delete that relation data.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using static MelveRel.AppFrame.Core.Extends.CustomizationExtend;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    public class StrategicDeploymentTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Columns from the last ModifyTableActualPhaseColumns call, in the order the chosen ids
        /// were visited; null until that method has run once, and GetTableColumns reads it
        /// directly.
        /// </summary>
        List<TableColumnEntity> TableColumns;

        /// <summary>
        /// An item counts as a phase column when its schema generalizes from any of these ids;
        /// IsStrategicPhase stops at the first match, so the order here has no effect on the
        /// result.
        /// </summary>
        List<string> StrategicPhaseSchemaIds = new List<string>()
        {
            // 战略规划阶段
            "StrategicPhase".ToSchemaId(),

            // 实际持久性任务
            "ActualEnduringTask".ToSchemaId(),

            // 价值流
            "ValueStream".ToSchemaId(),

            // 企业使命
            "EnterpriseMission".ToSchemaId(),

            // 全生命周期企业
            "WholeLifeEnterprise".ToSchemaId(),

            // 实际企业阶段
            "ActualEnterprisePhase".ToSchemaId(),
        };

        public StrategicDeploymentTableViewModel()
        {
        }

        /// <summary>
        /// Called by the base class to prepare column lists; it runs no data lookups beyond
        /// resolving the element-ID property.
        /// </summary>
        protected override void InitData()
        {
            List<string> cusIds = this.GetCustomIds();
            // fixedCols is created here only if missing, so the Clear at the start of
            // ModifyTableActualPhaseColumns has a list to work on once InitData has run.
            if (this.fixedCols == null)
            {
                this.fixedCols = new List<TableColumnEntity>();
            }
            // The hidden-column list is replaced, not extended; if no custom property named
            // ElementID resolves, the `as`/`?.` chain leaves the column's property id null rather
            // than throwing.
            this.CustomHideColumns = new List<TableColumnEntity>()
            {
                // 元素ID
                new TableColumnEntity("元素ID", (this.GetSchemaProperty(cusIds, "ElementID") as SchemaItem)?.Id, ""),
            };
        }

        /// <summary>
        /// Rebuilds both column lists from the chosen ids; phase items produce date-captioned
        /// columns and capability items produce columns that are also recorded in fixedCols.
        /// </summary>
        public override void ModifyTableActualPhaseColumns(List<string> chooseDataIds)
        {
            this.TableColumns = new List<TableColumnEntity>();
            // Clearing before the empty check means an empty selection leaves no columns at all
            // rather than the previous set.
            this.fixedCols.Clear();
            if (chooseDataIds.Count == 0) return;

            foreach (string dataId in chooseDataIds)
            {
                // Ids that do not resolve in the current work are skipped without error.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem dataItem))
                {
                    // 查找所有：满足 战略规划阶段的数据
                    if (this.IsStrategicPhase(dataItem))
                    {
                        string newText = dataItem.Value;
                        // 坐标矩阵 范围解释
                        string startDateCaption = string.Empty;
                        string endDateCaption = string.Empty;
                        // A date property may hold either the date text itself or the GUID of
                        // another item whose "value" property holds the date; both forms end up in
                        // startDateCaption.
                        if (dataItem.TryGetDataProperty("startDate", out DataProperty startDate))
                        {
                            if (startDate.Value.IsGuid())
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(startDate.Value, out DataItem startDateData)
                                    && startDateData.TryGetDataProperty("value", out DataProperty startDateValue))
                                {
                                    startDateCaption = startDateValue.Value;
                                }
                            }
                            else
                            {
                                startDateCaption = startDate.Value;
                            }
                            if (!string.IsNullOrEmpty(startDateCaption))
                            {
                                // Normalizes any parseable date text to year-month-day, dropping
                                // the time part, so captions stay short and uniform.
                                startDateCaption = DateTime.Parse(startDateCaption).ToString("yyyy-MM-dd");
                            }
                        }
                        // Same GUID-or-text resolution as the start date, applied to endDate.
                        if (dataItem.TryGetDataProperty("endDate", out DataProperty endDate))
                        {
                            if (endDate.Value.IsGuid())
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(endDate.Value, out DataItem endDateData)
                                    && endDateData.TryGetDataProperty("value", out DataProperty endDateValue))
                                {
                                    endDateCaption = endDateValue.Value;
                                }
                            }
                            else
                            {
                                endDateCaption = endDate.Value;
                            }
                            if (!string.IsNullOrEmpty(endDateCaption))
                            {
                                endDateCaption = DateTime.Parse(endDateCaption).ToString("yyyy-MM-dd");
                            }
                        }
                        string columnCaption = newText;
                        // The range suffix is added only when both dates are known; with one date
                        // missing the caption is the bare item text.
                        if (!string.IsNullOrEmpty(startDateCaption) && !string.IsNullOrEmpty(endDateCaption))
                        {
                            columnCaption = $"{newText}(从{startDateCaption}至{endDateCaption})";
                        }

                        // Spaces are stripped from the whole caption, so "Phase One" becomes
                        // "PhaseOne"; since the caption later doubles as the column key and the
                        // hide filter compares captions, entries in hideCols must use the stripped
                        // form.
                        TableColumnEntity tableColumn = new TableColumnEntity(columnCaption.Replace(" ", ""), "", dataItem.Id);
                        // Duplicates are detected by DataId, so choosing the same phase twice
                        // yields one column.
                        if (!this.TableColumns.Exists(o => !string.IsNullOrEmpty(o.DataId) && o.DataId == dataItem.Id))
                        {
                            this.TableColumns.Add(tableColumn);
                        }
                    }

                    // 查找所有：满足 能力 的数据
                    if (dataItem.SchemaId.IsGeneralizationFrom("Capability".ToSchemaId()))
                    {
                        TableColumnEntity tableColumn = new TableColumnEntity(dataItem.Value.Replace(" ", ""), "", dataItem.Id);
                        if (!this.fixedCols.Exists(o => !string.IsNullOrEmpty(o.DataId) && o.DataId == dataItem.Id))
                        {
                            this.fixedCols.Add(tableColumn);
                            this.TableColumns.Add(tableColumn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns TableColumns in order, minus any column whose caption appears in hideCols.
        /// </summary>
        public override List<TableColumnEntity> GetTableColumns(List<string> cols, List<string> hideCols)
        {
            List<TableColumnEntity> result = new List<TableColumnEntity>();
            foreach (TableColumnEntity o in this.TableColumns)
            {
                if (!hideCols.Contains(o.Caption))
                {
                    result.Add(o);
                }
            }
            return result;
        }

        public override void ResetTableHideColumns(List<string> ConfigHideClos)
        {
        }

        /// <summary>
        /// Extra rows come from the main item's "options" property, a ';'-separated id list; with
        /// no main item or no such property the result is empty.
        /// </summary>
        public override List<DataItem> GetConfigRowData(List<DataItem> ListData, DataItem mainData)
        {
            List<DataItem> resutl = new List<DataItem>();
            if (mainData != null && mainData.TryGetDataProperty("options", out DataProperty options))
            {
                string dataIdList = options.Value;
                List<string> dataIds = new List<string>();
                if (dataIdList != null)
                {
                    dataIds = dataIdList.ToListBySplit(';').ToList();
                }
                foreach (string dataId in dataIds)
                {
                    // An id becomes a row only if it resolves and the item is not already among
                    // the existing rows (compared by Id).
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem data)
                        && !ListData.Exists(o => o.Id == data.Id))
                    {
                        resutl.Add(data);
                    }
                }
            }
            return resutl;
        }

        /// <summary>
        /// Key and Caption are both the column caption; Tag is set only when the column's DataId
        /// resolves in the current work.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn result = new SysColumn()
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption,
            };

            // When Tag stays null, CreateSysCellBy cannot resolve a column item and falls back to
            // the base cell.
            if (!string.IsNullOrEmpty(tableColumn.DataId)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(tableColumn.DataId, out DataItem data))
            {
                if (data.SchemaId.IsGeneralizationFrom("Capability".ToSchemaId()))
                {
                    result = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    // Tag carries the column item's id into CreateSysCellBy, which uses it to
                    // decide between the capability editor and the read-only cell.
                    result.Tag = tableColumn.DataId;
                }
                else
                {
                    result = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    result.Tag = tableColumn.DataId;
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the cell editor from the column item: a capability column gets an add/delete
        /// multi-element editor prefilled with linked items; any other resolved column shows the
        /// row item read-only; an unresolved tag uses the base cell.
        /// </summary>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell result = new SysCell();
            result.RowId = data.Id;
            result.ColumnId = column.Key;
            result.ColumnCaption = column.Caption;
            // RowId and ColumnId set above are what the add handler later reads back from
            // editor.TableColumnCell.
            string colTagDataId = column.Tag?.ToString();
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(colTagDataId, out DataItem colTagData))
            {
                if (colTagData.SchemaId.IsGeneralizationFrom("Capability".ToSchemaId()))
                {
                    // Ids collected here become the editor's initial value, joined with ';'.
                    List<string> resultRelations = new List<string>();

                    // 参考列表，结果为取数
                    if (this.GetSourceDataByTargetOfExhibits(colTagDataId, out List<DataItem> sourceDatas))
                    {
                        // 资源参考列在 参考列中时，数据已经被参考列结果列用提供过，无需重复列出。与向上匹配成功则收集成功
                        if (this.MainData.SchemaId == "445bb3cd-9363-4c71-b01c-fe7467baebb5"
                            || this.MainData.SchemaId == "7d0ed194-9f47-7aa3-b4e4-c656696de8be"
                            || this.MainData.SchemaId == "9f368eb0-bd96-48a5-921f-5cf1f2f21360"
                            || this.MainData.SchemaId == "dc196501-a0ed-453f-9774-dba31ec05106")
                        {
                            // 坐标矩阵，要对按 开始、结束日期 的范围做过滤；提供过了，就不重复列出了
                            if (this.TryGetTargetDatasBySourceDataOfResponsibleFor(data, out List<DataItem> relationDatas))
                            {
                                // Each ResponsibleFor milestone of the row item is checked against
                                // the row item's own startDate and endDate before its
                                // actualResource ids are read.
                                foreach (DataItem tableCellData in relationDatas)
                                {
                                    // actualResource holds ';'-separated ids; IsGuids yields them
                                    // as a list, and a milestone whose start date falls outside
                                    // the row's range is skipped.
                                    if (this.IsBetweenInPhaseDate(tableCellData, data.Id)
                                        && tableCellData.TryGetDataProperty("actualResource", out DataProperty actualResource)
                                        && actualResource.Value.IsGuids(out List<string> dataIds))
                                    {
                                        foreach (string dataId in dataIds)
                                        {
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem resultData))
                                            {
                                                // A resource is shown if it is itself an Exhibits
                                                // source of the capability, or if any of its
                                                // classifier ids is; for a resource classified
                                                // "T1;T2" where T2 exhibits the capability, the
                                                // resource is listed.
                                                bool hasAdded = sourceDatas.Contains(resultData);
                                                if (!hasAdded)
                                                {
                                                    // 获取最具体类型数据的Id
                                                    string resultDataClassifier = this.GetDataItemPropertyValue(resultData, "classifier");
                                                    if (!string.IsNullOrEmpty(resultDataClassifier) && resultDataClassifier.IsGuids(out List<string> typeIds))
                                                    {
                                                        foreach (string typeId in typeIds)
                                                        {
                                                            if (sourceDatas.Find(o => o.Id == typeId) != null)
                                                            {
                                                                hasAdded = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (hasAdded)
                                                {
                                                    // The same resource reached through the start and
                                                    // end milestone is listed once.
                                                    if (!resultRelations.Contains(resultData.Id))
                                                    {
                                                        resultRelations.Add(resultData.Id);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // 作品版本列在 参考列中时，数据已经被参考列结果列用提供过，无需重复列出。与向上匹配成功则收集成功
                        else if (this.MainData.SchemaId == "c39bd91e-e5af-48bf-808a-56ed528ede6e"
                                 || this.MainData.SchemaId == "c1f47d5d-dcc1-df38-e610-a93b9fecdb9e"
                                 || this.MainData.SchemaId == "96f0d07f-a97a-4921-8c72-2ab22415434a"
                                 || this.MainData.SchemaId == "8e55eedd-2221-4236-874c-1f156b41e448")
                        {
                            // 坐标矩阵，要对按 开始、结束日期 的范围做过滤；提供过了，就不重复列出了
                            if (this.TryGetTargetDatasBySourceDataOfResponsibleFor(data, out List<DataItem> relationDatas))
                            {
                                foreach (DataItem tableCellData in relationDatas)
                                {
                                    if (this.IsBetweenInPhaseDate(tableCellData, data.Id)
                                        && tableCellData.TryGetDataProperty("versionReleased", out DataProperty versionReleased)
                                        && versionReleased.Value.IsGuids(out List<string> dataIds))
                                    {
                                        foreach (string dataId in dataIds)
                                        {
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem resultData))
                                            {
                                                bool hasAdded = sourceDatas.Contains(resultData);
                                                if (!hasAdded)
                                                {
                                                    // 获取最具体类型数据的Id
                                                    string resultDataClassifier = this.GetDataItemPropertyValue(resultData, "classifier");
                                                    if (!string.IsNullOrEmpty(resultDataClassifier) && resultDataClassifier.IsGuids(out List<string> typeIds))
                                                    {
                                                        foreach (string typeId in typeIds)
                                                        {
                                                            if (sourceDatas.Find(o => o.Id == typeId) != null)
                                                            {
                                                                hasAdded = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (hasAdded)
                                                {
                                                    if (!resultRelations.Contains(resultData.Id))
                                                    {
                                                        resultRelations.Add(resultData.Id);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 多元素 单元格
                    TableMultiElementAddDeleteEditor multiSelectEdit = new TableMultiElementAddDeleteEditor();
                    // The editor keeps the row item as MainData and the capability id as TagData;
                    // the add handler uses TagData as the Exhibits target.
                    multiSelectEdit.InstantiatedEditor();
                    multiSelectEdit.MainData = data;
                    multiSelectEdit.TableColumnCell = result;
                    multiSelectEdit.TagData = colTagDataId;
                    // Default value is the matched ids joined with ';', e.g. "A;B"; an empty list
                    // gives an empty string.
                    multiSelectEdit.SetDefaultValue(string.Join(";", resultRelations));
                    result.Editor = multiSelectEdit;
                    // Handlers are attached to each newly created editor, so every capability cell
                    // routes add and remove back to this view model.
                    multiSelectEdit.CreateNewElementDataAction += this.multiSelectEdit_AddItemExAsync;
                    multiSelectEdit.DeleteElementDataAction += this.multiElement_RemoveItemEx;
                }
                else
                {
                    // Non-capability columns show a single entry for the row item, using its
                    // schema id as the icon and its node caption as text.
                    List<DisplayModel> resultDisplayModel = new List<DisplayModel>();

                    // 多元素 单元格
                    TableMultiElementReadonlyEditor multiSelectEdit = new TableMultiElementReadonlyEditor(true);
                    multiSelectEdit.InstantiatedEditor();

                    DisplayModel displayModel = new DisplayModel()
                    {
                        Icon = data.SchemaId,
                        Text = data.GetCaptionOfNode(),
                        DataId = data.Id,
                    };
                    resultDisplayModel.Add(displayModel);

                    multiSelectEdit.InitDefaultValue(resultDisplayModel);
                    result.Editor = multiSelectEdit;
                }
            }
            else
            {
                result = base.CreateSysCellBy(data, column);
            }

            return result;
        }

        /// <summary>
        /// Runs when the user adds to a capability cell: opens the deployment wizard and, on OK,
        /// builds two milestones, their ResponsibleFor links from the row, and Exhibits links from
        /// each chosen item to the column's capability.
        /// </summary>
        private async void multiSelectEdit_AddItemExAsync(TableMultiElementAddDeleteEditor editor)
        {
            string rowId = editor.TableColumnCell.RowId;
            string colTagDataId = editor.TagData?.ToString();

            // The first group of main-item schemas marks a deployment table; the flag changes the
            // wizard's text and decides whether selections go into actualResource or
            // versionReleased.
            bool IsActualDeploymentTable = false;
            var vm = new ActualResourceDeploymentWizardViewModel();
            if (this.MainData.SchemaId == "445bb3cd-9363-4c71-b01c-fe7467baebb5"
                || this.MainData.SchemaId=="7d0ed194-9f47-7aa3-b4e4-c656696de8be"
                || this.MainData.SchemaId=="9f368eb0-bd96-48a5-921f-5cf1f2f21360"
                || this.MainData.SchemaId == "dc196501-a0ed-453f-9774-dba31ec05106")
            {
                IsActualDeploymentTable = true;
            }

            vm.ChangedUIText(IsActualDeploymentTable);
            var wnd = new GARVELIO.MelveRel.PubControl.ActualResourceDeploymentWizardView(vm);
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            // Nothing is created unless the dialog returns OK; with no desktop lifetime the dialog
            // is shown without an owner window.
            if (await wnd.ShowDialog<Ursa.Controls.DialogResult>(lifetime?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                List<string> selectDataIds = vm.SelectDataIds;
                string selectStartDateId = vm.SelectStartDateId;
                string selectEndDateId = vm.SelectEndDateId;

                List<string> milestoneRelations = new List<string>();
                // All creation depends on the row item resolving; otherwise the dialog result is
                // discarded.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(rowId, out DataItem rowData))
                {
                    // New items belong to the row's owner unless a selected actual phase resolves,
                    // in which case the first phase's owner is used.
                    string workId = rowData.OwnerId;
                    if (this.SelectActualPhases?.Count > 0
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(this.SelectActualPhases.First(), out DataItem actualPhaseData))
                    {
                        workId = actualPhaseData.OwnerId;
                    }
                    string actualProjectMilestoneSchemaId = "ActualProjectMilestone".ToSchemaId();
                    string responsibleForSchemaId = "ResponsibleFor".ToSchemaId();
                    // Two milestones are created: the start one is marked Deployed with the chosen
                    // start-date id, the end one NolongerUsed with the chosen end-date id.
                    DataItem startDateMilestoneData = DataCreationService.GetService<INonRelationalDataCreation>(actualProjectMilestoneSchemaId).CreateNew(workId, "", Interface.DataCreation.LogicalMark.Clone);
                    DataItem endDateMilestoneData = DataCreationService.GetService<INonRelationalDataCreation>(actualProjectMilestoneSchemaId).CreateNew(workId, "", Interface.DataCreation.LogicalMark.Clone);
                    startDateMilestoneData.TrySetDataPropertyValue("startDate", selectStartDateId);
                    startDateMilestoneData.TrySetDataPropertyValue("kind", "Deployed");
                    endDateMilestoneData.TrySetDataPropertyValue("endDate", selectEndDateId);
                    endDateMilestoneData.TrySetDataPropertyValue("kind", "NolongerUsed");
                    // These ResponsibleFor relations from the row to the milestones are what
                    // TryGetTargetDatasBySourceDataOfResponsibleFor later follows when
                    // CreateSysCellBy fills the cell.
                    DataCreationService.GetService<IRelationalDataCreation>(responsibleForSchemaId).CreateNew(workId, rowId, startDateMilestoneData.Id);
                    DataCreationService.GetService<IRelationalDataCreation>(responsibleForSchemaId).CreateNew(workId, rowId, endDateMilestoneData.Id);
                    milestoneRelations.Add(startDateMilestoneData.Id);
                    milestoneRelations.Add(endDateMilestoneData.Id);
                    if (IsActualDeploymentTable)
                    {
                        // Both milestones get the same ';'-joined selection, e.g. ids A and B
                        // become "A;B".
                        startDateMilestoneData.TrySetDataPropertyValue("actualResource", string.Join(";", selectDataIds));
                        endDateMilestoneData.TrySetDataPropertyValue("actualResource", string.Join(";", selectDataIds));
                    }
                    else
                    {
                        startDateMilestoneData.TrySetDataPropertyValue("versionReleased", string.Join(";", selectDataIds));
                        endDateMilestoneData.TrySetDataPropertyValue("versionReleased", string.Join(";", selectDataIds));
                    }

                    // Each chosen item that resolves gets an Exhibits relation to the column's
                    // capability, created under the item's own owner, which makes it a source
                    // found by GetSourceDataByTargetOfExhibits.
                    foreach (var dataId in selectDataIds)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem exhitsRow))
                        {
                            string exhibitsSchemaId = "Exhibits".ToSchemaId();
                            DataCreationService.GetService<IRelationalDataCreation>(exhibitsSchemaId).CreateNew(exhitsRow.OwnerId, dataId, colTagDataId);
                            // The item's milestone property is overwritten with the two new
                            // milestone ids, replacing any earlier value.
                            exhitsRow.TrySetDataPropertyValue("milestone", string.Join(";", milestoneRelations));
                        }
                    }

                    // Only resolved selections are pushed into the editor; ids that no longer
                    // resolve are left out of the displayed list.
                    if (selectDataIds?.Count > 0)
                    {
                        List<DataItem> resultMultiSelectDataSource = new List<DataItem>();
                        foreach (var dataId in selectDataIds)
                        {
                            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem fillDataItemRow))
                            {
                                resultMultiSelectDataSource.Add(fillDataItemRow);
                            }
                        }
                        editor.AddEditorValue(resultMultiSelectDataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Removal needs a non-empty item id, an editor with MainData, and an item that resolves;
        /// otherwise nothing happens.
        /// </summary>
        private void multiElement_RemoveItemEx(TableMultiElementAddDeleteEditor editor, string itemId)
        {
            if (!string.IsNullOrEmpty(itemId)
                && editor != null)
            {
                DataItem data = editor.MainData;
                if (data != null
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(itemId, out DataItem resultData))
                {
                    // Items gathered through Exhibits relations whose source is the removed item
                    // are deleted as tree nodes first, then the item itself.
                    if (this.GetDataBySourceOfExhibits(itemId, out List<DataItem> relationDatas))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNodes(relationDatas, TreeOperate.DeleteDataItem);
                    }
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(resultData, TreeOperate.DeleteDataItem);

                    // Re-showing the row item refreshes the property panel after the deletions.
                    GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(data);
                }
            }
        }

        /// <summary>
        /// Follows relations that target targetId, keeps those deriving from Exhibits, and collects
        /// their source items once each by Id; returns true only if at least one was found, and the
        /// out list is never null.
        /// </summary>
        private bool GetSourceDataByTargetOfExhibits(string targetId, out List<DataItem> SourceDatas)
        {
            SourceDatas = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetId, out List<DataItem> releations))
            {
                foreach (DataItem o in releations)
                {
                    // 有关系，查询到 有作品版本关系，查询 作品标签数据
                    string exhibitsSchemaId = "Exhibits".ToSchemaId();
                    if (o.SchemaId.IsGeneralizationFrom(exhibitsSchemaId))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(o.SourceId, out DataItem data)
                            && !SourceDatas.Exists(o => o.Id == data.Id))
                        {
                            SourceDatas.Add(data);
                        }
                    }
                }
            }
            return SourceDatas.Count > 0;
        }

        /// <summary>
        /// Follows relations whose source is sourceId, keeps Exhibits ones, and collects the items
        /// resolved from each relation's SourceId, once per Id; returns whether any were found.
        /// </summary>
        private bool GetDataBySourceOfExhibits(string sourceId, out List<DataItem> RelationDatas)
        {
            RelationDatas = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceId, out List<DataItem> releations))
            {
                foreach (DataItem o in releations)
                {
                    // 有关系，查询到 有作品版本关系，查询 作品标签数据
                    string exhibitsSchemaId = "Exhibits".ToSchemaId();
                    if (o.SchemaId.IsGeneralizationFrom(exhibitsSchemaId))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(o.SourceId, out DataItem data)
                            && !RelationDatas.Exists(o => o.Id == data.Id))
                        {
                            RelationDatas.Add(data);
                        }
                    }
                }
            }
            return RelationDatas.Count > 0;
        }

        /// <summary>
        /// Returns the ResponsibleFor relation items themselves, not their endpoints, for relations
        /// targeting targetId, each added once by Id.
        /// </summary>
        private bool GetDatasByTargetOfResponsibleFor(string targetId, out List<DataItem> RelationDatas)
        {
            RelationDatas = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetId, out List<DataItem> releations))
            {
                foreach (DataItem data in releations)
                {
                    // 有关系，查询到 提供关系，则获取本数据
                    string responsibleForSchemaId = "ResponsibleFor".ToSchemaId();
                    if (data.SchemaId.IsGeneralizationFrom(responsibleForSchemaId)
                        && !RelationDatas.Exists(o => o.Id == data.Id))
                    {
                        RelationDatas.Add(data);
                    }
                }
            }
            return RelationDatas.Count > 0;
        }

        /// <summary>
        /// From the given item, follows outgoing ResponsibleFor relations and keeps targets whose
        /// schema derives from ActualProjectMilestone, each once; returns true only when at least
        /// one milestone is found.
        /// </summary>
        private bool TryGetTargetDatasBySourceDataOfResponsibleFor(DataItem sourceData, out List<DataItem> ActualProjectMiletoneDatas)
        {
            ActualProjectMiletoneDatas = new List<DataItem>();
            string responsibleForSchemaId = "ResponsibleFor".ToSchemaId();
            string actualProjectMiletoneSchemaId = "ActualProjectMilestone".ToSchemaId();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceData.Id, out List<DataItem> releations))
            {
                foreach (DataItem relation in releations)
                {
                    // 有关系，查询到 提供关系，则获取本数据
                    if (relation.SchemaId.IsGeneralizationFrom(responsibleForSchemaId))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.TargetId, out DataItem targetData)
                            && targetData.SchemaId.IsGeneralizationFrom(actualProjectMiletoneSchemaId)
                            && !ActualProjectMiletoneDatas.Exists(o => o.Id == targetData.Id))
                        {
                            ActualProjectMiletoneDatas.Add(targetData);
                        }
                    }
                }
            }

            return ActualProjectMiletoneDatas.Count > 0;
        }

        /// <summary>
        /// Returns the value as resolved by the data-property access service, or an empty string
        /// when that service is not available.
        /// </summary>
        private string GetDataItemPropertyValue(DataItem dataItem, string propertyIdOrName)
        {
            string result = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))
            {
                result = dataPropertyAccess.GetRealValueOfProperty(dataItem, propertyIdOrName);
            }

            return result;
        }

        /// <summary>
        /// True as soon as the item's schema generalizes from any phase schema id; false for an
        /// item matching none.
        /// </summary>
        private bool IsStrategicPhase(DataItem data)
        {
            bool result = false;
            foreach (string schemaId in StrategicPhaseSchemaIds)
            {
                if (data.SchemaId.IsGeneralizationFrom(schemaId))
                {
                    result = true;
                    break;
                }
            }    

            return result;
        }

        /// <summary>
        /// True when the item's startDate is empty, or when it lies within the phase's start and
        /// end dates; a missing phase bound counts as open, and a phase id that does not resolve
        /// gives false.
        /// </summary>
        private bool IsBetweenInPhaseDate(DataItem ActualData, string SelecePhaseDataId)
        {
            bool result = false;

            try
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(SelecePhaseDataId, out DataItem selectPhase))
                {
                    string tableActuralPhaseStart = this.GetDataItemDatePropertyValue(selectPhase, "startDate");
                    string tableActuralPhaseEnd = this.GetDataItemDatePropertyValue(selectPhase, "endDate");
                    string actualStart = GetDataItemDatePropertyValue(ActualData, "startDate");

                    // An item without a start date always passes, so undated milestones appear in
                    // every phase.
                    result = string.IsNullOrEmpty(actualStart); // 如果实际开始时间为空，则直接返回true
                    if (!result)
                    {
                        // Each flag starts true when its bound is missing; when a bound is present
                        // but fails to parse, its flag stays false and the whole check fails.
                        bool isStartBetween = string.IsNullOrEmpty(tableActuralPhaseStart); // 如果列阶段开始时间为空，则默认实际开始时间被包含
                        bool isEndBetween = string.IsNullOrEmpty(tableActuralPhaseEnd); // 如果列阶段结束时间为空，则默认实际开始时间被包含

                        // Parse并比较起始时间
                        // 对开始时间为空的情况判断
                        if (!isStartBetween
                            && DateTime.TryParse(tableActuralPhaseStart, out DateTime start)
                            && DateTime.TryParse(actualStart, out DateTime valueStart))
                        {
                            // Inclusive lower bound: a start equal to the phase start passes.
                            isStartBetween = start <= valueStart;
                        }

                        // Parse并比较结束时间
                        // 值阶段的结束时间 null or string.Empty，或使用该时间判断区间
                        if (!isEndBetween
                            && DateTime.TryParse(tableActuralPhaseEnd, out DateTime end)
                            && DateTime.TryParse(actualStart, out DateTime valueEnd))
                        {
                            // The phase end is compared with the item's start date, not an end
                            // date, so only the start has to fall inside the phase; for a phase
                            // with a start, no end, and a later item start, the result is true.
                            isEndBetween = end >= valueEnd;
                        }
                        result = isStartBetween && isEndBetween;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is written to the console and the method returns false.
                Console.WriteLine("IsBetweenInPhaseDate异常:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Same GUID-or-text resolution as in ModifyTableActualPhaseColumns but without
        /// reformatting; empty when the property is missing or the referenced item has no "value".
        /// </summary>
        private string GetDataItemDatePropertyValue(DataItem dataItem, string propertyIdOrName)
        {
            string result = string.Empty;
            if (dataItem.TryGetDataProperty(propertyIdOrName, out DataProperty dataProperty))
            {
                string value = string.Empty;
                if (dataProperty.Value.IsGuid())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem propertyItem)
                        && propertyItem.TryGetDataProperty("value", out DataProperty dataPropertyValue))
                    {
                        value = dataPropertyValue.Value;
                    }
                }
                else
                {
                    value = dataProperty.Value;
                }
                result = value;
            }

            return result;
        }
    }
}
