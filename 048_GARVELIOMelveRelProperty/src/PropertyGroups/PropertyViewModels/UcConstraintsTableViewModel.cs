/*
 * Builds the cells of a two-column table, name and specification, for constraint data items.
 * CreateSysCellBy matches the column caption and binds a schema-driven grid editor to the item's
 * "name" or "specification" property. The name column falls back to a plain string editor showing
 * the item's Value when the service, property or schema entry is missing. The specification column
 * has no such fallback, and other captions go to the base table.
 */
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

/// <summary>
/// 约束表格
/// </summary>
public class UcConstraintsTableViewModel : BaseTableViewModel
{
    /// <summary>
    /// These caption strings must match the literals compared in CreateSysCellBy. A column whose
    /// caption differs is handled by the base implementation.
    /// </summary>
    protected override void InitData()
    {
        //命名、规约
        this.fixedCols = new List<TableColumnEntity>()
        {
            new TableColumnEntity("名称"),new TableColumnEntity("规约")
        };
    }

    /// <summary>
    /// 创建一个 单元格对象
    /// </summary>
    /// <param name="column">字段</param>
    /// <returns></returns>
    public override SysCell? CreateSysCellBy(DataItem data, SysColumn column)
    {
        if (column.Caption == "名称")
        {
            SysCell cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;

            // The grid editor path needs three things in turn: the property-access service, a
            // "name" property on the item, and that property's SchemaId in the current work's
            // schema. A failure at any step drops to the string editor below.
            if (DataAccess.DataAccessService.GetProxy().GetService(out Interface.DataAccess.IDataPropertyAccess? _dataPropertyService))
            {
                if (_dataPropertyService != null)
                {
                    //如果定义了 名称 属性
                    DataProperty? dataproperty = _dataPropertyService.GetDataPropertyBy(data, "name");
                    if (dataproperty != null)
                    {
                        //如果属性在架构中存在，获取属性的编辑器数据元
                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataproperty.SchemaId, out SchemaPropertyItem? schemaPropertyItem))
                        {
                            //数据条目实例中的属性，若无、则创建
                            data.DataProperties.Find(o => o.SchemaId == schemaPropertyItem!.Id);

                            // The editor type comes from the schema property's Id and control
                            // type. It is initialised with the item, the property and the schema
                            // entry before being attached.
                            GridEditor? gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaPropertyItem!.Id, schemaPropertyItem.Control.ControlType, "");
                            if (gridEditor != null)
                            {
                                gridEditor.Init(data, dataproperty, schemaPropertyItem, null);
                                gridEditor.InitDefaultValue();
                                cell.Editor = gridEditor;
                            }

                            // Once the schema property exists, the cell is returned here even if
                            // no grid editor was produced, leaving it without an editor assigned
                            // in this method.
                            return cell;
                        }
                    }
                }
            }

            // This fallback displays the constraint item's own Value as text.
            TableStringEditor editor = new TableStringEditor();
            editor.InstantiatedEditor();
            editor.SetDefaultValue(data.Value);
            cell.Editor = editor;

            return cell;
        }
        else if (column.Caption == "规约")
        {
            SysCell cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            // If any lookup for "specification" fails, or no grid editor is produced, the cell is
            // returned without an editor assigned here.
            if (DataAccess.DataAccessService.GetProxy().GetService(out Interface.DataAccess.IDataPropertyAccess? _dataPropertyService))
            {
                if (_dataPropertyService != null)
                {
                    //如果定义了 属性 specification 属性
                    DataProperty? dataproperty = _dataPropertyService.GetDataPropertyBy(data, "specification");
                    if (dataproperty != null)
                    {
                        //如果属性在架构中存在，获取属性的编辑器数据元
                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataproperty.SchemaId, out SchemaPropertyItem? schemaPropertyItem))
                        {
                            //数据条目实例中的属性，若无、则创建
                            data.DataProperties.Find(o => o.SchemaId == schemaPropertyItem!.Id);

                            GridEditor? gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaPropertyItem!.Id, schemaPropertyItem.Control.ControlType, "");
                            if (gridEditor != null)
                            {
                                gridEditor.Init(data, dataproperty, schemaPropertyItem, null);
                                gridEditor.InitDefaultValue();
                                cell.Editor = gridEditor;
                            }
                        }
                    }
                }
            }

            return cell;
        }

        // Captions other than the two fixed ones are delegated to the base table.
        return base.CreateSysCellBy(data, column);
    }
}
