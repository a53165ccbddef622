/*
 * Builds a summary table of data items: InitData defines the columns, most bound to schema
 * property ids, plus a computed "被使用" column with no property id. GetSpecialSysColumn keys each
 * column by its caption, and CreateSysCellBy checks that caption to fill the "被使用" cell with the
 * source items of the relations that target the row's item. Cells for other columns come from the
 * base class.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.Editors;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.Property.TableViewModels {
    public   class DateAndTimeSummaryTableViewModel:BaseTableViewModel {
        public DateAndTimeSummaryTableViewModel()
            : base() {

        }
        protected override void InitData() {


            // customIds feeds each GetSchemaProperty lookup; when a name is not found, ?.Id leaves
            // that column's id null instead of throwing.
            var customIds = GetCustomIds();
            this.fixedCols = new List<TableColumnEntity>() {
                new TableColumnEntity("名称", this.GetSchemaProperty(customIds, "name")?.Id),
                new TableColumnEntity("值", this.GetSchemaProperty(customIds, "value")?.Id),
                new TableColumnEntity("所属元素", this.GetSchemaProperty(customIds, "owner")?.Id),
                new TableColumnEntity("被使用", ""),
                new TableColumnEntity("URI", this.GetSchemaProperty(customIds, "URI")?.Id),
                new TableColumnEntity("描述", this.GetSchemaProperty(customIds, "To Do")?.Id),
                new TableColumnEntity("文档", this.GetSchemaProperty(customIds, "Documention")?.Id),
            };
            // URI, 描述 and 文档 appear in both lists, while 元素ID appears only here and not among the
            // fixed columns.
            this.CustomHideColumns = new List<TableColumnEntity>() {
                new TableColumnEntity("URI", this.GetSchemaProperty(customIds, "URI")?.Id),
                new TableColumnEntity("描述", this.GetSchemaProperty(customIds, "To Do")?.Id),
                new TableColumnEntity("文档", this.GetSchemaProperty(customIds, "Documention")?.Id),
                new TableColumnEntity("元素ID", this.GetSchemaProperty(customIds, "id")?.Id),
            };

        }
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn) {
            // The key is the caption itself, so CreateSysCellBy sees the caption again as the
            // cell's ColumnId.
            var column = new SysColumn() {  Caption = tableColumn.Caption, Key = tableColumn.Caption };
            if(tableColumn.Caption == "被使用") {
                column = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            }
            return column;
        }
        public override SysCell CreateSysCellBy(DataItem dataItem, SysColumn column) {
            var cell = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key, ColumnCaption = column.Caption };
            if (column.Caption == "被使用") {
                var displays = new List<DisplayModel>();
                // Relations whose target is this row's item give the items that use it; a source
                // id that no longer resolves is skipped, so the cell may list fewer entries than
                // there are relations, or none.
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(dataItem.Id, out var relations)) {
                    foreach (var cr in relations) {
                        var sourceId = cr.SourceId;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(sourceId, out var item)) {
                            var display = new DisplayModel() { Icon = item.SchemaId, Text = item.Value, DataId = item.Id };
                            displays.Add(display);
                        }
                    }
                }
                // The editor is instantiated before InitDefaultValue receives the display list.
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(displays);
            }
            else {
                // Any other caption replaces the prepared cell with the one the base class builds.
                cell = base.CreateSysCellBy(dataItem, column);
            }
            return cell;
        }
    }
}
