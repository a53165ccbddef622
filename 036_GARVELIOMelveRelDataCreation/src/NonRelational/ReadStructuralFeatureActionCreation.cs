/*
 * Gives a newly placed read-structural-feature action two pins: an output pin named "result" and
 * an input pin named "object". Each pin is created under the action, renamed on the diagram and in
 * the tree, and linked by id through the action property of the same name. The action is then
 * marked modified.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class ReadStructuralFeatureActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var outputPinData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin")).CreateNew(data.Id);
        outputPinData.Value = "result";
        // Value is set after CreateNew, so the diagram caption and tree label are refreshed to
        // show the new name.
        outputPinData.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { outputPinData });
        data.TrySetDataPropertyValue("result", outputPinData.Id);

        var inputPinData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin")).CreateNew(data.Id);
        inputPinData.Value = "object";
        inputPinData.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { inputPinData });
        data.TrySetDataPropertyValue("object", inputPinData.Id);

        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
