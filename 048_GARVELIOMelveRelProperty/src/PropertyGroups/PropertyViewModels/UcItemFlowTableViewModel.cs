/*
 * Shows item flows as one row per conveyed classifier rather than one row per flow. TableAddRows
 * splits each item's "conveyed" property on semicolons and builds a row per id through
 * GetSysRowByData. That method stores the id in the row's Tag and passes it to the three-argument
 * CreateSysCellBy. That overload fills the name cell from the tree node name, the classifier cell
 * from the tag, and the direction cell from the values of the source and target items. Items
 * without a "conveyed" property get no rows.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.WholeCommand;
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

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcItemFlowTableViewModel : BaseTableViewModel
    {
        protected override void InitData()
        {
            fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("名称"),
                new TableColumnEntity("传输分类器"),
                new TableColumnEntity("方向"),

            };
        }

        public override void TableAddRows(List<DataItem> result)
        {
            // A null list leaves DataTable unchanged.
            if (result == null)
                return;
            var rows = new List<SysRow>();
            foreach (var item in result)
            {
                if (ExtendMethodService.TryGetDataProperty(item, "conveyed", out DataProperty value))
                {
                    // For example, "a;b" gives two rows with the same DataId and the Tags "a" and
                    // "b". An empty value splits into one empty id, which still gives a row whose
                    // classifier cell is empty.
                    var ids = value.Value?.Split(';');
                    if (ids == null || ids.Length == 0)
                        continue;
                    foreach (var eachId in ids)
                        {
                        var row = GetSysRowByData(item, "", eachId);
                        rows.Add(row);
                    }
                }
            }
            // DataTable is replaced by a new table holding only these rows.
            DataTable = new SysDataTable()
            {
                SysRows = new ObservableCollection<SysRow>(rows)
            };
        }

        public SysRow GetSysRowByData(DataItem item, string pid = "", string tag = "")
        {
            var row = new SysRow();
            row.DataId = item.Id;
            // The tag tells each cell which conveyed classifier this row stands for.
            row.Tag = tag;
            // One cell is created per column, in the order of Columns.
            foreach (var col in Columns)
            {
                row.SysCells.Add(CreateSysCellBy(item, col, tag));
            }
            return row;
        }

        /// <summary>
        /// This overload is the one GetSysRowByData calls. The two-argument base method is reached
        /// only for other captions.
        /// </summary>
        public SysCell? CreateSysCellBy(DataItem dataItem, SysColumn column, string tag = "")
        {
            if (column.Caption == "名称")
            {
                var values = new List<DisplayModel>()
                {
                    new DisplayModel(){ Icon = dataItem.SchemaId,Text=   ProductTreeServiceProxyer.Instance().GetTreeNodeName(dataItem.Id),DataId= dataItem.Id
                }}; 
                var myCell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key,
                };
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                myCell.Editor = editor;
                editor.InitDefaultValue(values);
                return myCell;
            } 
            else if (column.Caption == "传输分类器")
            {
                var values = new List<DisplayModel>();
                // An empty tag leaves this cell as an empty read-only list.
                if (!string.IsNullOrEmpty(tag))
                {
                    values.Add(GetDisplayModel(tag));
                }
                var myCell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key,
                };
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                myCell.Editor = editor;
                editor.InitDefaultValue(values);
                return myCell;
            }
            else if (column.Caption == "方向")
            {
                var dirStr = string.Empty;
                // Both ends must resolve, or the direction stays an empty string. For example,
                // source A and target B give "从 A 到 B " with its trailing space.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem sourceData)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem targetData))
                {
                    dirStr = $"从 {sourceData.Value?.ToString()} 到 {targetData.Value?.ToString()} ";
                }
                var myCell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key,
                };
                var editor = new TableStringEditor();
                editor.InstantiatedEditor();
                myCell.Editor = editor;
                editor.SetDefaultValue(dirStr);
                return myCell;
            }
            // Columns with any other caption go to the base two-argument cell creation.
            return base.CreateSysCellBy(dataItem, column);
        }
    }
}
