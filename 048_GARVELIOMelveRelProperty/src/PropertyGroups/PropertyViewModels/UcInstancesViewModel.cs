/*
 * Lists the instance specifications associated with a selected item in a table with three columns:
 * name, classifier, and the diagrams that hold their related elements. UcInstancesViewModel.Show
 * asks the data item access service for items associated with the selected item as target. It
 * keeps only those whose schema generalizes from the customized InstanceSpecification schema and
 * hands them to UcInstancesTableViewModel.InitTable. The table view model then builds each cell
 * through CreateSysCellBy, which handles the three fixed captions itself and passes any other
 * column to the base class. This view offers no create or delete commands.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcInstancesTableViewModel : BaseTableViewModel
    {
        protected override void InitData()
        {
            // CreateSysCellBy matches these captions literally, so a caption changed here must
            // also be changed there.
            fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("名称"),
                new TableColumnEntity("分类器"),
                new TableColumnEntity("所在图"),
            };

        }

        public override SysCell? CreateSysCellBy(DataItem data, SysColumn column)
        {
            if (column.Caption == "名称")
            {
                var myCell = new SysCell();
                myCell.RowId = data.Id;
                myCell.ColumnId = column.Key;
                // The name cell uses the grid editor registered for the schema property behind the
                // item's "name" property, so editing the cell edits that property.
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))
                {
                    var dataProperty = dataPropertyAccess.GetDataPropertyBy(data, "name");
                    if (dataProperty != null)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(dataProperty.SchemaId, out SchemaPropertyItem schemaProperty))
                        {
                            var defaultProperty = data.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                            var editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            if (editor != null)
                            {
                                // The editor is bound to the item, property and schema property
                                // before it loads its default value.
                                editor.Init(data, dataProperty, schemaProperty);
                                editor.InitDefaultValue();
                                myCell.Editor = editor;
                            }
                            // The cell is returned even when no editor is registered, and in that
                            // case it carries no editor.
                            return myCell;
                        }
                    }

                }
                // This fallback covers a missing service, a missing "name" property or an
                // unresolved schema property: a plain string editor shows the item's Value.
                var tableEditor = new TableStringEditor(); 
                tableEditor.InstantiatedEditor();
                tableEditor.SetDefaultValue(data.Value);
                myCell.Editor = tableEditor;
                return myCell;
            }
            else if (column.Caption == "分类器")
            {
                var values = new List<DisplayModel>();
                // The classifier property value is turned into display entries. Without that
                // property, the cell is an empty read-only list.
                if (ExtendMethodService.TryGetDataProperty(data, "classifier", out DataProperty classifierValue))
                {
                    values = GetDisplayModels(classifierValue.Value);
                }
                var myCell = new SysCell()
                {
                    RowId = data.Id,
                    ColumnId = column.Key,
                };
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                myCell.Editor = editor;
                editor.InitDefaultValue(values);
                return myCell;
            }
            else if (column.Caption == "所在图")
            {
                var values = new List<DisplayModel>();
                var ownerTypes = new List<DataItem>();
                // Follows each relation whose source is the item to its target element, and then
                // to that element's owner item, which is what the column shows.
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> relations))
                {
                    foreach (var relation in relations)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetElementItem(relation.TargetId, out ElementItem element))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(element.OwnerId, out DataItem itemOwnerItem))
                            {
                                // Each owner is listed once. For example, three relations whose
                                // targets lie on two distinct owners give two entries.
                                if (!ownerTypes.Exists(o => o.Id == itemOwnerItem.Id))
                                {
                                    ownerTypes.Add(itemOwnerItem);
                                }
                            }
                        }
                    }
                }
                if (ownerTypes.Count > 0)
                {
                    // The distinct owner ids are joined with semicolons into one string for
                    // GetDisplayModels. With no owners, the cell shows an empty list.
                    values = GetDisplayModels(string.Join(";", ownerTypes.Select(o => o.Id)));
                }
                var myCell = new SysCell()
                {
                    RowId = data.Id,
                    ColumnId = column.Key,
                };
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                myCell.Editor = editor;
                editor.InitDefaultValue(values);
                return myCell;
            }
            // Columns with any other caption use the base cell creation.
            return base.CreateSysCellBy(data, column);
        }
    }
    public class UcInstancesViewModel : BasePropertyItemViewModel
    {
        public UcInstancesTableViewModel BaseTable { get; set; }
        private DataItem? MainData;
        public UcInstancesViewModel()
        {
            BaseTable = new UcInstancesTableViewModel();
        }

        public override string Key => "UcInstances";

        public override void Show(DataItem dataItem, bool readOnly)
        {
            MainData = dataItem;
            ShowInstances(dataItem, readOnly);
        }
        public void ShowInstances(DataItem dataItem, bool readOnly)
        {
            var instances = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess _dataItemAccessService))
            {
                var associatedType = _dataItemAccessService.GetAssociatedDataItemByTarget(dataItem.Id);
                // The null-conditional check skips both a null result and an empty one.
                if (associatedType?.Count > 0)
                {
                    foreach (var item in associatedType)
                    {
                        // Keeps an item only if its schema is, or derives from, the customized
                        // InstanceSpecification schema.
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.Customize)))
                        {
                            instances.Add(item);
                        }
                    }
                }
            }
            // InitTable always receives a list here, which is empty when the service is missing or
            // nothing matches.
            BaseTable.InitTable(dataItem,null, null, instances);
        }
     }
}
