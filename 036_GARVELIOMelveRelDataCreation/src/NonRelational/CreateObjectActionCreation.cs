/*
 * Completes a CreateObjectAction placed from the toolbar by giving it an OutputPin child named
 * "result" and storing that pin's id in the action's result property.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class CreateObjectActionCreation: NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            var outputPin = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OutputPin")).CreateNew(data.Id);
            // The pin is renamed after its creation service has already named it, so both the
            // diagram caption and the tree node name are refreshed to show "result".
            outputPin.Value = "result";
            outputPin.RefreshCaptionOfMapElement();
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(outputPin);
            ExtendMethodService.TrySetDataPropertyValue(data, "result", outputPin.Id);
        }
    }
}
