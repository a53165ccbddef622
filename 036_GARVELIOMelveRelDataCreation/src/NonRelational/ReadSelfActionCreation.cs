/*
 * Gives a newly placed read-self action its output pin. A pin named "result" is created under the
 * action, and its diagram caption and tree name are refreshed. Its id is stored in the action's
 * "result" property before the action is marked modified.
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

public class ReadSelfActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var outputPinData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin")).CreateNew(data.Id);
        outputPinData.Value = "result";
        outputPinData.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { outputPinData });

        // The property holds the pin's id, not its name, which is what links the action to the
        // pin.
        data.TrySetDataPropertyValue("result", outputPinData.Id);

        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
