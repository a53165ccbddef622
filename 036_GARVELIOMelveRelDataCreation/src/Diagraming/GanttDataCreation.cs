/*
 * Creates Gantt chart diagram items. For five built-in schema ids, CreateNew resolves (and may
 * first create) a parent of the configured fixed type. It then creates the item with an
 * incremented name, registers it and seeds default properties. Any other schema id is looked up as
 * a custom diagram definition and, if it is a DiagramGantt, created through a modal wizard. Every
 * item that is created then gets diagram info, a back/forward id and a product tree node.
 * CreateXmiNew returns null for every input.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.DataCreation.Diagraming;

public class GanttDataCreation : DataCreation, IDiagramingDataCreation
{
    public DataItem CreateNew(string ownerId, string name = "")
    {
        DataItem data = null;
        switch (SchemaId)
        {
            case "43b741a7-9be0-4bcb-9c05-7cbf391ee458":
            case "A837502A-D4B8-4FFC-AB82-687EF053B975":
            case "b39a22e5-133b-1992-3b3e-982c905ebefc":
            case "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b":
            case "D6288B47-FE51-4E34-8CC2-C4112AC46F1C":
                // May create a new parent element first, so beLongTo can differ from ownerId.
                var beLongTo = GetFixedBelongOfDiagram(ownerId);
                data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, beLongTo);
                // The name is assigned before AddNewData, so the item is registered already named.
                data.Value = GetIncrementName(data);
                AddNewData(data, beLongTo);
                InitDefaultProperty(data);
                break;
            default:
                {
                    // If the lookup fails or the definition is not a DiagramGantt, data stays null
                    // and the method returns null without any of the steps below.
                    if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, SchemaId, out var customDiagram))
                    {
                        if (customDiagram is DiagramGantt diagramGantt)
                        {
                            data = CreateGanttWizard(diagramGantt, ownerId);
                        }
                    }

                    break;
                }
        }

        // Runs for both branches, after the item and its properties exist.
        if (data != null)
        {
            FillDiagramInfo(data);
            AddBackForwardDiagramId(data);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data);
        }

        return data;
    }

    /// <summary>
    /// Shows the wizard as a modal dialog and blocks in a nested dispatcher loop until it closes.
    /// result stays None unless the dialog returns OK. Off the UI thread no dialog is shown and
    /// null is returned.
    /// </summary>
    private DataItem? CreateGanttWizard(DiagramGantt diagramGantt, string ownerId)
    {
        DataItem data = null;
        var viewModel = new GanttChartCreateWizardViewModel(diagramGantt, ownerId);
        var view = new GanttChartCreateWizardView(viewModel);
        // Null when the application lifetime is not a classic desktop one; the value is passed to
        // ShowDialog as is.
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        DialogResult result = DialogResult.None;
        using (var cts = new CancellationTokenSource())
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    view.ShowDialog<DialogResult>(window).ContinueWith(t =>
                    {
                        if (t.Result == DialogResult.OK)
                        {
                            result = t.Result;
                        }

                        cts.Cancel();
                    });
                });

                Dispatcher.UIThread.MainLoop(cts.Token);
            }
        }

        if (result == DialogResult.OK)
        {
            // The item is parented to the wizard's ParentId, while AddNewData receives the ownerId
            // originally passed in.
            data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, viewModel.ParentId);
            data.Value = viewModel.Name;
            AddNewData(data, ownerId);
            // Fills the same property keys that InitDefaultProperty sets, but with the values
            // chosen in the wizard.
            data.TrySetDataPropertyValue("entryData", viewModel.EntryData);
            data.TrySetDataPropertyValue("entryElementType", viewModel.EntryElementType);
            data.TrySetDataPropertyValue("provisionBarColor", viewModel.ProvisionBarColor);
            data.TrySetDataPropertyValue("showHorizontalGridLines", viewModel.ShowHorizontalGridLines);
            data.TrySetDataPropertyValue("provisionBarLabeling", viewModel.ProvisionBarLabeling);
            data.TrySetDataPropertyValue("showElementIcons", viewModel.ShowElementIcons);
            data.TrySetDataPropertyValue("columnIds", viewModel.ColumnIds);
        }

        return data;
    }

    public DataItem? CreateXmiNew(string ownerId, string name = "", string dataId = "")
    {
        return null;
    }

    /// <summary>
    /// Acts only when the item's schema resolves to a DiagramGantt definition. Boolean defaults are
    /// stored as the strings produced by bool.ToString, that is "False" and "True", and entryData
    /// starts empty.
    /// </summary>
    public void InitDefaultProperty(DataItem dataItem)
    {
        if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customDiagram))
        {
            if (customDiagram is DiagramGantt diagramGantt)
            {
                dataItem.TrySetDataPropertyValue("entryElementType", diagramGantt.EntryElementType);
                dataItem.TrySetDataPropertyValue("provisionBarColor", "");
                dataItem.TrySetDataPropertyValue("showHorizontalGridLines", false.ToString());
                dataItem.TrySetDataPropertyValue("provisionBarLabeling", "在条内带图标");
                dataItem.TrySetDataPropertyValue("showElementIcons", true.ToString());
                // The five built-in schema ids handled by CreateNew get a different default column
                // list from all other Gantt schemas.
                if (dataItem.SchemaId == "A837502A-D4B8-4FFC-AB82-687EF053B975"
                    || dataItem.SchemaId == "D6288B47-FE51-4E34-8CC2-C4112AC46F1C"
                    || dataItem.SchemaId == "b39a22e5-133b-1992-3b3e-982c905ebefc"
                    || dataItem.SchemaId == "43b741a7-9be0-4bcb-9c05-7cbf391ee458"
                    || dataItem.SchemaId == "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b")
                {
                   dataItem.TrySetDataPropertyValue("columnIds", "配置版本;");
                }
                else
                {
                    dataItem.TrySetDataPropertyValue("columnIds", "名称;");
                }

                dataItem.TrySetDataPropertyValue("entryData", string.Empty);
            }
        }
    }

    /// <summary>
    /// 特殊处理ParentID
    /// </summary>
    private string GetFixedBelongOfDiagram(string owner)
    {
        // Asks the customization service for the owner type this schema requires. If the owner
        // exists and does not generalize from that type, a new element of that type is created
        // under the owner, and its id is returned. The owner is returned unchanged when the
        // service is missing, no type is configured, the owner is not found, or the creation
        // returns null.
        var beLongTo = owner;
        if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customAccess))
        {
            var belongType = customAccess.GetFixedBelongTypeOfDiagram(SchemaId);
            if (!string.IsNullOrEmpty(belongType))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, beLongTo, out var dataItem))
                {
                    if (!dataItem.SchemaId.IsGeneralizationFrom(belongType))
                    {
                        var parentData = DataCreationService.GetService<INonRelationalDataCreation>(belongType).CreateNew(owner);
                        if (parentData != null)
                        {
                            beLongTo = parentData.Id;
                        }
                    }
                }
            }
        }

        return beLongTo;
    }
}
