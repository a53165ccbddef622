/*
 * After a toolbar creates an add-structural-feature-value action, creates an InputPin owned by the
 * action through the InputPin creation service and names it "object". It refreshes the pin's
 * diagram caption and tree name, stores the pin Id in the action's object property, and marks the
 * action's tree node edited.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class AddStructuralFeatureValueActionCreation:NonRelationalDataCreation
{
	public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
	{
		var pin = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin")).CreateNew(data.Id);
		pin.Value = "object";
		pin.RefreshCaptionOfMapElement();
		ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(pin);
		data.TrySetDataPropertyValue("object",pin.Id);
		ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
		
	}
}
