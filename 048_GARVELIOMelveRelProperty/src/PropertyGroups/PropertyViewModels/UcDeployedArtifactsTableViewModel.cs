/*
 * Builds the table behind the deployed-artifacts panel, with one row per relationship item.
 * InitData fixes three columns. TableAddRows turns each relationship into a row for its target
 * element and keeps the relationship's own id in the row Tag. CreateSysCellBy then picks an editor
 * for each cell by the column caption. Name and owner cells get a grid editor found through the
 * schema property of the element's "name" or "owner" data property. Type cells get a read-only
 * list of icon and caption. Any other column falls back to the base class.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcDeployedArtifactsTableViewModel : BaseTableViewModel
    {
        #region 初始化表格控件数据

        /// <summary>
        /// CreateSysCellBy matches columns by these exact caption strings, so renaming one here
        /// without changing it there sends that column to the base editor.
        /// </summary>
        protected override void InitData()
        {
            fixedCols = new List<TableColumnEntity>()
            {
           new TableColumnEntity("名称", "", ""),
           new TableColumnEntity("类型", "", ""),
            new TableColumnEntity("所属元素", "", ""),
            };
        }
        public override void TableAddRows(List<DataItem> result)
        {
            // A null list returns early and leaves the current DataTable as it was.
            if (result == null)
            {
                return;
            }
            List<SysRow> rows = new List<SysRow>();
            foreach (DataItem d in result)
            {
                // Each entry is a relationship, and the row shows its TargetId element. Entries
                // whose target does not resolve are skipped, so five results with one dangling
                // target give four rows.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(d.TargetId, out DataItem item))
                {
                    SysRow row = GetSysRowByData(item);
                    // The Tag holds the relationship id, not the target id.
                    // UcDeployedArtifactsViewModel.DeleteData reads it to find what to delete, and
                    // CreateDataAsync sets it the same way.
                    row.Tag = d.Id;
                    rows.Add(row);
                }
            }
            // The whole table is replaced, not merged, so rows from an earlier call are dropped.
            DataTable = new SysDataTable()
            {
                SysRows = new System.Collections.ObjectModel.ObservableCollection<SysRow>(rows),
            };
        }
        #endregion 
        #region 创建表格中的编辑器

        public override SysCell CreateSysCellBy(DataItem dataItem, SysColumn column)
        {
            // Checks run on Caption, not on Key, and follow the strings set in InitData.
            if (column.Caption== "名称")
            {
                SysCell cell = new SysCell();
                cell.RowId = dataItem.Id;
                cell.ColumnId = column.Key;
                IDataPropertyAccess access = null;
                // The editor path needs four things: the data-access service, a "name" property,
                // its schema property and an editor. If any of the first three fails, control
                // drops to the plain string editor below.
                if (DataAccessService.GetProxy().GetService(out access))
                {
                    DataProperty name = access.GetDataPropertyBy(dataItem, "name");
                    if (name != null)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(name.SchemaId, out SchemaPropertyItem schemaProperty))
                        {
                            DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                            GridEditor editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            if (editor != null)
                            {
                                editor.Init(dataItem, name, schemaProperty);

                                editor.InitDefaultValue();
                                cell.Editor = editor;
                            }
                            // Once the schema property resolves, the cell is returned here even
                            // when no editor came back, so it then has no editor and the string
                            // fallback is not used.
                            return cell;
                        }
                    }
                }
                // The fallback editor shows dataItem.Value as its default text.
                TableStringEditor tsEditor = new TableStringEditor();
                tsEditor.InstantiatedEditor();
                tsEditor.SetDefaultValue(dataItem.Value);
                cell.Editor = tsEditor;
                return cell;
            }
            else if(column.Caption== "所属元素")
            {
                SysCell cell = new SysCell();
                cell.RowId = dataItem.Id;
                cell.ColumnId = column.Key;

                IDataPropertyAccess access = null;
                // Unlike the name column, this branch has no fallback: if any lookup fails, the
                // cell is returned with no editor.
                if (DataAccessService.GetProxy().GetService(out access))
                {
                    DataProperty owner = access.GetDataPropertyBy(dataItem, "owner");
                    if (owner != null)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(owner.SchemaId, out SchemaPropertyItem schemaProperty))
                        {
                            DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);

                            GridEditor editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            if (editor != null)
                            {
                                editor.Init(dataItem, owner, schemaProperty);

                                editor.InitDefaultValue();
                                cell.Editor = editor;
                            }
                        }
                    }
                }
                return cell;
            }else if(column.Caption=="类型")
            {
                List<DisplayModel> displays = new List<DisplayModel>();
                // The data type decides where the type caption comes from. For these
                // relationship-like kinds it is the custom diagram of the item's SchemaId; for all
                // other kinds except Block it is the customization item. In each case the icon is
                // the SchemaId itself.
                switch (dataItem.GetDataType())
                {
                    case EnumDataType.Transmission:
                    case EnumDataType.InteractionUsage:
                    case EnumDataType.ActionUsage:
                    case EnumDataType.Relationship:
                    case EnumDataType.ConstraintUsage:
                        // Here and below, dataItem must be a DataProperty, or the cast throws
                        // InvalidCastException.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(((DataProperty)dataItem).SchemaId, out MetaDiagram metaDiagram))
                        {
                            displays.Add(new DisplayModel() { Icon = ((DataProperty)dataItem).SchemaId, Text = metaDiagram.Caption,DataId= metaDiagram.Id, });

                        }
                        break;
                    // Block adds nothing, so its type cell shows an empty read-only list.
                    case EnumDataType.Block:

                        break;
                    default:
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(((DataProperty)dataItem).SchemaId, out CustomizationItem item))
                        {
                            displays.Add(new DisplayModel() { Icon = ((DataProperty)dataItem).SchemaId, Text = item.Caption, DataId = item.Id });
                        }
                        break;
                }

                // The cell's row id comes from the same item whose type is shown.
                SysCell cell = new SysCell()
                {
                    RowId = ((DataProperty)dataItem).Id,
                    ColumnId = column.Key,
                };
                TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;

                // The display list is handed over after the editor is instantiated, and it may be
                // empty.
                editor.InitDefaultValue(displays);

                return cell;
            }
            // Columns not matched above, such as base or extra columns, use the base class editor.
            return base.CreateSysCellBy(dataItem, column);

       
        }
        #endregion 
    }
}
