/*
 * After a toolbar creates an activity partition, refreshes the diagram element's stereotype
 * caption if the item has display stereotypes. It then adds a sibling lane or a sublane of a set
 * type to the swimlane, chosen by the element's type ID, and marks the tree node edited.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
	public class ActivityPartitionCreation:NonRelationalDataCreation
	{
		public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
		{
			if (data.TryGetDisplayStereotypes(out var pairs))
			{
				element.RefreshMapElement(MapRefreshFirstType.StereotypeCaption, MapRefreshSecondType.Normal,
					pairs.ToArray());
			}
			// Type IDs not listed add no lane; the listed ones are cast to VerticalSwimlane, so
			// their elements must be of that type.
			switch (element.TypeID)
			{
				case "10352":
					((VerticalSwimlane)element).CreateSibling(true, "10685");
					break;
				case "10687":
					((VerticalSwimlane)element).CreateSibling(true, "10686");
					break;
				case "10688":
					((VerticalSwimlane)element).CreateSublane("10685");
					break;
				case "10689":
					((VerticalSwimlane)element).CreateSublane("10686");
					break;
			}

			ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
		}
	}
}
