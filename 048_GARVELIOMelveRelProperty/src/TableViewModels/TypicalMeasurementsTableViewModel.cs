/*
 * Builds a table of model elements grouped under their owning package, with each element's typical
 * measurements nested below it, in columns for name, type, default value and documentation.
 * TableAddRows emits a flat list of rows linked by DataId and PID and hands it to BuildHierarchy.
 * Type and default-value cells are resolved through GetChildDataPropertyValue. Edits to name and
 * default-value cells go to EditorCellValueChanged, which writes them back into the current work
 * and notifies the product tree and the property views. Every item lookup goes through
 * SingleApp.Instance().CurrentWork.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 典型测量及其属性
    /// </summary>
    public class TypicalMeasurementsTableViewModel : BaseTableViewModel
    {
        public TypicalMeasurementsTableViewModel()
        {
        }

        /// <summary>
        /// Sets the visible columns and the hidden element-ID column. Each column gets the schema
        /// property id found among the custom ids. The type and default-value columns get an empty
        /// id because their cells are built by CreateSysCellBy rather than mapped to a single
        /// property.
        /// </summary>
        protected override void InitData()
        {
            List<string> customIds = GetCustomIds();

            fixedCols = new List<TableColumnEntity>
            {
                new TableColumnEntity("名称", GetSchemaProperty(customIds, "name")?.Id),
                new TableColumnEntity("类型", ""),
                new TableColumnEntity("默认值", ""),
                new TableColumnEntity("文档", GetSchemaProperty(customIds, "Documention")?.Id),
            };


            CustomHideColumns = new List<TableColumnEntity>
            {
                new TableColumnEntity("元素ID", GetSchemaProperty(customIds, "id")?.Id)
            };
        }

        /// <summary>
        /// Every branch yields a column whose Key equals its Caption. CreateSysCellBy and
        /// EditorCellValueChanged dispatch on that caption, so the Chinese caption strings must
        /// match exactly across all three methods.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn sysColumn = new SysColumn()
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption
            };

            switch (tableColumn.Caption)
            {
                case "类型":
                    sysColumn = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    break;
                case "默认值":
                    sysColumn = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }

        /// <summary>
        /// Produces package rows with empty PID, element rows whose PID is their package id (or
        /// empty when no package owner is found), and measurement rows whose PID is the element id.
        /// For example, elements E1 and E2 in package P, each with one measurement, give P, E1(P),
        /// M1(E1), E2(P), M2(E2): five rows, with P only once.
        /// </summary>
        public override void TableAddRows(List<DataItem> result)
        {
            List<SysRow> rows = [];
            List<SysRow> _dataRows;

            if (result?.Count > 0)
            {
                try
                {
                    foreach (DataItem dataItem in result)
                    {
                        string pacakgeId = string.Empty;
                        // An element without a package owner keeps an empty pacakgeId, so its row
                        // becomes a top-level row.
                        if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(dataItem.Id, out BusinessModel pckData))
                        {
                            pacakgeId = pckData.Id;
                            // Several input elements can share a package, and its row must appear
                            // only once or the hierarchy would show it twice.
                            if (!rows.Exists(o => o.DataId == pacakgeId)) // 先判断行不重复，再加入行
                            {
                                SysRow pckRow = GetPackageRowByData(pckData);
                                rows.Add(pckRow);
                            }
                        }

                        // Added after the package row so the parent already precedes the child in
                        // the flat list.
                        SysRow sysRow = GetSysRowByData(dataItem, pacakgeId);
                        rows.Add(sysRow);

                        if (GetMeasurementDataByOwnedElement(dataItem, out List<DataItem> measurementDatas))   //根据元素获取其典型测量数据项
                        {
                            foreach (DataItem ruleItem in measurementDatas)
                            {
                                SysRow ruleRow = GetSysRowByData(ruleItem, sysRow.DataId);
                                rows.Add(ruleRow);
                            }
                        };
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            // 构建成真正的层级数据
            _dataRows = BuildHierarchy(rows);

            // Every row is expanded so the nested measurements are visible right away.
            _dataRows.ForEach(o => o.IsExpanded = true);

            DataTable = new SysDataTable()
            {
                SysRows = new System.Collections.ObjectModel.ObservableCollection<SysRow>(_dataRows)
            };
        }

        /// <summary>
        /// Sets both PID and Tag to the parent id. Cells come from CreateSysCellBy once per column
        /// in Columns order; with no columns the row has no cells.
        /// </summary>
        public override SysRow GetSysRowByData(DataItem item, string pid = "")
        {
            SysRow sysRow = new();
            sysRow.DataId = item.Id;
            sysRow.PID = pid;
            sysRow.Tag = pid;
            if (Columns?.Count > 0)
            {
                foreach (SysColumn sysColumn in Columns)
                {
                    sysRow.SysCells.Add(CreateSysCellBy(item, sysColumn));
                }
            }

            return sysRow;
        }

        /// <summary>
        /// The type and default-value cells are built here. Every other column falls back to the
        /// base implementation, which replaces the cell set up above.
        /// </summary>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell sysCell = new SysCell();
            sysCell.RowId = data.Id;
            sysCell.ColumnId = column.Key;
            sysCell.ColumnCaption = column.Caption;
            switch (column.Caption)
            {
                case "类型":
                    List<DisplayModel> models = new List<DisplayModel>();
                    // GetChildDataPropertyValue returns true only when the schema property exists,
                    // so property is non-null here. The item must also carry a stored property
                    // with that schema id, and the value must resolve to an item. If any step
                    // fails, the read-only editor gets an empty list.
                    if (GetChildDataPropertyValue(data, "type", out string strValue, out SchemaPropertyItem property) 
                        && data.DataProperties.Find(o=>o.SchemaId == property.Id) != null && SingleApp.Instance().CurrentWork.TryGetDataItem(strValue, out DataItem typeItem))
                    {
                        // The icon is the referenced type item's SchemaId and the text is its
                        // Value, with the id kept for navigation.
                        models.Add(new DisplayModel() { Icon = typeItem.SchemaId, Text = typeItem.Value, DataId = strValue });
                    }
                    TableMultiElementReadonlyEditor multiElement = new TableMultiElementReadonlyEditor(true);
                    multiElement.InstantiatedEditor();
                    multiElement.InitDefaultValue(models);
                    sysCell.Editor = multiElement;
                    break;
                case "默认值":
                    DataProperty dataProperty;
                    string vvalue = string.Empty;
                    // The defaultValue property holds the id of a separate literal item, and the
                    // shown text is read from that item, not from the measurement.
                    if (GetChildDataPropertyValue(data, "defaultValue", out string strValue1, out SchemaPropertyItem schemaProperty1)
                        && data.DataProperties.Find(o => o.SchemaId == schemaProperty1.Id) != null
                        && SingleApp.Instance().CurrentWork.TryGetDataItem(strValue1, out DataItem literalItem))
                    {
                        // Checks value first, then instance, then body, and takes the first one
                        // present. For instance, only the first resolvable name from the semicolon
                        // list is shown.
                        if (literalItem.TryGetDataProperty("value", out dataProperty))
                        {
                            vvalue = dataProperty.Value;
                        }
                        else if (literalItem.TryGetDataProperty("instance", out dataProperty))
                        {
                            List<string> instances = GetSysItems(dataProperty?.Value);
                            if (instances.Count > 0)
                            {
                                vvalue = instances.First();
                            }
                        }
                        else if (literalItem.TryGetDataProperty("body", out dataProperty))
                        {
                            vvalue = dataProperty.Value;
                        }
                    }
                    TableStringEditor tableString = new TableStringEditor();
                    tableString.InstantiatedEditor();
                    tableString.SetDefaultValue(vvalue);
                    tableString.SetEditorEnable(true);
                    // Editing this cell is handled by the default-value case of
                    // EditorCellValueChanged.
                    tableString.TableEditorValueChanged += EditorCellValueChanged;
                    sysCell.Editor = tableString;
                    break;
                default:
                    sysCell = base.CreateSysCellBy(data, column);
                    break;
            }
            return sysCell;
        }

        /// <summary>
        /// Package rows have no owner, so pid defaults to empty and they sit at the top level. Only
        /// the name column gets an editor, tied to the package item's Value. Its other cells have
        /// no editor.
        /// </summary>
        private SysRow GetPackageRowByData(DataItem pckData, string pid = "")
        {
            SysRow sysRow = new();
            sysRow.DataId = pckData.Id;
            sysRow.PID = pid;
            if (Columns?.Count > 0)
            {
                foreach (SysColumn sysColumn in Columns)
                {
                    var sysCell = new SysCell();
                    sysCell.RowId = pckData.Id;
                    sysCell.ColumnId = sysColumn.Key;
                    sysCell.ColumnCaption = sysColumn.Caption;
                    if (sysColumn.Caption == "名称")
                    {
                        TableStringEditor tableString = new TableStringEditor();
                        tableString.InstantiatedEditor();
                        tableString.SetDefaultValue(pckData.Value);
                        tableString.SetEditorEnable(true);
                        tableString.TableEditorValueChanged += EditorCellValueChanged;
                        sysCell.Editor = tableString;
                    }
                    sysRow.SysCells.Add(sysCell);
                }
            }
            return sysRow;
        }

        /// <summary>
        /// RowId on the cell is the id of the item the row shows, and it is used to find what to
        /// update.
        /// </summary>
        private void EditorCellValueChanged(SysCell cell, object? changedValue)
        {
            switch (cell.ColumnCaption)
            {
                case "名称":
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(cell.RowId, out DataItem measure))
                    {
                        // For a package row created by GetPackageRowByData, this renames the
                        // package item.
                        measure.Value = changedValue?.ToString();   
                    }
                    break;
                case "默认值":
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(cell.RowId, out DataItem measurement))
                    {
                        // This branch only runs when the row's item has a defaultValue schema
                        // property. Otherwise the edit is ignored.
                        if (GetChildDataPropertyValue(measurement, "defaultValue", out string strValue, out SchemaPropertyItem schemaProperty))
                        {
                            // An existing literal is updated in place through
                            // TrySetValueSpecificationValue, and its tree node is refreshed.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(strValue, out DataItem literalItem))
                            {
                                CommonMethodClass.TrySetValueSpecificationValue(literalItem, changedValue?.ToString(), false);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(literalItem);
                            }
                            else// 没有旧值
                            {
                                // Clearing a default that never existed creates nothing. Returning
                                // here also skips the refresh below.
                                if (string.IsNullOrEmpty(changedValue?.ToString()))
                                {
                                    return;
                                }
                                // A new OpaqueExpression is created under the row's item, its id
                                // is stored in the defaultValue property, and the typed text
                                // becomes its body.
                                DataItem literal = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OpaqueExpression")).CreateNew(cell.RowId, "");
                                if (measurement != null)
                                {
                                    _ = measurement.TrySetDataPropertyValueBy(schemaProperty?.Id, literal?.Id);
                                }
                                _ = literal.TrySetDataPropertyValue("body", changedValue?.ToString());
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(literal);
                            }
                            // The refresh uses the measurement's own defaultValue property, so
                            // other tables showing that property pick up the change.
                            DataProperty property = measurement.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);//使不同表里数据属性刷新
                            PropertyRefreshService.Instance().PropertyValueChanged(measurement, property, changedValue?.ToString());

                            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(measurement);

                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 拥有MeasurementDatas数据项的属性集
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="MeasurementDatas"></param>
        /// <returns></returns>
        private bool GetMeasurementDataByOwnedElement(DataItem dataItem, out List<DataItem> MeasurementDatas)
        {
            MeasurementDatas = new List<DataItem>();
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out List<SchemaPropertyItem>? schema))
            {
                SchemaPropertyItem property = schema.Find(o => o.Name == "ownedElement");
                if (property != null)
                {
                    string strValues = string.Empty;
                    if (property.Control.SpecPurpose == 2)
                    {
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))//vDataItem中是否存在参数信息
                        {
                            strValues = dataPropertyAccess.GetRealValueOfProperty(dataItem, property);
                        }
                    }
                    else
                    {
                        strValues = dataItem.DataProperties.Find(o => o.SchemaId == property.Id)?.Value;
                    }
                    List<string> idList = strValues.ToListBySplit(';').ToList();
                    foreach (string idstr in idList)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(idstr, out DataItem ruleItem))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(ruleItem.SchemaId, CustomizationExtend.ToSchemaId("Measurement")))
                            {
                                MeasurementDatas.Add(ruleItem);

                            }
                        }
                    }
                }
            }
            return MeasurementDatas.Count > 0;
        }

        /// <summary>
        /// Returns true whenever a schema property with the given name exists, even if its value is
        /// empty. strValue is null when the item has no stored property for that schema id, and
        /// empty when the IDataPropertyAccess service is unavailable.
        /// </summary>
        private bool GetChildDataPropertyValue(DataItem dataItem, string propertyName, out string strValue, out SchemaPropertyItem schemaProperty)
        {
            schemaProperty = null;
            strValue = string.Empty;
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out List<SchemaPropertyItem>? schema))
            {
                SchemaPropertyItem property = schema.Find(o => o.Name == propertyName);
                if (property != null)
                {
                    schemaProperty =property;
                    if (property.Control.SpecPurpose == 2)
                    {
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))//存在参数信息
                        {
                            strValue = dataPropertyAccess.GetRealValueOfProperty(dataItem, property);
                        }
                    }
                    else
                    {
                        DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == property.Id);
                        strValue = dataProperty?.Value;
                    }
                }
            }
            return schemaProperty!=null;
        }

        /// <summary>
        /// Maps a semicolon-separated id list to display names and drops any entry whose name is
        /// empty. For example, "a;b" where only b resolves gives a one-element list with b's name.
        /// </summary>
        private List<string> GetSysItems(string value, string type = "")
        {
            List<string> sysName = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                string[] arr = value.ToListBySplit(';');
                if (arr != null && arr.Length > 0)
                {
                    int num = arr.Length;
                    for (int i = 0; i < num; i++)
                    {
                        string text = arr[i];
                        string sysItemName = GetSysItemName(text);
                        if (!string.IsNullOrEmpty(sysItemName))
                        {
                            sysName.Add(sysItemName);
                        }
                    }
                }
            }
            return sysName;
        }
        private string GetSysItemName(string id)
        {
            string result = string.Empty;
            // Ids of 16 characters or fewer give an empty name without a lookup. ShowFullPath
            // chooses between name with path and the plain node caption.
            if (id.Length > 16 && SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem text))
            {
                result = base.ShowFullPath ? CommonMethod.GetNameAndPath(id) : text.GetCaptionOfNode();
            }
            return result;
        }
    }
}
