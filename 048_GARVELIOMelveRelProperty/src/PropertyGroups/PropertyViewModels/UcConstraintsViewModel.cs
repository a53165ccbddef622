/*
 * Lists the constraint items that point at the shown data item, and lets the user create, attach
 * or detach such constraints. Show stores the item in MainData and fills BaseTable with the items
 * associated with it by target, keeping those whose schema generalizes from Constraint. Every
 * command later reads MainData, so Show has to run before any of them. All three commands are
 * enabled only while IsReadOnly is false. Each edit runs inside a Begin/EndTransactionCommandSet
 * pair, writes the shown item's Id into the constraint's semicolon-separated constrainedElement
 * value, updates BaseTable row by row, and calls RefreshConstraint for the item's diagram
 * elements.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Avalonia.Controls.Primitives;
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
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

public class UcConstraintsViewModel : BasePropertyItemViewModel
{
    #region 属性

    /// <summary>
    /// Table of constraint rows. Show copies the read-only flag into it, and each edit adds or
    /// removes single rows here instead of reloading the whole table.
    /// </summary>
    public UcConstraintsTableViewModel BaseTable { get; set; }
    /// <summary>
    /// The item whose constraints are shown. It is cast to DataProperty wherever its Id, OwnerId or
    /// SchemaId is needed.
    /// </summary>
    private DataItem MainData;
    private ReactiveCommand<Button, Unit> CreateCommand { get; set; }
    private ReactiveCommand<Unit, Unit> ApplyCommand { get; set; }
    private ReactiveCommand<Unit, Unit> UnApplyCommand { get; set; }

    #endregion 属性

    #region 方法

    /// <inheritdoc />
    public override string Key => "UcConstraints";

    public UcConstraintsViewModel()
    {
        BaseTable = new UcConstraintsTableViewModel();
        // Each command's can-execute stream negates IsReadOnly, so setting that flag enables or
        // disables all three commands at once.
        CreateCommand = ReactiveCommand.Create<Button>(CreateontextMenu,
            this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        ApplyCommand = ReactiveCommand.Create(ApplyAsync, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        UnApplyCommand = ReactiveCommand.Create(UnApply, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
    }

    /// <summary>
    /// MainData must be assigned here before any command runs, since the commands cast it without
    /// checking for null.
    /// </summary>
    public override void Show(DataItem dataItem, bool readOnly)
    {
        IsReadOnly = readOnly;
        BaseTable.IsReadOnly = readOnly;
        MainData = dataItem;
        ShowConstraints(dataItem, readOnly);
    }

    /// <summary>
    /// 显示
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="readOnly"></param>
    public void ShowConstraints(DataItem dataItem, bool readOnly)
    {
        // If the data-access service is not available, results stays empty and the table is
        // initialised with no rows.
        var results = new List<DataItem>();
        if (DataAccessService.GetProxy()
            .GetService<IDataItemAccess>(out var access))
        {
            // A null or empty answer leaves results empty.
            var assciates = access.GetAssociatedDataItemByTarget(((DataProperty)dataItem).Id);
            if (assciates?.Count > 0)
            {
                foreach (var item in assciates)
                {
                    // Keeps only items whose SchemaId IsGeneralizationFrom the Constraint schema
                    // id; other associated items are dropped.
                    if (((DataProperty)item).SchemaId.IsGeneralizationFrom(
                            CustomizationExtend.ToSchemaId("Constraint")))
                    {
                        results.Add(item);
                    }
                }
            }
        }

        BaseTable.InitTable(dataItem, null, null, results);
    }

    /// <summary>
    /// Builds a fresh context menu on each click, with one entry for each of the four listed
    /// schemas that the current work resolves to a customization item. Unresolved schema ids are
    /// skipped, and if the customization service is missing the menu opens empty.
    /// </summary>
    private void CreateontextMenu(Button btn)
    {
        var contextMenu = new ContextMenu();
        if (DataAccessService.GetProxy()
            .GetService<ICustomizationAccess>(out var access))
        {
            List<CustomizationItem> customizationItems = [];
            List<string> ids =
            [
                CustomizationExtend.ToSchemaId("Constraint"),
                CustomizationExtend.ToSchemaId("DurationConstraint"),
                CustomizationExtend.ToSchemaId("InteractionConstraint"),
                CustomizationExtend.ToSchemaId("TimeConstraint")
            ];
            foreach (var item in ids)
            {
                if (SingleApp.Instance()
                        .CurrentWork.TryGetCustomizationItem(item, out var customizationItem1))
                {
                    customizationItems.Add(customizationItem1);
                }
            }

            foreach (var item in customizationItems)
            {
                var menuItems = contextMenu.Items;
                // Each entry captures its own item, so choosing it calls AddNewItem with that
                // item's schema id.
                var menuItem = new MenuItem
                {
                    Header = item.Caption,
                    Icon = ImageProvider.Instance().GetImageBy(item.Id),
                    Command =
                        ReactiveCommand.Create(() => { AddNewItem(item.Id); })
                };
                menuItems.Add(menuItem);
            }
        }

        contextMenu.PlacementTarget = btn;
        contextMenu.Open(btn);
    }

    /// <summary>
    /// Lets the user pick existing constraints in a tree dialog filtered to the Constraint schema,
    /// and links each picked constraint to MainData.
    /// </summary>
    private async void ApplyAsync()
    {
        var view = new ProjectTreeMultiSelectionView
        (
            new MultiSelectionViewModel()
            {
                FilterSchemaIds = [CustomizationExtend.ToSchemaId("Constraint")]
            })
        {
            Title = "选择约束"
        };
        var result = await view.ShowDialog<List<string>>(
          (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        // A null or empty selection ends here without opening a transaction.
        if (result != null)
        {
            var ids = result;
            if (ids?.Count > 0)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("应用约束");
                // Except skips picked ids already returned by GetAllRows and drops duplicate
                // picks, so applying the same constraint twice adds no second row. Ids the current
                // work cannot resolve are skipped inside the loop.
                var rows = BaseTable.GetAllRows();
                foreach (var item in ids.Except(rows).ToList())
                {
                    if (SingleApp.Instance()
                            .CurrentWork.TryGetDataItem(item, out var dataItem1))
                    {
                        if (dataItem1.TryGetDataProperty(
                                "constrainedElement", out var prop))
                        {
                            // Example: a constrainedElement of "a;b" with MainData Id "c" becomes
                            // "a;b;c". If "c" is already present, the value is left as is, but the
                            // refresh and AddRow below still run.
                            var dataIds = new List<string>();
                            var idArray = prop.Value.ToListBySplit(";");
                            if (idArray is { Length: > 0 })
                            {
                                dataIds = idArray.ToList();
                            }

                            if (!dataIds.Contains(((DataProperty)MainData).Id))
                            {
                                dataIds.Add(((DataProperty)MainData).Id);
                                dataItem1.TrySetDataPropertyValue(
                                    "constrainedElement", string.Join(";", dataIds));
                            }
                        }
                        else
                        {
                            // When the item has no constrainedElement property, the value is set
                            // to MainData's Id alone.
                            dataItem1.TrySetDataPropertyValue(
                                "constrainedElement", ((DataProperty)MainData).Id);
                        }

                        RefreshConstraint();
                        BaseTable.AddRow(dataItem1);
                    }
                }

                WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
            }
        }
    }

    /// <summary>
    /// Detaches the selected constraint by removing MainData's Id from its constrainedElement list;
    /// for example, "a;c" becomes "a" when the Id is "c". List.Remove drops only the first
    /// occurrence. The row is deleted only when the item is found and its list is non-empty;
    /// otherwise the transaction opens and closes with no change.
    /// </summary>
    private void UnApply()
    {
        var row = BaseTable.GetSelectRow();
        if (row != null)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("解除应用约束");
            if (SingleApp.Instance()
                    .CurrentWork.TryGetDataItem(row.DataId, out var data) &&
                data.TryGetDataProperty(
                    "constrainedElement", out var prop1) &&
                prop1.Value.ToListBySplit(";").ToList() is { Count: > 0 } ls)
            {
                ls.Remove(((DataProperty)MainData).Id);
                data.TrySetDataPropertyValue(
                    "constrainedElement", string.Join(";", ls));
                BaseTable.DeleteRow(row);
                RefreshConstraint();
            }

            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
        }
    }

    /// <summary>
    /// Creates a constraint of the chosen schema under MainData's OwnerId, links it to MainData
    /// through constrainedElement, adds its row and exposes it as NewDataItem. When creation
    /// returns null, only the transaction is opened and closed.
    /// </summary>
    private void AddNewItem(string schemaId)
    {
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
            var extendData = DataCreationService.GetService<INonRelationalDataCreation>
                    (schemaId)
                .CreateNew(((DataProperty)MainData).OwnerId);
            if (extendData != null)
            {
                extendData.TrySetDataPropertyValue(
                    "constrainedElement", ((DataProperty)MainData).Id);
                RefreshConstraint();
                BaseTable.AddRow(extendData);
                NewDataItem = extendData;
            }

            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
        }
    }

    /// <summary>
    /// Acts only when MainData's schema generalizes from one of the four listed schemas; for any
    /// other schema nothing happens. In that case each main element item of MainData is transformed
    /// into a diagram element and asked to refresh its constraints with OperType.Create, and a null
    /// Transform result is skipped by the null-conditional call.
    /// </summary>
    private void RefreshConstraint()
    {
        if (new[]
            {
                CustomizationExtend.ToSchemaId("Block"),
                CustomizationExtend.ToSchemaId("ConstraintProperty"),
                CustomizationExtend.ToSchemaId("InteractionUse"),
                CustomizationExtend.ToSchemaId("CallBehaviorAction")
            }.Any(id => ((DataProperty)MainData).SchemaId.IsGeneralizationFrom(id)))
        {
            if (MainData.TryGetMainElementItems(
                    out var mainElementItems))
            {
                List<ElementItem> elementItems1 = null;
                foreach (var item in mainElementItems)
                {
                    var elements = new List<global::MelveRel.DiagramMap.Core.Interface.IElement>();
                    if (SingleApp.Instance()
                            .CurrentWork.TryGetChildElementItems(item, out elementItems1))
                    {
                        foreach (var childElement in elementItems1)
                        {
                            if (childElement.ElementType == null)
                            {
                                elements.Add(childElement.Transform());
                            }
                        }
                    }

                    var element = item.Transform();
                    element?.RefreshConstraint(
                        global::MelveRel.DiagramMap.Core.Common.OperType.Create);
                }
            }
        }
    }

    #endregion 方法
}
