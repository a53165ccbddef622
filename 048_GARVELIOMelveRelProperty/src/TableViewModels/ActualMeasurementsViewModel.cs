/*
 * Builds an editable measurement table in which each row pairs an instance specification with one
 * of its slots and shows the classifier, defining feature, measured value, unit and dates.
 * TableAddRows goes from each classifier to its measurement children, then to instance
 * specifications naming it in the searched ranges, then to their slots. It keeps slots whose
 * createRef source is one of those measurements and then merges in rows for MainData's option
 * classifiers. Every cell resolves its value from the row tag, [specification id, slot id]. AddRow
 * creates a specification and one slot per measurement, linked by the createRef relation that is
 * later followed back.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.ViewModels;
using Avalonia.Media.Imaging;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    public class ActualMeasurementsViewModel: BaseTableViewModel
    {
        private string CurrentRowID = string.Empty;
        /// <summary>
        /// Accumulator for instance specifications matched while searching ranges.
        /// GetClassifierInstanceDatasByRanges clears it per classifier and
        /// GetInstanceChildDatasByClassifier fills it, so its contents are only meaningful right
        /// after that call.
        /// </summary>
        List<DataItem> ListInstanceDataItem = new List<DataItem>();
        /// <summary>
        /// Accumulator for instance specifications found under the project root for one classifier
        /// id. GetInstanceSpeDatasByClassifier clears and refills it, and AddCreateNewData reads it
        /// immediately afterwards, once per id in the options list.
        /// </summary>
        List<DataItem> ListCreateDataItemByClassifier = new List<DataItem>();
        /// <summary>
        /// Name of the enumeration literal to store when CreateValueDataByDataType handles an
        /// enumeration type; it is compared with each literal's Value by exact string equality.
        /// </summary>
        private string SelectEnumName = string.Empty;
        public ActualMeasurementsViewModel()
        {
        }

        /// <summary>
        /// Sets the seven fixed column captions in display order. Cells are filled by switching on
        /// the caption in CreateSysCellByData, so a caption with no matching case there gives cells
        /// with no editor.
        /// </summary>
        protected override void InitData()
        {
           List<string> instanceDataIds= this.GetCustomIds();
            fixedCols = new List<TableColumnEntity>() { 
                new TableColumnEntity("属性集","",""),
                new TableColumnEntity("实际属性集", "", ""),
                new TableColumnEntity("性能需求","",""),
                new TableColumnEntity("测量值","",""),
                new TableColumnEntity("测量单位", "",""),
                new TableColumnEntity("开始日期","",""),
                new TableColumnEntity("结束日期","","")
            };

            // Lists the columns to hide. The element-id column's key is the Id of the schema
            // property "id" found among the custom ids, or null when that lookup returns nothing.
            this.CustomHideColumns = new List<TableColumnEntity>() {
                                new TableColumnEntity("实际属性集", "", ""),
                                new TableColumnEntity("元素ID", this.GetSchemaProperty(instanceDataIds, "id")?.Id,"")};
        }
        #region 表格特殊列
        /// <summary>
        /// Every listed caption and the default path produce the same column, with Caption and Key
        /// both set to the caption text. The Key therefore equals the caption, and
        /// CreateSysCellByData copies it into each cell's ColumnId.
        /// </summary>
        public override Models.SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "属性集":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "实际特性集":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "性能需求":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "测量值":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "测量单位":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "开始日期":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "结束日期":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }
        #endregion 表格特殊列
        #region 表格添加特殊行
        /// <summary>
        /// Rebuilds the whole table from result, treating each item as a classifier. A slot gets a
        /// row only when three things hold: the classifier has measurement children, at least one
        /// instance specification in the ranges names it, and the slot's createRef source is one of
        /// those measurements. Rows from the options list are merged afterwards, and then the table
        /// is replaced, so earlier rows are dropped.
        /// </summary>
        public override void TableAddRows(List<DataItem> result)
        {
            List<SysRow> sysRows = new List<SysRow>();
            // A null or empty result skips the loop, but the options rows are still added and the
            // table is still replaced, possibly with no rows.
            if (result?.Count > 0)
            {
                foreach (var data in result)
                {
                    List<DataItem> childMeasuments;
                    // Both lookups must succeed. When there are no measurement children, the
                    // instance specifications are not searched at all, because && short-circuits.
                    if (this.TryGetChildMeasuments(data.Id,out childMeasuments) &&
                        this.GetClassifierInstanceDatasByRanges(data, out List<DataItem> InstanceSpeDatas))
                    {
                        foreach (var InstanceSpeData in InstanceSpeDatas)
                        {
                            List<DataItem> RowDatas;
                            // A specification with no Slot children adds no rows.
                            if (GetRowsDataByInstanceData(InstanceSpeData, out RowDatas))
                            {
                                foreach (var row in RowDatas)
                                {
                                    // Keeps only slots created from this classifier's
                                    // measurements. For example, with measurements M1 and M2, a
                                    // slot whose createRef source is M3 is skipped.
                                    if (this.CheckInstanceDataByCondition(row, childMeasuments))
                                    {
                                        // The tag holds [instance specification id, slot id]. Cell
                                        // builders read First() as the specification and Last() as
                                        // the slot, so this order must be kept.
                                        List<string> tagData = new List<string>() { InstanceSpeData.Id, row.Id };
                                        // The row's DataId is the classifier, not the slot, so all
                                        // rows for one classifier share the same DataId and only
                                        // the tag tells them apart.
                                        SysRow sysRow = this.GetSysRowByDataAndTag(data, "", tagData);
                                        sysRow.Tag = tagData;
                                        sysRows.Add(sysRow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Merges in rows for the classifiers listed in MainData's options by adding to sysRows
            // in place, skipping any tag pair already present.
            this.AddCreateNewData(sysRows);
            // A new observable collection replaces the table, and AddRow later appends to this
            // same collection.
            this.DataTable = new SysDataTable() { SysRows = new System.Collections.ObjectModel.ObservableCollection<SysRow>(sysRows) };
        }

        /// <summary>
        /// 通过数据和列获取行模型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="pid">行数据父节点</param>
        /// <returns></returns>
        private SysRow GetSysRowByDataAndTag(DataItem dataItem, string pid = "", object tagData = null)
        {
            // Builds one cell per column in Columns order and passes the tag along, so each cell
            // can resolve its own specification or slot.
            SysRow sysRow = new SysRow() { DataId = dataItem.Id, PID = pid, Tag = tagData };

            foreach (var col in Columns)
            {
                sysRow.SysCells.Add(this.CreateSysCellByData(dataItem, col, tagData));
            }

            return sysRow;
        }
        /// <summary>
        /// 通过数据创建列模型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private SysCell CreateSysCellByData(DataItem data, SysColumn column, object tagData = null)
        {
            // RowId is the row's data item, which is the classifier, and ColumnId is the column
            // Key, which equals its caption.
            SysCell sysCell = new SysCell();
            sysCell.RowId = data.Id;
            sysCell.ColumnId = column.Key;
            sysCell.ColumnCaption = column.Caption;
            // Each case resolves a value from the row tag and attaches a matching editor. A
            // missing tag or a failed lookup leaves the empty default, so the cell still gets an
            // editor. Captions with no case get no editor.
            switch (column.Caption)
            {
                // Shows the row's own data item by name and icon, seeded from its Value.
                case "属性集":
                    TableSingleElementNameAndIconEditor SingleElementEditor = new TableSingleElementNameAndIconEditor();
                    SingleElementEditor.InstantiatedEditor();
                    SingleElementEditor.MainData = data;
                    SingleElementEditor.SetDefaultValue(data.Value);
                    sysCell.Editor = SingleElementEditor;
                    break;
                // Reads the first tag entry, the instance specification, and shows it as one
                // read-only element with its schema icon, Value and id. The list stays empty if
                // the lookup fails.
                case "实际属性集":
                    List<DisplayModel> displayEnums = new List<DisplayModel>();
                    List<string> rowTagData = tagData as List<string>;
                    DataItem rowData = null;
                    if (rowTagData != null && rowTagData?.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.First(), out rowData))
                    {
                        var displayEnum = new DisplayModel()
                        {
                            Icon = rowData.SchemaId,
                            Text = rowData.Value,
                            DataId = rowData.Id
                        };
                        displayEnums.Add(displayEnum);
                    }
                    TableMultiElementReadonlyEditor MutilElementReadonlyEditor = new TableMultiElementReadonlyEditor(true);
                    MutilElementReadonlyEditor.InstantiatedEditor();
                    sysCell.Editor = MutilElementReadonlyEditor;
                    MutilElementReadonlyEditor.InitDefaultValue(displayEnums);
                    break;
                // Follows slot → "definingFeature" → item and shows that item's Value. For rows
                // made by AddRow, the defining feature is the measurement the slot was created
                // for, so this column shows the measurement's Value.
                case "性能需求":
                    string slotDefiningFeatureValue = string.Empty;
                    rowTagData = tagData as List<string>;
                    DataItem SpeInstance = null;
                    DataProperty ClassifierSlot = null;
                    DataItem Classifier;
                    if (rowTagData != null && rowTagData?.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.Last(), out SpeInstance)&&
                        SpeInstance.TryGetDataProperty("definingFeature", out ClassifierSlot) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ClassifierSlot.Value, out Classifier))
                    {
                        slotDefiningFeatureValue = Classifier.Value;
                    }
                    TableStringEditor Enumeditor = new TableStringEditor();
                    Enumeditor.InstantiatedEditor();
                    sysCell.Editor = Enumeditor;
                    Enumeditor.SetDefaultValue(slotDefiningFeatureValue);
                    break;
                // The measured value comes from the slot's first owned child through
                // GetSlotMeasureAndMetric; the unit output of that call is ignored here.
                case "测量值":
                    string Value = string.Empty;
                    rowTagData = tagData as List<string>;
                    DataItem Slot = null;
                    if (rowTagData != null && rowTagData.Count>0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.Last(), out Slot))
                    {
                        this.GetSlotMeasureAndMetric(Slot, out Value, out DataItem slotDataType);
                    }
                    TableStringEditor stringEditor = new TableStringEditor();
                    stringEditor.InstantiatedEditor();
                    sysCell.Editor = stringEditor;
                    stringEditor.SetDefaultValue(Value);
                    break;
                // The unit is the item reached by slot → createRef source → "type", while the
                // measure output is ignored. It is shown as one read-only element, or none when no
                // metric is found.
                case "测量单位":
                    DataItem metric = null ;
                    List<DisplayModel> displayValues = new List<DisplayModel>();
                    rowTagData = tagData as List<string>;
                    Slot = null;
                    if (rowTagData != null && rowTagData.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.Last(), out Slot))
                    {
                        string measure;
                        this.GetSlotMeasureAndMetric(Slot,out measure, out metric);
                        if (metric != null)
                        {
                            var displayValue = new DisplayModel()
                            {
                                Icon = metric.SchemaId,
                                Text = metric.Value,
                                DataId = metric.Id
                            };
                            displayValues.Add(displayValue);
                        }
                    }
                    MutilElementReadonlyEditor = new TableMultiElementReadonlyEditor(true);
                    MutilElementReadonlyEditor.InstantiatedEditor();
                    sysCell.Editor = MutilElementReadonlyEditor;
                    MutilElementReadonlyEditor.InitDefaultValue(displayValues);
                    break;
                // The start date is read from the instance specification (the first tag entry),
                // not from the slot. Its "startDate" property must hold a GUID naming an item
                // whose "value" property is then shown, so any non-GUID text leaves the cell
                // empty.
                case "开始日期":
                    string startDateValue = string.Empty;
                    rowTagData = tagData as List<string>;
                    Slot = null;
                    if (rowTagData != null && rowTagData?.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.First(), out Slot)&&
                        Slot.TryGetDataProperty("startDate",out DataProperty startProperty)&&startProperty.Value.IsGuid()&&DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, startProperty.Value, out DataItem startDataItem)
                        &&startDataItem.TryGetDataProperty("value",out DataProperty startValue))
                    {
                        startDateValue = startValue.Value;
                    }
                    stringEditor = new TableStringEditor();
                    stringEditor.InstantiatedEditor();
                    sysCell.Editor = stringEditor;
                    stringEditor.SetDefaultValue(startDateValue); 
                    break;
                // Follows the same chain as the start date, through "endDate" instead.
                case "结束日期":
                    string endDateValue = string.Empty;
                     rowTagData = tagData as List<string>;
                    Slot = null;
                    if (rowTagData != null && rowTagData?.Count > 0 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowTagData.First(), out Slot)&&
                        Slot.TryGetDataProperty("endDate", out DataProperty endProperty)&&endProperty.Value.IsGuid()&&DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endProperty.Value, out DataItem endDataItem)
                        &&endDataItem.TryGetDataProperty("value",out DataProperty endValue))
                    {
                        endDateValue = endValue.Value;
                    }
                    stringEditor = new TableStringEditor();
                    stringEditor.InstantiatedEditor();
                    sysCell.Editor = stringEditor;
                    stringEditor.SetDefaultValue(endDateValue); 
                    break;
                default:
                    break;
            }

            return sysCell;
        }
        #endregion 表格添加特殊行

        #region 数据代理编辑器数据改变事件
        /// <summary>
        /// Handles a cell edit by looking up the cell's row data item and the first table row with
        /// that DataId. Only a "属性集" edit changes data: it sets the item's Value and, when the item
        /// has a "name" property, passes the change to PropertyRefreshService. The property view is
        /// shown again for every column.
        /// </summary>
        private void StringEditorValueChanged(SysCell cell, object newValue)
        {
            if (cell!=null)
            {
                string value = newValue?.ToString();
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, cell.RowId, out DataItem RowData))
                {
                    SysRow ValueSysRow = DataTable.SysRows.ToList().Find(o => o.DataId==RowData.Id);
                    if (ValueSysRow != null)
                    {
                        var tag = ValueSysRow.Tag;
                        DataProperty NameData = null;
                        if (cell.ColumnCaption == "属性集")
                        {
                            RowData.Value = value;
                            if (RowData.TryGetDataProperty("name", out DataProperty nameData))
                            {
                                NameData = nameData;
                            }
                        }
                        if (NameData != null)
                        {
                            //属性值变化
                            PropertyRefreshService.Instance().PropertyValueChanged(RowData, NameData, value);
                        }
                        //显示属性
                        GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(RowData);
                    }
                }
            }
        }
        #endregion 数据代理编辑器数据改变事件
        #region 添加行
        /// <summary>
        /// Appends rows for a newly created instance of ClassifierData to the live table instead of
        /// rebuilding it.
        /// </summary>
        public override void AddRow(DataItem ClassifierData)
        {
            // Only an empty list stops here. When Columns is null the comparison is false and the
            // method continues.
            if(Columns?.Count==0)
            {
                return;
            }
            // Nothing is created unless the classifier has measurement children and customization
            // access is available.
            if (TryGetChildMeasuments(ClassifierData.Id, out List<DataItem> childMeasuments)&&
                DataAccessService.GetProxy().GetService(out ICustomizationAccess customizationAccess))
            {
                // Looks up the customization item used to create an instance specification for the
                // classifier's schema; when there is none, no data is created.
                CustomizationItem itemSpe = customizationAccess.GetCreateInstanceSpecificationByClassifier(ClassifierData.SchemaId);
                if (itemSpe != null)
                {
                    //创建实例规格说明
                    DataItem SpecialData = DataCreationService.GetService<INonRelationalDataCreation>(itemSpe?.Id)
                        .CreateNew(MainData.OwnerId);
                    // The new specification is created under MainData's owner and points at the
                    // classifier through "classifier". The range searches match on that property
                    // later.
                    SpecialData.TrySetDataPropertyValue("classifier",ClassifierData.Id);
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                    {
                        // One slot is created per measurement, so a classifier with three
                        // measurements gets three slots and three rows that share the same
                        // specification id in their tags.
                        foreach (var item in childMeasuments)
                        {
                            //测量
                            DataItem SlotData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ActualMeasurement"), SpecialData.Id);

                            // Creation can return null. In that case no tree node or relation is
                            // made, but a row is still added, with a null slot id in its tag.
                            if (SlotData != null)
                            {
                                //设置特征属性值
                                SlotData.TrySetDataPropertyValue("definingFeature", item.Id);
                                // The slot and its createRef relation (measurement → slot) are
                                // stored in the specification's package only when a package owner
                                // is found. CheckInstanceDataByCondition and
                                // GetSlotMeasureAndMetric follow that relation back from the slot
                                // to its measurement.
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, SpecialData.Id, out BusinessModel packageOwner))
                                {
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageOwner.Id, SlotData);
                                    DataRelation relation = new DataRelation() { SourceId = item.Id, TargetId = SlotData.Id, RelationType = "createRef" };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, packageOwner.Id, relation);
                                }
                                // Adds the slot to the product tree and refreshes its label.
                                ProductTreeServiceProxyer.Instance().AddTreeNode(SlotData, TreeOperate.Add);
                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { SlotData });
                            }
                            if (item.TryGetDataProperty("type", out DataProperty typeData))
                            {
                                var datavalue = typeData.Value;
                                var metaType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, datavalue);
                            }
                            // Uses the same [specification, slot] tag layout as TableAddRows, so
                            // the cell builders read these rows the same way.
                            List<string> tagData = new List<string>() { SpecialData.Id, SlotData?.Id };
                            SysRow sysRow = this.GetSysRowByDataAndTag(ClassifierData, "", tagData);
                            sysRow.Tag = tagData;
                            this.DataTable.SysRows.Add(sysRow);
                        }
                        // The specification's tree label is refreshed once, after all of its slots
                        // exist.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { SpecialData });
                    }
                }
            }
        }
        #endregion 添加行
        /// <summary>
        ///  通过测量数据获取对应的值和度量单位
        /// </summary>
        /// <param name="slotData"></param>
        /// <param name="measure"></param>
        /// <param name="metric"></param>
        private void GetSlotMeasureAndMetric(DataItem slotData,out string measure, out DataItem metric)
        {
            // Outputs start as empty and null, so callers get defined values when any lookup
            // fails.
            measure = string.Empty;
            metric = null;
            // Only the slot's first owned child is examined, and a child whose schema generalizes
            // from ISO8601DateTime yields no measure. Otherwise an "instance" reference takes
            // priority and the referenced item's Value is used; failing that, the child's own
            // "value" property is used. For example, a child whose "instance" points at an item
            // with Value "High" gives "High".
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, slotData.Id, out List<DataItem> childDatas))
            {
                DataItem measureData = childDatas.FirstOrDefault();                
                if (measureData!=null&& !measureData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ISO8601DateTime"),false,false))
                { 
                    if (measureData.TryGetDataProperty("instance", out DataProperty instanceData))
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instanceData.Value, out DataItem measureItemdata))
                        {
                            measure = measureItemdata.Value;
                        }
                    }
                    else if (measureData.TryGetDataProperty("value", out DataProperty valueData)) {
                        measure = valueData.Value;
                    }
                }
            }
            // Independently of the measure, takes the first relation targeting the slot whose type
            // is "createRef", which is the measurement → slot link made by AddRow. The
            // measurement's "type" property names the item returned as the metric, and without
            // such a relation the metric stays null.
            if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, slotData.Id, out List<DataRelation> relations))
            {
                DataRelation relation = null;
                foreach (DataRelation r in relations)
                {
                    if (r.RelationType == "createRef")
                    {
                        relation = r;
                        break;
                    }
                }
                if (relation !=null&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.SourceId, out DataItem data) && data.TryGetDataProperty("type", out DataProperty typeProperty) &&
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out DataItem metricData))
                {
                    metric = metricData;
                }
            }
        }
        /// <summary>
        /// 通过实例规格数据规格对应的行数据
        /// </summary>
        /// <param name="InstanceData"></param>
        /// <param name="RowsData"></param>
        /// <returns></returns>
        private bool GetRowsDataByInstanceData(DataItem InstanceData, out List<DataItem> RowsData)
        {
            // Slots are the specification's children whose schema generalizes from Slot. When the
            // access service is unavailable, the empty list is returned and the result is false.
            RowsData = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                RowsData = dataItemAccess.GetChildDataItemsByGeneralSchemaId(InstanceData.Id, CustomizationExtend.ToSchemaId("Slot"));
            }
            return RowsData.Count > 0;
        }

        /// <summary>
        /// 通过范围获取头的实例规格数据
        /// </summary>
        /// <param name="InstanceDatas">规格数据</param>
        /// <returns>true 成功</returns>
        private bool GetClassifierInstanceDatasByRanges(DataItem classifier, out List<DataItem> InstanceDatas)
        {
            InstanceDatas = new List<DataItem>();
            // ListInstanceDataItem is shared across ranges and only cleared here, once per
            // classifier. Its per-id check keeps an instance specification found in two ranges
            // from being added twice to the list, which is appended to InstanceDatas once after
            // every range is searched.
            ListInstanceDataItem.Clear();
            // When the dictionary exists but is empty, the project root is added as the only
            // range, with the project name as its value. The entry stays in RangeDataDic for later
            // calls.
            if (RangeDataDic?.Count == 0)
            {
                this.RangeDataDic.Add(SingleApp.Instance().CurrentWork.ProjectMode.Key, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
            }
            // Each range key is an item id, and the shared list gathers matches from all of them.
            foreach (var item in this.RangeDataDic)
            {
                this.GetInstanceChildDatasByClassifier(item.Key,classifier);
            }
            if (ListInstanceDataItem.Count > 0)
            {
                InstanceDatas.AddRange(ListInstanceDataItem);
            }
            return InstanceDatas.Count > 0;
        }

        /// <summary>
        /// 获取分类器下面实例规格
        /// </summary>
        private void GetInstanceChildDatasByClassifier(string rangid, DataItem classifier)
        {
            // Checks two sources per range. The first is the range item itself, if it is an
            // instance specification whose "classifier" equals the classifier id exactly. The
            // second is every instance specification found under the range.
            string instanceSchema = CustomizationExtend.ToSchemaId("InstanceSpecification");
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rangid, out DataItem rangeData) &&
                rangeData.SchemaId.IsGeneralizationFrom(instanceSchema, false, false)
                &&rangeData.TryGetDataProperty("classifier",out DataProperty property)
                &&classifier.Id.Equals(property.Value))
            {
                if (!ListInstanceDataItem.Exists(o => o.Id == rangeData.Id))
                {
                    ListInstanceDataItem.Add(rangeData);
                }
            }
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                // Below the range, the id only needs to appear within the "classifier" text rather
                // than equal it.
                var InstanceSpeDatas = dataItemAccess.GetAllDataItemsByGeneralSchemaId(rangid, instanceSchema, false, false);
                foreach (var data in InstanceSpeDatas)
                {
                    if(data.TryGetDataProperty("classifier",out DataProperty classifierProperty)&&
                        classifierProperty.Value.Contains(classifier.Id))
                    {
                        // A specification already collected from an earlier range is skipped by
                        // id.
                        if(!ListInstanceDataItem.Exists(o=>o.Id==data.Id))
                        ListInstanceDataItem.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// 添加新增表格数据--带初始值
        /// </summary>
        /// <param name="tableRows"></param>
        private void AddCreateNewData(List<SysRow> tableRows)
        {
            // Runs only when MainData has an "options" property. Each entry of its ';'-separated
            // value is treated as a classifier id, and a null value gives no ids.
            if (MainData != null&& MainData.TryGetDataProperty("options", out DataProperty optionProperty))
            {
                List<string> classifierIds = optionProperty.Value?.ToListBySplit(Char.Parse(";")).ToList() ?? new List<string>();
                foreach (string Id in classifierIds)
                {
                    //获取定义特征的实例规格说明
                    if (this.TryGetChildMeasuments(Id, out List<DataItem> childMeasuments))
                    {
                        // Refills ListCreateDataItemByClassifier for this id from the project root
                        // only, not from RangeDataDic. The loop below reads that list right away,
                        // so this call must stay before it.
                        GetInstanceSpeDatasByClassifier(Id);
                        //显示创建的数据
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, Id, out DataItem ChiDataItem))
                        {
                            // Rows are collected here first so they can be checked against
                            // tableRows before merging.
                            List<SysRow> tempCreateDatas = new List<SysRow>();
                            foreach (var InstanceSpeData in ListCreateDataItemByClassifier)
                            {
                                List<DataItem> RowDatas;
                                if (GetRowsDataByInstanceData(InstanceSpeData, out RowDatas))
                                {
                                    foreach (var row in RowDatas)
                                    {
                                        // Applies the same filter as TableAddRows: the slot's
                                        // createRef source must be one of this classifier's
                                        // measurements.
                                        if (this.CheckInstanceDataByCondition(row, childMeasuments))
                                        {
                                            List<string> tagData = new List<string>() { InstanceSpeData.Id, row.Id };
                                            SysRow sysRow = this.GetSysRowByDataAndTag(ChiDataItem, "", tagData);
                                            sysRow.Tag = tagData;
                                            tempCreateDatas.Add(sysRow);
                                        }
                                    }
                                }
                                else
                                {
                                    //不存的情况下也要创建默认行
                                    List<string> tagData = new List<string>() { InstanceSpeData.Id,"" };
                                    SysRow sysRow = this.GetSysRowByDataAndTag(ChiDataItem, "", tagData);
                                    sysRow.Tag = tagData;
                                }
                            }
                            // A candidate is added only if no row in tableRows, including rows
                            // added earlier in this loop, has both the same specification id and
                            // the same slot id. For example, with [S1, T1] present, [S1, T1] is
                            // skipped and [S1, T2] is added. A null tableRows adds nothing.
                            foreach (var item in tempCreateDatas)
                            {
                                var rowTag = item.Tag as List<string>;
                                if (tableRows != null && !tableRows.Exists(o => (o.Tag as List<string>)[0] == rowTag[0] && (o.Tag as List<string>)[1] == rowTag[1]))
                                {
                                    tableRows.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过分类器获取对应实例规格
        /// </summary>
        private void GetInstanceSpeDatasByClassifier(string classifierId)
        {
            // Clears the shared list so results for one id do not carry over into the next.
            ListCreateDataItemByClassifier.Clear();
            // The project root key is the only place searched.
            string dataid = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            GetDataIDataItemByClassifier(classifierId, dataid);

        }

    

        /// <summary>
        /// 通过分类器获取对应实例规格
        /// </summary>
        /// <param name="classifierId"></param>
        /// <param name="dataId"></param>
        private void GetDataIDataItemByClassifier(string classifierId, string dataId)
        {
            // Collects instance specifications whose "classifier" text contains classifierId. It
            // first takes the item dataId itself if it qualifies, then every qualifying
            // specification found under it, each id at most once.
            string instanceSchema = CustomizationExtend.ToSchemaId("InstanceSpecification");
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem dataItem) && 
                dataItem.TryGetDataProperty("classifier",out DataProperty property)&&
                property.Value.Contains( classifierId) &&
                dataItem.SchemaId.IsGeneralizationFrom(instanceSchema,false,false) &&
                !ListCreateDataItemByClassifier.Exists(o => o.Id == dataItem.Id))
            {
                ListCreateDataItemByClassifier.Add(dataItem);
            }
            if(DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                var datas = dataItemAccess.GetAllDataItemsByGeneralSchemaId(dataId, instanceSchema, false, false);
                foreach (var data in datas)
                {
                    if (data.TryGetDataProperty("classifier", out DataProperty classifierProperty)  &&
                        classifierProperty.Value.Contains(classifierId) &&
                        !ListCreateDataItemByClassifier.Exists(o => o.Id == data.Id))
                    {
                        ListCreateDataItemByClassifier.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// 获取子节点测量值
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="measuments"></param>
        /// <returns></returns>
        private bool TryGetChildMeasuments(string dataId,out List<DataItem> measuments)
        {
            measuments = new List<DataItem>();
            // Measurements are the children of dataId whose schema generalizes from Measurement.
            // The result is an empty list and false when none exist or the access service is
            // unavailable.
            if(DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                measuments=dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataId, 
                   CustomizationExtend.ToSchemaId("Measurement"));
            }
            return measuments.Count > 0;
        }
        /// <summary>
        /// 过滤数据
        /// </summary>
        /// <param name="SlotData"></param>
        /// <param name="measuments"></param>
        /// <returns></returns>
        private bool CheckInstanceDataByCondition(DataItem SlotData, List<DataItem> measuments)
        {
            bool Exist = false;
            // Gets the items linked to the slot by createRef relations targeting it and checks
            // only the first one against the measurements by id. A slot with no such item, or an
            // unavailable service, returns false.
            if(DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                var datas = dataItemAccess.GetAssociatedDataItemByTarget(SlotData.Id, "createRef");
                var Data = datas.FirstOrDefault();
                if (Data != null)
                {
                    Exist = measuments.Exists(o => o.Id == Data.Id);
                }
            }
            return Exist;
        }
        /// <summary>
        /// 给slot值赋值
        /// </summary>
        /// <param name="slotId"></param>
        /// <param name="newValue"></param>
        private void CreateValueDataByDataType(string slotId, object newValue)
        {
            // Stores newValue as a new literal owned by the slot, typed from the "type" property
            // of the slot's createRef source.
            DataItem metric = null;
            DataItem valueDataItem=null;
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                  metric = dataItemAccess.GetAssociatedDataItemByTarget(slotId, "createRef").FirstOrDefault();
            }
            // Without that source, or without its "type" property, nothing is created.
            if (metric != null && metric.TryGetDataProperty("type", out DataProperty typeProperty))
            {
                var valueType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeProperty.Value);
                // The meta data type chooses the literal schema: LiteralBoolean, LiteralInteger,
                // LiteralReal, LiteralString, or InstanceValue for enumerations.
                // ValueSpecification and all other types create nothing.
                switch (valueType)
                {
                    case MetaDataType.Boolean:
                        valueDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralBoolean"))
                        .CreateNew(slotId);
                        break;
                    case MetaDataType.Integer:
                        valueDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralInteger"))
                        .CreateNew(slotId);
                        valueDataItem.TrySetDataPropertyValue("value", newValue?.ToString());
                        break;
                    case MetaDataType.Real:
                        valueDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralReal"))
                        .CreateNew(slotId);
                        valueDataItem.TrySetDataPropertyValue("value", newValue?.ToString());
                        break;
                    case MetaDataType.String:
                        valueDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralString"))
                        .CreateNew(slotId);
                        valueDataItem.TrySetDataPropertyValue("value", newValue?.ToString());
                        break;
                    case MetaDataType.Enumeration:
                        valueDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue"))
                        .CreateNew(slotId);
                        // For an enumeration, the literals are the children of the type item. The
                        // first literal whose Value equals SelectEnumName becomes the "instance"
                        // reference, and when none matches the reference is left unset.
                        if (this.GetEnumDatas(metric.Id, out List<DataItem> childDatas,out string chidValues))
                        {
                            foreach (var item in childDatas)
                            {
                                if (item.Value.Equals(this.SelectEnumName))
                                {
                                    valueDataItem.TrySetDataPropertyValue("instance", item.Id);
                                    break;
                                }
                            }
                        }
                        break;
                    case MetaDataType.ValueSpecification:
                        break;
                    default:
                        break;
                }
                // The new literal's id is appended to the slot's "value" list, separated by ';'.
                // For example, an empty value becomes "L2" and "L1" becomes "L1;L2".
                if(valueDataItem != null)
                {
                    string MaxTagValue = string.Empty;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, slotId, out DataItem slotData))
                    {
                        if(slotData.TryGetDataProperty("value",out DataProperty valueProperty))
                        {
                            MaxTagValue = valueProperty.Value;
                        }
                        MaxTagValue=string.IsNullOrEmpty(MaxTagValue) ? valueDataItem.Id : MaxTagValue + ";" + valueDataItem.Id;
                        slotData.TrySetDataPropertyValue("value", MaxTagValue);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { valueDataItem, slotData });
                    }
                }
            }
        }

        /// <summary>
        /// 获取枚类型数据
        /// </summary>
        /// <param name="childDatas"></param>
        /// <returns></returns>
        private bool GetEnumDatas(string propertyId, out List<DataItem> childDatas, out string childValues)
        {
            childDatas =new List<DataItem>();
            childValues = string.Empty;
            // Resolves propertyId → its "type" item → that item's owned children, and returns the
            // children along with their Values joined by ';'. For example, children "Low" and
            // "High" give "Low;High", since TrimEnd removes the trailing separator. With no
            // children, the result is false and "".
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out DataItem idata)&&idata.TryGetDataProperty("type",out DataProperty property))
            {
                string Id = property.Value;
                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, Id, out List<DataItem> ChildDatas))
                {
                    childDatas = ChildDatas;
                    foreach (var item in ChildDatas)
                    {
                        childValues += item.Value + ";";
                    }
                    childValues = childValues.TrimEnd(';');
                }
            }
            return childDatas.Count > 0;
        }

        /// <summary>
        /// 通过实例值获取
        /// </summary>
        /// <param name="slotId">要获取的数据id</param>
        /// <returns></returns>
        private DataItem GetSpecialData(string slotId)
        {
            DataItem dataItem = null;
            // Follows slot → "value" → item → "instance" → item and returns the last item, or null
            // if any step fails.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, slotId, out DataItem sData) && sData.TryGetDataProperty("value", out DataProperty value) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.Value, out DataItem chiData) &&
                chiData.TryGetDataProperty("instance", out DataProperty instance) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, instance.Value, out DataItem speData))
            {
                dataItem = speData;
            }
            return dataItem;
        }
    }
}
