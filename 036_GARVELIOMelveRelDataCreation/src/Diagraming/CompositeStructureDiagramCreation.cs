/*
 * Chooses the owner of a new composite structure diagram. When that owner is a Class with
 * properties or ports, it lets the user pick which of them to show on the diagram. A Classifier
 * owner keeps the diagram, any other found item goes to the base rule, and an unknown id is
 * returned as given. After creation, the selection window is made blocking by running a nested
 * dispatcher loop until the window's task finishes. The picked entries then go to the global
 * diagram operations.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.DataCreation.Diagraming;

public class CompositeStructureDiagramCreation : DiagramDataCreation
{
    public override string GetFixedBelongOfDiagram(string owner)
    {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owner, out var dataItem))
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Classifier")))
            {
                // The lookup succeeded with owner, so this is the owner's own id.
                return dataItem.Id;
            }

            return base.GetFixedBelongOfDiagram(owner);
        }

        return owner;
    }

    /// <summary>
    /// Nothing here is awaited; the method runs to completion on the calling thread, blocking in
    /// the nested loop below while the window is open.
    /// </summary>
    public override async void SpecialProcessingAfterCreation(DataItem data)
    {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var parentDataItem))
        {
            if (parentDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
            {
                if (!IsHaveDisplayedElements(parentDataItem))
                {
                    return;
                }

                var windowService = CommonServiceProvider.GetService<IWindowService>();
                var viewModel = new DisplayMapElementViewModel();
                viewModel.InitData(parentDataItem, false);
                // Starts as an empty list, so a null window result or skipping the dispatcher
                // block leaves nothing to display.
                var result = new List<NestedStructureEntity>();
                using (var cts = new CancellationTokenSource())
                {
                    // Only on the UI thread: opening the window is posted to the queue, and
                    // MainLoop pumps messages until the continuation cancels the token. Off the UI
                    // thread no window is shown and result stays empty.
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        Dispatcher.UIThread.Post(() =>
                        {
                            windowService.ShowWindow<List<NestedStructureEntity>>(viewModel)
                                .ContinueWith(t =>
                                {
                                    // A non-null selection replaces the empty list, and the token
                                    // is cancelled either way so that the nested MainLoop returns.
                                    if (t.Result != null)
                                    {
                                        result = t.Result;
                                    } 
                                    cts.Cancel();
                                });
                        });

                        Dispatcher.UIThread.MainLoop(cts.Token);
                    }
                }

                if (result?.Count > 0)
                {
                    // Goes through the global DiagramOperate rather than a canvas looked up by the
                    // diagram id; if it is null, nothing is shown.
                    GlobalInterfaceController.Instance().DiagramOperate?.DisplayElements(result);
                }
            }
        }
    }

    /// <summary>
    /// 是否存在对应的属性和端口数据
    /// </summary>
    private bool IsHaveDisplayedElements(DataItem parentData)
    {
        // Owned children are checked first, then items inherited through generalization; true is
        // returned at the first Property or Port found in either set.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, parentData.Id, out var diagrams))
        {
            foreach (var data in diagrams)
            {
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    return true;
                }

                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    return true;
                }
            }
        }

        // If the data-item access service is unavailable, only the owned children count.
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
        {
            foreach (var data in access.GetInheritedDataItemsByGeneralization(parentData.Id))
            {
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    return true;
                }

                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
