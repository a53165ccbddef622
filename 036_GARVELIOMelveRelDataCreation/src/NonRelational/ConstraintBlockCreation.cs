/*
 * Gives each constraint block a Constraint child whose "constrainedElement" points back at the
 * block. CreateNew does this right after base creation. The toolbar hook creates one in the same
 * way, adds it to the diagram element through RefreshConstraint, and marks the block's tree node
 * modified.
 */
using ADK =MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class ConstraintBlockCreation : NonRelationalDataCreation
    {
       public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.自动)
        {
            // The block must be created first, because its id both owns the constraint and fills
            // constrainedElement.
            var res = base.CreateNew(ownerId, name);
            var subData =
                DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.Constraint.ToSchemaId()).CreateNew(res.Id);
            subData.TrySetDataPropertyValue("constrainedElement", res.Id);
            return res;
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            var subData = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.Constraint.ToSchemaId()).CreateNew(data.Id);
            subData.TrySetDataPropertyValue("constrainedElement", data.Id);
            // The element is told about the constraint as a New operation so the diagram shows it.
            element.RefreshConstraint(OperType.New, subData);

            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
        }
    }
}
