/*
 * Gives a newly placed start-object-behavior action an input pin named "object". The pin is
 * created under the action and its diagram caption and tree name are refreshed. Its id is stored
 * in the action's "object" property before the action is marked modified.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class StartObjectBehaviorActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var inputPinData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin")).CreateNew(data.Id);
        inputPinData.Value = "object";
        inputPinData.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { inputPinData });
        data.TrySetDataPropertyValue("object", inputPinData.Id);
        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
