/*
 * Builds a metric-instance table whose columns come from the metric classifiers' properties and
 * whose cells show each instance's slot values. InitData creates the base columns from the
 * MetricInstance customization, and ModifyTableColumns adds one column per property of each chosen
 * classifier. TableAddRows and AddRow first store the row's editable classifier columns in
 * DataClassifierColumnList and only then build its cells, because CreateSysCellBy reads that
 * field. For such a column, a cell is matched to its slot by going from the property, through the
 * relation whose source is that property, to the slot that is the relation's target. Any other
 * column falls back to the base cell.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using DataProperty = MelveRel.AppFrame.Interface.DataProperty;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    //度量
    public class MetricTableViewModel : BaseTableViewModel
    {
        #region 字段
        /// <summary>
        /// 指定 过滤属性列
        /// </summary>
        List<string> FilterPropertyNames = new List<string> { "ElementQuantity", "PassedElementQuantity", "PassedElementPct" };
        //默认显示隐藏列
        List<string> DefaultHidePropertyNames = new List<string> { "coveringScope", "type" };
        /// <summary>
        /// Holds the classifier property columns of the row currently being built. Each row
        /// overwrites it before its cells are created, so it is valid only during that row's
        /// construction.
        /// </summary>
        List<TableColumnEntity> DataClassifierColumnList = new List<TableColumnEntity>();
        #endregion
        public MetricTableViewModel() { }

        #region 重写底层
        /// <summary>
        /// Sets up the base columns. Both lists take their DataId from the schema property ids of
        /// the MetricInstance customization.
        /// </summary>
        protected override void InitData()
        {
            // Returns at most one id, so GetSchemaProperty searches within a single customization
            // or within none.
            var ids = GetMetricInstanceCustomIds();
            // fixedCols is only created when it is null, so calling InitData again keeps any
            // classifier columns that ModifyTableColumns has already added.
            if (fixedCols == null)
            {
                // A schema property that is not found gives a null DataId because of the ?.
                // operator. ModifyTableColumns treats a null DataId as never equal to a classifier
                // property id.
                fixedCols = new List<TableColumnEntity> {  new TableColumnEntity("名称", GetSchemaProperty(ids, "name")?.Id), new TableColumnEntity("度量套件", GetSchemaProperty(ids, "classifier")?.Id) };
            }

            // Unlike fixedCols, the hidden-column list is rebuilt on every call. This drops any
            // hidden columns that ModifyTableColumns added from DefaultHidePropertyNames.
            CustomHideColumns = new List<TableColumnEntity> { new TableColumnEntity("度量套件",GetSchemaProperty(ids, "classifier")?.Id),new TableColumnEntity("元素ID", GetSchemaProperty(ids, "id")?.Id) };
        }
        /// <summary>
        /// 修改表格列columnlist
        /// </summary>
        public override void ModifyTableColumns(List<string> classifierIds)
        {
            // Strips fixedCols back to the two captions created in InitData, so repeated calls do
            // not pile up columns. An empty classifierIds list therefore leaves only those two
            // columns.
            fixedCols.RemoveAll(o => o.Caption != "名称" && o.Caption != "度量套件");
            if (classifierIds.Count == 0)
            {
                return;
            }
            try
            {
                foreach (string classifierId in classifierIds)
                {
                    // Classifiers listed in the base class's NotIncludeClassifierDataIds get no
                    // columns.
                    if (NotIncludeClassifierDataIds.Contains(classifierId))
                    {
                        continue;
                    }
                    IDataItemAccess dataItemAccess;
                    // If the data-access service cannot be resolved, this classifier is skipped
                    // without any message.
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess))
                    {
                        List<DataItem> datas = dataItemAccess.GetChildDataItemsByGeneralSchemaId(classifierId, CustomizationExtend.ToSchemaId("Property", SchemaOrigin.SCHEMA_BUILTIN), false, false);
                        List<DataItem> parentData = dataItemAccess.GetInheritedDataItemsByGeneralization(classifierId);
                        if (datas == null)
                        {
                            datas = new();
                        }
                        foreach (var item in parentData)
                        {
                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.SCHEMA_BUILTIN)))//添加所有继承于属性对象的数据
                            {
                                datas.Add(item);
                            }
                        }
                        if (datas.Count != 0)
                        {
                            foreach (DataItem child in datas)
                            {
                                // Filtering is by the property's Value, which is also used as the
                                // caption. Any property with one of the three listed values never
                                // becomes a column.
                                if (FilterPropertyNames.Contains(child.Value))//1.8属性栏位表格多余栏位过滤
                                {
                                    continue;
                                }
                                string caption = child.Value;
                                var col = new TableColumnEntity(caption, "", child.Id);
                                // De-duplicates by DataId. A property reached through two
                                // classifiers, for example one they both inherit, gets a single
                                // column. Columns with an empty DataId never count as a match.
                                if (!fixedCols.Exists(o => !string.IsNullOrEmpty(o.DataId) && o.DataId == child.Id))
                                {
                                    fixedCols.Add(col);
                                    // Only columns added for the first time here can be hidden by
                                    // default. Because they are added to CustomHideColumns, they
                                    // start out hidden without being removed from the column set.
                                    if (DefaultHidePropertyNames.Contains(caption))
                                    {
                                        CustomHideColumns.Add(col);
                                    }
                                }
                                    

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // The failure is only written to the console. Columns added before the exception
                // stay in fixedCols.
                Console.WriteLine($@"度量表ModifyTableColumns异常:{ex.Message}");
            }


        }

        /// <summary>
        /// Key is set to the caption, and CreateSysCellBy copies Key into each cell's ColumnId. Tag
        /// carries the property id, which CreateSysCellBy compares against DataClassifierColumnList
        /// and also uses to find the slot's source property.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn column = new SysColumn()
            {
                Caption = tableColumn.Caption

            };
            column.Key = column.Caption;
            column.Tag = tableColumn.DataId;

            // Resolves the column's property and then its "type" item. When that type is "Package"
            // or "Type", the column is rebuilt with the same Caption, Key and Tag, so either path
            // returns an equivalent column.
            if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, tableColumn.DataId, out DataItem item))
            {
                if (ExtendMethodService.TryGetDataProperty(item, "type", out global::MelveRel.AppFrame.Interface.DataProperty type))
                {
                    if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out DataItem typeItem))
                    {
                        if (typeItem.Value == "Package" || typeItem.Value == "Type")
                        {

                            column = new SysColumn()
                            {
                                Caption = tableColumn.Caption

                            };
                            column.Key = column.Caption;
                            column.Tag = tableColumn.DataId;
                        }
                    }

                }
            }
            return column;
        }
        /// <summary>
        /// 灌入表格数据
        /// </summary>
        public override void TableAddRows(List<global::MelveRel.AppFrame.Interface.DataItem> result)
        {
            try
            {
                List<SysRow> rows = new List<SysRow>();

                if (result?.Count > 0)
                {
                    foreach (var item in result)
                    {
                        //现在需要先获取 分类器 内所有的 可编辑列  
                        DataClassifierColumnList = GetDataItemClassifierCanEditColumns(item);
                        SysRow row = CreateSysRowByData(item);
                        rows.Add(row);
                    }
                }
                // Assigns a new SysDataTable instead of changing the existing one. Any exception
                // leaves the previous DataTable in place.
                DataTable = new SysDataTable() { SysRows = new ObservableCollection<SysRow>(rows) };
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Adds the row to the current collection and then wraps a copy of all rows in a new
        /// SysDataTable. The table object is therefore replaced, not just added to.
        /// </summary>
        public override void AddRow(DataItem data)
        {
            try
            {
                DataClassifierColumnList = GetDataItemClassifierCanEditColumns(data);
                SysRow row = CreateSysRowByData(data);
                DataTable.SysRows.Add(row);
                var datas = DataTable.SysRows.ToList();
                DataTable = new SysDataTable() { SysRows = new ObservableCollection<SysRow>(datas) };
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }

        /// <summary>
        /// Creates one cell per entry in Columns, in that order, so cell positions line up with
        /// column positions.
        /// </summary>
        private SysRow CreateSysRowByData(DataItem data)
        {
            SysRow row = new SysRow();
            row.DataId = data.Id;
            row.Tag = data;
            foreach (var item in Columns)
            {
                row.SysCells.Add(CreateSysCellBy(data, item));
            }
            return row;
        }

        /// <summary>
        /// 创建单元格ui  
        /// </summary>
        /// <returns></returns>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;

            if (DataClassifierColumnList.Exists(o => o.DataId == column.Tag?.ToString()))
            {
                // The slot lookup is repeated for every classifier column of the row, with no
                // caching between cells.
                if (GetSlotDatasByRowDataItem(data, out List<DataItem> SlotDataItems, out List<DataItem> SlotSourceDatas, out List<DataRelation> RelationDatas))
                {
                    string dataId = column.Tag?.ToString();
                    DataItem propertyData = SlotSourceDatas?.Find(o => o.Id == dataId);
                    if (propertyData != null)
                    {
                        DataRelation relation = RelationDatas.Find(o => o.SourceId == propertyData.Id);
                        if (relation != null)
                        {
                            DataItem InstanceValueData = SlotDataItems.Find(o => o.Id == relation.TargetId);
                            if (InstanceValueData != null)
                            {
                                string type = string.Empty;
                                IDataItemAccess dataitemAccess;
                                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataitemAccess))
                                {
                                    // Only the first ValueSpecification child of the slot is used
                                    // to show the value.
                                    DataItem Slot_child = dataitemAccess.GetChildDataItemsByGeneralSchemaId(InstanceValueData.Id, CustomizationExtend.ToSchemaId("ValueSpecification", SchemaOrigin.SCHEMA_BUILTIN), false, false)?.FirstOrDefault();
                                    if (ExtendMethodService.TryGetDataProperty(propertyData, "type", out global::MelveRel.AppFrame.Interface.DataProperty typeod))
                                        type = typeod.Value;
                                    //根据type 获取元素展示方式
                                    MetaDataType dataType = SingleApp.Instance().CurrentWork.GetMetaDataType(type);
                                    if (Slot_child != null)
                                    {
                                        // A slot whose value is an ElementValue gets an editable
                                        // slot editor, but only if its "element" reference
                                        // resolves to an item in the current work. Other value
                                        // kinds are shown read-only with their "value" property.
                                        if (Slot_child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.SCHEMA_BUILTIN)))
                                        {
                                            //获取新属性的element 
                                            if (ExtendMethodService.TryGetDataProperty(Slot_child, "element", out global::MelveRel.AppFrame.Interface.DataProperty elementod) &&
                                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, elementod.Value, out DataItem element))
                                            {
                                                return CreateSlotCellEditor(data, Slot_child, column, dataType.ToString());
                                            }
                                        }
                                        else
                                        {
                                            if (ExtendMethodService.TryGetDataProperty(Slot_child, "value", out global::MelveRel.AppFrame.Interface.DataProperty value))
                                            {
                                                return CreateReadOnlySlotEditor(data, column, value.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The row has slots, but none of them is related to this property, so
                            // the cell is built from the property's type.
                            return CreateCellOfNoSlotData(data, column);
                        }
                    }

                }
                else
                {
                    // A row without any slot children gets a type-based cell in every one of its
                    // classifier columns.
                    return CreateCellOfNoSlotData(data, column);
                }
            }

            // This is reached for columns outside the classifier columns and for every partial
            // match above, such as a missing slot child, an unresolved element or a value with no
            // "value" property.
            return base.CreateSysCellBy(data, column);
        }

        #endregion
        #region 数据
        /// <summary>
        /// 获取度量实例获取新建属性
        /// </summary>
        /// <returns></returns>
        private List<string> GetMetricInstanceCustomIds()
        {
            // Looks up the MetricInstance schema by name and returns its customization id, or an
            // empty list if no customization exists.
            List<string> result = new List<string>();
            SchemaDataItem schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Name == "MetricInstance");
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaDataItem.Id, out CustomizationItem customItem))
            {
                result.Add(customItem.Id);
            }
            return result;
        }
        private List<TableColumnEntity> GetDataItemClassifierCanEditColumns(DataItem instanceData)
        {
            List<TableColumnEntity> result = new List<TableColumnEntity>();
            // The classifier property may list several ids. IsGuids splits them out, and each
            // classifier contributes its own and inherited Property items. Nothing is added when
            // the property is missing or not in GUID form.
            if (ExtendMethodService.TryGetDataProperty(instanceData, "classifier", out DataProperty classifier) && GeneralExtensionClass.IsGuids(classifier.Value, out List<string> classifierIds))
            {

                foreach (var classifierId in classifierIds)//遍历 度量套件的 指引属性
                {
                    IDataItemAccess dataItemAccess;
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess))
                    {

                        List<DataItem> datas = dataItemAccess.GetChildDataItemsByGeneralSchemaId(classifierId, CustomizationExtend.ToSchemaId("Property", SchemaOrigin.SCHEMA_BUILTIN), false, false);
                        List<DataItem> parentData = dataItemAccess.GetInheritedDataItemsByGeneralization(classifierId);
                        if (datas == null)
                        {
                            datas = new();
                        }
                        foreach (var item in parentData)
                        {
                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.SCHEMA_BUILTIN)))//添加所有继承于属性对象的数据
                            {
                                datas.Add(item);
                            }
                        }
                        foreach (DataItem data in datas)
                        {
                            // Unlike ModifyTableColumns, nothing is filtered or de-duplicated
                            // here. The list is used only for the DataId membership test in
                            // CreateSysCellBy.
                            TableColumnEntity column = new TableColumnEntity(data.Value, data.Value, data.Id);
                            result.Add(column);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取 实例数据 的元素关联数据
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="SlotDataItems"></param>
        /// <param name="SlotSourceDatas"></param>
        /// <param name="RelationDatas"></param>
        /// <returns></returns>
        private bool GetSlotDatasByRowDataItem(DataItem dataItem, out List<DataItem> SlotDataItems, out List<DataItem> SlotSourceDatas, out List<DataRelation> RelationDatas)
        {
            // The out lists are always non-null, even when the service is unavailable or no slots
            // exist.
            SlotDataItems = new List<DataItem>();
            SlotSourceDatas = new List<DataItem>();
            RelationDatas = new List<DataRelation>();

            IDataItemAccess dataItemAccess;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess))
            {
                string schemaId = CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.SCHEMA_BUILTIN);
                //实例属性关联的元素值
                var slots = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, schemaId, false, false);
                if (slots != null)
                {
                    SlotDataItems.AddRange(slots);
                    foreach (var slot in slots)
                    {
                        //元素值关联的属性 
                        DataItem source = dataItemAccess.GetAssociatedDataItemByTarget(slot.Id, "createRef").FirstOrDefault();
                        if (source != null)
                        {
                            SlotSourceDatas.Add(source);
                        }

                        //获取  属性  和元素之间的 关系
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(slot.Id, out List<DataRelation> dataRelations))
                        {
                            // Only the first relation that targets the slot is kept. RelationDatas
                            // is therefore not index-aligned with SlotDataItems when some slots
                            // have no relation.
                            DataRelation relation = dataRelations.FirstOrDefault();
                            RelationDatas.Add(relation);
                        }
                    }
                }
            }
            // Returns true whenever any slot exists, even if no source or relation was found for
            // it.
            return SlotDataItems.Count > 0;
        }
        #endregion

        #region 创建元素编辑器
        /// <summary>
        /// 创建元素编辑器
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="slotData"></param>
        /// <param name="column"></param>
        /// <param name="metaDataType"></param>
        /// <returns></returns>
        private SysCell CreateSlotCellEditor(DataItem instanceData, DataItem slotData, SysColumn column, string metaDataType)
        {
            // MainData is the slot's value child and TagData is the row instance, so the editor
            // edits the slot value in the context of that instance.
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            TableSlotValueEditor editor = new TableSlotValueEditor()
            {
                MainData = slotData
                ,
                TagData = instanceData,
                ControlType = metaDataType
                       };
            editor.InstantiatedEditor();
            editor.InitDefaultValue();

            cell.Editor = editor;
            return cell;
        }
        /// <summary>
        /// 创建空单元格编辑器
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private SysCell CreateCellOfNoSlotData(DataItem instanceData, SysColumn column)
        {
            // RowId and ColumnId are always set. If the column's property item cannot be resolved,
            // the cell is returned without an editor.
            SysCell cell = new SysCell();
            cell.RowId = instanceData.Id;
            cell.ColumnId = column.Key;
            if (column != null)
            {
                DataItem pro_dataItem;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, column.Tag?.ToString(), out pro_dataItem))
                {
                    // Defaults to Instance when the property has no "type", which makes the cell
                    // read-only.
                    MetaDataType dataType = MetaDataType.Instance;
                    if (ExtendMethodService.TryGetDataProperty(pro_dataItem, "type", out global::MelveRel.AppFrame.Interface.DataProperty typeod))
                    {
                        dataType = SingleApp.Instance().CurrentWork.GetMetaDataType(typeod.Value);
                    }
                    // An Instance-typed property gets a read-only empty string cell. Any other
                    // type gets a slot editor bound to the property itself, because no slot exists
                    // yet for this instance.
                    if (dataType == MetaDataType.Instance)
                    {
                        cell = CreateReadOnlyEditor(instanceData, column);
                    }
                    else
                    {
                        TableSlotValueEditor editor = new TableSlotValueEditor()
                        {
                            MainData = pro_dataItem
                                             ,
                            TagData = instanceData,
                            ControlType = dataType.ToString()
                                          };
                        editor.InstantiatedEditor();
                        editor.InitDefaultValue();
                        cell.Editor = editor;
                    }
                }
            }

            return cell;

        }
        /// <summary>
        /// 只读的栏位
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private SysCell CreateReadOnlyEditor(DataItem instanceData, SysColumn column)
        {
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            TableStringEditor editor = new TableStringEditor();
            editor.TagData = instanceData;
            editor.InstantiatedEditor();
            cell.Editor = editor;
            // The editor is attached to the cell before its default value is set to an empty
            // string.
            editor.SetDefaultValue(string.Empty);
            return cell;
        }
        /// <summary>
        /// 只读的栏位
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private SysCell CreateReadOnlySlotEditor(DataItem instanceData, SysColumn column, object cellValue)
        {
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            TableStringEditor editor = new TableStringEditor();
            editor.TagData = instanceData;
            editor.InstantiatedEditor();
            cell.Editor = editor;
            // Shows the slot's raw "value" property, and no editor is bound to the slot data.
            editor.SetDefaultValue(cellValue);
            return cell;
        }
        #endregion
    }
}
