/*
 * Builds the cells of a table with one row per connector data item and six fixed columns.
 * CreateSysCellBy picks a cell by comparing the column's caption text. The name and context
 * columns bind a schema-driven grid editor to the item's "name" or "owner" property. The two end
 * columns resolve the connector's SourceId or TargetId in the current work and show it read-only,
 * replacing a Lifeline with the id held in its "represents" property. The two port columns show
 * the raw end only when it is itself a Port. Any other caption is handled by the base table.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// 连接器端部分的连接端口表格
    /// </summary>
    public class UcConnectorsTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// The caption strings set here are the exact texts CreateSysCellBy compares against, so
        /// renaming a column here without changing the matching branch sends that column to the
        /// base implementation instead.
        /// </summary>
        protected override void InitData()
        {
            //命名、上下文、端A、端A端口、端B、端B端口
            this.fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("名称"),new TableColumnEntity("上下文"),new TableColumnEntity("端A"),new TableColumnEntity("端A的端口"),new TableColumnEntity("端B"),new TableColumnEntity("端B的端口")
            };
        }

        /// <summary>
        /// 每位应用程序构建不同的单元格数据模型，表格绑定单元格模型
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override SysCell? CreateSysCellBy(DataItem dataItem, SysColumn column)
        {
            // Each branch builds a new SysCell keyed by the row item's Id and the column's Key, so
            // a cell is bound to one connector and one column.
            if (column.Caption == "名称")
            {
                SysCell cell = new SysCell();
                cell.RowId = dataItem.Id;
                cell.ColumnId = column.Key;

                // The grid editor is used only when all of these hold: the property-access service
                // is obtained, the item has a "name" property, and that property's SchemaId exists
                // in the current work's schema. If any step fails, control falls through to the
                // plain string editor below.
                if (DataAccess.DataAccessService.GetProxy().GetService(out Interface.DataAccess.IDataPropertyAccess? _dataPropertyService))
                {
                    if (_dataPropertyService != null)
                    {
                        //如果定义了 名称 属性
                        DataProperty? nameDataProperty = _dataPropertyService.GetDataPropertyBy(dataItem, "name");
                        if (nameDataProperty != null)
                        {
                            //如果属性在架构中存在，获取属性的编辑器数据元
                            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, nameDataProperty.SchemaId, out SchemaPropertyItem? schemaPropertyItem))
                            {
                                //数据条目实例中的属性，若无、则创建
                                dataItem.DataProperties.Find(o => o.SchemaId == schemaPropertyItem!.Id);

                                // The editor type is chosen from the schema property's Id and its
                                // control type. This makes the name cell use the same kind of
                                // editor the schema defines for that property.
                                GridEditor? gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaPropertyItem!.Id, schemaPropertyItem.Control.ControlType, "");
                                if (gridEditor != null)
                                {
                                    // Init binds the editor to this data item, its name property
                                    // and the schema entry, and InitDefaultValue then loads the
                                    // current value. Both calls happen before the editor is
                                    // attached to the cell.
                                    gridEditor.Init(dataItem, nameDataProperty, schemaPropertyItem, null);
                                    gridEditor.InitDefaultValue();
                                    cell.Editor = gridEditor;
                                }

                                // Once the schema property is found, the cell is returned here
                                // even when no grid editor was produced. In that case the cell has
                                // no editor assigned in this method and the string fallback is not
                                // reached.
                                return cell;
                            }
                        }
                    }
                }

                // This fallback shows the item's own Value as text instead of a bound property.
                TableStringEditor editor = new TableStringEditor();
                editor.InstantiatedEditor();
                editor.SetDefaultValue(dataItem.Value);
                cell.Editor = editor;

                return cell;
            }
            else if (column.Caption == "上下文")
            {
                SysCell cell = new SysCell();
                cell.RowId = dataItem.Id;
                cell.ColumnId = column.Key;
                // Unlike the name column, this branch has no fallback editor. If the service, the
                // "owner" property, the schema entry or the grid editor is missing, the cell is
                // returned without an editor assigned here.
                if (DataAccess.DataAccessService.GetProxy().GetService(out Interface.DataAccess.IDataPropertyAccess? _dataPropertyService))
                {
                    if (_dataPropertyService != null)
                    {
                        //如果定义了 上下文 owner 属性
                        DataProperty? ownerDataProperty = _dataPropertyService.GetDataPropertyBy(dataItem, "owner");
                        if (ownerDataProperty != null)
                        {
                            //如果属性在架构中存在，获取属性的编辑器数据元
                            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, ownerDataProperty.SchemaId, out SchemaPropertyItem? schemaPropertyItem))
                            {
                                //数据条目实例中的属性，若无、则创建
                                dataItem.DataProperties.Find(o => o.SchemaId == schemaPropertyItem!.Id);

                                GridEditor? gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaPropertyItem!.Id, schemaPropertyItem.Control.ControlType, "");
                                if (gridEditor != null)
                                {
                                    gridEditor.Init(dataItem, ownerDataProperty, schemaPropertyItem, null);
                                    gridEditor.InitDefaultValue();
                                    cell.Editor = gridEditor;
                                }
                            }
                        }
                    }
                }

                return cell;
            }
            else if (column.Caption == "端A")
            {
                // If SourceId does not resolve to an item in the current work, the list stays
                // empty and the cell shows no element.
                List<DisplayModel> models = new List<DisplayModel>();
                //connector 的源Id
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem? sourceDataItem))
                {
                    // This defaults to the end item's own Id. For example, a source that is a
                    // Lifeline with represents = "X" is displayed as element X, while any other
                    // source is displayed as itself.
                    string id = sourceDataItem!.Id;
                    //join-process 若生命线需要转换为定义表述：represents
                    if (CustomizationExtend.IsGeneralizationFrom(sourceDataItem.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                    {
                        if (ExtendMethodService.TryGetDataProperty(sourceDataItem!, "represents", out DataProperty? representsProperty))
                        {
                            // The represents value is used as an element id as it stands, with no
                            // check that it resolves to an item.
                            id = representsProperty!.Value;
                        }
                    }
                    models.Add(GetDisplayModel(id));
                }

                //CreateSysCellBy 方法调用只能对 column 进行筛选，表格初始化传入的二维行列表无法使用，不采用
                SysCell cell = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key };
                // Every end and port column uses the same read-only multi-element editor. It is
                // attached to the cell first and then filled with the zero-or-one display model
                // collected above.
                TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(models);
                return cell;
            }
            else if(column.Caption == "端B")
            {
                // This mirrors the end-A branch but reads the connector's TargetId.
                List<DisplayModel> models = new List<DisplayModel>();
                //connector 的目标Id
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem? targetDataItem))
                {
                    string id = targetDataItem!.Id;
                    //join-process 若生命线需要转换为定义表述：represents
                    if (CustomizationExtend.IsGeneralizationFrom(targetDataItem.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                    {
                        if (ExtendMethodService.TryGetDataProperty(targetDataItem!, "represents", out DataProperty? representsProperty))
                        {
                            id = representsProperty!.Value;
                        }
                    }
                    models.Add(GetDisplayModel(id));
                }

                //CreateSysCellBy 方法调用只能对 column 进行筛选，表格初始化传入的二维行列表无法使用，不采用
                SysCell cell = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key };
                TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(models);
                return cell;
            }
            else if (column.Caption == "端A的端口")
            {
                List<DisplayModel> models = new List<DisplayModel>();
                // The port cell takes the end's id directly, without the Lifeline-to-represents
                // swap. A non-Port end, such as a plain part or a Lifeline, leaves this cell
                // empty. The && short-circuits, so the schema check runs only on a resolved item.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem? sourceDataItem)
                    && CustomizationExtend.IsGeneralizationFrom(sourceDataItem!.SchemaId, CustomizationExtend.ToSchemaId("Port"), false, false))
                {
                    models.Add(GetDisplayModel(sourceDataItem.Id));
                }
                SysCell cell = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key };
                TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(models);
                return cell;
            }
            else if (column.Caption == "端B的端口")
            {
                // This mirrors the end-A port branch for the TargetId end.
                List<DisplayModel> models = new List<DisplayModel>();
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem? targetDataItem)
                    && CustomizationExtend.IsGeneralizationFrom(targetDataItem!.SchemaId, CustomizationExtend.ToSchemaId("Port"), false, false))
                {
                    models.Add(GetDisplayModel(targetDataItem.Id));
                }
                SysCell cell = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key };
                TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                cell.Editor = editor;
                editor.InitDefaultValue(models);
                return cell;
            }
            // Captions outside the six fixed ones are delegated to the base table.
            return base.CreateSysCellBy(dataItem, column);
        }
    }
}
