/*
 * Shows the child elements owned by a selected data item in a table, and lets the user add or
 * delete them. Show first collects the creatable element kinds for the item's schema into
 * _createElements. ShowInnerElements then keeps only the children whose schema generalizes from
 * one of those kinds. The create command opens a context menu with one entry per kind, and
 * choosing an entry creates that element under MainData inside a command set. Both commands are
 * enabled only while IsReadOnly is false, and Show must run before the other members because it
 * sets MainData and _createElements.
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
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcInnerElementsViewModel : BasePropertyItemViewModel
    {
        public UcInnerElementsTableViewModel BaseTable { get; set; }
        private ReactiveCommand<Button, Unit>? CreateRowCommand { get; set; }
        private ReactiveCommand<Unit, Unit>? DeleteRowCommand { get; set; }
        /// <summary>
        /// The item whose inner elements are listed. Show and ShowInnerElements set it, and
        /// AddNewItem uses its id as the owner of new elements.
        /// </summary>
        private DataItem? MainData;
        /// <summary>
        /// The creatable element kinds for the current item's schema. Each Show call rebuilds the
        /// list, and it stays empty when the customization service cannot be obtained.
        /// </summary>
        private List<CustomizationItem>? _createElements;
        public UcInnerElementsViewModel()
        {
            BaseTable = new UcInnerElementsTableViewModel();
            // The button passed in becomes the menu's placement target. The observable
            // re-evaluates CanExecute each time IsReadOnly changes.
            CreateRowCommand = ReactiveCommand.Create<Button>(
                CreateontextMenu,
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
            _createElements = new List<CustomizationItem>();
            // If the service is unavailable the list stays empty, so no child passes the filter
            // and the menu has no entries.
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customazationAccessService))
            {
                var allElements =
                    customazationAccessService.GetAllCreateElements(dataItem.SchemaId);
                // Flattens the grouped result into one list, since each entry's Value is a
                // collection of items.
                foreach (var schemaElements in allElements)
                {
                    foreach (var item in schemaElements.Value)
                    {
                        _createElements.Add(item);
                    }
                }
            }


            ShowInnerElements(dataItem, readOnly);
        }

        public void ShowInnerElements(DataItem dataItem, bool readOnly)
        {
            MainData = dataItem;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> datas))
            {
                List<DataItem> dataItems = new List<DataItem>();
                foreach (var item in datas)
                {
                    // A child is kept when its schema generalizes from any creatable kind. For
                    // example, with kinds A and B, a child of a schema derived from B is shown,
                    // while one from an unrelated schema is not.
                    if (_createElements.FirstOrDefault(o => item.SchemaId.IsGeneralizationFrom(o.Id)) != null)
                    {
                        dataItems.Add(item);
                    }
                }
                BaseTable.InitTable(dataItem, null, null, dataItems);
            }
            else
            {
                // With no children found, the table is still initialized, with null as the row
                // list.
                BaseTable.InitTable(dataItem, null, null, null);
            }
        }

        public void CreateontextMenu(Button btn)
        {
            var menu = new ContextMenu();


            // Each lambda captures its own loop item, so each menu entry creates its own kind.
            foreach (var item in _createElements)

            {
                var myItems = menu.Items;
                var menuItem = new MenuItem
                {
                    Header = item.Caption,
                    Icon = ImageProvider.Instance().GetImageBy(item.Id),
                    Command = ReactiveCommand.Create(
                         () =>
                         {
                             AddNewItem(item.Id);
                         })
                };
                myItems.Add(menuItem);
            }

            menu.PlacementTarget = btn;
            menu.Open(btn);

        }
     
        void AddNewItem(string schemaId)
        {
            // Wraps the creation in one command set labelled 创建元素, which is closed below whether
            // or not creation succeeded.
            WholeCommandService.Instance().BeginTransactionCommandSet("创建元素");
            var service = DataCreationService.GetService<INonRelationalDataCreation>(schemaId);
            var item = service.CreateNew(MainData.Id, "");
            // A null result adds no row and leaves NewDataItem unchanged.
            if (item != null)
            {
                BaseTable.AddRow(item);
                NewDataItem = item;
            }

            WholeCommandService.Instance().EndTransactionCommandSet();
        }

        void DeleteData()
        {
            // The row is removed from the table first. The tree node is deleted only if the row's
            // data id still resolves to an item in the current work.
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
