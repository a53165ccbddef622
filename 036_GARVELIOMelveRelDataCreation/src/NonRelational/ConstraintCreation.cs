/*
 * Creates Constraint items, each with an OpaqueExpression child whose id goes into the
 * constraint's specification property. CreateNew does this in one call. On the toolbar path,
 * CreateNewByToolbutton builds, names, stereotypes and registers only the constraint.
 * SpecialProcessingAfterToolbuttonCreation then adds the expression, with body "constraint", and
 * points constrainedElement at the data item behind the diagram element.
 */
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class ConstraintCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.None)
        {
            DataItem data = base.CreateNew(ownerId, name, logicType);
            // The expression is owned by the new constraint, so it can only be created once
            // base.CreateNew has produced data.Id. If CreateInstance returns null, the constraint
            // is returned without a specification.
            DataItem specification = SingleApp.Instance().CurrentWork.CreateInstance(CustomizationExtend.ToSchemaId("OpaqueExpression"), data.Id);
            if (specification != null)
            {
                specification.Value = GetIncrementName(specification);
                AddNewData(specification, data.Id);
                ExtendMethodService.TrySetDataPropertyValue(data, "specification", specification.Id);
                ProductTreeServiceProxyer.Instance().AddTreeNode(specification, TreeOperate.None);
            }
            return data;
        }

        /// <summary>
        /// No specification is created here. Extra stereotypes are attached only when at least one
        /// is passed, and toolbar defaults are filled before AddNewData registers the item.
        /// </summary>
        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            data.Value = GetIncrementName(data);
            if (additionalSters != null && additionalSters.Length > 0)
                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(data, additionalSters);
            FillDefaultPropertyBy(data, toolBarButton);
            AddNewData(data, ownerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.None);
            return data;
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            DataItem specification = SingleApp.Instance().CurrentWork.CreateInstance(CustomizationExtend.ToSchemaId("OpaqueExpression"), data.Id);
            if (specification != null)
            {
                specification.Value = GetIncrementName(specification);
                AddNewData(specification, data.Id);
                ExtendMethodService.TrySetDataPropertyValue(specification, "body", "constraint");
                ExtendMethodService.TrySetDataPropertyValue(data, "specification", specification.Id);
                ProductTreeServiceProxyer.Instance().AddTreeNode(specification, TreeOperate.None);
            }
            // If the element has no backing data item, constrainedElement is left unset.
            if (ExtendMethodService.TryGetDataItem(element, out DataItem dataItem))
            {
                ExtendMethodService.TrySetDataPropertyValue(data, "constrainedElement", dataItem.Id);
            }
            // Marks the constraint's tree node as modified after its specification and
            // constrainedElement properties were set here.
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
        }
    }
}
