/*
 * Adds rows to a matrix-style table: the rows are chosen existing elements, newly created elements
 * or relations, classifier instances, or a dated metric instance, and the view model's main data
 * records which rows were added and in what order. Context-menu entries built by AddChildMenuItem
 * carry an action header and a schema id, and CreateReqDataByMenuItem routes them to the sibling,
 * child or end handlers. Those handlers pick an owner and then go to CreateRealtionDataItem or
 * CreateElement. The creation methods share the sortItems and addItems lists, which are stored as
 * ';'-joined strings in the "rowOrder" and "additionalElements" properties of MainData.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.Views;

using GARVELIO.MelveRel.Command.WholeCommand;
using Avalonia.Media;

using System.Windows.Input;

namespace GARVELIO.MelveRel.UI.ViewModels;

public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
{
    /// <summary>
    /// Because this is async void, a caller cannot await it, and work after the dialog's await runs
    /// after the caller has already returned.
    /// </summary>
    private async void CreateDictionaryRowData()
    {
        // The picker offers only data whose schema is in SameAsSchemaIds, so only rows of matching
        // kinds can be chosen.
        var dialog = new ProjectTreeMultiSelectionView(new MultiSelectionViewModel() { FilterSchemaIds = this.SameAsSchemaIds })
        {
            Title = "选择数据"
        };

        // The desktop main window is the dialog owner; when there is no classic desktop lifetime,
        // owner is null.
        var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // The result is null when the dialog is cancelled, and the method then does nothing.
        var result = await dialog.ShowDialog<List<string>>(owner);
        if (result != null)
        {
            // Ids are appended to both lists without checking whether the lists already hold them.
            // An empty selection still rewrites both properties and reloads.
            foreach (var item in result)
            {
                this.sortItems.Add(item);
                this.addItems.Add(item);
            }

            // Both lists are written straight to MainData as ';'-joined text, outside any
            // transaction. For example, addItems ["a","b"] is stored as "a;b".
            this.MainData.TrySetDataPropertyValue("additionalElements", string.Join(";", this.addItems));
            this.MainData.TrySetDataPropertyValue("rowOrder", string.Join(";", this.sortItems));
            // The table is rebuilt from the updated properties so that the picked rows appear.
            LoadDataSource();
        }
    }

    /// <summary>
    /// Chooses between item-flow creation and generic element creation. Only the schema of MainData
    /// decides this; the schema of the menu item does not.
    /// </summary>
    private void CreateRealtionDataItem(DataItem entity, CustomizationItem item)
    {
        if (_BaseTable == null) return;

        // Only the listed MainData schema ids go to CreateItemFlowData, and every other schema
        // goes to CreateElement.
        switch (this.MainData.SchemaId)
        {
            case "7055932d-77c7-416d-bde7-438a55fa9442":
            case "571c52d9-145f-49ea-8e15-c40a7340b737":
            case "6415822f-ab47-44b9-8823-0705b4197511":
            case "a9a11281-f7df-457e-8012-34f51cfa3f80":
            case "1dcaa92d-9b76-f5ad-4b5f-48fd1d81a454":
            case "05f0aba0-7ae9-4691-a73d-6fd7c9e36e9d":
            case "4dfed578-46d8-48e0-89e7-5475c581bd74":
            case "d6a5269e-0110-476f-b316-fdfc41eb21bf":
            case "31fc541a-f0cf-dce5-912e-52bd584182de":
            case "74c55a40-e117-3441-22c7-034432b3cab7":
            case "23b0b784-2883-429b-b0d2-31fdee3aceef":
            case "210338a5-18c1-4b23-b25a-6b69182ae3d2":
                CreateItemFlowData(entity, item);
                break;
            default:
                CreateElement(entity, item);
                break;
        }
    }

    /// <summary>
    /// Creates one element of the customization item's type, adds it as a table row, and records
    /// its id in the row lists. All of this is wrapped in one transaction command set.
    /// </summary>
    private async void CreateElement(DataItem entity, CustomizationItem item)
    {
        if (this._BaseTable == null) return;
        // This holds the owner id that the new element is created under.
        var dataItemId = string.Empty;

        DataItem dataItem;
        var MainDataItemSchemaId = MainData.SchemaId;

        // For the listed table schemas the owner is not taken from the menu context; the user
        // picks it in a single-selection tree dialog.
        switch (MainDataItemSchemaId)
        {
            case "646c0a52-43df-496a-bef0-ceee346d4fad":
            case "91af9612-f1af-58a9-77ed-4dd9bfc4a584":
            case "54d87ac9-e522-4a4f-8513-7bbad4e68b65":
            case "980d9166-6b24-4f19-a513-a5914b80583f":
            case "9570928a-69ca-4005-b507-f254a7835162":
            case "617ca899-59e3-4c6c-bc4e-380e6284f641":
            case "b777a2b8-2393-b2d9-bd56-5ea861d3c170":
            case "c5966b6b-4185-43a8-a219-15b76ae063ed":
            case "c5db6282-aab4-4ad8-90f0-6f2a8c06037b":
            case "418cd9e4-053c-4a06-a547-669c91e78e63":
            case "f68c8a1e-4449-48dc-b6f6-8b16779412f0":
            case "228ffd20-cd50-0666-126d-c79be65c21b6":
            case "d3964c03-f819-406a-ada3-1bff2661f530":
            case "79ca4514-0e0c-6c2e-9722-5cfe6712e081":
                var window = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel())
                {
                    Title = "选择所属元素"
                };
                var owner1 = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var result1 = await window.ShowDialog<string>(owner1);
                // On confirm, the picked id becomes the owner. On cancel, the method returns
                // before a transaction is begun, so nothing is created.
                if (result1 != null)
                {
                    dataItemId = result1;
                    break;
                }

                return;
            default:
                // For all other schemas, the element is created directly under the entity passed
                // in by the menu handler.
                dataItemId = entity.Id;
                break;
        }

        // The transaction opened here is closed at the end of the method whether or not creation
        // succeeds.
        WholeCommandService.Instance().BeginTransactionCommandSet("创建模型数据");
        // The creation service is looked up by the customization item's id, so the item decides
        // the kind of element that is created.
        dataItem = DataCreationService.GetService<INonRelationalDataCreation>(item.Id)
            .CreateNew(dataItemId, "", LogicalMark.None);
        if (dataItem != null)
        {
            var changePropertyInfos = new List<GARVELIO.MelveRel.Command.PropertyInfo>();
            // The row is added to the grid first. The id is then appended to both lists, so a new
            // element goes at the end of the row order.
            _BaseTable.AddRow(dataItem);
            this.sortItems.Add(dataItem.Id);
            this.addItems.Add(dataItem.Id);
            // GetPropertyInfo also writes the new value into MainData and refreshes its property
            // row, so these calls persist both lists.
            var nPropertyInfo1 = GetPropertyInfo("additionalElements", string.Join(";", this.addItems));
            if (nPropertyInfo1 != null)
            {
                changePropertyInfos.Add(nPropertyInfo1);
            }

            var nPropertyInfo2 = GetPropertyInfo("rowOrder", string.Join(";", this.sortItems));
            if (nPropertyInfo2 != null)
            {
                changePropertyInfos.Add(nPropertyInfo2);
            }

            // The matrix refresh command runs inside the open transaction, after the properties
            // are updated.
            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
        }

        WholeCommandService.Instance().EndTransactionCommandSet("");
        if (this._BaseTable != null)
        {
            // When this is the only row in the table, a full reload of the data source is done.
            if (_BaseTable.GetAllTableRows()?.Count == 1)
            {
                LoadDataSource();
            }
        }
    }

    /// <summary>
    /// Creates an instance of the classifier under Pentity and adds it to the table. The steps are
    /// the same as in CreateElement, plus naming and a classifier link.
    /// </summary>
    private void CreateInstance(DataItem Pentity, DataItem classifier)
    {
        if (this._BaseTable == null) return;
        // The system InstanceSpecification schema is the fallback. It is replaced when the
        // customization access offers a more specific instance type for the classifier's schema.
        var schemaId = CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.System);
        WholeCommandService.Instance().BeginTransactionCommandSet("创建实例数据");
        if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access))
        {
            var item = access.GetCreateInstanceSpecificationByClassifier(classifier.SchemaId);
            if (item != null)
            {
                schemaId = item.Id;
            }
        }

        var dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
            .CreateNew(Pentity.Id, "", LogicalMark.None);
        if (dataItem != null)
        {
            // The instance gets a name that is unique among its siblings of the same schema, taken
            // from GetIncrementName.
            dataItem.Value = GetIncrementName(dataItem);
            var changePropertyInfos = new List<GARVELIO.MelveRel.Command.PropertyInfo>();
            // The classifier link is set and the tree node name is refreshed before the row is
            // added, so the tree and the grid show the final name.
            dataItem.TrySetDataPropertyValue("classifier", classifier.Id);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
            _BaseTable.AddRow(dataItem);
            this.sortItems.Add(dataItem.Id);
            this.addItems.Add(dataItem.Id);
            var nPropertyInfo1 = GetPropertyInfo("additionalElements", string.Join(";", this.addItems));
            if (nPropertyInfo1 != null)
            {
                changePropertyInfos.Add(nPropertyInfo1);
            }

            var nPropertyInfo2 = GetPropertyInfo("rowOrder", string.Join(";", this.sortItems));
            if (nPropertyInfo2 != null)
            {
                changePropertyInfos.Add(nPropertyInfo2);
            }

            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
        }

        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    /// <summary>
    /// This returns null when MainData has no such property or the value is unchanged. Otherwise it
    /// writes newValue through the property's schema id, refreshes that row in the property panel,
    /// and returns the old and new values. The write happens as a side effect of the call.
    /// </summary>
    private GARVELIO.MelveRel.Command.PropertyInfo? GetPropertyInfo(string propertyName, string newValue)
    {
        string? oldValue = null;
        if (this.MainData.TryGetDataProperty(propertyName, out var dataProperty))
        {
            oldValue = dataProperty.Value;
        }

        // If the lookup fails, dataProperty is null, and this check stops the method before any
        // write.
        if (dataProperty == null || oldValue == newValue) return null;
        this.MainData.TrySetDataPropertyValueBy(dataProperty.SchemaId, newValue);
        GlobalInterfaceController.Instance().PropertyOperate
            .RefreshPropertyRow(dataProperty.SchemaId, null);
        return new GARVELIO.MelveRel.Command.PropertyInfo(dataProperty, oldValue, newValue);
    }

    /// <summary>
    /// Builds a default name from the caption of the item's customization or custom diagram, made
    /// unique among the owner's children of the same schema.
    /// </summary>
    private string GetIncrementName(DataItem? dataItem)
    {
        string? strName;
        var name = string.Empty;
        // Customization items are checked first, and custom diagrams only when no customization
        // item is found. If neither matches, the caption stays empty.
        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItem.SchemaId, out var item))
        {
            name = item.Caption;
        }
        else if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out var metaDiagram))
        {
            name = metaDiagram.Caption;
        }


        var ownerId = dataItem.OwnerId;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var ownerItem))
        {
            var index = 0;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out var items))
            {
                strName = name ?? "";
                // A numeric suffix is added until no sibling of the same schema has the name. For
                // example, with siblings "Block" and "Block1", the loop tries "Block", then
                // "Block1", and returns "Block2".
                while (items.Exists(o => o.Value == strName && o.SchemaId == dataItem.SchemaId))
                {
                    strName = $"{name}{++index}";
                }

                // With no clash, the caption is kept whole. For example, "Item10" comes back as
                // "Item10".
                return strName;
            }

            // When the owner exists but its child list can't be read, the bare caption is used
            // with no suffix.
            return name ?? "";
        }

        // When the owner is not found, the item keeps its current value.
        return dataItem.Value;
    }

    /// <summary>
    /// 动态增加菜单
    /// </summary>
    /// <param name="PMenuItem"></param>
    private void AddChildMenuItem(MenuItem PMenuItem)
    {
        // Builds one submenu entry per ElementTypeDic pair: the key is a schema id and the value
        // is the label shown. Exceptions are only written to the console.
        try
        {
            // With an empty dictionary neither branch runs and no entries are added. The
            // single-entry branch builds the same entry as one pass of the loop.
            if (ElementTypeDic.Count > 1)
            {

                foreach (var kv in ElementTypeDic)
                {
                    var menuItem = new MenuItem
                    {
                        Header = kv.Value,
                        Command = ReactiveCommand.Create<MenuItem>(CreateReqDataByMenuItem)
                    };
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(kv.Key, out var customizationItem))
                    {
                        menuItem.Icon = new Avalonia.Controls.Image
                        { Source = ProductImageService.Instance().GetImageBySchemaId(customizationItem.Id, 16) };
                    }

                    // The command parameter is a separate MenuItem whose Header is the parent
                    // menu's header (the action) and whose Tag is the schema id.
                    // CreateReqDataByMenuItem relies on this pairing.
                    var commandParameter = new MenuItem
                    {
                        Header = PMenuItem.Header,
                        Tag = kv.Key
                    };
                    menuItem.CommandParameter = commandParameter;
                    PMenuItem.Items.Add(menuItem);
                }
            }
            else if (ElementTypeDic.Count == 1)
            {
                var kv_item = ElementTypeDic.FirstOrDefault();
                var menuItem = new MenuItem
                {
                    Header = kv_item.Value,
                    Command = ReactiveCommand.Create<MenuItem>(CreateReqDataByMenuItem)
                };
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(kv_item.Key, out var customizationItem))
                {
                    menuItem.Icon = new Avalonia.Controls.Image
                    { Source = ProductImageService.Instance().GetImageBySchemaId(customizationItem.Id, 16) };
                }

                var commandParameter = new MenuItem
                {
                    Header = PMenuItem.Header,
                    Tag = kv_item.Key
                };
                menuItem.CommandParameter = commandParameter;
                PMenuItem.Items.Add(menuItem);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"AddChildMenuItem异常:{e.Message}");
        }
    }
    /// <summary>
    /// 根据菜单项创建需求数据
    /// </summary>
    /// <param name="menuItem"></param>
    private void CreateReqDataByMenuItem(MenuItem menuItem)
    {
        try
        {
            // The header here is the parent action's header copied into the command parameter, not
            // the label of the clicked entry.
            string? header = menuItem.Header?.ToString();
            if (!string.IsNullOrEmpty(header))
            {
                // Headers other than the three listed do nothing.
                switch (header)
                {
                    case "新建同级":
                        btnNewSibling_ItemClick(menuItem);
                        break;
                    case "新建子级":
                        btnNewChild_ItemClick(menuItem);
                        break;
                    case "末尾新建":
                        btnEndNew_ItemClick(menuItem);
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"CreateReqDataByMenuItem异常:{e.Message}");
        }
    }
    /// <summary>
    /// Creates a new element as a sibling of the selected row, under the owner of the selected
    /// item. When the table is empty, it uses the owner of MainData instead.
    /// </summary>
    private void btnNewSibling_ItemClick(MenuItem menuItem)
    {

        try
        {
            var ownerId = this.MainData.Id;
            var dataRows = _BaseTable.GetAllTableRows();

            // The pending parent row id is cleared first. It stays empty when the table has no
            // rows.
            _BaseTable.CreateTableDataPId = string.Empty; //责任人需求任务管理表清空
            //行数据大于0才进行下面判断
            if (dataRows?.Count > 0)
            {
                // When rows exist, a selected row is required. Without one, a message is shown and
                // nothing is created.
                if (_BaseTable == null || _BaseTable.CurrentSelectedRow == null)
                {
                    SysMessageBox.Show("请选择表格行数据", "提示");
                    return;
                }

                _BaseTable.IsCreateChildRow = false;

                // The selected row's parent id becomes the grid's current and creation parent, so
                // the new row is placed beside the selected one.
                var row = _BaseTable.GetSysRowByDataId(dataRows, _BaseTable.CurrentSelectedRow.DataId);
                ownerId = _BaseTable.CurrentSelectedRow.DataId;
                _BaseTable.CurrentSelectedRowId = row?.PID;
                _BaseTable.CreateTableDataPId = row?.PID;
            }

            // Both the selected item and its owner must resolve. The new data is created under
            // that owner.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var dataItem) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId,
                    out var parentDataItem))
            {
                var schemaId = menuItem.Tag?.ToString();
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaId,
                        out var customizationItem))
                {
                    // Relationship types go through CreateRealtionDataItem, and all other types go
                    // to CreateElement.
                    if (SingleApp.Instance().CurrentWork.IsRelationShip(customizationItem.Id))
                    {
                        CreateRealtionDataItem(parentDataItem, customizationItem);
                    }
                    else
                    {
                        CreateElement(parentDataItem, customizationItem);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"btnNewSibling_ItemClick异常:{e.Message}");
        }
    }

    /// <summary>
    /// Creates a new element under the selected row's item. When the table is empty, it uses the
    /// owner of MainData.
    /// </summary>
    private void btnNewChild_ItemClick(MenuItem menuItem)
    {
        

        try
        {
            var ownerId = this.MainData.OwnerId;

            //责任人需求任务管理表清空
            _BaseTable.CreateTableDataPId = string.Empty;

            if (_BaseTable.GetAllTableRows()?.Count > 0)
            {
                if (_BaseTable == null || _BaseTable.CurrentSelectedRow == null)
                {
                    SysMessageBox.Show("请选择表格行数据！", "提示");
                    return;
                }

                ownerId = _BaseTable.CurrentSelectedRow.DataId;

                // The selected row's data id is recorded as the parent row for the new table row.
                _BaseTable.CreateTableDataPId = ownerId;
            }

            // This flag is set in both cases, including when the table is empty, so the grid
            // treats the new row as a child.
            _BaseTable.IsCreateChildRow = true;

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var dataItem))
            {
                var schemaId = menuItem.Tag?.ToString();
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaId,
                        out var customizationItem))
                {
                    if (SingleApp.Instance().CurrentWork.IsRelationShip(customizationItem.Id))
                    {
                        CreateRealtionDataItem(dataItem, customizationItem);
                    }
                    else
                    {
                        CreateElement(dataItem, customizationItem);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"btnNewChild_ItemClick异常:{e.Message}");
        }
    }

    /// <summary>
    /// Creates data at the end of the table, always under the owner of MainData and regardless of
    /// any selection.
    /// </summary>
    private void btnEndNew_ItemClick(MenuItem menuItem)
    {
        if (_BaseTable == null) return;

        _BaseTable.CreateTableDataPId = string.Empty; //责任人需求任务管理表清空

        _BaseTable.IsCreateChildRow = false;

        if (SingleApp.Instance().CurrentWork.TryGetDataItem(this.MainData.OwnerId, out var parentDataItem))
        {
            {
                try
                {
                    var schemaId = menuItem.Tag?.ToString();
                    // A menu entry with no schema id tag does nothing.
                    if (string.IsNullOrEmpty(schemaId)) return;
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaId,
                            out var customizationItem))
                    {
                        if (SingleApp.Instance().CurrentWork.IsRelationShip(customizationItem.Id))
                        {
                            //创建关系
                            CreateRealtionDataItem(parentDataItem, customizationItem);
                        }
                        else
                        {
                            //创建元素
                            CreateElement(parentDataItem, customizationItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"btnEndNew_ItemClick异常:{e.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Creates a metric instance named from today's date for the classifiers listed on MainData,
    /// adds slots for their metric-related properties, and adds the instance as a table row.
    /// </summary>
    private void btnCalculateNew_ItemClick()
    {
        try
        {
            // The "classifier" property must hold at least one id for anything to be created.
            if (this.MainData.TryGetDataProperty("classifier", out var dataProperty) &&
                dataProperty.Value.IsGuids(out var classifierTrees) && classifierTrees?.Count > 0)
            {
                SyncDataToTable();
                //获取度量实例的宿主数据
                var ownerId = GetMetricInstanceOwnerData();

                var iLanguage = CustomizationExtend.ToSchemaId("MetricInstance", SchemaOrigin.System);
                // The date is formatted as year, month and day separated by spaces, and
                // GetMetricInstaceNameByDate then derives the final name from it.
                var time = DateTime.Now.ToString("yyyy MM dd");
                time = GetMetricInstaceNameByDate(time);
                // The instance is created under the owner returned by GetMetricInstanceOwnerData,
                // and its classifier property stores all classifier ids joined with ';'.
                var dataItem = DataCreationService.GetService<INonRelationalDataCreation>(iLanguage)
                    .CreateXmiNew(ownerId, "", time);
                dataItem.TrySetDataPropertyValue("classifier", string.Join(";", classifierTrees));
                ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem);

                foreach (var classifierTree in classifierTrees)
                {
                    if (DataAccessService.GetProxy()
                        .GetService<IDataItemAccess>(out var dataItemAccess))
                    {
                        // A classifier's properties are its own Property-typed children plus
                        // inherited items whose schema generalizes from Property.
                        var propertyDatas = dataItemAccess.GetChildDataItemsByGeneralSchemaId(classifierTree,
                            CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System), false, false);
                        var inheritedDataItems = dataItemAccess.GetInheritedDataItemsByGeneralization(classifierTree);
                        propertyDatas ??= new List<DataItem>();
                        foreach (var inherited in inheritedDataItems)
                        {
                            if (inherited.SchemaId.IsGeneralizationFrom(
                                    CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System), false, false))
                            {
                                propertyDatas.Add(inherited);
                            }
                        }

                        if (propertyDatas?.Count > 0)
                        {
                            // Properties whose caption is in this list are skipped, so no slots
                            // are made for them.
                            var exception = new List<string>
                            {
                                "ElementQuantity", "PassedElementQuantity",
                                "PassedElementPct", "coveringScope",
                                "type"
                            };
                            foreach (var propertyData in propertyDatas)
                            {
                                var caption = propertyData.Value;
                                if (exception.Contains(caption)) continue;
                                // A slot is created only for properties whose schema generalizes
                                // from MetricDefinition, ParameterDefinition or
                                // ValidationBasedMetricDefinition.
                                if (propertyData.SchemaId.IsGeneralizationFrom(
                                        CustomizationExtend.ToSchemaId("MetricDefinition", SchemaOrigin.System), false, false)
                                    || propertyData.SchemaId.IsGeneralizationFrom(
                                        CustomizationExtend.ToSchemaId("ParameterDefinition", SchemaOrigin.System), false, false)
                                    || propertyData.SchemaId.IsGeneralizationFrom(
                                        CustomizationExtend.ToSchemaId("ValidationBasedMetricDefinition", SchemaOrigin.System), false, false))
                                {
                                    CreateMetricInstanceSlots(propertyData, dataItem.Id, classifierTree);
                                }
                            }
                        }
                    }
                }

                if (this._BaseTable != null)
                {
                    // The columns are reset to the ClassifierDic keys before the row is added, so
                    // the new row lines up with the current columns.
                    this._BaseTable.ModifyTableColumns(this.ClassifierDic.Keys.ToList());
                    this._BaseTable.AddRow(dataItem);
                    var properties = new List<string>();
                    // The id is appended to the value stored in "additionalElements", not to
                    // addItems. The write is direct and has no transaction.
                    if (this.MainData.TryGetDataProperty("additionalElements",
                            out var oldPropertyData))
                    {
                        var values = oldPropertyData.Value.ToListBySplit(";").ToList();
                        properties.AddRange(values);
                    }

                    properties.Add(dataItem.Id);
                    this.MainData.TrySetDataPropertyValue("additionalElements",
                        string.Join(";", properties));
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"btnCalculateNew_ItemClick异常:{e.Message}");
        }
    }
}
