/*
 * Gives each legend item a new OpaqueExpression owned by it and records that expression's id in
 * the item's "specification" property. This is done both on plain creation and after toolbar
 * creation, and each path marks the item's tree node as modified.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class LegendItemCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.None)
        {
            // The logicType argument is ignored; the base item is always created with
            // LogicalMark.None.
            DataItem data = base.CreateNew(ownerId, name, LogicalMark.None);
            // The creator registered for the OpaqueExpression schema is used, with the new legend
            // item as owner.
            DataItem valueData = DataCreationService.GetService<INonRelationalDataCreation>("OpaqueExpression".ToSchemaId()).CreateNew(((DataProperty)data).Id, "", LogicalMark.None);
            data.TrySetDataPropertyValue("specification", ((DataProperty)valueData).Id);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
            return data;
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            DataItem valueData = DataCreationService.GetService<INonRelationalDataCreation>("OpaqueExpression".ToSchemaId()).CreateNew(((DataProperty)data).Id, "", LogicalMark.None);
            data.TrySetDataPropertyValue("specification", ((DataProperty)valueData).Id);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
        }

    }
}
