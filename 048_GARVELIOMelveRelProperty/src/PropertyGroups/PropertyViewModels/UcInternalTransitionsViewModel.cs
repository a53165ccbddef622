/*
 * Lists the internal transitions of a selected element in a table with one name column, and lets
 * the user add or delete them. A transition is listed only when it is found by the element's id as
 * source and its schema generalizes from the customized Transition schema. Its source and target
 * must also be the same item, and its "kind" property must be "internal". The create command makes
 * a Transition with MainData's id as every creation argument and then sets kind to "internal".
 * Both commands are enabled only while IsReadOnly is false, and Show must run first to set
 * MainData.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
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
    public class UcInternalTransitionsTableViewModel : BaseTableViewModel
    {
        protected override void InitData()
        {
            // There is only one fixed column. Any other column reaching CreateSysCellBy goes to
            // the base class.
            fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("名称"),
            };
        }

        public override SysCell? CreateSysCellBy(DataItem data, SysColumn column)
        {
            // Uses the name-cell logic: the grid editor of the "name" property's schema property,
            // or else a string editor showing the item's Value.
            if (column.Caption == "名称")
            {
                var myCell = new SysCell();
                myCell.RowId = data.Id;
                myCell.ColumnId = column.Key;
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
                                editor.Init(data, dataProperty, schemaProperty);
                                editor.InitDefaultValue();
                                myCell.Editor = editor;
                            }
                            // The cell is returned even without an editor when none is registered
                            // for the control type.
                            return myCell;
                        }
                    }
                }
                // This fallback is reached when the service, the "name" property or its schema
                // property is missing.
                var tableEditor = new TableStringEditor();
                tableEditor.InstantiatedEditor();
                tableEditor.SetDefaultValue(data.Value);
                myCell.Editor = tableEditor;
                return myCell;
            }
            return base.CreateSysCellBy(data, column);
        }
    }
    public class UcInternalTransitionsViewModel : BasePropertyItemViewModel
    {
        public UcInternalTransitionsTableViewModel BaseTable { get; set; }
        private ReactiveCommand<Unit, Unit>? CreateRowCommand { get; set; }
        private ReactiveCommand<Unit, Unit>? DeleteRowCommand { get; set; }
        private DataItem? MainData;
        public UcInternalTransitionsViewModel()
        {
            BaseTable = new UcInternalTransitionsTableViewModel();
            // New rows are always created from the customized Transition schema, not from a chosen
            // kind.
            CreateRowCommand = ReactiveCommand.Create(
               () =>
               {
                   AddNewItem(CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.Customize));
               },
                this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x)
            );

            DeleteRowCommand = ReactiveCommand.Create(
               DeleteData,
                this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x)
            );
        }

        public override string Key => "UcInnerElements";

        public override void Show(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = readOnly;
            MainData = dataItem;

            ShowInternalTransitions(dataItem, readOnly);
        }
        public void ShowInternalTransitions(DataItem dataItem, bool readOnly)
        {
            List<DataItem> table = new List<DataItem>();
            // Only items found by this element's id as source are considered at all.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out List<DataItem> datas))
            {
                foreach (var item in datas)
                {
                    // All four tests must pass, and the kind property is read only after the
                    // schema and self-loop tests succeed. For example, a self-looping Transition
                    // whose kind is "external" is left out, as is a kind "internal" transition
                    // whose target differs from its source.
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.Customize))
                        && item.SourceId == item.TargetId
                        && ExtendMethodService.TryGetDataProperty(item, "kind", out DataProperty value) && value.Value == "internal")
                    {
                        table.Add(item);
                    }
                }
            }
            BaseTable.InitTable(dataItem, null, null, table);
        }

        void AddNewItem(string schemaId)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("创建元素");
            var service = DataCreationService.GetService<IRelationalDataCreation>(schemaId);
            // MainData's id is passed for all three arguments.
            var item = service.CreateNew(MainData.Id, MainData.Id, MainData.Id);
            if (item != null)
            {
                // The kind is set inside the same command set as the creation, so it matches the
                // kind test in ShowInternalTransitions.
                ExtendMethodService.TrySetDataPropertyValue(item, "kind", "internal");
                BaseTable.AddRow(item);
                NewDataItem = item;
            }

            WholeCommandService.Instance().EndTransactionCommandSet();
        }
        void DeleteData()
        {
            // The row is removed from the table first, and the tree node is deleted only if its
            // item still resolves in the current work.
            var row = BaseTable.DeleteSelectRow();
            if (row != null && SingleApp.Instance().CurrentWork.TryGetDataItem(row.DataId, out DataItem data))
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除数据" + data.Value);
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }

    }
}
