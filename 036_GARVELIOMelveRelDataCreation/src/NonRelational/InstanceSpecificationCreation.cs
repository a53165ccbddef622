/*
 * Builds instance specifications and the slots that belong to them. When a toolbar-created item
 * has an empty classifier, a multi-selection dialog asks for classifier elements and stores their
 * ids. After toolbar creation, each parsed classifier id gives its owned and
 * generalization-inherited child items. Each property-derived item with a usable default value
 * gets a new slot under the instance, with a createRef relation from the property, a copy of the
 * default value, tree nodes and an entry for the diagram refresh. SetProperty blocks its caller
 * inside a nested dispatcher loop until the dialog closes, so CreateNewByToolbutton returns with
 * the classifier already written.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class InstanceSpecificationCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            DataItem newData = base.CreateNewByToolbutton(ownerId, toolBarButton, additionalSters);
            // The dialog opens only when the classifier property exists and is empty; a missing
            // property leaves the item as the base class created it.
            ExtendMethodService.TryGetDataProperty(newData, "classifier", out DataProperty property);
            if (property != null && string.IsNullOrEmpty(property.Value))
            {
                SetProperty(newData, toolBarButton.MapType);
            }
            return newData;
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // Collects one entry per created slot; the map element is refreshed with this array
            // even when it stays empty.
            List<PropertyItem> propertyItems = new List<PropertyItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var itemAccess) && ExtendMethodService.TryGetDataProperty(data, "classifier", out DataProperty property))
            {
                // If the classifier value does not parse into ids, no slots are made, but the
                // refresh below still runs.
                if (GeneralExtensionClass.IsGuids(property.Value, out List<string> ids))
                {
                    foreach (string id in ids)
                    {
                        // Owned children and inherited items are appended into one list without
                        // removing repeats.
                        List<DataItem> newDataItems = new List<DataItem>();
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(id, out List<DataItem> tmpChildDataItems))
                        {
                            newDataItems.AddRange(tmpChildDataItems);
                        }
                        newDataItems.AddRange(itemAccess.GetInheritedDataItemsByGeneralization(id));
                        foreach (DataItem tmpDataItem in newDataItems)
                        {
                            // A slot is made only for items whose schema generalizes from Property
                            // and whose default value resolves (see TryGetDefaultValueOfProperty).
                            if (tmpDataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false, false) && TryGetDefaultValueOfProperty(tmpDataItem, out DataItem defaultValue2))
                            {
                                // The slot is owned by the instance, and its schema may be a
                                // customized Slot subtype.
                                DataItem newValueSlot = SingleApp.Instance().CurrentWork.CreateInstance(GetCreatedSlotSchemaId(data), data.Id);
                                if (newValueSlot != null)
                                {
                                    newValueSlot.TrySetDataPropertyValue("definingFeature", tmpDataItem.Id);
                                    // Registration, relation, value copy and tree updates all
                                    // happen only when a package owner is found for the instance.
                                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.Id, out BusinessModel businessModel))
                                    {
                                        SingleApp.Instance().CurrentWork.AddNew(businessModel.Id, newValueSlot);
                                        DataRelation dataRelation = new DataRelation
                                        {
                                            SourceId = tmpDataItem.Id,
                                            TargetId = newValueSlot.Id,
                                            RelationType = "createRef"
                                        };
                                        SingleApp.Instance().CurrentWork.AddNew(businessModel.Id, dataRelation);
                                        // The default value is copied under the slot rather than
                                        // shared, and the slot's "value" points at the copy.
                                        DataItem valueData = defaultValue2.CopyNew(newValueSlot.Id);
                                        SingleApp.Instance().CurrentWork.AddNew(businessModel.Id, valueData);
                                        newValueSlot.TrySetDataPropertyValue("value", valueData.Id);
                                        // The slot is added as a tree child, while the value copy
                                        // is attached to its owner node.
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(newValueSlot, TreeOperate.AddChild);
                                        ProductTreeServiceProxyer.Instance().AddTreeNode(valueData, TreeOperate.AssociateOwner);
                                        propertyItems.Add(new PropertyItem(newValueSlot.Id, newValueSlot.Value, newValueSlot.GetCaptionOfAttachText()));
                                    }

                                }
                            }
                        }
                    }
                }
                element.RefreshMapElement(MapRefreshFirstType.SpecialProperty, MapRefreshSecondType.LayOutRelGeneProp, propertyItems.ToArray());
            }
            // Runs whether or not any slot was made or the services were available.
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
        }

        /// <summary>
        /// Returns true only when "defaultValue" names an existing item carrying a "value" or
        /// "instance" property. The out value can be set even when the result is false.
        /// </summary>
        private bool TryGetDefaultValueOfProperty(DataItem dataItem, out DataItem value)
        {
            value = null;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "defaultValue", out DataProperty property))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(property.Value, out var defaultValue))
                {
                    value = defaultValue;
                    if (ExtendMethodService.TryGetDataProperty(defaultValue, "value", out var _))
                    {
                        return true;
                    }
                    if (ExtendMethodService.TryGetDataProperty(defaultValue, "instance", out var _))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the first customization entry that is generalized from Slot for this item's schema,
        /// and falls back to the plain Slot schema id when the service is missing or the list is
        /// empty.
        /// </summary>
        private string GetCreatedSlotSchemaId(DataItem data)
        {
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access))
            {
                List<CustomizationItem> gens = access.GetCreateElementsByGeneralized(((DataProperty)data).SchemaId, new string[] { "Slot".ToSchemaId() });
                if (gens.Count > 0)
                {
                    return gens[0].Id;
                }
            }
            return "Slot".ToSchemaId();
        }

        /// <summary>
        /// A known map type yields a one-element filter, e.g. "10660" gives a list holding only the
        /// Node schema id.
        /// </summary>
        private List<string> GetFilterSchemaIds(string mapType, DataItem data)
        {
            List<string> filterSchemaIds = new List<string>();
            switch (mapType)
            {
                case "10657":
                    filterSchemaIds.Add("Component".ToSchemaId());
                    break;
                case "10658":
                    filterSchemaIds.Add("Artifact".ToSchemaId());
                    break;
                case "10659":
                    filterSchemaIds.Add("DeploymentSpecification".ToSchemaId());
                    break;
                case "10660":
                    filterSchemaIds.Add("Node".ToSchemaId());
                    break;
                case "10661":
                    filterSchemaIds.Add("ExecutionEnvironment".ToSchemaId());
                    break;
                case "10662":
                    filterSchemaIds.Add("Device".ToSchemaId());
                    break;
                default:
                    // Any other map type takes the data source type declared on the schema
                    // property that defines this item's classifier. A failed lookup or no matching
                    // schema property returns an empty list.
                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(data, "classifier", out var classifierProperty, false) && SingleApp.Instance().CurrentWork.TryGetInherentSchemaProperty(((DataProperty)data).SchemaId, out var properties))
                    {
                        SchemaPropertyItem item = properties.Find(o => o.Id == classifierProperty.SchemaId);
                        if (item != null)
                        {
                            filterSchemaIds.Add(item.Control.DataSourceType);
                        }
                    }
                    break;
            }
            return filterSchemaIds;
        }

        private void SetProperty(DataItem data, string mapType)
        {
            MultiSelectionViewModel viewModel = new MultiSelectionViewModel();
            viewModel.FilterSchemaIds = GetFilterSchemaIds(mapType, data);
            ProjectTreeMultiSelectionView frm = new ProjectTreeMultiSelectionView(viewModel);
            frm.Title = "选择元素";
            IClassicDesktopStyleApplicationLifetime desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Window mainWindow = desktop?.MainWindow;
            using CancellationTokenSource cts = new CancellationTokenSource();

            // Off the UI thread nothing is shown and the classifier stays empty.
            if (Dispatcher.UIThread.CheckAccess())
            {
                // Post queues the dialog, and MainLoop below pumps UI messages until cts is
                // cancelled. This keeps the caller waiting without freezing the interface.
                Dispatcher.UIThread.Post(() =>
                {
                    frm.ShowDialog<List<string>>(mainWindow).ContinueWith(t =>
                    {
                        if (t.Result != null)
                        {
                            // The continuation runs outside the UI thread, so the property write
                            // and tree update are marshalled back to it.
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                // Selected ids are joined with semicolons, e.g. ["a","b"] becomes
                                // "a;b".
                                data.TrySetDataPropertyValue("classifier", string.Join(";", t.Result));
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);

                            });
                        }
                        // Cancelled whether or not a selection was made, so closing the dialog
                        // always ends the nested loop.
                        cts.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
        }
    }
}
