/*
 * Builds a tree table of measurement data. Each classifier passed in, and each classifier listed
 * in the main item's "options" property, becomes a row under its owning package, and beneath it
 * are nested the instance specifications classified by it, their Measurement-created slots, the
 * instances those slots' values point to, and those instances' own slots. All rows go into one
 * flat list in which each row's PID names its parent's DataId, and BuildHierarchy turns that list
 * into the displayed tree. Two scratch lists are cleared and refilled by each search and read
 * straight afterwards, so a search must run right before its results are used. Name cells write
 * edits back to the matching item in the current work, and CreateValueDataByDataType builds a
 * typed literal for a slot and appends its id to the slot's "value" list.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;


namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 建造结构实际筛查
    /// </summary>
    public class ActualMeasurementsTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Scratch list for the range search. GetInstanceChildDatasByClassifier fills this list and
        /// returns it, and GetClassifierInstanceDatasByRanges clears it before each range and
        /// copies its contents out, so its contents hold for one range only.
        /// </summary>
        List<DataItem> RangeInstanceSpes = new List<DataItem>();

        /// <summary>
        /// Instance specifications matched for one "options" classifier.
        /// GetInstanceSpeDatasByClassifier clears and refills it, and AddCreateNewData reads it
        /// right afterwards for that same classifier.
        /// </summary>
        List<DataItem> ListCreateDataItemByClassifier = new List<DataItem>();


        string CurrentRowID = string.Empty;


        /// <summary>
        /// Enum literal name that the ENUM branch of CreateValueDataByDataType compares with each
        /// literal's Value to pick the literal the new InstanceValue points to.
        /// </summary>
        string SelectEnumName = string.Empty;
         
        public ActualMeasurementsTableViewModel()
                  {
        }


        /// <summary>
        /// Sets the five visible columns by caption alone, with their other two arguments empty. It
        /// also adds one hidden "元素ID" column whose second argument is the Id that
        /// GetSchemaProperty returns for "id" among the custom ids, or null when that lookup
        /// returns null.
        /// </summary>
        protected override void InitData()
        {
            List<string> customIds = GetCustomIds();
            fixedCols = new List<TableColumnEntity>()
            {
                 new TableColumnEntity("名称", "", ""),
                 new TableColumnEntity("测量值", "", ""),
                 new TableColumnEntity("测量单位", "", ""),
                 new TableColumnEntity("开始日期", "", ""),
                 new TableColumnEntity("结束日期", "", ""),
            };
            CustomHideColumns = new List<TableColumnEntity>()
            {
                new TableColumnEntity("元素ID", GetSchemaProperty(customIds,"id")?.Id,"")
            };
        }

        /// <summary>
        /// Every caption, listed or not, produces a column whose Key equals its Caption. Cells
        /// later take Key as their ColumnId and branch on Caption, so the two stay interchangeable
        /// here.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn sysColumn = new SysColumn() { Caption=tableColumn.Caption, Key=tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "名称":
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
            }
            return sysColumn;
        }

        /// <summary>
        /// Builds the whole table from the given classifier items. For each item it adds the owning
        /// package row (once per package id), then the item row with the package id as PID, then up
        /// to four levels below it: instance specifications, Measurement slots, the instances in
        /// each slot's value list, and those instances' slots. A null or empty result skips all of
        /// this but still reaches AddCreateNewData, so rows for the "options" classifiers appear
        /// even with no input.
        /// </summary>
        public override void TableAddRows(List<DataItem> result)
        {
            List<SysRow> rows = new List<SysRow>();
            if (result?.Count > 0)
            {
                foreach (DataItem data in result)
                {
                    string pacakgeId = string.Empty;
                    // When the item has no package owner, pacakgeId stays empty and the item row
                    // gets an empty PID.
                    if(DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.Id, out BusinessModel package))
                    {
                        pacakgeId = package.Id;
                        // Several items can share one package; the Exists check keeps a single row
                        // per package id in the flat list.
                        if(!rows.Exists(o=>o.DataId==pacakgeId))
                        {
                            SysRow pkgRow = GetPackageRowByData(package);
                            rows.Add(pkgRow);
                        }
                    }


                    
                    SysRow sysRow = GetSysRowByData(data, pacakgeId);
                    rows.Add(sysRow);
                   
                    // Instances are gathered from every range in RangeDataDic and parented to the
                    // classifier row through data.Id.
                    if (GetClassifierInstanceDatasByRanges(data, out List<DataItem> InstanceDatas))
                    {
                      
                        foreach (var instance in InstanceDatas)
                        {
                            SysRow instanceRow = GetSysRowByInstanceData(instance, data.Id);

                            rows.Add(instanceRow);

                            // Only slots whose creating property is a Measurement are returned, so
                            // other slots of the instance do not appear.
                            if (GetSlotsByInstanceSpeData(instance, out List<DataItem> slots))
                            {
                                foreach (var slot in slots)
                                {
                                    SysRow slotRow = GetSysRowBySlotData(slot, instance.Id);
                                    rows.Add(slotRow);
                                    // The slot's "value" property is resolved into the instances
                                    // its value items reference; each becomes a child row of the
                                    // slot.
                                    if (GetSlotValueDataInstances(slot,out List<DataItem> slotValueInstances))
                                    {
                                     
                                        foreach (var valueInstance in slotValueInstances)
                                        {
                                            SysRow valueInstanceRow = GetSysRowByInstanceData(valueInstance, slot.Id);

                                            rows.Add(valueInstanceRow);

                                            // Nesting ends at these slots: their own values are
                                            // not expanded further.
                                            if (GetInstanceSlotDatas(valueInstance, out List<DataItem> slotDatas))
                                            {
                                                foreach (var valueSlot in slotDatas)
                                                {
                                                    SysRow valueSlotRow = GetSysRowBySlotData(valueSlot, valueInstance.Id);
                                                    rows.Add(valueSlotRow);
                                                }

                                            }
                                        }
                                    }
                                }

                            }

                        }


                    }
                }
            }
            // Option rows go into the same list, so a package row already added above is reused
            // through the same Exists check.
            AddCreateNewData(rows);
            // Each row's PID names its parent's DataId; this call turns the flat list into the
            // tree, and each row it returns is then expanded.
            List<SysRow> treeRows = BuildHierarchy(rows);
            treeRows.ForEach(o => o.IsExpanded = true);
            DataTable = new SysDataTable() { SysRows = new ObservableCollection<SysRow>(treeRows) };
        }

        /// <summary>
        /// Package rows give only the "名称" cell an editor; all other cells stay without one. The
        /// pid defaults to empty, so package rows are added with an empty PID.
        /// </summary>
        private SysRow GetPackageRowByData(DataItem pckData,string pid="")
        {
            var row = new SysRow();
            row.DataId = pckData.Id;
            row.PID = pid;
            if (Columns?.Count > 0)
            {
                foreach (var column in Columns)
                {
                    var cell = new SysCell();
                    cell.RowId = pckData.Id;
                    cell.ColumnId = column.Key;
                    cell.ColumnCaption = column.Caption;
                    if(column.Caption == "名称")
                    {
                        var touchField = new TableStringEditor();
                        touchField.InstantiatedEditor();
                        touchField.SetDefaultValue(pckData.Value);
                        touchField.SetEditorEnable(true);
                        // The cell's RowId is the package id, so a name edit is written to the
                        // package item's Value.
                        touchField.TableEditorValueChanged += EditorCellValueChanged;
                        cell.Editor = touchField;
                    }
                    
                    row.SysCells.Add(cell);
                }
            }

            return row;
        }

        /// <summary>
        /// Finds the item by the cell's RowId, not by the row's DataId. For slot rows the RowId is
        /// the defining feature's id, so renaming a slot renames its defining feature. An id that
        /// does not resolve leaves everything unchanged, and a null value stores null.
        /// </summary>
        private void  EditorCellValueChanged(SysCell cell, object changedValue)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(cell.RowId, out var rowItem))
            {
                rowItem.Value = changedValue?.ToString();
            }
        }
        /// <summary>
        /// Builds a cell for a plain data row. The "名称" cell is editable and writes back through
        /// EditorCellValueChanged. Every other column shows the same data.Value in an editor that
        /// is not passed through SetEditorEnable(true).
        /// </summary>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            var cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            cell.ColumnCaption = column.Caption;
            var result = string.Empty;
            if (column.Caption == "名称")
            {
                result = data.Value;
                var touchField = new TableStringEditor();
                touchField.InstantiatedEditor();
                touchField.SetDefaultValue(data.Value);
                touchField.SetEditorEnable(true);
                touchField.TableEditorValueChanged += EditorCellValueChanged;
                cell.Editor = touchField;
            }
            else
            {
                var touchField = new TableStringEditor();
                touchField.InstantiatedEditor();
                touchField.SetDefaultValue(data.Value);
                cell.Editor = touchField;
            }

            return cell;
        }

        /// <summary>
        /// Builds a row for an instance specification or a slot's value instance, parented to pid.
        /// Only the name is editable. Date cells follow an indirect reference, and the value and
        /// unit columns are left empty.
        /// </summary>
        private SysRow GetSysRowByInstanceData(DataItem instanceData, string pid)
        {
            var row = new SysRow() { DataId = instanceData.Id, PID = pid };
            if (Columns?.Count > 0)
            {
                foreach (var column in Columns)
                {
                    var cell = new SysCell();
                    cell.RowId = instanceData.Id;
                    cell.ColumnId = column.Key;
                    cell.ColumnCaption = column.Caption;
                    switch (column.Caption)
                    {

                        case "名称":
                            TableStringEditor touchField = new TableStringEditor();
                            touchField.InstantiatedEditor();
                            touchField.SetDefaultValue(instanceData.Value);
                            touchField.SetEditorEnable(true);
                            touchField.TableEditorValueChanged += EditorCellValueChanged;
                            cell.Editor = touchField;
                            break;

                        // Instance rows show no measured value or unit; those appear on their slot
                        // rows.
                        case "测量值":
                        case "测量单位":

                            var  TableStringEditor = new TableStringEditor();
                            TableStringEditor.InstantiatedEditor();
                            cell.Editor = TableStringEditor;

                            break;
                        case "开始日期":
                             
                            var startData = string.Empty;


                            // Dates are stored indirectly: "startDate" holds the id of another
                            // item whose "value" property carries the text. The value must pass
                            // IsGuid before the lookup, and any broken link leaves the cell empty.
                            if (instanceData.TryGetDataProperty("startDate", out var startDataProperyt))
                            {
                                if (startDataProperyt!=null&&startDataProperyt.Value.IsGuid() && SingleApp.Instance().CurrentWork.TryGetDataItem(startDataProperyt.Value, out var startDataItem))
                                {
                                    if (startDataItem.TryGetDataProperty("value", out var startValueProperty))
                                    {

                                        startData = startValueProperty.Value;
                                    }

                                }
                            }

                            var StartDataEditor = new TableStringEditor();
                            StartDataEditor.InstantiatedEditor();
                            StartDataEditor.SetDefaultValue(startData);
                            cell.Editor = StartDataEditor;

                            break;
                        case "结束日期":
                         
                            var endData = string.Empty;


                            // Same chain as the start date, read from "endDate".
                            if (instanceData.TryGetDataProperty("endDate", out var endDataProperyt))
                            {
                                if (endDataProperyt.Value.IsGuid() && SingleApp.Instance().CurrentWork.TryGetDataItem(endDataProperyt.Value, out var endDataItem))
                                {
                                    if (endDataItem.TryGetDataProperty("value", out var endValueProperty))
                                    {

                                        endData = endValueProperty.Value;
                                    }

                                }
                            }

                            var EndDataEditor = new TableStringEditor();
                            EndDataEditor.InstantiatedEditor();
                            EndDataEditor.SetDefaultValue(endData);
                            cell.Editor = EndDataEditor;
                            break;
                    }
                    row.SysCells.Add(cell);
                }
            }

            return row;

        }
      
        
         

        /// <summary>
        /// Builds a slot row. The name comes from the slot's defining feature, the measured value
        /// from its first owned child, the unit from the property that created the slot, and the
        /// dates from the slot's own date references.
        /// </summary>
        private SysRow GetSysRowBySlotData(DataItem slotData, string pid)
        {
            var row = new SysRow() { DataId = slotData.Id, PID = pid };
            if (Columns?.Count > 0)
            {
                foreach (var column in Columns)
                {
                    var cell = new SysCell();
                    cell.RowId = slotData.Id;
                    cell.ColumnId = column.Key;
                    cell.ColumnCaption = column.Caption;
                    switch (column.Caption)
                    {

                        case "名称":

                            // Despite its name, this holds the defining feature item's Value,
                            // which is its display text, not its id.
                            var definingFeatureId = string.Empty;
                            // RowId is cleared first, so a slot without "definingFeature" has an
                            // empty RowId and name edits find no item to update.
                            cell.RowId = string.Empty;
                            if (slotData.TryGetDataProperty("definingFeature", out var definingFeature))
                            {
                                cell.RowId = definingFeature.Value;
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(definingFeature.Value, out var definingFeatureItem))
                                {

                                    definingFeatureId = definingFeatureItem.Value;


                                }

                            }

                            TableStringEditor touchField = new TableStringEditor();
                            touchField.InstantiatedEditor();
                            touchField.SetDefaultValue(definingFeatureId);
                            touchField.SetEditorEnable(true);
                            touchField.TableEditorValueChanged += EditorCellValueChanged;
                            cell.Editor = touchField;
                            break;

                        case "测量值":

                            var measuremValue = string.Empty;
                            // Only the first owned child is read, and ISO8601DateTime children are
                            // skipped. The text comes from the referenced "instance" item; "value"
                            // is read when no "instance" target can be found. With no children the
                            // cell has no editor.
                            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, slotData.Id, out List<DataItem> childDataItem))
                            {
                                var child = childDataItem.FirstOrDefault();

                                if(child!= null&&!CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("ISO8601DateTime")))
                                {
                                    if (ExtendMethodService.TryGetDataProperty(child, "instance", out DataProperty instanceProp)
                                        && SingleApp.Instance().CurrentWork.TryGetDataItem(instanceProp.Value, out var measuremInstanceData))
                                    {
                                        measuremValue = measuremInstanceData.Value;
                                    }
                                    else if (ExtendMethodService.TryGetDataProperty(child, "value", out DataProperty dataPropery))
                                    {
                                        measuremValue = dataPropery.Value;
                                    }
                                }

                                // The editor is created whenever the slot has children, even if no
                                // text was found and the value stays empty; it is not enabled for
                                // editing.
                                var valueInstanceEditor = new TableStringEditor();
                                valueInstanceEditor.InstantiatedEditor();
                                valueInstanceEditor.SetDefaultValue(measuremValue);
                                cell.Editor = valueInstanceEditor;
                            }

                            break;

                            

                        case "测量单位":

                            var unitModel = new List<DisplayModel>();

                            // The unit is found through the property that created the slot. The
                            // first relation targeting the slot with type "createRef" gives its
                            // source item, whose "type" property holds the id of the unit item. If
                            // any link is missing, the list stays empty.
                            if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, slotData.Id, out var slotRelations))
                            {
                                DataRelation typeRelation = null;
                                foreach (var item in slotRelations)
                                {
                                    if(item.RelationType=="createRef")
                                    {
                                        typeRelation = item;
                                        break;
                                    }
                                }


                                if (typeRelation != null && SingleApp.Instance().CurrentWork.TryGetDataItem(typeRelation.SourceId, out var slotMeasureData))
                                {

                                    if (slotMeasureData.TryGetDataProperty("type", out var typeProp) && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProp.Value, out var unitModelData))
                                    {

                                        // The unit item's schema id becomes the icon, its Value
                                        // the shown text, and its id the link back to the item.
                                        DisplayModel displayModel = new DisplayModel()
                                        {
                                            Icon = unitModelData.SchemaId,
                                            Text = unitModelData.Value,
                                            DataId = unitModelData.Id

                                        };
                                        unitModel.Add(displayModel);
                                    }
                                }

                            }

                            // The read-only editor receives an empty list when no unit was
                            // resolved.
                            var multipleKeyDataEditor = new TableMultiElementReadonlyEditor(true);
                            multipleKeyDataEditor.InstantiatedEditor();
                            multipleKeyDataEditor.InitDefaultValue(unitModel);
                            cell.Editor = multipleKeyDataEditor;
                            break;
                        case "开始日期":
                            
                            var startData = string.Empty;


                            // Same indirect date chain as instance rows, starting from the slot's
                            // own "startDate".
                            if (slotData.TryGetDataProperty("startDate", out var startDataProperyt))
                            {
                                if (startDataProperyt.Value.IsGuid() && SingleApp.Instance().CurrentWork.TryGetDataItem(startDataProperyt.Value, out var startDataItem))
                                {
                                    if (startDataItem.TryGetDataProperty("value", out var startValueProperty))
                                    {

                                        startData = startValueProperty.Value;
                                    }

                                }
                            }

                            var StartDataEditor = new TableStringEditor();
                            StartDataEditor.InstantiatedEditor();
                            StartDataEditor.SetDefaultValue(startData);
                            cell.Editor = StartDataEditor;
                            break;
                        case "结束日期":
                            
                            var endData = string.Empty;


                            if (slotData.TryGetDataProperty("endDate", out var endDataProperyt))
                            {
                                if (endDataProperyt.Value.IsGuid() && SingleApp.Instance().CurrentWork.TryGetDataItem(endDataProperyt.Value, out var endDataItem))
                                {
                                    if (endDataItem.TryGetDataProperty("value", out var endValueProperty))
                                    {

                                        endData = endValueProperty.Value;
                                    }

                                }
                            }

                            var EndDataEditor = new TableStringEditor();
                            EndDataEditor.InstantiatedEditor();
                            EndDataEditor.SetDefaultValue(endData);
                            cell.Editor = EndDataEditor;
                            break;
                    }
                    row.SysCells.Add(cell);
                }
            }

            return row;

        }


        /// <summary>
        /// Follows slot id, then its "value" property, then that item's "instance" property, and
        /// returns the item at the end. It treats "value" as one id, whereas
        /// GetSlotValueDataInstances splits it into several. Returns null when any link fails.
        /// </summary>
        private DataItem GetSpecialData(string slotId)
        {
            DataItem result = null;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(slotId, out var slotData))
            {
                if (slotData.TryGetDataProperty("value", out var slotDataProperyt))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(slotDataProperyt.Value, out var valueData))
                    {

                        if (valueData.TryGetDataProperty("instance", out var instanceProp))
                        {

                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(instanceProp.Value, out var instanceItem))
                            {
                                result = instanceItem;
                            }

                        }
                    }
                }

            }
            return result;

        }

        /// <summary>
        /// Collects, across all ranges, the instance specifications classified by the given item,
        /// and returns true when at least one was found.
        /// </summary>
        private bool GetClassifierInstanceDatasByRanges(DataItem classifier, out List<DataItem> InstanceDatas)
        {
            InstanceDatas = new List<DataItem>();

            // Each key of RangeDataDic is used as a range item id.
            foreach (var rangeData in RangeDataDic)
            {
                // The list must be emptied here because GetInstanceChildDatasByClassifier appends
                // to it and returns the same list object.
                RangeInstanceSpes?.Clear();

                var datas = GetInstanceChildDatasByClassifier(rangeData.Key, classifier);


                if (datas.Count > 0)
                {

                    // AddRange copies the entries before the next range clears the list. There is
                    // no de-duplication across ranges, so an instance matched under two ranges is
                    // added twice.
                    InstanceDatas.AddRange(datas);
                }


                
            }
            return InstanceDatas.Count > 0;
        }

        /// <summary>
        /// Collects instance specifications for one range into RangeInstanceSpes. The range item
        /// itself qualifies when its schema derives from InstanceSpecification and its classifier
        /// equals the classifier id. Items found under the range qualify when their classifier
        /// contains that id. Ids already present are not added again.
        /// </summary>
        private List<DataItem> GetInstanceChildDatasByClassifier(string rangid, DataItem classifier)
        {
            var schemaId = CustomizationExtend.ToSchemaId("InstanceSpecification");

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(rangid, out var rangeData))
            {

                if (CustomizationExtend.IsGeneralizationFrom(rangeData.SchemaId, schemaId))
                {
                    if (ExtendMethodService.TryGetDataProperty(rangeData, "classifier", out DataProperty rangeClsProp))
                    {
                        // The range item needs exact equality, while the items below only need
                        // Contains. For example, a classifier value "A;B" matches id "A" for a
                        // child but not for the range item itself.
                        if (classifier.Id.Equals(rangeClsProp.Value))
                        {
                            if (!RangeInstanceSpes.Exists(o => o.Id == rangeData.Id))
                            {

                                RangeInstanceSpes.Add(rangeData);

                            }
                        }
                    }


                }





            }




            // rangeData from the out variable above is null when the range id did not resolve.
            if (rangeData != null && DataAccessService.GetProxy().GetService<IDataItemAccess>(
                           out IDataItemAccess dataItemAccess))
            {

                // This is skipped when the range id is not found.
                List<DataItem> childDatas = dataItemAccess.GetAllDataItemsByGeneralSchemaId(rangeData.Id, schemaId);

                foreach (var data in childDatas)
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "classifier", out DataProperty classProp))
                    {

                        // This is a substring test on the whole classifier text, so one property
                        // value can list several classifiers.
                        if (classProp.Value.Contains(classifier.Id))
                        {
                            if (!RangeInstanceSpes.Exists(o => o.Id == data.Id))
                            {
                                RangeInstanceSpes.Add(data);

                            }

                        }

                    }

                }

            }

            // Returns the field itself, not a copy, so the caller must copy it before the next
            // Clear.
            return RangeInstanceSpes;

        }

        /// <summary>
        /// Returns the Slot-derived children of an instance specification, keeping only those
        /// created from a Measurement property. True when at least one is kept.
        /// </summary>
        private bool GetSlotsByInstanceSpeData(DataItem instanceSpeData, out List<DataItem> slots)
        {
            slots = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess iDataItemAccess))
            {
                List<DataItem> dataItems = iDataItemAccess.GetChildDataItemsByGeneralSchemaId(instanceSpeData.Id, CustomizationExtend.ToSchemaId("Slot"));
                foreach (DataItem item in dataItems)
                {
                    if (CheckInstanceDataByCondition(item))
                    {
                        slots.Add(item);
                    }
                }
            }


            return slots.Count > 0;
        }


        /// <summary>
        /// Resolves each id in the slot's "value" property to a value item, then follows that
        /// item's "instance" property to the instance it references. Ids that do not resolve, or
        /// value items without "instance", are skipped. True when any instance was found.
        /// </summary>
        private bool GetSlotValueDataInstances(DataItem speSlotData, out List<DataItem> slotInstanceDatas)
        {
            slotInstanceDatas = new List<DataItem>();
            if (ExtendMethodService.TryGetDataProperty(speSlotData, "value", out DataProperty valueProp))
            {
                // The whole "value" text must pass IsGuids; otherwise no ids are read and the
                // result is empty.
                if (valueProp.Value.IsGuids(out List<string> valueIds))
                {
                    foreach (var valueId in valueIds)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(valueId, out var slotInstanceData))
                        {
                            if (ExtendMethodService.TryGetDataProperty(slotInstanceData, "instance", out DataProperty instanceProp))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(instanceProp.Value, out DataItem slotInstance))
                                {
                                    slotInstanceDatas.Add(slotInstance);
                                }

                            }

                        }

                    }
                }
            }



            return slotInstanceDatas.Count > 0;
        }

        /// <summary>
        /// Resolves the ids in an instance's "slot" property to slot items. Unlike
        /// GetSlotsByInstanceSpeData, no Measurement filter is applied here. Ids that do not
        /// resolve are skipped.
        /// </summary>
        private bool GetInstanceSlotDatas(DataItem InstanceData, out List<DataItem> SlotDatas)
        {
            SlotDatas = new List<DataItem>();
            if (ExtendMethodService.TryGetDataProperty(InstanceData, "slot", out DataProperty speSlotProp))
            {
                if (speSlotProp.Value.IsGuids(out List<string> specIds))
                {
                    foreach (var specId in specIds)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(specId, out var slotData))
                        {

                            SlotDatas.Add(slotData);
                        }
                    }
                }

            }
            return SlotDatas.Count > 0;
        }




        /// <summary>
        /// Adds rows for each classifier id listed in the main item's "options" property. Each
        /// classifier gets its package row and its own row, followed by the same instance, slot,
        /// value-instance and value-slot nesting as TableAddRows. Here the instances come from a
        /// search of the project root rather than from the ranges.
        /// </summary>
        private void AddCreateNewData(List<SysRow> rows)
        {


            if (MainData != null && ExtendMethodService.TryGetDataProperty(MainData, "options", out DataProperty optionsProp))
            {

                // Splits on ';', so "id1;id2" yields two ids. A missing property value gives an
                // empty list and no rows.
                var ids = optionsProp.Value?.ToListBySplit(';')?.ToList() ?? new List<string>();
                foreach (var id in ids)
                {

                    // Must run before the loop over ListCreateDataItemByClassifier below, because
                    // it clears and refills that list for this id. It runs even when the id itself
                    // does not resolve.
                    GetInstanceSpeDatasByClassifier(id);


                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem cusDataItem))
                    {
                        string pacakgeId = string.Empty;
                        if(DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, id, out BusinessModel package))
                        {
                            pacakgeId = package.Id;
                            if (!rows.Exists(o => o.DataId == pacakgeId))
                            {
                                SysRow pkgRow = GetPackageRowByData(package);
                                rows.Add(pkgRow);
                            }
                        }
                        
                        // The option classifier's row is parented to its package, or gets an empty
                        // PID when it has none.
                        SysRow sysRow = GetSysRowByData(cusDataItem, pacakgeId);

                        rows.Add(sysRow);
                        foreach (var instance in ListCreateDataItemByClassifier)
                        {
                            SysRow instanceRow = GetSysRowByInstanceData(instance, cusDataItem.Id);

                            rows.Add(instanceRow);

                            if (GetSlotsByInstanceSpeData(instance, out List<DataItem> slots))
                            {
                                foreach (var slot in slots)
                                {
                                    SysRow slotRow = GetSysRowBySlotData(slot, instance.Id);
                                    rows.Add(slotRow);
                                    if (GetSlotValueDataInstances(slot,out List<DataItem> slotValueInstances))
                                    {
                                        foreach (var valueInstance in slotValueInstances)
                                        {
                                            SysRow valueInstanceRow = GetSysRowByInstanceData(valueInstance, slot.Id);

                                            rows.Add(valueInstanceRow);

                                            if (GetInstanceSlotDatas(valueInstance, out List<DataItem> slotDatas))
                                            {
                                                foreach (var valueSlot in slotDatas)
                                                {
                                                    SysRow valueSlotRow = GetSysRowBySlotData(valueSlot, valueInstance.Id);
                                                    rows.Add(valueSlotRow);
                                                }

                                            }
                                        }
                                    }


                                }

                            }


                        }
                    }

                }
            }


        }
        /// <summary>
        /// Clears the shared result list and searches from the project root, whose id is
        /// ProjectMode.Key, for instance specifications classified by classifierId.
        /// </summary>
        private void GetInstanceSpeDatasByClassifier( string classifierId)
        {

            ListCreateDataItemByClassifier.Clear();
            var  packageItemId = SingleApp.Instance().CurrentWork.ProjectMode.Key;

            GetDataIDataItemByClassifier(classifierId, packageItemId);
        }


        /// <summary>
        /// Adds to ListCreateDataItemByClassifier the item dataId itself, and any
        /// InstanceSpecification-derived items found under it, whose classifier text contains
        /// classifierId. Ids already in the list are not added again. Unlike the range search, the
        /// root item is also matched with Contains.
        /// </summary>
        private void GetDataIDataItemByClassifier(string classifierId, string dataId)
        {
            var instanceSchemaId = CustomizationExtend.ToSchemaId("InstanceSpecification");


            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var dataItem))
            {


                if (ExtendMethodService.TryGetDataProperty(dataItem, "classifier", out DataProperty classifierProp))
                {
                    // The classifier test runs before the schema test; both must pass for the root
                    // item to be added.
                    if (classifierProp.Value.Contains(classifierId))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, instanceSchemaId))
                        {

                            if (!ListCreateDataItemByClassifier.Exists(o => o.Id == dataItem.Id))
                            {

                                ListCreateDataItemByClassifier.Add(dataItem);

                            }

                        }
                    }
                }



            }


            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(
                out IDataItemAccess dataItemAccess))
            {

                // This query runs even when dataId did not resolve above; only the service lookup
                // guards it.
                List<DataItem> childDatas = dataItemAccess.GetAllDataItemsByGeneralSchemaId(dataId, instanceSchemaId);

                foreach (var data in childDatas)
                {
                    if (ExtendMethodService.TryGetDataProperty(data, "classifier", out DataProperty classProp))
                    {

                        if (classProp.Value.Contains(classifierId))
                        {
                            if (!ListCreateDataItemByClassifier.Exists(o => o.Id == data.Id))
                            {

                                ListCreateDataItemByClassifier.Add(data);

                            }

                        }

                    }

                }

            }


        }


        /// <summary>
        /// Returns the Measurement-derived children of dataId, and true when there are any. With no
        /// data access service the result is an empty list and false.
        /// </summary>
        private bool TryGetChildMeasuments(string dataId, out List<DataItem> measuments)
        {
            measuments = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                measuments = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataId, CustomizationExtend.ToSchemaId("Measurement"));

            }
            return measuments.Count > 0;
        }
        /// <summary>
        /// True only when the first item associated with the slot through "createRef" has a schema
        /// derived from Measurement. No service, or no such item, gives false.
        /// </summary>
        private bool CheckInstanceDataByCondition(DataItem SlotData)
        {
            var result = false;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // Only the first associated item is considered, even if there are several.
                var value = dataItemAccess.GetAssociatedDataItemByTarget(SlotData.Id, "createRef").FirstOrDefault();
                if (value != null)
                {

                    result = CustomizationExtend.IsGeneralizationFrom(value.SchemaId, CustomizationExtend.ToSchemaId("Measurement"));

                }
            }


            return result;

        }
        /// <summary>
        /// Creates a value item for a slot according to the data type of the property that created
        /// the slot, then appends the new item's id to the slot's "value" list. Nothing happens
        /// when no creating property with a "type" is found.
        /// </summary>
        private void CreateValueDataByDataType(string slotId, object newValue )
        {

            DataItem slotInstanceData = null;
            DataItem valueSchemaData = null;

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // The first item linked to the slot through "createRef" is taken as the property
                // whose type decides the literal kind.
                slotInstanceData = dataItemAccess.GetAssociatedDataItemByTarget(slotId, "createRef").FirstOrDefault();

            }

            if (slotInstanceData != null && ExtendMethodService.TryGetDataProperty(slotInstanceData, "type", out DataProperty typeProp))
            {

                var metaDataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, typeProp.Value);
                switch (metaDataType)
                {
                    // The boolean literal is created with the slot id, and newValue is not written
                    // to it.
                    case MetaDataType.BOOL:
                        valueSchemaData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralBoolean")).CreateNew(slotId);
                        break;
                    case MetaDataType.INT:
                        valueSchemaData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralInteger")).CreateNew(slotId);
                        valueSchemaData.TrySetDataPropertyValue("value", newValue?.ToString());

                        break;
                    case MetaDataType.FLOAT:

                        valueSchemaData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralReal")).CreateNew(slotId);
                        valueSchemaData.TrySetDataPropertyValue("value", newValue?.ToString());

                        break;
                    case MetaDataType.STRING:
                        valueSchemaData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralString")).CreateNew(slotId);
                        valueSchemaData.TrySetDataPropertyValue("value", newValue?.ToString());
                        break;
                    // The ENUM branch creates an InstanceValue whose "instance" property points at
                    // the chosen enum literal.
                    case MetaDataType.ENUM:

                        valueSchemaData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue")).CreateNew(slotId);



                        // The creating property's id is passed; GetEnumDatas follows its "type"
                        // property to the enum and reads the literals the enum owns.
                        if (GetEnumDatas(slotInstanceData.Id, out var enumDatas, out string enumValues))
                        {
                            foreach (DataItem dataItem in enumDatas)
                            {
                                // The first literal whose Value equals SelectEnumName is used. If
                                // none matches, the InstanceValue is created with no "instance"
                                // set.
                                if (dataItem.Value.Equals(SelectEnumName))
                                {
                                    valueSchemaData.TrySetDataPropertyValue("instance", dataItem.Id);
                                    break;

                                }

                            }
                        }
                        break;


                    // ANYURI and any type not listed create nothing, so valueSchemaData stays null
                    // and the slot is left unchanged.
                    case MetaDataType.ANYURI:
                        break;


                }

                if (valueSchemaData != null)
                {
                    var value = string.Empty;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(slotId, out var slotDataItem))
                    {
                        if(slotDataItem.TryGetDataProperty("value",out var slotValueProp))
                        {
                            value = slotValueProp.Value;
                        }




                        // Appends with ';' as separator. For example, an existing "a" with new id
                        // "b" becomes "a;b", and an empty value becomes just "b".
                        // GetSlotValueDataInstances later reads this list back through IsGuids.
                        value = string.IsNullOrEmpty(value) ? valueSchemaData.Id : value + ";" + valueSchemaData.Id;
                        slotDataItem.TrySetDataPropertyValue("value", value);


                        DataItem[] creationItems = { valueSchemaData, slotDataItem };


                        // Both the new value item and the slot are passed so that their tree node
                        // names are refreshed together.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(creationItems);
                    }
                }



            }


        }

        /// <summary>
        /// Returns the Id of the first creatable element generalized from Slot for the data's
        /// schema. Without the customization service, or with no such element, it falls back to the
        /// base "Slot" schema id.
        /// </summary>
        private string GetCreatedSlotSchemaId(DataItem data)
        {
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess))
            {

                List<CustomizationItem> items = customizationAccess.GetCreateElementsByGeneralized(data.SchemaId, new string[] { CustomizationExtend.ToSchemaId("Slot") });

                if (items.Count > 0)
                {
                    return items[0].Id;
                }
            }
            return CustomizationExtend.ToSchemaId("Slot");


        }
        /// <summary>
        /// Follows propertyId to its "type" property, treats that value as an enum classifier, and
        /// returns the items it owns as the literals. childValues joins their Values with ';'. True
        /// when at least one literal was found.
        /// </summary>
        private bool GetEnumDatas(string propertyId, out List<DataItem> childDatas, out string childValues)
        {

            childDatas = new List<DataItem>();
            childValues = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(propertyId, out var propertyItem))
            {
                if (ExtendMethodService.TryGetDataProperty(propertyItem, "type", out DataProperty typeProp))
                {
                    var enumClassifierId = typeProp.Value;
                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, enumClassifierId, out var enumChildDatas))
                    {

                        childDatas = enumChildDatas;
                        foreach (DataItem dataItem in enumChildDatas)
                        {
                            childValues += dataItem.Value + ";";
                        }
                        // Removes the trailing separator. For example, literals "A" and "B" build
                        // "A;B;", which becomes "A;B".
                        childValues = childValues.TrimEnd(';');
                    }



                }
            }
            return childDatas.Count > 0;



        }
    }

}
