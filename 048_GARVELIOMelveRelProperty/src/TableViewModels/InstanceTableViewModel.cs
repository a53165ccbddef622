/*
 * Builds a table of instance elements whose columns depend on the selected classifiers. InitData
 * sets the element-name and classifier columns once, and ModifyTableColumns appends one column per
 * owned or inherited Property of each classifier. GetSpecialSysColumn turns each column into a
 * SysColumn that carries the Property's id in Tag. TableAddRows and GetSysRowByData then build one
 * SysRow per item, first caching in DataClassifierColumnList the Properties of that item's own
 * classifiers. Each cell depends on whether the item has a Slot whose createRef target is the
 * column's Property: if so it gets a slot editor, otherwise a read-only or typed editor chosen
 * from the Property's type.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.Models;
using System.Collections.Generic;
using System.Reflection.Metadata;
using GARVELIO.MelveRel.Property.ViewModels;
using Avalonia.Collections;
using GARVELIO.MelveRel.Property.Editors;
using System;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.CommonClass;
using System.Linq;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using static System.Reactive.Linq.Observable;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ConfigurationCache;
using ReactiveUI;
using System.Reactive.Linq;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 实例表格操作
    /// </summary>
    public class InstanceTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Holds the editable columns of the row being built; GetSysRowByData overwrites it per item
        /// before that row's cells are created.
        /// </summary>
        List<TableColumnEntity> DataClassifierColumnList; 

        public InstanceTableViewModel() : base()
        {  
        }

        protected override void InitData()
        {
            // Only the customization item of the InstanceSpecification schema is used, so the
            // name, classifier and id lookups below all search that one id.
            List<string> elementCustomIds = GetInstanceSpecificationCustomIds();
            // The null check keeps an existing column set, including Property columns appended by
            // ModifyTableColumns, when InitData runs again. CustomHideColumns is also only set on
            // this first run. "分类器" appears in both lists, so it is listed as a fixed column and
            // also as a hidden one.
            if (fixedCols == null)
            {
                //表格固定列
                fixedCols = new List<TableColumnEntity>()
                {
                    new TableColumnEntity("元素名",  GetSchemaProperty(elementCustomIds, "name")?.Id),
                    new TableColumnEntity("分类器", GetSchemaProperty(elementCustomIds, "classifier")?.Id),
                };

                //表格隐藏列
                CustomHideColumns = new List<TableColumnEntity>()
                {
                    new TableColumnEntity("分类器",GetSchemaProperty(elementCustomIds, "classifier")?.Id),
                    new TableColumnEntity("元素ID",GetSchemaProperty(elementCustomIds, "id")?.Id),
                };
            }
        }

        /// <summary>
        /// 当选中节点时加载对应节点的列信息，例如实例元素选中时，因为实例不同分类器所以列也不同
        /// </summary>
        /// <param name="classifierIds"></param>
        public override void ModifyTableColumns(List<string> classifierIds)
        {
            //每次切换先还原没有插槽的字段
            fixedCols.RemoveAll(o => o.Caption != "元素名" && o.Caption != "分类器");
            
            // The removal above runs first, so an empty selection leaves just the two base columns
            // "元素名" and "分类器".
            if (classifierIds.Count == 0)
            {
                return;
            }

            foreach (string classifierId in classifierIds)
            {
                // Each classifier is handled on its own. If the data-item access service is not
                // returned, that classifier adds no columns.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess))
                {
                    //根据schemaID获取体现属性
                    List<DataItem> datas_self = dataAccess.GetChildDataItemsByGeneralSchemaId(classifierId, "Property".ToSchemaId(), false, false);
                    //继承的
                    List<DataItem> properityListparent = new List<DataItem>();
                    // The empty list created above is replaced by the items inherited through the
                    // generalization chain.
                    properityListparent = dataAccess.GetInheritedDataItemsByGeneralization(classifierId);
                    //主要是分类器的插槽
                    if (datas_self == null) { datas_self = new List<DataItem>(); }
                    // Only inherited items whose schema derives from Property are merged, into the
                    // same list as the owned Properties.
                    foreach (DataItem item2 in properityListparent)
                    {
                        if (item2.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                        {
                            datas_self.Add(item2);
                        }
                    }
                    foreach (DataItem child in datas_self)
                    {
                        string metaDataKey = child.Value;
                        string desc = string.Empty;
                        if (child.TryGetDataProperty("type", out var dataProperty))
                        {
                            string slotDataId = dataProperty.Value;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(slotDataId, out var slotData))
                            {
                                desc = slotData.Value;
                            }
                        }
                        // The caption is the Property's Value, plus ":" and the value of the item
                        // its type property points to when that value is not empty. For example,
                        // Value "speed" with a type item valued "Real" gives "speed:Real", while
                        // an unresolved type gives just "speed". DataId is the Property's id.
                        TableColumnEntity column = new TableColumnEntity(string.IsNullOrEmpty(desc) ? metaDataKey : metaDataKey + ":" + desc, "", child.Id);
                        // Deduplicates by DataId, so a Property reached through two selected
                        // classifiers, or both owned and inherited, is added once. Columns with an
                        // empty DataId never match.
                        bool isExist = fixedCols.Exists(o => !string.IsNullOrEmpty(o.DataId) && o.DataId == child.Id);
                        if (!isExist)
                        {
                            fixedCols.Add(column);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建系统列时，把元数据Id传递进去 方便创建元素单元格时使用
        /// </summary>
        /// <param name="tableColumn"></param>
        /// <returns></returns>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            // Key is the caption text. CreateSysCellByDataItem recognises the two base columns by
            // this caption.
            SysColumn column = new SysColumn()
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption
            };
            //插槽源数据对象
            if (!string.IsNullOrEmpty(tableColumn.DataId))
            {
                string dataId = tableColumn.DataId;
                string metaDataType = string.Empty;

                // Tag is set only when DataId resolves to an item in the current work. Otherwise
                // the column has no Tag, and cell creation cannot match it to a Property.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(tableColumn.DataId, out DataItem slotItem))
                {
                    if (slotItem.TryGetDataProperty("type", out var dataProperty))
                    {
                        metaDataType = dataProperty.Value;
                    }
                    SingleApp.Instance().CurrentWork.GetMetaDataType(metaDataType);

                    //数据元素的Id
                    column.Tag = dataId;
                }
            }

            return column;
        }

        /// <summary>
        /// 添加行时 缓存的行数据是当前选中的数据
        /// </summary>
        /// <param name="result"></param>
        public override void TableAddRows(List<DataItem> result)
        {
            List<SysRow> list = new List<SysRow>();
            if (result != null && result.Count() > 0)
            {
                // The try wraps the whole loop, so an exception in one row stops the remaining
                // rows. Rows built before it are kept, and the table is still replaced.
                try
                {
                    foreach (DataItem item in result)
                    {
                        SysRow row = GetSysRowByData(item);
                        list.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("添加实例表行异常:" + ex.Message);
                }
            }

            // DataTable is replaced on every call, not appended to. Null or empty input yields an
            // empty table.
            DataTable = new SysDataTable()
            {
                SysRows = new ObservableCollection<SysRow>(list)
            };
        }

        public override SysRow GetSysRowByData(DataItem item, string pid = "")
        {
            // Set first, as cell creation reads this per-row list; the base AddRow (新建) calls this too.
            DataClassifierColumnList = GetDataItemClassifierCanEditColumns(item);
            // The row is keyed by the item's id, and cells are added in Columns order, one per
            // column, so cell position matches column position.
            SysRow row = new SysRow();
            row.DataId = item.Id;
            row.Tag = "";

            foreach (SysColumn col in Columns)
            {
                row.SysCells.Add(CreateSysCellByDataItem(item, col));
            }

            return row;
        }

        /// <summary>
        /// Base captions get the base cell. A column whose Tag matches one of this row's classifier
        /// Properties gets a slot editor when the row has a Slot created from that Property, linked
        /// by a relation to a known slot item. Every other case uses the no-slot cell. The one
        /// exception is when a slot source matches but its relation or slot item is missing: that
        /// falls through to the base cell at the end.
        /// </summary>
        private SysCell CreateSysCellByDataItem(DataItem dataItem, SysColumn column)
        {
            if (column.Caption == "元素名" || column.Caption == "分类器")
            {
                return CreateSysCellBy(dataItem, column);
            }
            // Columns from classifiers this item does not have fail this test and get the no-slot
            // cell, even when they appear in the table because another selected classifier owns
            // them.
            if (DataClassifierColumnList.Exists(o => o.DataId == (column.Tag?.ToString())))
            {
                List<DataItem> SlotDataItems;
                List<DataItem> SlotSourceDatas;
                List<DataRelation> RelationDatas;

                //获取插槽相关的数据
                if (GetSlotDatasByRowDataItem(dataItem, out SlotDataItems, out SlotSourceDatas, out RelationDatas))
                {
                    string dataId = column.Tag?.ToString();
                    // Null entries in SlotSourceDatas are skipped. A match is a Slot's createRef
                    // target whose id equals the column's Property id.
                    DataItem sourceData = SlotSourceDatas?.Find(o => o != null && o.Id == dataId);
                    string metaDataType = string.Empty;
                    //如果为插槽列
                    if (sourceData != null)
                    {
                        // The relation is found by its SourceId being the Property. Its TargetId
                        // then selects the slot item among this row's Slots.
                        DataRelation relation = RelationDatas.Find(o => o.SourceId == sourceData.Id);

                        if (relation != null)
                        {
                            DataItem slotDataItem = SlotDataItems.Find(o => o.Id == relation.TargetId);
                            if (slotDataItem != null)
                            {
                                if (sourceData.TryGetDataProperty("type", out var dataProperty))
                                {
                                    metaDataType = dataProperty.Value;
                                }
                                MetaDataType metaDataItem = SingleApp.Instance().CurrentWork.GetMetaDataType(metaDataType);

                                // The Property's type names the editor control: Enumeration
                                // becomes "Enumeration", Type becomes "Specification", and any
                                // other value uses its enum name. CreateCellOfNoSlotData uses the
                                // same mapping.
                                return CreateSlotCellEditor(dataItem, slotDataItem, column, metaDataItem switch { MetaDataType.Enumeration => "Enumeration", MetaDataType.Type => "Specification", _ => metaDataItem.ToString() });
                            }
                        }
                    }
                    else
                    {
                        //没有插槽时
                        return CreateCellOfNoSlotData(dataItem, column);
                    }
                }
                else
                {
                    //没有插槽时
                    return CreateCellOfNoSlotData(dataItem, column);
                }
            }
            else
            {
                //没有插槽时
                return CreateCellOfNoSlotData(dataItem, column);
            }
            // Reached only when a slot source matched but no relation, or no slot item for its
            // TargetId, was found.
            return CreateSysCellBy(dataItem, column);
        }

        /// <summary>
        /// 构建没有插槽时的单元格信息
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private SysCell CreateCellOfNoSlotData(DataItem instanceData, SysColumn column)
        {
            // Starts as a cell with no editor, which is returned unchanged when the column's Tag
            // does not resolve to a data item.
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            if (column != null)
            {
                //column.Tag为当前的数据元素ID
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(column.Tag?.ToString(), out var slotData))
                {
                    // A Property without a type property is treated as String. String Properties
                    // get a read-only cell rather than a value editor.
                    MetaDataType metaDataType = MetaDataType.String;
                    if (slotData.TryGetDataProperty("type", out var dataProperty))
                    {
                        metaDataType = SingleApp.Instance().CurrentWork.GetMetaDataType(dataProperty.Value);
                    }
                    if (metaDataType == MetaDataType.String)
                    {
                        cell = CreateReadOnlyEditor(instanceData, column);
                    }
                    else
                    {
                        // Unlike CreateSlotCellEditor, MainData here is the Property item itself,
                        // because the instance has no Slot for it.
                        TableSlotValueEditor editor = new TableSlotValueEditor();
                        //插槽部分的数据
                        editor.MainData = slotData;
                        //值部分的数据
                        editor.TagData = instanceData;
                        editor.ControlType = metaDataType switch { MetaDataType.Enumeration => "Enumeration", MetaDataType.Type => "Specification", _ => metaDataType.ToString() };
                        editor.InstantiatedEditor();
                        editor.InitDefaultValue();
                        cell.Editor = editor;
                    }
                }
            }
            return cell;
        }

        /// <summary>
        /// 构建只读单元格信息
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private SysCell CreateReadOnlyEditor(DataItem instanceData, SysColumn column)
        {
            // The cell is keyed by the instance's id and the column's caption key, like the other
            // cell builders.
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            TableStringEditor editor = new TableStringEditor();
            editor.TagData = instanceData;
            editor.InstantiatedEditor();
            cell.Editor = editor;
            // The editor starts with an empty default value, so the cell shows no stored value.
            editor.SetDefaultValue(string.Empty);

            return cell;
        }

        /// <summary>
        /// 创建有插槽部分的值
        /// </summary>
        /// <param name="instanceData"></param>
        /// <param name="slotData"></param>
        /// <param name="column"></param>
        /// <param name="metaDataType"></param>
        /// <returns></returns>
        private SysCell CreateSlotCellEditor(DataItem instanceData, DataItem slotData, SysColumn column, string metaDataType)
        {
            // MainData is the Slot item that holds the instance's value. The control type comes
            // already mapped by the caller.
            SysCell cell = new SysCell() { RowId = instanceData.Id, ColumnId = column.Key };
            TableSlotValueEditor editor = new TableSlotValueEditor();
            editor.MainData = slotData;
            editor.TagData = instanceData;
            editor.ControlType = metaDataType;
            editor.InstantiatedEditor();
            editor.InitDefaultValue();
            cell.Editor = editor;

            return cell;
        }

        /// <summary>
        /// 获取界定的ids
        /// </summary>
        /// <returns></returns>
        private List<string> GetInstanceSpecificationCustomIds()
        {
            // Holds at most one id: the customization item of the schema named
            // InstanceSpecification. If that item does not exist, the list stays empty.
            List<string> customIds = new List<string>();
            SchemaDataItem schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Name == "InstanceSpecification");
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaItem.Id, out var item))
            {
                customIds.Add(item.Id);
            }
            return customIds;
        }

        /// <summary>
        /// 获取已经赋值的分类器的描述
        /// </summary>
        /// <param name="instanceData"></param>
        /// <returns></returns>
        private List<TableColumnEntity> GetDataItemClassifierCanEditColumns(DataItem instanceData)
        {
            // Gathers the owned and inherited Properties of each classifier id stored in the
            // item's classifier property, parsed as GUIDs. An item without that property, or whose
            // value is not GUIDs, gives an empty list, so all of its Property cells take the
            // no-slot path.
            List<TableColumnEntity> list = new List<TableColumnEntity>();
            if (instanceData.TryGetDataProperty("classifier", out var dataProperty))
            {
                if (dataProperty.Value.IsGuids(out var classifierIds))
                {
                    foreach (string item in classifierIds)
                    {
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess))
                        {
                            List<DataItem> datas_self = dataAccess.GetChildDataItemsByGeneralSchemaId(item, "Property".ToSchemaId(), false, false);
                            List<DataItem> properityListparent = new List<DataItem>();
                            properityListparent = dataAccess.GetInheritedDataItemsByGeneralization(item);
                            if (datas_self == null) { datas_self = new List<DataItem>(); }
                            foreach (DataItem item2 in properityListparent)
                            {
                                if (item2.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                                {
                                    datas_self.Add(item2);
                                }
                            }
                            foreach (DataItem child in datas_self)
                            {
                                // Only DataId is used by the cell test. A Property reached through
                                // two classifiers is added twice, which the Exists check
                                // tolerates.
                                TableColumnEntity column = new TableColumnEntity(child.Value, child.Value, child.Id);
                                list.Add(column);
                            }
                        }
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// 获取一行数据中的插槽数据信息
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="SlotDataItems"></param>
        /// <param name="SlotSourceDatas"></param>
        /// <param name="RelationDatas"></param>
        /// <returns></returns>
        private bool GetSlotDatasByRowDataItem(DataItem dataItem,
            out List<DataItem> SlotDataItems,
            out List<DataItem> SlotSourceDatas,
            out List<DataRelation> RelationDatas)
        {
            // The out lists are always created, so callers never see null, even when the service
            // is not returned.
            SlotDataItems = new List<DataItem>();
            SlotSourceDatas = new List<DataItem>();
            RelationDatas = new List<DataRelation>();

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess))
            {
                // Slots are the item's children whose schema derives from Slot.
                string SlotDataId = "Slot".ToSchemaId();
                //查找插槽数据
                List<DataItem> dataItems_Slots = dataAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, SlotDataId, false, false) ?? new List<DataItem>();
                SlotDataItems.AddRange(dataItems_Slots);
                foreach (DataItem item in dataItems_Slots)
                {
                    // Takes the first createRef target; a slot with none adds null, which the source
                    // Find predicate in cell creation skips.
                    DataItem dataItem_target = dataAccess.GetAssociatedDataItemByTarget(item.Id, "createRef").FirstOrDefault();

                    SlotSourceDatas.Add(dataItem_target);
                    // A relation is added only when one exists, so RelationDatas can be shorter
                    // than SlotDataItems. Entries are therefore matched by ids, not by position.
                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(item.Id, out var relations))
                    {
                        DataRelation relation = relations.FirstOrDefault();

                        RelationDatas.Add(relation);
                    }
                }
            }

            // True when the item has any Slot, even if none of them has a createRef target.
            return (SlotDataItems.Count > 0);
        }
    }
}
