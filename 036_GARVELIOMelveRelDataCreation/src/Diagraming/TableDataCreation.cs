/*
 * Creates new table diagram items in the current work, choosing a path by SchemaId. Some schema
 * ids open a modal wizard for UAF, strategic deployment or metric suite tables, whose view model
 * supplies the owner, caption and table settings. Other schemas are created directly, with a
 * generated name and defaults that InitDefaultProperty copies from the schema's custom
 * DiagramTable definition. Each wizard blocks the caller in a nested UI-thread loop until the
 * dialog closes, and creates nothing when cancelled or when called off the UI thread. CreateNew
 * then sets the scope, fills diagram info, records back/forward navigation and adds the item to
 * the product tree; CreateXmiNew skips both the wizards and these final steps.
 */
using System.Collections.Generic;
using System.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.DevTools.Utils;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Serilog;
using Ursa.Controls;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;


namespace GARVELIO.MelveRel.DataCreation.Diagraming
{
    /// <summary>
    /// SchemaId, AddNewData, FillDiagramInfo, GetIncrementName and AddBackForwardDiagramId are not
    /// declared here and come from the DataCreation base class.
    /// </summary>
    public class TableDataCreation : DataCreation, IDiagramingDataCreation
    {
        #region DiagramTable

        /// <summary>
        /// Returns the new item, or null when a wizard is cancelled, when no metric suite data
        /// exists, or on the metric suite path.
        /// </summary>
        public DataItem CreateNew(string ownerId, string name = "")
        {
            DataItem newData = default;
            // Ids are compared as exact, case-sensitive strings, so an id that differs only in
            // letter case falls through to the default branch.
            switch (SchemaId)
            {
                case "980d9166-6b24-4f19-a513-a5914b80583f":
                case "418cd9e4-053c-4a06-a547-669c91e78e63":
                case "f68c8a1e-4449-48dc-b6f6-8b16779412f0":
                case "228ffd20-cd50-0666-126d-c79be65c21b6":
                case "d3964c03-f819-406a-ada3-1bff2661f530":
                case "79ca4514-0e0c-6c2e-9722-5cfe6712e081":
                case "617ca899-59e3-4c6c-bc4e-380e6284f641":
                case "b777a2b8-2393-b2d9-bd56-5ea861d3c170":
                case "c5966b6b-4185-43a8-a219-15b76ae063ed":
                case "c5db6282-aab4-4ad8-90f0-6f2a8c06037b":
                case "C108E8E0-81C3-425D-AD32-94DA89C3A4E4":
                    // Null if the user does not confirm the wizard.
                    newData = CreateUAFTableWizardAsync(ownerId);
                    break;
                case "9f368eb0-bd96-48a5-921f-5cf1f2f21360":
                case "7d0ed194-9f47-7aa3-b4e4-c656696de8be":
                case "c1f47d5d-dcc1-df38-e610-a93b9fecdb9e":
                case "445bb3cd-9363-4c71-b01c-fe7467baebb5":
                case "c39bd91e-e5af-48bf-808a-56ed528ede6e":
                case "96f0d07f-a97a-4921-8c72-2ab22415434a":
                case "dc196501-a0ed-453f-9774-dba31ec05106":
                case "8e55eedd-2221-4236-874c-1f156b41e448":
                    newData = CreateStrategicDeploymentWizard(ownerId);
                    break;
                case "41c28c41-a8df-4bc6-af9e-934ea82c5413"://度量套件表格视图
                    List<DataItem> dataItems = new List<DataItem>();
                    // Metric suite data must already exist in the work; otherwise the user is
                    // told, and null is returned before any item is created.
                    if (!DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork, new string[] { CustomizationExtend.ToSchemaId("MetricSuite", SchemaOrigin.Metadata) }, out dataItems))
                    {
                        SysMessageBox.Show("工程中不存在度量套件数据，请导入！", "提示");
                        return newData;
                    }
                    // The wizard creates and registers its own items and adds them to the tree.
                    // newData is passed by value and stays null here, so the post-processing below
                    // is skipped and null is returned.
                    CreateMetricTableWizard(newData, ownerId);
                    break;
                case "fbdd02bf-f672-4592-a8a5-d96039b04a29":
                    newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
                    // The name is generated from the new item, so the caller's name argument has
                    // no effect on this path.
                    newData.Value = GetIncrementName(newData);
                    AddNewData(newData, ownerId);
                    InitDefaultProperty(newData);
                    // Set after InitDefaultProperty; this is the only difference from the default
                    // branch.
                    newData.TrySetDataPropertyValue("displayMode", "Compact tree");
                    break;
                default:
                    // Non-wizard path: create, name, register, then copy the table defaults from
                    // the schema's diagram definition.
                    newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
                    newData.Value = GetIncrementName(newData);
                    AddNewData(newData, ownerId);
                    InitDefaultProperty(newData);
                    break;
            }
            // Skipped when a wizard was cancelled or produced nothing.
            if (newData != null)
            {
                // Scope defaults to the owner id, except for these two schemas and for items that
                // already carry a scope property.
                if (newData.SchemaId != "9a77043a-1e14-4435-80c5-e829dfc4c136" && newData.SchemaId != "33bdf8c5-fe12-4352-8082-0c1f7f6b719f" && !newData.TryGetDataProperty("scope", out _))
                    newData.TrySetDataPropertyValue("scope", ownerId);
                FillDiagramInfo(newData);
                AddBackForwardDiagramId(newData);
                ProductTreeServiceProxyer.Instance().AddTreeNode(newData);
            }
            return newData;
        }

        /// <summary>
        /// Builds an item with a name and id supplied by the caller. There is no wizard, no
        /// generated name, and none of CreateNew's scope, diagram info, navigation or tree steps.
        /// </summary>
        public DataItem CreateXmiNew(string ownerId, string name = "", string dataId = "")
        {
            var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId, dataId);
            newData.Value = name;
            AddNewData(newData, ownerId);
            InitDefaultProperty(newData);
            // Matches the displayMode override in CreateNew, so both paths give this schema the
            // same initial mode.
            if (SchemaId == "fbdd02bf-f672-4592-a8a5-d96039b04a29")
                newData.TrySetDataPropertyValue("displayMode", "Compact tree");
            return newData;
        }

        /// <summary>
        /// Copies the table settings of the schema's custom diagram onto the item as string
        /// properties. Does nothing if the schema has no custom diagram or if that diagram is not a
        /// DiagramTable.
        /// </summary>
        public void InitDefaultProperty(DataItem dataItem)
        {
            if (!MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var diagram))
                return;
            if (diagram is not DiagramTable table) return;
            // List settings are joined with SplitCharConst.SEMICOLON, so two row element types
            // become one string with that separator between them. A null list leaves the property
            // unset.
            if (table.RowElementType is not null)
                dataItem.TrySetDataPropertyValue("rowElementType", string.Join(SplitCharConst.SEMICOLON, table.RowElementType));
            if (table.Columns is not null)
                dataItem.TrySetDataPropertyValue("columnIds", string.Join(SplitCharConst.SEMICOLON, table.Columns));
            dataItem.TrySetDataPropertyValue("showScope", table.ShowScope.ToString());
            dataItem.TrySetDataPropertyValue("showElementType", table.ShowElementType.ToString());
            dataItem.TrySetDataPropertyValue("showFilter", table.ShowFilter.ToString());
            dataItem.TrySetDataPropertyValue("hideColumn", string.Join(SplitCharConst.SEMICOLON, table.HideColumns));
            dataItem.TrySetDataPropertyValue("showFullPath", table.ShowFullPath.ToString());
            // Keys built with nameof equal the property name itself ("ShowDetailedColumnName"),
            // unlike the hand-written camelCase keys, so renaming these properties changes the
            // stored key.
            dataItem.TrySetDataPropertyValue(nameof(table.ShowDetailedColumnName), table.ShowDetailedColumnName.ToString());
            dataItem.TrySetDataPropertyValue("showElementNumber", table.ShowElementNumber.ToString());
            dataItem.TrySetDataPropertyValue(nameof(table.ShowScopeAsRoot), table.ShowScopeAsRoot.ToString());
            dataItem.TrySetDataPropertyValue(nameof(table.ShowColumnIcons), table.ShowColumnIcons.ToString());
            dataItem.TrySetDataPropertyValue("descriptionArea", table.DescriptionArea);
            dataItem.TrySetDataPropertyValue("Query", table.Query);
            dataItem.TrySetDataPropertyValue("typeIncludeSubtypes", table.TypesIncludeSubtypes.ToString());
            dataItem.TrySetDataPropertyValue("WrapText", table.WrapText.ToString());
            if (table.ColumnWidth != null)
                dataItem.TrySetDataPropertyValue("columnWidth", string.Join(SplitCharConst.SEMICOLON, table.ColumnWidth));
            if (table.RowFilter is not null)
                dataItem.TrySetDataPropertyValue("RowFilter",
                    string.Join(SplitCharConst.SEMICOLON, table.RowFilter));
        }

        #endregion

        #region Wizard Method

        /// <summary>
        /// Shows the metric table dialog; on OK it creates the table item and also a Package with
        /// the same name under the chosen owner. The data argument is overwritten locally, so the
        /// caller never sees the new item.
        /// </summary>
        private void CreateMetricTableWizard(DataItem data, string ownerId)
        {
            // Keeps the original owner for the scope property, because ownerId is replaced below
            // by the owner picked in the dialog.
            var ownerDataId = ownerId;
            var viewModel = new CreateMetricTableViewModel();
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out var owner))
            {
                 // InitData runs only when the owner id resolves to an item; otherwise the dialog
                 // opens without it.
                 viewModel.InitData(owner);
            }
            var tableDialog = new CreateMetricTableView(viewModel);
            IClassicDesktopStyleApplicationLifetime desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var dialogResult = Ursa.Controls.DialogResult.None;
            using CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            // The dialog is shown only on the UI thread; on any other thread dialogResult stays
            // None and the method returns without creating anything.
            if (Dispatcher.UIThread.CheckAccess())
            {
                // Queued rather than run directly, so it executes inside the nested MainLoop
                // started below.
                Dispatcher.UIThread.Post(() =>
                {
                    var task = tableDialog.ShowDialog<DialogResult>(desktop?.MainWindow);
                    task.ContinueWith(t =>
                    {
                        // Only OK is recorded; any other result leaves None, which is treated as a
                        // cancel.
                        if(t.Result == DialogResult.OK)
                            dialogResult = t.Result;
                        // Cancelling the token ends the nested loop whatever the result, so the
                        // method can continue.
                        cancelTokenSource.Cancel();
                    });
                });
                // Blocks this call while still pumping UI messages, which keeps the dialog
                // responsive until the token is cancelled.
                Dispatcher.UIThread.MainLoop(cancelTokenSource.Token);
            }

            if (dialogResult != DialogResult.OK)
                return;

            // From here on, ownerId is the owner picked in the dialog, and both new items are
            // placed under it.
            ownerId = viewModel.TableOwnerDataId;
            var tableName = viewModel.TableName;
            data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
            data.Value = tableName;
            AddNewData(data, ownerId);
            // Scope points at the owner the wizard was opened from, not the placement owner.
            data.TrySetDataPropertyValue("scope",ownerDataId);
            // Selected ids, if there are any, are stored as one separator-joined classifier value;
            // with none, the property is left unset.
            if (viewModel.SelectDataIds?.Count > 0)
                data.TrySetDataPropertyValue("classifier", string.Join(SplitCharConst.SEMICOLON, viewModel.SelectDataIds));
            FillDiagramInfo(data);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data);
            // The companion package is created under the same owner with the table's name, and it
            // gets its own tree node.
            var packageSchemaId = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.Metadata);
            var packageData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, packageSchemaId, ownerId);
            packageData.Value = tableName;
            AddNewData(packageData, ownerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(packageData);
        }

        /// <summary>
        /// Uses the same blocking dialog pattern as CreateMetricTableWizard. On OK it builds the
        /// item under the dialog's owner and copies table settings from the view model instead of
        /// the schema defaults; otherwise it returns null.
        /// </summary>
        private DataItem CreateStrategicDeploymentWizard(string ownerId)
        {
            DataItem newData = default;
            var viewModel = new StrategicDeploymentCreateWizardViewModel(SchemaId, ownerId);
            var DeployForm = new StrategicDeploymentCreateWizardView(viewModel);

            IClassicDesktopStyleApplicationLifetime desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var dialogResult = Ursa.Controls.DialogResult.None;
            using CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    var task = DeployForm.ShowDialog<DialogResult>(desktop?.MainWindow);
                    task.ContinueWith(t =>
                    {
                        if (t.Result == DialogResult.OK)
                            dialogResult = t.Result;
                        cancelTokenSource.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cancelTokenSource.Token);
            }

            if (dialogResult != DialogResult.OK)
                return newData;

            // The owner may differ from the one passed in; the item is created and registered
            // under the dialog's choice.
            ownerId = viewModel.OwnerId;
            newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
            newData.Value = viewModel.Caption;
            AddNewData(newData, ownerId);
            // These settings come from the wizard, not from InitDefaultProperty, which this path
            // never calls.
            newData.TrySetDataPropertyValue("rowElementType",viewModel.RowElementType);
            newData.TrySetDataPropertyValue("showScope",viewModel.ShowScope);
            newData.TrySetDataPropertyValue("showElementType",viewModel.ShowElementType);
            newData.TrySetDataPropertyValue("showFilter",viewModel.ShowFilter);
            newData.TrySetDataPropertyValue("hideColumn",viewModel.HideColumn);
            newData.TrySetDataPropertyValue("columnIds",viewModel.ColumnIds);
            // The selected rows are stored under "options".
            newData.TrySetDataPropertyValue("options",viewModel.SelectedRowData);

            return newData;
        }

        /// <summary>
        /// Works like CreateStrategicDeploymentWizard with the UAF view model and view. It returns
        /// null unless the dialog ends with OK on the UI thread.
        /// </summary>
        private DataItem CreateUAFTableWizardAsync(string ownerId)
        {
            DataItem newData = default;
            var viewModel = new UAFTableCreateWizardViewModel(SchemaId, ownerId);
            var uafForm = new UAFTableCreateWizardView(viewModel);

            IClassicDesktopStyleApplicationLifetime desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var dialogResult = Ursa.Controls.DialogResult.None;
            using CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    var task = uafForm.ShowDialog<DialogResult>(desktop?.MainWindow);
                    task.ContinueWith(t =>
                    {
                        if (t.Result == DialogResult.OK)
                            dialogResult = t.Result;
                        cancelTokenSource.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cancelTokenSource.Token);
            }

            if (dialogResult != DialogResult.OK)
                return newData;

            ownerId = viewModel.OwnerId;
            // viewModel.OwnerId equals the ownerId just assigned, so creation and registration use
            // the same owner.
            newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, viewModel.OwnerId);
            newData.Value = viewModel.Caption;
            AddNewData(newData, ownerId);
            newData.TrySetDataPropertyValue("rowElementType",viewModel.RowElementType);
            newData.TrySetDataPropertyValue("showScope",viewModel.ShowScope);
            newData.TrySetDataPropertyValue("showElementType",viewModel.ShowElementType);
            newData.TrySetDataPropertyValue("showFilter",viewModel.ShowFilter);
            newData.TrySetDataPropertyValue("hideColumn",viewModel.HideColumn);
            newData.TrySetDataPropertyValue("columnIds",viewModel.ColumnIds);
            newData.TrySetDataPropertyValue("options",viewModel.SelectedRowData);

            return newData;
        }

        #endregion
        
    }
}
