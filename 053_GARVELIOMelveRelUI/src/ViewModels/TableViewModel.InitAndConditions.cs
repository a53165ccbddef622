/*
 * Loads a table data item into the view model and turns its stored settings into the table's
 * filter and display state. InitData resolves the item's custom table diagram, icon, base table
 * and property-access service, then sets toolbar visibility and the caption. OnActivated registers
 * this object with the global controller as the active table and adjusts the shared menus;
 * OnClosed unregisters it, restores those menus and drops the tab's navigation history. The Set*
 * methods read properties of MainData (id lists, booleans, a display mode) into dictionaries,
 * lists and flags. SyncDataToTable pushes the dictionaries into BaseTable. SelectElementType lets
 * the user change the element types through a modal dialog and writes the choice back to the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.TableViewModels;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Window = Avalonia.Controls.Window;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// Prepares the view model for one table item; the diagram, base table and property-access
        /// service resolved here are what the Set* methods and SyncDataToTable rely on, so it must
        /// run before them.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            MainData = dataItem;
            //图数据
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out MetaDiagram? mDiagram))
            {
                // The `as` cast leaves CurrentTableDiagram null when the custom diagram is not a
                // DiagramTable; when the lookup fails the field is not assigned and keeps any
                // earlier value.
                CurrentTableDiagram = mDiagram as DiagramTable;
            }
            if (CurrentTableDiagram != null)
            {
                Image = ProductImageService.Instance().GetImageByUrl(CurrentTableDiagram.Icon);
            }

            // The base table is chosen from the item's schema id and is the object that
            // SyncDataToTable and SetTableDisplayMode write into.
            BaseTable = GetBaseTable(MainData.SchemaId);

            // Fills dataPropertyAccess through an out parameter; SetShowCondition checks it for
            // null and skips its suppressCriteriaArea lookup without it.
            DataAccessService.GetProxy().GetService(out dataPropertyAccess);
            //工具条显示设置
            SetToolBarVisibleByCurrentMainData();
            // Example: Value "Orders" with PresentationAddInfo "(ro)" gives "Orders  (ro)" with
            // two spaces; a null or empty PresentationAddInfo gives just "Orders".
            Caption = string.IsNullOrEmpty(PresentationAddInfo) ? dataItem.Value : $"{dataItem.Value}  {PresentationAddInfo}";
            ID = dataItem.Id;
        }
        public override void OnActivated()
        {
            base.OnActivated();
            // Passing a null diagram to LoadThumbnail while a table tab is active clears the
            // thumbnail, since a table has no diagram to preview.
            GlobalInterfaceController.Instance().MainViewOperate.LoadThumbnail((Diagram)null!);

            // Clearing DiagramOperate and registering this object as TableMatrixOperate makes
            // global table commands reach this tab rather than a previously active diagram.
            GlobalInterfaceController.Instance().DiagramOperate = null!;
            GlobalInterfaceController.Instance().TableMatrixOperate = this;
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.MainViewMenu, false, true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", true, true);
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(MainData);
            // Back and forward buttons follow this tab's history in TabBackForwardService, keyed
            // by MainData.Id.
            InitBackForwardEnable();
        }
        public override void OnClosed()
        {
            base.OnClosed();
            GlobalInterfaceController.Instance().TableMatrixOperate = null!;

            // The bottom menu buttons are restored from the main view's own state rather than
            // fixed values, undoing the (false, true) set in OnActivated.
            var isCanChangeSize = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanChangeSize();
            //还原表格按钮状态
            var isCanPresentation = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanPresentation();
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.MainViewMenu, isCanChangeSize, isCanPresentation);
            // Removes this tab's navigation history so it cannot be reached by back or forward
            // after closing.
            TabBackForwardService.Instance().RemoveDiagramId(MainData.Id);
            // Lets the diagram that remains active, if any, recalculate its back/forward buttons
            // now that the history has changed.
            GlobalInterfaceController.Instance().DiagramOperate?.ResetBackForwardEnable();
            GlobalInterfaceController.Instance().TableMatrixOperate?.ResetBackForwardEnable();
        }
        /// <summary>
        /// 加载条件区数据
        /// </summary>
        public void Load()
        {
            // FillConditionData runs to completion before RefreshDatasAsync is started; the
            // refresh is called without await, so Load can return before reloading finishes.
            FillConditionData();  
            RefreshDatasAsync();
        }

        private void SetToolBarVisibleByCurrentMainData()
        {
            // The create button is hidden for schema ids in RoleBaseConnectivityTableIds and the
            // add button for ids in NoAddOperateTables; any other schema shows both.
            BtnCreateVisible = !RoleBaseConnectivityTableIds.Contains(MainData.SchemaId);
            BtnAddVisible = !NoAddOperateTables.Contains(MainData.SchemaId);
            // The same fixed schema id is one of the two that SetElementTypeData and
            // SelectElementType treat as classifier-based tables.
            IsMetricTableTable = MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413";
        }

        private void InitBackForwardEnable()
        {
            // Returns early when MainData has not yet been assigned by InitData.
            if (MainData == null)
            {
                return;
            }
            BackEnable = TabBackForwardService.Instance().CanGoBack(MainData.Id);
            ForwardEnable = TabBackForwardService.Instance().CanGoForward(MainData.Id);
        }

        #region 外接口
        /// <summary>
        /// 设置元素类型
        /// </summary>
        protected void SetElementTypeData()
        {
            // Two fixed schema ids take the classifier path, which fills ClassifierDic with
            // data-item values; every other table takes the rowElementType path below and fills
            // ElementTypeDic.
            if (MainData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700" 
                || MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
            {
                StringBuilder stringBuilder = new StringBuilder();
                ClassifierDic = new Dictionary<string, string>();
                // The classifier property is used only when its value passes IsGuids, which also
                // yields the parsed id list; ids that do not resolve in the current work are
                // skipped.
                if (MainData.TryGetDataProperty("classifier", out DataProperty? dataPro)
                && dataPro.Value.IsGuids(out List<string>? Ids))
                {
                    foreach (var item in Ids)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out DataItem? dataItem))
                        {
                            ClassifierDic.Add(item, dataItem.Value);
                            // ElementType accumulates each value with a trailing semicolon, so
                            // values A and B give "A;B;".
                            stringBuilder.Append($"{dataItem.Value}");
                            stringBuilder.Append(";");
                        }
                    }
                }
                // Fallback when no classifier resolved: the owning element if its schema
                // generalizes from the Class schema, then any rowElementType ids resolvable as
                // data items; ContainsKey keeps the owner from being added twice.
                if (ClassifierDic.Count == 0)
                {
                    var classSchemaId = CustomizationExtend.ToSchemaId("Class", SchemaOrigin.SpecificWork);
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.OwnerId, out DataItem? subject)
                    && subject.SchemaId.IsGeneralizationFrom(classSchemaId, false, false))
                    {
                        ClassifierDic.Add(subject.Id, subject.Value);
                        stringBuilder.Append($"{subject.Value}");
                        stringBuilder.Append(";");
                    }
                    if (MainData.TryGetDataProperty("rowElementType", out DataProperty? rowElementType))
                    {
                        string[] Ids2 = rowElementType.Value.ToListBySplit();
                        foreach (var item in Ids2)
                        {
                            if (!ClassifierDic.ContainsKey(item) && SingleApp.Instance().CurrentWork.TryGetDataItem(item, out DataItem? dataItem))
                            {
                                ClassifierDic.Add(item, dataItem.Value);
                                stringBuilder.Append($"{dataItem.Value}");
                                stringBuilder.Append(";");
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    ClassifierDic.Clear();
                }
                ElementType = stringBuilder.ToString();
            }
            else
            {
                // Each rowElementType id is looked up first as a schema, captioned by NameAs, and
                // failing that as a data item, captioned by Value; duplicate ids are skipped and
                // ids that resolve as neither are dropped.
                if (MainData.TryGetDataProperty("rowElementType", out DataProperty? dataProperty))
                 {
                    // An empty value leaves ElementTypeDic and ElementType as they were.
                    if (!string.IsNullOrEmpty(dataProperty.Value))
                    {
                        var ids = dataProperty.Value.ToListBySplit();
                        StringBuilder stringBuilder = new StringBuilder();
                        ElementTypeDic = new Dictionary<string, string>();
                        foreach (var id in ids)
                        {
                            if (ElementTypeDic.ContainsKey(id) == false)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(id, out SchemaDataItem? schemaDataItem, SchemaOrigin.SpecificWork))
                                {
                                    ElementTypeDic.Add(id, schemaDataItem.NameAs);
                                    stringBuilder.Append($"{schemaDataItem.NameAs}");
                                    stringBuilder.Append(";");
                                }
                                else
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? dataItem))
                                    {
                                        ElementTypeDic.Add(id, dataItem.Value);
                                        stringBuilder.Append($"{dataItem.Value}");
                                        stringBuilder.Append(";");
                                    }
                                }
                            }
                        }
                        ElementType = stringBuilder.ToString();
                    }
                 }
                else
                {
                    // A missing rowElementType property resets both dictionaries and the displayed
                    // text.
                    ElementTypeDic.Clear();
                    ClassifierDic.Clear();
                    ElementType = "";
                }
            }
            // Both branches may have replaced the dictionaries with new instances, so the table
            // must be handed the new references.
            SyncDataToTable();
        }
        /// <summary>
        /// 按钮[范围]上的值设
        /// </summary>
        private void SetBtnRangeData()
        {
            if (MainData.TryGetDataProperty("scope", out DataProperty? dataPropertyScope))
            {
                if (string.IsNullOrEmpty(dataPropertyScope.Value) == false)
                {
                    // Splitting on ';' with RemoveEmptyEntries turns "a;;b;" into the two ids a
                    // and b.
                    string[] IDs = dataPropertyScope.Value.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    StringBuilder stringBuilder = new StringBuilder();
                    RangeDic = new Dictionary<string, string>();
                    foreach (var item in IDs)
                    {
                        // Unresolved ids and items already present in RangeDic are skipped.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out DataItem? dataItem) && !RangeDic.ContainsKey(dataItem.Id))
                        {
                            // Items of this fixed schema id are shown with the current project
                            // name instead of their own node caption.
                            if (dataItem.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                            {
                                RangeDic.Add(dataItem.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                stringBuilder.Append(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                stringBuilder.Append(";");
                            }
                            else
                            {
                                string caption = dataItem.GetCaptionOfNode();
                                // Relation items use GetRelationNodeCaption in place of the node
                                // caption.
                                if (dataItem.GetDataType() == EnumDataType.Relation)
                                {
                                    caption = dataItem.GetRelationNodeCaption();
                                }
                                RangeDic.Add(dataItem.Id, caption);
                                stringBuilder.Append($"{caption}");
                                stringBuilder.Append(";");
                            }
                        }
                    }
                    Range = stringBuilder.ToString();
                    // Returning here keeps the resolved text; an empty scope value falls through
                    // and sets Range to "" without clearing RangeDic, while a missing property
                    // clears RangeDic as well.
                    return;
                }
            }
            else
            {
                RangeDic.Clear();
            }
            Range = "";
        }
        #region 应测试反馈修改
        /// <summary>
        /// Like SetBtnRangeData, but also records accepted ids in rangeValue and hides child
        /// captions: for scope ids P and C where C's OwnerId is P, RangeDic holds both, Range is
        /// P's caption plus ";", and rangeValue is "P;C;".
        /// </summary>
        protected void SetBtnRangeDataEx()
        {
            if (MainData.TryGetDataProperty("scope", out DataProperty? dataPropertyScope))
            {
                if (string.IsNullOrEmpty(dataPropertyScope.Value) == false)
                {
                    string[] IDs = dataPropertyScope.Value.ToListBySplit();
                    StringBuilder stringBuilder = new StringBuilder();
                    string stringBuilderValue = "";
                    RangeDic = new Dictionary<string, string>();
                    foreach (var item in IDs)
                    {
                        // An id is skipped when its text already appears in the accumulated
                        // rangeValue string, when it does not resolve, or when its item id is
                        // already in RangeDic.
                        if (stringBuilderValue.Contains(item) == false && SingleApp.Instance().CurrentWork.TryGetDataItem(item, out DataItem? dataItem)
                            && dataItem != null && !RangeDic.ContainsKey(dataItem.Id))
                        {
                            if (dataItem.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                            {
                                RangeDic.Add(dataItem.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                string caption = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName;
                                stringBuilder.Append(caption);
                                stringBuilder.Append(";");
                            }
                            else
                            {
                                var caption = dataItem.GetCaptionOfNode();
                                if (dataItem.GetDataType() == EnumDataType.Relation)
                                {
                                    caption = dataItem.GetRelationNodeCaption();
                                }
                                RangeDic.Add(dataItem.Id, caption);
                                // A caption is shown only when the item's owner is not itself in
                                // the scope list; the project-schema branch above always appends
                                // its caption.
                                if (!IDs.Contains(dataItem.OwnerId))
                                {
                                    stringBuilder.Append($"{caption}");
                                    stringBuilder.Append(";");
                                }
                            }
                            stringBuilderValue += item + ";";
                        }
                    }
                    // An empty scope value leaves Range, rangeValue and RangeDic unchanged; only a
                    // missing property resets them.
                    Range = stringBuilder.ToString();
                    rangeValue = stringBuilderValue;
                }
            }
            else
            {
                RangeDic.Clear();
                Range = "";
                rangeValue = "";
            }
            SyncDataToTable();
        }
        #endregion
        /// <summary>
        /// 按钮[元素类型]是否显示
        /// </summary> 
        protected void SetElementTypeDisplay()
        {
            // IsElementTypeVisible changes only when showElementType holds text that bool.TryParse
            // accepts, such as "true" or "False"; otherwise it keeps its value.
            if (MainData.TryGetDataProperty("showElementType", out DataProperty? dataProperty)
                && bool.TryParse(dataProperty.Value, out bool result))
            {
                IsElementTypeVisible = result;
            }
        }

        protected void SetTableDisplayMode()
        {
            if (MainData.TryGetDataProperty("displayMode", out DataProperty? dataProperty))
            {
                if (_BaseTable is not null)
                {
                    // "Complete tree" maps to Complete and "Compact tree" to Compact; any other
                    // value, including empty, gives Optimized. Without the property or a base
                    // table the mode is left unchanged.
                    _BaseTable.CurrentTableDisplayMode = dataProperty.Value switch
                    {
                        "Complete tree" => TableDisplayMode.Complete,
                        "Compact tree" => TableDisplayMode.Compact,
                        _ => TableDisplayMode.Optimized,
                    };
                }
            }

        }

        /// <summary>
        /// 按钮[管理列]的有效ID集、HIDE集
        /// </summary>
        protected void SetBtnColumnsData()
        {
            // The column list is cleared whenever columnIds exists, even if empty;
            // SelectActualPhases and the table are updated only for a non-empty value, so an empty
            // value leaves the table's earlier selection in place.
            if (MainData.TryGetDataProperty("columnIds", out DataProperty? dataPropertyColum))
            {
                colums.Clear();
                if (!string.IsNullOrEmpty(dataPropertyColum.Value))
                {
                    string[] IDs = dataPropertyColum.Value.ToListBySplit();
                    colums.AddRange(IDs);
                    SelectActualPhases = IDs.ToList();
                    SyncDataToTable();
                }
            }
            // hideCols is cleared and refilled the same way from hideColumn; a missing property
            // leaves it unchanged.
            if (MainData.TryGetDataProperty("hideColumn", out DataProperty? dataPropertyHideColum))
            {
                hideCols.Clear();
                if (!string.IsNullOrEmpty(dataPropertyHideColum.Value))
                {
                    string[] HIDEs = dataPropertyHideColum.Value.ToListBySplit();
                    hideCols.AddRange(HIDEs);
                }
            }
        }

        /// <summary>
        /// 是否显示【设置】
        /// </summary>
        protected void SetBtnHideSetAreaData()
        {
            MainData.TryGetDataProperty("HideSetArea", out _);
        }
        /// <summary>
        /// 剔除元素
        /// </summary>
        protected void SetRemoveData()
        {
            // Clearing first means a missing excludeElement property leaves removeItems empty
            // rather than holding ids from an earlier load.
            removeItems.Clear();
            if (MainData.TryGetDataProperty("excludeElement", out DataProperty? dataPropertyRemove))
            {
                string[] IDs = dataPropertyRemove.Value.ToListBySplit();
                removeItems.AddRange(IDs);
            }
        }
        /// <summary>
        /// 额外添加元素
        /// </summary>
        protected void SetAddData()
        {
            // Same pattern as SetRemoveData: addItems is emptied, then filled from
            // additionalElements when that property exists.
            addItems.Clear();
            if (MainData.TryGetDataProperty("additionalElements", out DataProperty? dataPropertyAdd))
            {
                string[] IDs = dataPropertyAdd.Value.ToListBySplit();
                addItems.AddRange(IDs);
            }
        }
        /// <summary>
        /// 行排序
        /// </summary>
        protected void SetSortData()
        {
            // rowOrder ids are kept in their stored order in sortItems; the list stays empty when
            // the property is missing.
            sortItems.Clear();
            if (MainData.TryGetDataProperty("rowOrder", out DataProperty? dataPropertySort))
            {
                string[] IDs = dataPropertySort.Value.ToListBySplit();
                sortItems.AddRange(IDs);
            }
        }
        /// <summary>
        /// 条件设置显示
        /// </summary>
        protected void SetShowCondition()
        {
            // A suppressCriteriaArea value that parses to true ends the method here, leaving the
            // header, the full-path flag and ConditionChanged untouched; without the access
            // service or with an unparsable value the method continues.
            if (dataPropertyAccess != null)
            {
                if (bool.TryParse(dataPropertyAccess.GetDataPropertyBy(MainData, "suppressCriteriaArea")?.Value, out bool bresult))
                {
                    if (bresult)
                    {
                        return;
                    }
                }
                else
                {
                    IsVisibleHead = true;
                    IsShowSet = false;
                }
            }
            // Whenever the method gets this far, header visibility ends up following
            // IsPresentationVisibleHead.
            IsVisibleHead = IsPresentationVisibleHead;
            // Full-path display changes only when showFullPath parses as a bool and a base table
            // exists.
            if (MainData.TryGetDataProperty("showFullPath", out DataProperty? dataPropertyShowFullPath)
                && _BaseTable != null && bool.TryParse(dataPropertyShowFullPath.Value, out bool ffresult))
            {
                _BaseTable.IsShowFullPathOfCellValue = ffresult;
            }

            ConditionChanged();
        }
        private bool SetShow(string proName, Avalonia.Controls.Panel panel)
        {
            return false;
        }
        protected void SetShowFullPath()
        {
        }
        protected void SetShowElementNumber()
        {
        }
        /// <summary>
        /// 数据条件是否改变
        /// </summary>
        private void ConditionChanged()
        {
            if (dataPropertyAccess != null
                && bool.TryParse(dataPropertyAccess.GetDataPropertyBy(MainData, "suppressCriteriaArea")?.Value, out bool bresult))
            {
                if (bresult)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Hands the current dictionary and list references to BaseTable, so later in-place changes
        /// such as ClassifierDic.Clear() in SelectElementType are seen by the table too; nothing
        /// happens when there is no base table.
        /// </summary>
        private void SyncDataToTable()
        {
            if (BaseTable != null)
            {
                BaseTable.ClassifierDataDic = ClassifierDic;
                BaseTable.ElementTypeDataDic = ElementTypeDic;
                BaseTable.RangeDataDic = RangeDic;
                BaseTable.SelectActualPhases = SelectActualPhases;
            }
        }

        #endregion
        protected void SetTypeIncludeSubtypes()
        {
            // Reset to false first; bool.TryParse also writes false for a missing or non-boolean
            // value, so only "true" in any casing enables subtypes.
            isTypeIncludeSubtypes = false;
            if (MainData.TryGetDataProperty("typeIncludeSubtypes", out DataProperty? dataProperty))
            {
                bool.TryParse(dataProperty?.Value, out isTypeIncludeSubtypes);
            }
        }

        #region 重写方法

        /// <summary>
        /// An async void handler: it shows a modal dialog over the desktop main window and, once
        /// that closes, rewrites the element-type selection and stores it through RefreshProperty.
        /// </summary>
        private async void SelectElementType()
        {
            if (MainData?.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700"
                   || MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
            {
                MultiSelectionViewModel classifierSelectionViewModel = new MultiSelectionViewModel();
                // The first fixed schema lets the user pick from the Class schema and the second
                // from MetricSuite; the dialog title differs the same way.
                string schemaId = MainData?.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700" ? CustomizationExtend.ToSchemaId("Class", SchemaOrigin.SpecificWork)
                                    : CustomizationExtend.ToSchemaId("MetricSuite", SchemaOrigin.SpecificWork);
                classifierSelectionViewModel.FilterSchemaIds = new List<string> { schemaId };
                if (ClassifierDic != null)
                {
                    // Pre-selects the ids already held in ClassifierDic.
                    classifierSelectionViewModel.SelectedDataIds = ClassifierDic.Select(o => o.Key).ToList();
                }
                Window _window = new ProjectTreeMultiSelectionView(classifierSelectionViewModel);
                _window.Title = MainData?.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700"
                    ? "选择元素类型" : "选择度量套件";
                List<string>? returnValue = await _window.ShowDialog<List<string>>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // A null result leaves ClassifierDic, ElementType and the stored property
                // unchanged.
                if (returnValue != null)
                {
                    ClassifierDic.Clear();
                    foreach (var dataID in returnValue)
                    {
                        // Ids are kept only when they resolve to a data item with a non-empty node
                        // caption and are not already present; the stored value is the item's
                        // Value, not that caption.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataID, out DataItem? rdi)
                            && !string.IsNullOrEmpty(rdi.GetCaptionOfNode())
                            && ClassifierDic.Keys.Contains(dataID) == false)
                        {
                            ClassifierDic.Add(rdi.Id, rdi.Value);
                        }
                    }
                    SyncDataToTable();
                    ElementType = string.Join(";", ClassifierDic.Values);
                    // Example: picking items X and Y whose values are "Car" and "Bus" gives
                    // ElementType "Car;Bus" with no trailing semicolon, unlike SetElementTypeData,
                    // and stores "X;Y" in the classifier property.
                    RefreshProperty("classifier", string.Join(";", ClassifierDic.Keys));
                    return;
                }
            }
            else
            {
                ElementTypeMultiSelectionViewModel elementTypeMultiSelectionViewModel = new ElementTypeMultiSelectionViewModel();
                elementTypeMultiSelectionViewModel.SelectedDataIds = ElementTypeDic.Keys.ToList();
                // ICD tables narrow the choice: blackbox tables to the Port schema, whitebox
                // tables to Connector; other tables get no filter.
                if (BaseTable is BlackboxICDTableViewModel)
                {
                    elementTypeMultiSelectionViewModel.ElementTypeFilter = new List<string>()
                        {
                            CustomizationExtend.ToSchemaId("Port", SchemaOrigin.SpecificWork)
                        };
                }
                else if (BaseTable is WhiteboxICDTableViewModel)
                {
                    elementTypeMultiSelectionViewModel.ElementTypeFilter = new List<string>()
                        {
                            CustomizationExtend.ToSchemaId("Connector", SchemaOrigin.SpecificWork)
                        };
                }
                Window dic = new ElementTypeMultiSelectionView(elementTypeMultiSelectionViewModel);
                dic.Title = "选择元素类型";
                var datas = await dic.ShowDialog<Dictionary<string, string>>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                if (datas != null)
                {
                    Dictionary<string, string> newDicts = new Dictionary<string, string>();
                    // Only the returned keys are used; each caption is looked up again, schema
                    // NameAs first and then data-item Value, and keys that resolve as neither are
                    // dropped.
                    foreach (string pair in datas.Keys)
                    {
                        //在系统原型中构建的元素类型
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(pair, out SchemaDataItem? sdi, SchemaOrigin.SpecificWork))
                        {
                            newDicts.Add(pair, sdi.NameAs);
                        }
                        else
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(pair, out DataItem? di))//按值查找
                            {
                                newDicts.Add(pair, di.Value);
                            }
                        }
                    }
                    // The new dictionary replaces ElementTypeDic, so the SyncDataToTable call
                    // below hands the table the new instance.
                    ElementTypeDic = newDicts;
                    ElementType = string.Join(";", newDicts.Values);
                    // The selection is written to rowElementType only when MainData's own id still
                    // resolves in the current work.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out DataItem? dataItem))
                    {
                        RefreshProperty("rowElementType", string.Join(";", ElementTypeDic.Keys));
                    }

                }
                // Runs whether or not the dialog returned a result.
                SyncDataToTable();
            }
        }

        #endregion
    }
}
