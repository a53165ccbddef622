/*
 * Builds the cells of a relation table for one main item, with four fixed columns: each relation
 * row's name, its two end elements, and whether it leaves or enters the main item. InitData
 * declares the column captions. CreateSysCellBy switches on a column's caption and builds a
 * SysCell keyed by the row's and column's ids, with a matching editor. Each row's direction comes
 * from comparing the relation's source id with MainData's id, and any other caption goes to the
 * base table.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

public class UcRelationTableViewModel : BaseTableViewModel
{
    protected override void InitData()
    {
        // The captions given here are the same strings CreateSysCellBy matches in its switch, so
        // renaming one needs the other changed too.
        fixedCols = new List<TableColumnEntity>
        {
            new TableColumnEntity("名称", "", ""),
            new TableColumnEntity("元素1", "", ""),
            new TableColumnEntity("方向", "", ""),
            new TableColumnEntity("元素2", "", "")
        };
    }

    public override SysCell CreateSysCellBy(DataItem dataItem, SysColumn column)
    {
        // True when the relation starts at the main item; a relation whose source and target are
        // both the main item counts as outgoing.
        var isOut = dataItem.SourceId == MainData.Id;

        switch (column.Caption)
        {
            case "名称":
            {
                var cell = new SysCell();
                cell.RowId = dataItem.Id;
                cell.ColumnId = column.Key;

                IDataPropertyAccess dataService;
                // The name cell prefers a schema-driven grid editor, which needs three things in
                // order: the data property service, the row's "name" property, and that property's
                // schema entry.
                if (DataAccess.DataAccessService.GetProxy().GetService(out dataService))
                {
                    //load schema
                    var nameAttri = dataService.GetDataPropertyBy(dataItem, "name");
                    if (nameAttri != null)
                    {
                        SchemaPropertyItem schemaProperty;
                        if (SingleApp.Instance().CurrentWork
                            .TryGetSchemaPropertyBy(nameAttri.SchemaId, out schemaProperty))
                        {
                            var editor = GridEditorManager.Instance()
                                .GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            if (editor != null)
                            {
                                editor.Init(dataItem, nameAttri, schemaProperty);
                                editor.InitDefaultValue();

                                cell.Editor = editor;
                            }

                            // Once the schema entry is found the cell is returned here, with or
                            // without an editor, so the plain-text editor below is used only when
                            // the service, the name property or the schema entry is missing.
                            return cell;
                        }
                    }
                }


                // The fallback shows the relation item's own Value in a string editor.
                var nameCtrl = new TableStringEditor();
                nameCtrl.InstantiatedEditor();
                nameCtrl.SetDefaultValue(dataItem.Value);
                cell.Editor = nameCtrl;

                return cell;
            }
            case "元素1":
            {
                var ret = new List<DisplayModel>(); //元素名称
                var targetId = string.Empty;
                // Example: for a relation A→B, element 1 is A (its source) when shown under A and
                // B (its target) when shown under B, so the main item's side comes first for rows
                // that start or end there.
                if (isOut)
                {
                    targetId = dataItem.SourceId;
                }
                else
                {
                    targetId = dataItem.TargetId;
                }

                ret.Add(GetDisplayModel(targetId));

                var cell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key
                };
                var relationName = new TableMultiElementReadonlyEditor(true);
                relationName.InstantiatedEditor();
                cell.Editor = relationName;

                relationName.InitDefaultValue(ret);
                return cell;
            }
            case "方向":
            {
                var ret = new List<DisplayModel>();

                var direction = string.Empty;
                // The direction text is shown with the relation's schema id as its icon and the
                // relation's id as its DataId.
                if (isOut)
                {
                    direction = "出向";
                }
                else
                {
                    direction = "入向";
                }

                ret.Add(new DisplayModel
                {
                    Icon = dataItem.SchemaId,
                    Text = direction,
                    DataId = dataItem.Id
                });


                var cell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key
                };
                var relationName = new TableMultiElementReadonlyEditor(true);
                relationName.InstantiatedEditor();
                cell.Editor = relationName;

                relationName.InitDefaultValue(ret);
                return cell;
            }
            case "元素2":
            {
                var ret = new List<DisplayModel>(); //元素名称
                var targetId = string.Empty;
                // This mirrors element 1 by showing the opposite end, so A→B shows B under A and A
                // under B.
                if (isOut)
                {
                    targetId = dataItem.TargetId;
                }
                else
                {
                    targetId = dataItem.SourceId;
                }

                ret.Add(GetDisplayModel(targetId));

                var cell = new SysCell()
                {
                    RowId = dataItem.Id,
                    ColumnId = column.Key
                };
                var relationName = new TableMultiElementReadonlyEditor(true);
                relationName.InstantiatedEditor();
                cell.Editor = relationName;

                relationName.InitDefaultValue(ret);
                return cell;
            }

            // Captions other than the four fixed ones are left to the base class.
            default:
                return base.CreateSysCellBy(dataItem, column);
        }
    }
}
