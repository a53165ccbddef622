/*
 * Runs after a deployed artifact is placed on a shape that is attached to another item. It follows
 * the first relation targeting that attached item back to its source. If that source is a
 * Component or a specialization of one, it creates a ComponentRealization relation between that
 * component and the new artifact.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class DeployedArtifactCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            IShape shape = element as IShape;
            if (shape == null)
                return;
            if (string.IsNullOrEmpty(shape.AttachID))
                return;
            // Only relations[0] is consulted, and each failed guard above ends the method without
            // changes.
            if (false == SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(shape.AttachID, out List<DataRelation> relations))
                return;
            if (false == SingleApp.Instance().CurrentWork.TryGetDataItem(relations[0].SourceId, out DataItem dataComponent))
                return;
            if (dataComponent.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Component")))
            {
                // The arguments are dataComponent.Id, data.Id, dataComponent.Id in that order.
                // SetAllowDagOutFromStruct(true) is then called on the element when it is a
                // BaseMetaClass.
                DataCreationService.GetService<IRelationalDataCreation>(CustomizationExtend.ToSchemaId("ComponentRealization")).CreateNew(dataComponent.Id,
                    data.Id,
                    dataComponent.Id);
                (element as BaseMetaClass)?.SetAllowDagOutFromStruct(true);
            }
        }
    }
}
