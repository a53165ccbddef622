/*
 * Builds the rows of the conveyed-information table, where one information-flow item can yield
 * several rows, one for each id in its semicolon-separated "conveyed" value. TableAddRows turns
 * each id into a row through GetSysRowByData, which stores the flow's Id as DataId and the
 * conveyed id as Tag. GetSysRowByData then asks CreateSysCellBy for one cell per column. Cells are
 * chosen by column caption, so the captions set in InitData must match the ones tested in
 * CreateSysCellBy.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Command.WholeCommand;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcConveyedInformationTableViewModel : BaseTableViewModel
    {
        #region 方法

        /// <summary>
        /// 加载表列
        /// </summary>
        protected override void InitData()
        {
            // These captions double as the keys that CreateSysCellBy tests; renaming one here
            // sends that column to the base cell builder.
            fixedCols = new List<TableColumnEntity>
            {
                new("名称", ""),
                new("信息流", ""),
                new("方向", ""),
            };
        }

        /// <inheritdoc />
        public override void TableAddRows(List<DataItem> result)
        {
            // A null list leaves the current DataTable unchanged, while an empty list replaces it
            // with an empty table.
            if (result == null)
            {
                return;
            }

            List<SysRow> rows = [];
            foreach (var item in result)
            {
                // Example: a flow whose conveyed value is "x;y" yields two rows with the same
                // DataId and Tags "x" and "y". Items without the property, or with a null value,
                // add no rows; an empty value yields one row with an empty Tag.
                if (item.TryGetDataProperty("conveyed", out var prop))
                {
                    var itemIds = prop.Value?.Split(';');
                    if (itemIds?.Length > 0)
                    {
                        foreach (var itemId in itemIds)
                        {
                            var row = GetSysRowByData(item, "", itemId);
                            rows.Add(row);
                        }
                    }
                }
            }

            // The table is replaced as a whole rather than appended to.
            DataTable = new SysDataTable
            {
                SysRows = new ObservableCollection<SysRow>(rows)
            };
        }

        /// <summary>
        /// 获取SysRow
        /// </summary>
        /// <param name="item"></param>
        /// <param name="pid"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public SysRow GetSysRowByData(DataItem item, string pid = "", string tag = "")
        {
            // Tag carries the conveyed id, which the owning view model reads back when it removes
            // a row.
            SysRow row = new()
            {
                DataId = ((DataProperty)item).Id,
                Tag = tag
            };
            foreach (var column in Columns)
            {
                row.SysCells.Add(CreateSysCellBy(item, column, tag));
            }

            return row;
        }

        /// <summary>
        /// 创建SysCell
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public SysCell CreateSysCellBy(DataItem dataItem, SysColumn column, string tag = "")
        {
            // Name column: shows the conveyed item resolved from the tag in a read-only
            // multi-element editor; an empty tag gives an empty list.
            if (column.Caption == "名称")
            {
                List<DisplayModel> reviewers = [];
                if (!string.IsNullOrEmpty(tag))
                {
                    reviewers.Add(GetDisplayModel(tag));
                }

                SysCell cell = new()
                {
                    RowId = ((DataProperty)dataItem).Id,
                    ColumnId = column.Key
                };
                TableMultiElementReadonlyEditor editor = new(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(reviewers);
                return cell;
            }

            if (column.Caption == "信息流")
            {
                // Information-flow column: shows the flow item itself, using its SchemaId as the
                // icon key and its product-tree node name as the text.
                List<DisplayModel> extenderNames = new()
                {
                    new DisplayModel
                    {
                        Icon = ((DataProperty)dataItem).SchemaId,
                        Text = ProductTreeServiceProxyer.Instance()
                            .GetTreeNodeName(((DataProperty)dataItem).Id),
                        DataId = ((DataProperty)dataItem).Id
                    }
                };
                SysCell cell = new()
                {
                    RowId = ((DataProperty)dataItem).Id,
                    ColumnId = column.Key
                };
                TableMultiElementReadonlyEditor editor = new(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(extenderNames);
                return cell;
            }

            // Direction column: text of the form "从 source 到 target", built from the Value of the
            // flow's source and target items. If either item cannot be found, the cell stays
            // empty.
            if (column.Caption == "方向")
            {
                var Value = string.Empty;
                if (SingleApp.Instance()
                        .CurrentWork.TryGetDataItem(
                            dataItem.SourceId, out var sourceData) &&
                    SingleApp.Instance()
                        .CurrentWork.TryGetDataItem(
                            dataItem.TargetId, out var targetData))
                {
                    Value =
                        $"从 {((DataProperty)sourceData)  .Value?.ToString()} 到 {((DataProperty)targetData).Value?.ToString()} ";
                }

                SysCell cell = new()
                {
                    RowId = ((DataProperty)dataItem).Id,
                    ColumnId = column.Key
                };
                TableStringEditor editor = new();
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.SetDefaultValue(Value);
                return cell;
            }

            // Any other column goes to the base builder, which is not given the tag.
            return base.CreateSysCellBy(dataItem, column);
        }

        #endregion 方法
    }
}
