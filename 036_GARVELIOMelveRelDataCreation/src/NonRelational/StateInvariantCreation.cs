/*
 * Gives a newly placed state invariant its body and scope. It creates a Constraint owned by the
 * item and stores its id as "invariant". It also records the item's owner as "covered" and then
 * resets the tree node status.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class StateInvariantCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, global::MelveRel.DiagramMap.Core.Interface.IElement element)
        {
            var constraint = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Constraint")).CreateNew(data.Id);
            // The invariant link and tree update happen only when the constraint was created, but
            // "covered" is set either way.
            if (constraint != null)
            {
                data.TrySetDataPropertyValue("invariant", constraint.Id);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
            }
            data.TrySetDataPropertyValue("covered", data.OwnerId);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Same);
        }
    }
}
