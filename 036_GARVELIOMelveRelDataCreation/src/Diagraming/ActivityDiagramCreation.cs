/*
 * Decides which element owns a new activity diagram, and after creation offers to show the owning
 * activity's parameter nodes on it. GetFixedBelongOfDiagram keeps the given owner when it is a
 * StructuredActivityNode, or a TestCase whose actual stereotype generalizes from Activity. In
 * every other case where the owner is found, it defers to the base rule.
 * SpecialProcessingAfterCreation looks at the new diagram's owner. If that owner is an Activity
 * with at least one ActivityParameterNode child, it opens a selection window and passes the chosen
 * entries to the canvas of the new diagram.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.DataCreation.Diagraming;

public class ActivityDiagramCreation : DiagramDataCreation
{
    public override string GetFixedBelongOfDiagram(string owner)
    {
        var beLongTo = owner;
        // An owner id that cannot be resolved is returned unchanged, without consulting the base
        // rule.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owner, out var dataItem))
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TestCase")))
            {
                // A TestCase keeps the diagram only if the metaclass and stereotype lookup
                // succeeds and the stereotype generalizes from Activity; otherwise control falls
                // through to the base rule below.
                if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork,
                        dataItem.Id, out var _, out var specialId, out var _))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(specialId,
                            CustomizationExtend.ToSchemaId("Activity")))
                    {
                        return beLongTo;
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StructuredActivityNode")))
            {
                return beLongTo;
            }

            beLongTo = base.GetFixedBelongOfDiagram(owner);
        }

        return beLongTo;
    }

    /// <summary>
    /// Declared async void, so the caller resumes at the first await and cannot observe when the
    /// window closes or whether it fails.
    /// </summary>
    public override async void SpecialProcessingAfterCreation(DataItem data)
    {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var parentDataItem))
        {
            if (parentDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
            {
                // With no parameter nodes to offer, no window is opened.
                if (!IsHaveDisplayedElements(parentDataItem))
                {
                    return;
                }

                var windowService = CommonServiceProvider.GetService<IWindowService>();
                var viewModel = new DisplayMapElementViewModel();
                viewModel.InitData(parentDataItem, true);
                var result = await windowService.ShowWindow<List<NestedStructureEntity>>(viewModel);
                // A null result or an empty selection leaves the diagram untouched; the canvas is
                // found by the new diagram's id, and nothing is shown if no canvas matches.
                if (result?.Count > 0)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(data.Id)?.DisplayElements(result);
                }
            }
        }
    }

    /// <summary>
    /// Returns true at the first owned child whose schema generalizes from ActivityParameterNode,
    /// and false when the child lookup fails or nothing matches; despite its name, the diagrams
    /// variable holds every owned child.
    /// </summary>
    private bool IsHaveDisplayedElements(DataItem parentData)
    {
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, parentData.Id, out var diagrams))
        {
            foreach (var data in diagrams)
            {
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
