/*
 * A property panel view model that lists the item flows attached to a selected model element and
 * lets the user add or remove them. Show stores the element, copies the read-only flag to itself
 * and the table, decides whether creation is allowed, then loads the table with elements linked by
 * "internalRef" whose schema generalizes ItemFlow. Creating opens a modal dialog, builds an
 * ItemFlow inside one transaction command set, records a relation in the owning package and adds
 * one row per conveyed id. Deleting removes the selected row and strips its id from the flow's
 * "conveyed" list. Show must run first, because both commands use MainData.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// Table-backed property page whose Key is "UcItemFlowView".
    /// </summary>
    public class UcItemFlowViewModel:BasePropertyItemViewModel
    {
        /// <summary>
        /// The element passed to the last Show call; it stays null until Show runs, and the create,
        /// delete and refresh steps use it.
        /// </summary>
        private DataItem MainData { get; set; }
         
        public UcItemFlowTableViewModel BaseTable { get; set; }

        /// <summary>
        /// Backing field for IsEnabledCreate; it starts false, so the create command is disabled
        /// until Show computes a value.
        /// </summary>
        private bool _isEnabledCreate = false;
        public bool IsEnabledCreate
        {
            get
            {
                return _isEnabledCreate;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isEnabledCreate, value);
            }
        }
        ReactiveCommand<Unit, Task> CreateRowCommand { get; set; }
        ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        public UcItemFlowViewModel()
        {
            BaseTable = new UcItemFlowTableViewModel();

            // The create command can run only while IsEnabledCreate is true, and each change to
            // that property re-evaluates it.
            CreateRowCommand = ReactiveCommand.Create(CreateDataAsync, this.WhenAnyValue(x => x.IsEnabledCreate));
            // Delete depends only on the read-only flag, not on the element kind, so it stays
            // enabled for any editable element.
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        }

        public override string Key { get; } = "UcItemFlowView";
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // The table gets the same flag, so its editing follows the panel's.
            this.IsReadOnly = readOnly; BaseTable.IsReadOnly = readOnly;
            this.MainData = dataItem;
            // Computed before the table loads, from the element kind and its ends (see
            // SetCreateBtnEnable).
            this.IsEnabledCreate = SetCreateBtnEnable(dataItem);
            ShowItemFlow(dataItem, readOnly);
        }

        /// <summary>
        /// Gathers the elements associated with dataItem as source through "internalRef", keeps
        /// those whose schema generalizes ItemFlow, and hands them to the table. If the data access
        /// service can't be obtained, the table is initialized with an empty list.
        /// </summary>
        public void ShowItemFlow(DataItem dataItem, bool readOnly)
        {
            List<DataItem> datas = new List<DataItem>();
            IDataItemAccess dataAccess;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataAccess))
            {
                var dataSource = dataAccess.GetAssociatedDataItemBySource(dataItem.Id, "internalRef", "");
                foreach (var data in dataSource)
                {
                    if (data.SchemaId.IsGeneralizationFrom("ItemFlow".ToSchemaId()))
                    {
                        datas.Add(data);
                    }
                }
            }
            BaseTable.InitTable(dataItem, null, null, datas);
        }

        private async Task CreateDataAsync()
        {
            ItemFlowEditViewModel viewModel = new ItemFlowEditViewModel();
            viewModel.AttachedData = MainData;
            ItemFlowEditView win = new ItemFlowEditView(viewModel) { Topmost = true };
            // When the lifetime is not a classic desktop one, ownerWindow is null and the dialog
            // is shown with no owner.
            var ownerWindow = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var result = await win.ShowDialog<Ursa.Controls.DialogResult>(ownerWindow?.MainWindow);
            if (result == Ursa.Controls.DialogResult.OK)
            {
                // The defaults from MainData are overwritten in both branches. When FlowDirection
                // equals the literal, the dialog's ends are swapped, so the flow's source is the
                // dialog's target.
                string sourceId = MainData.SourceId, targetId = MainData.TargetId;
                if (viewModel.FlowDirection == "目标到源")
                {
                    sourceId = viewModel.TargetId; targetId = viewModel.SourceId;
                }
                else
                {
                    sourceId = viewModel.SourceId; targetId = viewModel.TargetId;
                }
                // Groups flow creation, the property write and the relation add into one command
                // set; both exit paths below end it.
                WholeCommandService.Instance().BeginTransactionCommandSet("传输对象流");
                var data = DataCreationService.GetService<Interface.DataCreation.IRelationalDataCreation>("ItemFlow".ToSchemaId()).CreateNew(MainData.Id, sourceId, targetId);
                // If creation returns null, the command set is ended and the method exits here.
                if (data == null)
                {
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                    return;
                }

                // The dialog's string is stored as-is; AddNewData later splits the same string on
                // ';'.
                data.TrySetDataPropertyValue("conveyed", viewModel.ConveyedInformation);
                // Uses the same "internalRef" relation type that ShowItemFlow queries, so a later
                // reload finds the new flow under MainData.
                DataRelation relation = new DataRelation
                {
                    SourceId = MainData.Id,
                    TargetId = data.Id,
                    RelationType = "internalRef",
                };

                // The relation is added only when MainData has an owner package; otherwise it is
                // not recorded in the work.
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(MainData.Id, out BusinessModel ownerPackage))
                {
                    SingleApp.Instance().CurrentWork.AddNew(ownerPackage.Id, relation);
                }

                this.MainData.RefreshInformationFlow();
                // Rows are appended directly rather than reloading the whole table, one row per
                // conveyed id.
                AddNewData(data, viewModel.ConveyedInformation);
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

       

        /// <summary>
        /// Removes the selected row and the matching id from the flow's "conveyed" list. When the
        /// table returns no row, no command set is opened and nothing changes.
        /// </summary>
        private void DeleteData()
        {
            var row = BaseTable.DeleteSelectRow();
            if (row != null)
            {
                string dataId = row.DataId; 
                // The row's Tag is taken as the conveyed information id; ToString throws if Tag is
                // null.
                string informationId = row.Tag.ToString();
                WholeCommandService.Instance().BeginTransactionCommandSet("移除对象流");
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem item))
                {
                    if (item.TryGetDataProperty("conveyed", out DataProperty property))
                    {
                        // Contains is a substring test, so the split list is what gets edited, and
                        // Remove drops only the first exact match: "a;b;c" minus "b" becomes
                        // "a;c". If the id only matches part of another entry, Remove finds
                        // nothing and the value is written back unchanged.
                        if (property.Value.Contains(informationId))
                        {
                            var ids = property.Value.Split(';').ToList();
                            ids.Remove(informationId);
                            item.TrySetDataPropertyValue("conveyed", string.Join(";", ids));
                        }
                        // When the conveyed value read here is empty, the flow node is deleted
                        // from the product tree with STANDARD_LOGOUT.
                        if (string.IsNullOrEmpty(property.Value))
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.STANDARD_LOGOUT);
                        }
                    }
                    // Runs whenever the flow item is found, even when it has no "conveyed"
                    // property.
                    item.ModifyElementItem();
                }
                // Refreshes the element's information flow before the command set closes.
                this.MainData.RefreshInformationFlow();
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// A null or empty id string adds no rows; "a;b" adds two rows, and a trailing ';' yields
        /// one extra row with an empty id.
        /// </summary>
        private void AddNewData(DataItem dataItem,string informationIds)
        {
            if (!string.IsNullOrEmpty(informationIds))
            {
                foreach (var id in informationIds.Split(';'))
                {
                    var row = this.BaseTable.GetSysRowByData(dataItem, "", id);
                    this.BaseTable.AddRow(row);
                }
            }
        }
        /// <summary>
        /// Elements other than connectors, messages and activity edges allow creation without
        /// checks. For those three kinds, both ends must resolve through a chain of lookups to
        /// types generalizing Class, and any failed lookup returns false. The first matching branch
        /// wins.
        /// </summary>
        private bool SetCreateBtnEnable(DataItem dataItem)
        {
            // Connector: each end's "type" property must name an item whose schema generalizes
            // Class.
            if (dataItem.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem source) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem target) &&
                    source.TryGetDataProperty("type", out DataProperty sourceTypeProperty) &&
                    target.TryGetDataProperty("type", out DataProperty targetTypeProperty) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(sourceTypeProperty.Value, out DataItem sourceType) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(targetTypeProperty.Value, out DataItem targetType) &&
                    sourceType.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true) &&
                    targetType.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true))
                {
                    return true;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Message".ToSchemaId()))
            {
                // GetLifeLinesOfMessage may return null; ?. guards the tuple and Item1, and Item2
                // is checked separately. Each lifeline's "represents" leads to an item whose
                // "type" must be a Class.
                Tuple<DataItem, DataItem> linelifeItem = dataItem.GetLifeLinesOfMessage();
                if (linelifeItem?.Item1 != null && linelifeItem.Item2 != null &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(linelifeItem.Item1.Id, out DataItem lineOne) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(linelifeItem.Item2.Id, out DataItem lineTwo) &&
                    lineOne.TryGetDataProperty("represents", out DataProperty proOne) &&
                    lineTwo.TryGetDataProperty("represents", out DataProperty proTwo) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(proOne.Value, out DataItem clsOne) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(proTwo.Value, out DataItem clsTwo) &&
                    clsOne.TryGetDataProperty("type", out DataProperty clsPropOne) &&
                    clsTwo.TryGetDataProperty("type", out DataProperty clsPropTwo) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(clsPropOne.Value, out DataItem typeOne) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(clsPropTwo.Value, out DataItem typeTwo) &&
                    typeOne.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true) &&
                    typeTwo.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true))
                {
                    return true;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId()))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem source) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem target) &&
                    DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataAccess))
                {
                    // The resolved "inGroup" value of each end names a group; its "represents"
                    // item's "type" must be a Class. An empty value on either side gives false.
                    string inGroupId = dataAccess.GetRealValueOfProperty(source, "inGroup");
                    string outGroupId = dataAccess.GetRealValueOfProperty(target, "inGroup");
                    if (!string.IsNullOrEmpty(inGroupId) &&
                    !string.IsNullOrEmpty(outGroupId) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(inGroupId, out DataItem inGroupItem) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(outGroupId, out DataItem outGroupItem) &&
                    inGroupItem.TryGetDataProperty("represents", out DataProperty inProperty) &&
                    outGroupItem.TryGetDataProperty("represents", out DataProperty outProperty) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(inProperty.Value, out DataItem inData) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(outProperty.Value, out DataItem outData) &&
                    inData.TryGetDataProperty("type", out DataProperty inTypeProperty) &&
                    outData.TryGetDataProperty("type", out DataProperty outTypeProperty) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(inTypeProperty.Value, out DataItem inTypeItem) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(outTypeProperty.Value, out DataItem outTypeItem) &&
                    inTypeItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true) &&
                    outTypeItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(),false,true))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Any other element kind enables creation unconditionally.
                return true;
            }
            
            // Reached when one of the three checked kinds fails somewhere in its lookup chain.
            return false;
        }
    }
}
