/*
 * Shows and edits the information flows attached to the current item, listing each conveyed id as
 * its own row. Show stores the item in MainData and loads the flows reached from it through
 * "internalRef" relations. Creating a flow opens an edit dialog, creates an InformationFlow item
 * between the chosen ends, records an internalRef relation from MainData and appends rows.
 * Deleting strips one conveyed id from a flow. Both edits run inside a transaction command set,
 * and both commands are enabled only while IsReadOnly is false.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcConveyedInformationViewModel : BasePropertyItemViewModel
    {
        #region 属性

        public UcConveyedInformationTableViewModel BaseTable { get; set; }
        /// <summary>
        /// Set by Show; CreateDataAsync and DeleteData read it afterwards, so Show must run first.
        /// </summary>
        private DataItem MainData;
        /// <summary>
        /// The command's output is the Task that CreateDataAsync returns, so execution completes
        /// when the dialog opens, not when it closes.
        /// </summary>
        private ReactiveCommand<Unit, Task> CreateRowCommand { get; set; }
        private ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }

        #endregion 属性

        #region 方法

        /// <inheritdoc />
        public override string Key => "UcConveyedInformation";

        public UcConveyedInformationViewModel()
        {
            BaseTable = new UcConveyedInformationTableViewModel();
            CreateRowCommand = ReactiveCommand.Create(CreateDataAsync, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        }

        /// <inheritdoc />
        public override void Show(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = readOnly;
            MainData = dataItem;
            ShowConveyedInformation(dataItem, readOnly);
        }

        /// <summary>
        /// 显示数据
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="readOnly"></param>
        public void ShowConveyedInformation(DataItem dataItem, bool readOnly)
        {
            var results = new List<DataItem>();
            if (DataAccessService.GetProxy()
                .GetService<IDataItemAccess>(out var access))
            {
                // Follows only "internalRef" relations from this item, the same relation type that
                // CreateDataAsync records.
                var assciates = access.GetAssociatedDataItemBySource(((DataProperty)dataItem).Id, "internalRef");
                foreach (var item in assciates)
                {
                    // Keeps items whose schema generalizes from InformationFlow; other items
                    // reached through the same relation are ignored.
                    if (((DataProperty)item).SchemaId.IsGeneralizationFrom(
                            CustomizationExtend.ToSchemaId("InformationFlow"), true))
                    {
                        results.Add(item);
                    }
                }
            }

            BaseTable.InitTable(dataItem, null, null, results);
        }

        /// <summary>
        /// Opens the edit dialog with MainData attached; nothing changes unless the dialog closes
        /// with OK.
        /// </summary>
        private async Task CreateDataAsync()
        {
            var viewModel = new ItemFlowEditViewModel();

            viewModel.AttachedData = MainData;
            var view = new ItemFlowEditView(viewModel);
            view.Topmost = true;
            var result = await view.ShowDialog<Ursa.Controls.DialogResult>(
                (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result == Ursa.Controls.DialogResult.OK)
            {
                var sourceId = MainData.SourceId;
                var targetId = MainData.TargetId;
                // The dialog's direction decides which end becomes the source. For "目标到源" the
                // dialog's SourceId and TargetId are swapped; otherwise they are used as chosen.
                if (viewModel.FlowDirection == "目标到源")
                {
                    sourceId = viewModel.TargetId;
                    targetId = viewModel.SourceId;
                }
                else
                {
                    sourceId = viewModel.SourceId;
                    targetId = viewModel.TargetId;
                }

                WholeCommandService.Instance().BeginTransactionCommandSet("信息传输");
                // The flow is created with MainData's Id as owner and with the ends chosen above.
                var extendData = DataCreationService.GetService<IRelationalDataCreation>
                        (CustomizationExtend.ToSchemaId("InformationFlow"))
                    .CreateNew(((DataProperty)MainData).Id, sourceId, targetId);
                // A null result stops here, with no property, relation or rows added.
                if (extendData == null)
                {
                    return;
                }

                extendData.TrySetDataPropertyValue(
                    "conveyed", viewModel.ConveyedInformation);
                // ShowConveyedInformation follows this internalRef relation from MainData to the
                // new flow on the next load. It is added only when MainData has a package owner,
                // under that package's Id.
                var relation = new DataRelation
                {
                    SourceId = ((DataProperty)MainData).Id,
                    TargetId = ((DataProperty)extendData).Id,
                    RelationType = "internalRef"
                };
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(
                        ((DataProperty)MainData).Id, out var pkg))
                {
                    SingleApp.Instance()
                        .CurrentWork.AddNew(((DataProperty)pkg).Id, relation);
                }

                extendData.ModifyElementItem();
                // Adds rows for the new flow without reloading the table.
                AddNewData(extendData, viewModel.ConveyedInformation);
                WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
            }
        }

        /// <summary>
        /// Removes the selected row from the table first, then removes its Tag (the conveyed id)
        /// from the flow's conveyed list; for example, "x;y" with Tag "y" becomes "x". When
        /// prop.Value reads empty after that, the flow's tree node is deleted too.
        /// </summary>
        private void DeleteData()
        {
            var row = BaseTable.DeleteSelectRow();
            if (row != null)
            {
                var dataId = row.DataId;
                var tag = row.Tag.ToString();
                WholeCommandService.Instance().BeginTransactionCommandSet("移除信息传输");
                if (SingleApp.Instance()
                        .CurrentWork.TryGetDataItem(dataId, out var dataItem))
                {
                    if (dataItem.TryGetDataProperty(
                            "conveyed", out var prop))
                    {
                        if (prop.Value.Contains(tag))
                        {
                            var array = prop.Value.Split(';').ToList();
                            array.Remove(tag);
                            dataItem.TrySetDataPropertyValue(
                                "conveyed", string.Join(";", array));
                        }

                        if (string.IsNullOrEmpty(prop.Value))
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(
                                dataItem, TreeOperate.DeleteNode);
                        }
                    }

                    // The flow's element item is updated whether or not the conveyed list changed.
                    dataItem.ModifyElementItem();
                }

                WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
            }
        }

        /// <summary>
        /// Adds one row for each id in the semicolon-separated list, laid out the same way as in
        /// TableAddRows; a null or empty list adds no rows.
        /// </summary>
        private void AddNewData(DataItem dataItem, string informationIds)
        {
            if (!string.IsNullOrEmpty(informationIds))
            {
                var ids = informationIds.Split(';');
                foreach (var table in ids
                             .Select(id => BaseTable.GetSysRowByData(dataItem, "", id)))
                {
                    BaseTable.AddRow(table);
                }
            }
        }

        #endregion 方法
    }
}
