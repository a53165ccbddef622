/*
 * After a toolbar draws an object flow line, adds end ports where the line meets actions and
 * copies a missing type between pin ends. SpecialProcessingAfterCreation is empty, so plain
 * creation gets none of this.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
	public class ObjectFlowCreation:RelationalDataCreation
	{
		public override void SpecialProcessingAfterCreation(DataItem data)
		{
		}

		public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source,
			IElement target)
		{
			// An empty port type means no port at that end; the port call is made only when at
			// least one end is an Action, with an empty string for the other end.
			string startPortLogicalType = string.Empty;
			string endPortLogicalType = string.Empty;

			if (source.TryGetDataItem(out var sourceData) &&
			    CustomizationExtend.IsGeneralizationFrom(sourceData.SchemaId, CustomizationExtend.ToSchemaId("Action")))
			{
				startPortLogicalType = "10561";
			}

			if (target.TryGetDataItem(out var targetData) &&
			    CustomizationExtend.IsGeneralizationFrom(targetData.SchemaId, CustomizationExtend.ToSchemaId("Action")))
			{
				endPortLogicalType = "10553";
			}

			if (!string.IsNullOrEmpty(startPortLogicalType) || !string.IsNullOrEmpty(endPortLogicalType))
				((Diagram) line.Diagram).CreateEndPointPort((ILine) line, startPortLogicalType, endPortLogicalType);

			// Types are read from the elements the line reports as its ends after any port
			// creation, not from the source and target parameters.
			var mapSource = ((ILine)line).GetSourceElement();
			var mapTarget = ((ILine)line).GetTargetElement();
			DataItem sourceDataItem = null;
			DataItem targetDataItem = null;
			if (mapSource != null) mapSource.TryGetDataItem(out sourceDataItem);
			if (mapTarget != null) mapTarget.TryGetDataItem(out targetDataItem);
			// If either end has no data item, no type is copied.
			if (sourceDataItem == null || targetDataItem == null) return;
			// Type copying applies only when the source is a Pin or ActivityParameterNode and the
			// target is a Pin.
			if ((CustomizationExtend.IsGeneralizationFrom(sourceDataItem.SchemaId,
				    CustomizationExtend.ToSchemaId("Pin")) ||
			     CustomizationExtend.IsGeneralizationFrom(sourceDataItem.SchemaId,
				     CustomizationExtend.ToSchemaId("ActivityParameterNode"))) &&
			    CustomizationExtend.IsGeneralizationFrom(targetDataItem.SchemaId,
				    CustomizationExtend.ToSchemaId("Pin")))
			{
				var sourceType = string.Empty;
				var targetType = string.Empty;
				if (sourceDataItem.TryGetDataProperty("type", out var sourceProperty))
					sourceType = sourceProperty.Value;
				if (targetDataItem.TryGetDataProperty("type", out var targetProperty))
					targetType = targetProperty.Value;
				// The type is copied only toward the side that has none: a source type of
				// "Integer" with an empty target type sets the target to "Integer". When both are
				// set or both are empty, nothing changes.
				if (!string.IsNullOrEmpty(sourceType) && string.IsNullOrEmpty(targetType))
				{
					targetDataItem.TrySetDataPropertyValue("type", sourceType);
					// The caption and tree name are refreshed after the write so the diagram and
					// tree show the updated item.
					targetDataItem.RefreshMapElement(MapRefreshFirstType.Caption, MapRefreshSecondType.Normal,
						new PropertyItem(targetDataItem.Id, targetDataItem.Value, targetDataItem.GetCaptionOfMapElement()));
					ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(targetDataItem);
				}

				if (string.IsNullOrEmpty(sourceType) && !string.IsNullOrEmpty(targetType))
				{
					sourceDataItem.TrySetDataPropertyValue("type", targetType);
					sourceDataItem.RefreshMapElement(MapRefreshFirstType.Caption, MapRefreshSecondType.Normal,
						new PropertyItem(sourceDataItem.Id, sourceDataItem.Value, sourceDataItem.GetCaptionOfMapElement()));
					ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(sourceDataItem);
				}
			}
		}
	}
}
