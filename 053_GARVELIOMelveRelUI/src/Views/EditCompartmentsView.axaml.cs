/*
 * Lets the user choose which owned and inherited items, constraints and tagged values an element
 * shows in its compartments. InitData sorts the owner's items by schema into one list model per
 * category, each split into shown (Selecteds) and hidden (Hidens) name maps keyed by id, then
 * hides tabs the owner's schema has no compartment for. The OK handler turns the shown keys back
 * into DataItem and DataProperty objects in the three public lists and closes with true, while
 * Cancel closes without filling them. InitData must run before OK, since both read the element it
 * stores.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.Views;

public partial class EditCompartmentsView : ReactiveWindow<EditCompartmentsViewModel>
{
    /// <summary>
    /// The element passed to InitData; its data item supplies tagged values on load and is read
    /// again on OK to resolve the chosen ones.
    /// </summary>
    private IElement element;
    /// <summary>
    /// Set only by the OK handler and null until then; holds the chosen items of every category
    /// except constraints and tagged values.
    /// </summary>
    public List<DataItem> Selecteds { get; private set; }
    /// <summary>
    /// Chosen items of the constraint category, kept apart from Selecteds; also set only on OK.
    /// </summary>
    public List<DataItem> Constraints { get; private set; }
    /// <summary>
    /// Properties of the element's data item whose schema ids were left shown in the tagged-value
    /// list; set only on OK.
    /// </summary>
    public List<DataProperty> TaggedValues { get; private set; }
    public EditCompartmentsView()
    {
        InitializeComponent();
        // The 'as' cast leaves ViewModel null when DataContext is not an
        // EditCompartmentsViewModel, and both the loaders and the OK handler read ViewModel
        // without a check.
        this.ViewModel = DataContext as EditCompartmentsViewModel;
    }

    /// <summary>
    /// ownerId names the item whose inherited items, constraints and children are listed, and
    /// selected decides which of them start shown. Each load writes into dictionaries keyed by id,
    /// so an id met in a later load replaces the name from an earlier one, for example an inherited
    /// "^x" entry becomes plain "x" if the same id comes back as a child.
    /// </summary>
    public void InitData(string ownerId, List<DataItem> selected, List<DataProperty> taggedValues, IElement map)
    {
        this.element = map;
        // Inherited items, tagged values and constraints all come through the data-item service;
        // if it is not available, only the child items below are listed.
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
        {
            // Inherited items are loaded first and are the only ones given the "^" prefix.
            this.LoadDatas(access.GetInheritedDataItemsByGeneralization(ownerId), selected, true);

            this.LoadTaggedValues(taggedValues);

            this.LoadDatas(access.GetContraintsBy(ownerId), selected, false);
        }

        // Child items of the owner in the current work are loaded last, so they win over any
        // earlier entry with the same id.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out var childDataItem))
        {
            this.LoadDatas(childDataItem, selected, false);
        }

        //过滤
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out var item))
        {
            // The compartment definitions for the owner's schema decide which category tabs stay
            // visible.
            var compaments = CompartmentTypeDefinition.Instance().GetIteratorBy(item.SchemaId);
            foreach (TabItem? page in this.tabCtrl.Items)
            {
                // These two literal headers are never hidden, whatever compartments the schema
                // defines.
                if (page.Header.ToString() == "约束" || page.Header.ToString() == "标签值") continue;
                // A tab stays visible when its header contains any compartment name as a
                // substring; for example, a compartment named "Port" keeps every tab whose header
                // contains that text. Tabs are only ever hidden here, never shown again.
                if (!compaments.Exists(o => page.Header.ToString().Contains(o.CompartName)))
                {
                    page.IsVisible = false;
                }
            }
        }
    }

    /// <summary>
    /// Each item goes into at most one category: the first branch whose schema the item's schema
    /// generalizes from wins, and an item matching none is skipped. So Port must stay after
    /// FullPort and ProxyPort, and Property after the specific property kinds; moving a general
    /// check up would pull in items that also match a specific one.
    /// </summary>
    private void LoadDatas(List<DataItem> dataItems, List<DataItem> selected, bool isInherit)
    {
        // For example, an inherited item named Speed is shown as "^Speed"; the Constraint and Slot
        // branches never use the prefix.
        string prefix = isInherit ? "^" : "";
        foreach (var dataItem in dataItems)
        {
            // The text shown is the product-tree node name looked up by id, not a field of the
            // item.
            var name = ProductTreeServiceProxyer.Instance().GetTreeNodeName(dataItem.Id);
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Measurement"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsMeasurementModel;
                // Membership uses List.Contains, so it relies on DataItem's equality; a matching
                // item goes in Selecteds, any other in Hidens.
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsPartModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReferenceProperty"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsRefModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowProperty"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsFlowModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintProperty"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsConstraintProModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintParameter"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsConsParamModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueProperty"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsValueModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FullPort"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsFullModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ProxyPort"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsProxyModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsPortModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsPropertyModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Reception"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsReceptionModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation"), false, false))
            {
                UCCompartmentsModel model = ViewModel.UcCompartmentsOperationModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = prefix + name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = prefix + name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false, false))
            {
                // Constraint items feed the separate Constraints list on OK and are shown without
                // the prefix.
                UCCompartmentsModel model = ViewModel.UcCompartmentConstraintModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = name;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot"), false, false))
            {
                // Slot items are also shown without the prefix, but their selections join
                // Selecteds on OK.
                UCCompartmentsModel model = ViewModel.UcCompartmentsSlotModel;
                if (selected.Contains(dataItem))
                {
                    model.Selecteds[dataItem.Id] = name;
                }
                else
                {
                    model.Hidens[dataItem.Id] = name;
                }
            }
        }
    }

    /// <summary>
    /// Adds entries only when the element's data item uses the List tagged-value style; otherwise
    /// the model stays empty. Entries are keyed by schema id rather than item id, and the passed
    /// list is matched on SchemaId alone.
    /// </summary>
    private void LoadTaggedValues(List<DataProperty> selected)
    {
        UCCompartmentsModel model = ViewModel.UcCompartmentsTaggedValueModel;
        if (this.element.TryGetDataItem(out var item))
        {
            if (item.GetTaggedValueStyle() == TaggedValueStyle.List)
            {
                // Only properties in the ExtSpecified state are candidates.
                foreach (DataProperty pro in item.DataProperties.FindAll(o => o.State == ArtDataStatus.ExtSpecified))
                {
                    if (string.IsNullOrEmpty(pro.Value)) continue;

                    // A value equal to its schema property's default is skipped, for example "0"
                    // against a default of "0"; when no schema property is found, the value is
                    // kept.
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, pro.SchemaId, out var schemaPro))
                    {
                        if (schemaPro.DefaultValue == pro.Value) continue;
                    }

                    if (selected.Exists(o => o.SchemaId == pro.SchemaId))
                    {
                        // The shown text comes from GetTextOfTaggedValue, while the key stays the
                        // schema id that OK uses to find the property again.
                        model.Selecteds[pro.SchemaId] = pro.GetTextOfTaggedValue();
                    }
                    else
                    {
                        model.Hidens[pro.SchemaId] = pro.GetTextOfTaggedValue();
                    }
                }
            }
            else
            {
                //手工维护
            }
        }
    }

    /// <summary>
    /// Rebuilds the three public lists from whatever each model holds in Selecteds at the time of
    /// the click, so items moved between lists in the dialog are reflected here.
    /// </summary>
    private void ButtonOK_Click(object sender, RoutedEventArgs e)
    {
        Selecteds = new List<DataItem>();
        Constraints = new List<DataItem>();
        TaggedValues = new List<DataProperty>();

        // Every category except constraints and tagged values is merged into one key-to-name
        // dictionary; only the keys are used afterwards.
        foreach (var item in ViewModel.UcCompartmentsConsParamModel.Selecteds
            .Union(ViewModel.UcCompartmentsConstraintProModel.Selecteds)
            .Union(ViewModel.UcCompartmentsFlowModel.Selecteds)
            .Union(ViewModel.UcCompartmentsFullModel.Selecteds)
            .Union(ViewModel.UcCompartmentsMeasurementModel.Selecteds)
            .Union(ViewModel.UcCompartmentsOperationModel.Selecteds)
            .Union(ViewModel.UcCompartmentsPartModel.Selecteds)
            .Union(ViewModel.UcCompartmentsPortModel.Selecteds)
            .Union(ViewModel.UcCompartmentsPropertyModel.Selecteds)
            .Union(ViewModel.UcCompartmentsProxyModel.Selecteds)
            .Union(ViewModel.UcCompartmentsReceptionModel.Selecteds)
            .Union(ViewModel.UcCompartmentsRefModel.Selecteds)
            .Union(ViewModel.UcCompartmentsSlotModel.Selecteds)
            .Union(ViewModel.UcCompartmentsValueModel.Selecteds)
            .ToDictionary(o => o.Key, o => o.Value))
        {
            // An id that no longer resolves in the current work is dropped without notice.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Key, out var dataItem))
            {
                this.Selecteds.Add(dataItem);
            }
        }
        foreach (var item in ViewModel.UcCompartmentConstraintModel.Selecteds)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Key, out var dataItem))
            {
                this.Constraints.Add(dataItem);
            }
        }
        // If the element has no data item, TaggedValues stays empty even when values were chosen.
        if (this.element.TryGetDataItem(out var drawEle))
        {
            foreach (var item in ViewModel.UcCompartmentsTaggedValueModel.Selecteds)
            {
                // Find returns the first property with that schema id, so only one property is
                // taken per chosen key.
                var tgv = drawEle.DataProperties.Find(o => o.SchemaId == item.Key);
                if (tgv != null)
                {
                    this.TaggedValues.Add(tgv);
                }
            }
        }
        // Closing with true is how the caller can tell the lists were filled.
        Close(true);
    }

    private void ButtonCancle_Click(object sender, RoutedEventArgs e)
    {
        // Leaves the public lists as they were, null if OK was never clicked.
        Close();
    }
}
