/*
 * After a value specification action is created from the toolbox, creates an OutputPin owned by it
 * and names the pin "result". It refreshes the pin's diagram caption and tree label, stores the
 * pin id in the action's "result" property, and marks the action edited in the tree.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class ValueSpecificationActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var result = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin")).CreateNew(data.Id);
        result.Value = "result";
        // The name is set first so that the caption and the tree node both show it.
        result.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { result });
        data.TrySetDataPropertyValue("result", result.Id);
        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
    }
}
