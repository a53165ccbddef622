/*
 * Builds a table with one row per property set, showing its name and the Measurement items found
 * beneath it. CreateSysCellBy gives the name cell a name-and-icon editor and fills the measurement
 * cell with child item ids. New measurements are created through the add action of the
 * multi-element editor.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 典型测量及其属性
    /// </summary>
    public class TypicalMeasurementsViewModel : BaseTableViewModel
    {
        public TypicalMeasurementsViewModel()
        {
        }

        /// <summary>
        /// The owner column is declared as a fixed column and also listed among the hidden columns,
        /// alongside the element ID.
        /// </summary>
        protected override void InitData()
        {
            List<string> customIds = GetCustomIds();

            fixedCols = new List<TableColumnEntity>
            {
                new TableColumnEntity("属性集", GetSchemaProperty(customIds, "name")?.Id),
                new TableColumnEntity("测量项", ""),
                new TableColumnEntity("所属元素", GetSchemaProperty(customIds, "owner")?.Id),
            };

            CustomHideColumns= new List<TableColumnEntity>
            {
                new TableColumnEntity("所属元素", GetSchemaProperty(customIds, "owner")?.Id),
                new TableColumnEntity("元素ID", GetSchemaProperty(customIds, "id")?.Id)
            };
        }

        /// <summary>
        /// Both special columns use their caption as Key, and CreateSysCellBy switches on that
        /// caption.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn sysColumn = new SysColumn()
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption
            };
            switch (tableColumn.Caption)
            {
                case "属性集":
                    sysColumn = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    break;
                case "测量项":
                    sysColumn = new SysColumn()
                    {
                        Caption = tableColumn.Caption,
                        Key = tableColumn.Caption,
                    };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }

        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell sysCell = new SysCell();
            sysCell.RowId = data.Id;
            sysCell.ColumnId = column.Key;
            sysCell.ColumnCaption = column.Caption;
            switch (column.Caption)
            {
                case "属性集":
                    TableSingleElementNameAndIconEditor singleName = new TableSingleElementNameAndIconEditor();
                    singleName.InstantiatedEditor();
                    // MainData binds the editor to the row's own item, and the item's Value is the
                    // initial text.
                    singleName.MainData = data;
                    singleName.SetDefaultValue(data.Value);
                    sysCell.Editor = singleName;

                    break;
                case "测量项":
                    List<DataItem> dataItems = new List<DataItem>();
                    // If the IDataItemAccess service is not available, the list stays empty and
                    // the cell starts with no measurements.
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
                    {
                        dataItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(data.Id, CustomizationExtend.ToSchemaId("Measurement"));
                    }

                    TableMultiElementAddDeleteEditor multiElement = new TableMultiElementAddDeleteEditor();
                    multiElement.IsShowFullPath = IsShowFullPathOfCellValue;
                    multiElement.InstantiatedEditor();
                    // The editor's default value is the measurement ids joined with semicolons.
                    // For example, children M1 and M2 give "M1;M2", and no children give an empty
                    // string.
                    string defaultValue = string.Join(";", dataItems.Select(o => o.Id).ToList());   // 添加初始化默认值
                    multiElement.SetDefaultValue(defaultValue);

                    multiElement.MainData = data;
                    // Pressing add in this cell runs multiElement_AddItemCustom with this editor,
                    // whose MainData is the row's item.
                    multiElement.CreateNewElementDataAction += multiElement_AddItemCustom;
                    sysCell.Editor = multiElement;
                    break;
                default:
                    sysCell = base.CreateSysCellBy(data, column);
                    break;
            }
            return sysCell;
        }

        private void TableCellValueChanged(SysCell cell, object? newValue)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(cell.RowId, out DataItem dataItem))
            {
                dataItem.Value = newValue?.ToString();
                return;
            }
        }

        /// <summary>
        /// Creates a Measurement owned by the editor's MainData. It adds the measurement to the
        /// editor's values and to the product tree, then redisplays the owner's properties. If
        /// creation returns null, nothing changes.
        /// </summary>
        private void multiElement_AddItemCustom(TableMultiElementAddDeleteEditor editor)
        {
            if (editor != null)
            {
                DataItem meaDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Measurement")).CreateNew(editor.MainData?.Id);
                if (meaDataItem != null)
                {
                    editor.AddEditorValue(meaDataItem);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(meaDataItem);
                    GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(editor.MainData);
                }
            }
        }
    }
}
