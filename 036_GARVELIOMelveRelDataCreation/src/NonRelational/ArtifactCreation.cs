/*
 * After a toolbar places an artifact shape, finds the source of the first relation that targets
 * the shape's attach ID and links the artifact to it. A Component source gets a
 * ComponentRealization and a Node source gets a Deployment, and the shape's flags for leaving or
 * joining its parent structure are set to match. Both calls pass the source Id first, then the
 * artifact and source Ids in opposite orders.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class ArtifactCreation:NonRelationalDataCreation
{
	public override void SpecialProcessingAfterToolbuttonCreation(global::MelveRel.AppFrame.Interface.DataItem data, IElement element)
	{
		// A non-shape element, a shape with no attach ID, or an unmatched relation or source
		// returns early, so no link is made and the tree node is not marked edited.
		if (element is not IShape shape)
			return;

		if (string.IsNullOrEmpty(shape.AttachID))
			return;
		if (!SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(shape.AttachID, out var relations)) return;
		if (!SingleApp.Instance().CurrentWork.TryGetDataItem(relations[0].SourceId, out var source))
		{
			return;
		}
		if (CustomizationExtend.IsGeneralizationFrom(source.SchemaId,
			    CustomizationExtend.ToSchemaId("Component")))
		{
			DataCreationService.GetService<IRelationalDataCreation>(CustomizationExtend.ToSchemaId("ComponentRealization"))
				.CreateNew(source.Id, data.Id, source.Id);
			if (element is BaseMetaClass baseMeta)
			{
				baseMeta.SetAllowDagOutFromStruct(true);
			}
		}
		else if (CustomizationExtend.IsGeneralizationFrom(source.SchemaId,
			    CustomizationExtend.ToSchemaId("Node")))
		{
			DataCreationService.GetService<IRelationalDataCreation>(CustomizationExtend.ToSchemaId("Deployment"))
				.CreateNew(source.Id, source.Id, data.Id);
			if (element is BaseMetaClass baseMeta)
			{
				baseMeta.SetAllowAddedToParentStruct(false);
			}
		}

		ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
	}
}
