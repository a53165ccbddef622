/*
 * Builds the port table of the black-box ICD view. InitData lays out the fixed columns and the
 * default-hidden set from schema property ids. CreateSysCellBy sends the three computed columns,
 * ~^, 类型特征 and 方向, to private helpers; each helper fills the row and column ids on the shared cell
 * and attaches a read-only display editor. All other columns go to the base class. The ~^ marker
 * combines the row's isConjugated property with the inheritedMember values of the element named by
 * MainData's scope. The direction comes from the port's type, and the type feature column shows
 * the feature value of that type element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Modelib;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 黑盒ICD表 的表格视图模型
    /// </summary>
    public class BlackboxICDTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// 黑盒ICD表 的表格视图模型
        /// </summary>
        public BlackboxICDTableViewModel()
        {
           
        }
        /// <summary>
        /// The ~^, 类型特征 and 方向 columns have empty ids because their cells are computed from other
        /// properties, not read from one schema property. Any other name missing from the custom id
        /// list gives a null id.
        /// </summary>
        protected override void InitData()
        {
            List<string> userIdList = GetCustomIds();
            //固定列
            this.fixedCols = new List<TableColumnEntity>()
            {
                    new TableColumnEntity("~^", "",""),
                    new TableColumnEntity("端口名称", GetSchemaProperty(userIdList, "name")?.Id, ""),
                    new TableColumnEntity("端口类型", GetSchemaProperty(userIdList, "type")?.Id, ""),
                    new TableColumnEntity("类型特征", "", ""),
                    new TableColumnEntity("方向", "", ""),
                    new TableColumnEntity("文档", GetSchemaProperty(userIdList, "Documention")?.Id, ""),
                    new TableColumnEntity("所属元素", GetSchemaProperty(userIdList, "owner")?.Id, ""),
                    new TableColumnEntity("应用构造型", GetSchemaProperty(userIdList, "Applied Stereotype")?.Id, ""),
                    new TableColumnEntity("可见性", GetSchemaProperty(userIdList, "visibility")?.Id, ""),
                    new TableColumnEntity("是否服务", GetSchemaProperty(userIdList, "isService")?.Id, ""),
                    new TableColumnEntity("是否行为", GetSchemaProperty(userIdList, "isBehavior")?.Id, ""),
                    new TableColumnEntity("是否共轭", GetSchemaProperty(userIdList, "isConjugated")?.Id, ""),
                    new TableColumnEntity("描述", GetSchemaProperty(userIdList, "To Do")?.Id, ""),
                    new TableColumnEntity("接口", GetSchemaProperty(userIdList, "interface")?.Id, ""),
                    new TableColumnEntity("是否识别", GetSchemaProperty(userIdList, "isID")?.Id, ""),
             };
            // Nine captions here repeat the last nine fixed columns. 元素Type, looked up from
            // datatype, appears only in this hidden set.
            this.CustomHideColumns = new List<TableColumnEntity>()
            {
                new TableColumnEntity("所属元素", GetSchemaProperty(userIdList, "owner")?.Id, ""),
                new TableColumnEntity("应用构造型", GetSchemaProperty(userIdList, "Applied Stereotype")?.Id, ""),
                new TableColumnEntity("可见性", GetSchemaProperty(userIdList, "visibility")?.Id, ""),
                new TableColumnEntity("是否服务", GetSchemaProperty(userIdList, "isService")?.Id, ""),
                new TableColumnEntity("是否行为", GetSchemaProperty(userIdList, "isBehavior")?.Id, ""),
                new TableColumnEntity("是否共轭", GetSchemaProperty(userIdList, "isConjugated")?.Id, ""),
                new TableColumnEntity("描述", GetSchemaProperty(userIdList, "To Do")?.Id, ""),
                new TableColumnEntity("接口", GetSchemaProperty(userIdList, "interface")?.Id, ""),
                new TableColumnEntity("是否识别", GetSchemaProperty(userIdList, "isID")?.Id, ""),
                new TableColumnEntity("元素Type", GetSchemaProperty(userIdList, "datatype")?.Id, ""),
             };
        }


        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            // Every column, including 类型特征, ends up with Key equal to Caption, which the helpers
            // copy into the cell's ColumnId.
            SysColumn sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "类型特征":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }

        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            // The helpers fill this shared cell in place. The default branch discards it and uses
            // the cell built by the base class.
            SysCell cell = new SysCell();
            switch (column.Caption)
            {
                case "~^":
                    GetCellValueOfConjugated(data, cell, column);
                    break;
                case "类型特征":
                    GetCellValueOfFeature(data, cell, column);
                    break;
                case "方向":
                    GetCellValueOfDirect(data, cell, column);
                    break;
                default:
                    cell = base.CreateSysCellBy(data, column);
                    break;
            }
            return cell;
        }


        /// <summary>
        /// Builds the marker text from two independent checks. "~" is added when the port is
        /// conjugated, and "^" is appended when the port is among the scope element's inherited
        /// members. A port that is both shows "~^", an inherited-only port shows "^", and a port
        /// that is neither shows an empty string.
        /// </summary>
        private void GetCellValueOfConjugated(DataItem data, SysCell cell, SysColumn column)
        {
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            string value = string.Empty;
            // The isConjugated value must be text that bool.Parse accepts, such as True or false.
            if (data.TryGetDataProperty("isConjugated", out var isConjugatedProperty) && bool.Parse(isConjugatedProperty.Value))
            {
                value = "~";
            }
            // The scope is read from the table's MainData, not from the row, so every row is
            // checked against the same scope element.
            if (MainData.TryGetDataProperty("scope", out var scopeProperty))
            {
                // Removing semicolons turns a stored id such as "X;" into "X", which can then be
                // looked up in the current work.
                var scopeIds = scopeProperty.Value.Replace(";", "");
                //有作用域
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(scopeIds, out var blockItem)&&DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    // The inheritance check is skipped, leaving only any "~", when the scope id
                    // does not resolve to an item or the property access service is unavailable.
                    var inheritedMembers = dataPropertyAccess.GetRealValueOfProperty(blockItem, "inheritedMember");
                    if (inheritedMembers.Contains(data.Id))
                    {
                        value += "^";
                    }
                }
            }

            TableStringEditor editor = new TableStringEditor();
            editor.InstantiatedEditor();
            editor.SetDefaultValue(value);
            cell.Editor = editor;
        }

        /// <summary>
        /// Shows the port direction as text, derived from the id held in the row's type property.
        /// </summary>
        private void GetCellValueOfDirect(DataItem data, SysCell cell, SysColumn column)
        {
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            // "N/A" remains when the row has no type property or the property access service
            // cannot be obtained.
            var defaultStringValue = "N/A";
            if (data.TryGetDataProperty("type", out var prop) && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                defaultStringValue = dataPropertyAccess.GetPortDirectionByType(prop.Value);
            }
            TableStringEditor editor = new TableStringEditor();
            editor.InstantiatedEditor();
            editor.SetDefaultValue(defaultStringValue);
            cell.Editor = editor;
        }


        /// <summary>
        /// Shows the feature value of the element that the port's type property points to, rather
        /// than a value of the port itself.
        /// </summary>
        private void GetCellValueOfFeature(DataItem data, SysCell cell, SysColumn column)
        {
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;

            DataItem? dataItem = null;
            SchemaPropertyItem? schemaPropertyItem = null;
            if (data.TryGetDataProperty("type", out var prop) && SingleApp.Instance().CurrentWork.TryGetDataItem(prop.Value, out var property))
            {
                dataItem = property;
                // The cell's RowId is replaced with the type element's id, so this cell refers to
                // the type element instead of the port row.
                cell.RowId = property.Id;
                if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(property.Id, out var props))
                {
                    schemaPropertyItem = props?.Find(o => o.Name=="feature");
                }
                if (schemaPropertyItem!=null)
                {
                    property.DataProperties.Find(x => x.SchemaId == schemaPropertyItem.Id);
                }
            }
            // TagData stays null when the type is missing or does not resolve. In that case no
            // default value is set and the editor shows nothing.
            MultiElementReadonlyEditor editor = new MultiElementReadonlyEditor();
            editor.InstantiatedEditor();
            editor.TagData = dataItem;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess) && dataItem != null)
            {
                // The feature value is read by property name through the access service,
                // independently of the schemaPropertyItem lookup above.
                var valueStr = dataPropertyAccess.GetRealValueOfProperty(dataItem, "feature");
                editor.SetDefaultValue(valueStr);
            }
            cell.Editor = editor;
        }
    }
}
