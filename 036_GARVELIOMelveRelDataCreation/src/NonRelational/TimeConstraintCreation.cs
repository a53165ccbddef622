/*
 * Creates a time constraint together with its TimeInterval specification. It also builds two
 * TimeEvents, each with a TimeExpression, that serve as the interval's min and max bounds. Both
 * creation paths share RemainingData for this. Only the toolbar path on a sequence TimeConstraint
 * shape adds TimeObservations tied to the message it is attached to. That path can also skip the
 * default "0s" and "1s" values.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class TimeConstraintCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            DataItem spec = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("TimeInterval")).CreateNew(data.Id);
            data.TrySetDataPropertyValue("specification", spec.Id);
            if (element is TimeConstraint tc)
            {
                string ids = string.Empty;
                // A message with a data item becomes the constrained element, and its id is passed
                // on as the observations' event.
                if (tc.Msg != null && tc.Msg.TryGetDataItem(out var msgItem))
                {
                    data.TrySetDataPropertyValue("constrainedElement", msgItem.Id);
                    ids = msgItem.Id;
                }
                bool createDefaultValue = false;
                // On a communication diagram createDefaultValue becomes true, so false is passed
                // below and no literal values are made. If the map or custom diagram lookup fails,
                // the flag stays false and the defaults are created.
                if (SingleApp.Instance().CurrentWork.TryGetMapSet(element.DiagramID, out var map) && SingleApp.Instance().CurrentWork.TryGetCustomDiagram(map.SchemaId, out var custom))
                {
                    createDefaultValue = custom.BaseType == UMLDiagramType.UMLCommunicationDiagram;
                }
                RemainingData(data, spec, ids, true, !createDefaultValue);
            }
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Same);
        }

        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Positive)
        {
            // The requested logic type is ignored and the constraint is always created as
            // Positive.
            DataItem data = base.CreateNew(ownerId, name, LogicalMark.Positive);
            DataItem spec = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("TimeInterval")).CreateNew(data.Id);
            data.TrySetDataPropertyValue("specification", spec.Id);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Same);
            // Plain creation adds no observations but does create the default bound values.
            RemainingData(data, spec, string.Empty, false);
            return data;
        }

        /// <summary>
        /// Runs two passes, where pass 0 fills the interval's "min" and pass 1 its "max". Each pass
        /// can add a TimeObservation under the constraint's owner. It then adds a TimeEvent whose
        /// "when" is a new TimeExpression, and optionally a LiteralString under that expression.
        /// With defaults on, the interval therefore reads min "0s" and max "1s".
        /// </summary>
        private void RemainingData(DataItem ConstraintData, DataItem intervalData, string ids, bool isCreateObservation = false, bool createDefaultValue = true)
        {
            for (int i = 0; i < 2; i++)
            {
                if (isCreateObservation)
                {
                    var observation = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("TimeObservation")).CreateNew(ConstraintData.OwnerId);
                    // The "createRef" relation from constraint to observation is stored in the
                    // constraint's package. Without a package owner the observation is still
                    // created but not linked.
                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ConstraintData.Id, out var package))
                    {
                        var relation = new DataRelation() {SourceId= ConstraintData.Id,TargetId=observation.Id, RelationType = "createRef" };
                        SingleApp.Instance().CurrentWork.AddNew(package.Id,relation);
                    }
                    if (!string.IsNullOrEmpty(ids))
                    {
                        observation.TrySetDataPropertyValue("event",ids);
                    }
                }
                // The instance is created against the owner id GetEventOwnerId returns, while
                // AddNewData files it under the constraint's own owner.
                DataItem eVs = SingleApp.Instance().CurrentWork.CreateInstance(SchemaOrigin.Original.ToSchemaId("TimeEvent"), GetEventOwnerId(ConstraintData.OwnerId));
                eVs.Value = this.GetIncrementName(eVs, "");
                this.AddNewData(eVs, ConstraintData.OwnerId);
                ProductTreeServiceProxyer.Instance().AddTreeNode(eVs);
                if (eVs != null)
                {
                    DataItem exprss = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("TimeExpression")).CreateNew(eVs.Id);
                    if (exprss != null)
                    {
                        // The expression is owned by the event and referenced from it through
                        // "when".
                        eVs.TrySetDataPropertyValue("when", exprss?.Id);
                        DataItem? litStrObj = null;
                        if (createDefaultValue)
                        {
                            litStrObj = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("LiteralString")).CreateNew(exprss.Id);
                        }
                        if (i == 0)
                        {
                            // The interval's bound refers to the expression, not to the event or
                            // the literal.
                            intervalData.TrySetDataPropertyValue("min", exprss.Id);
                            if (litStrObj != null)
                            {
                                litStrObj.TrySetDataPropertyValue("value", "0s");
                                exprss.TrySetDataPropertyValue("expr", litStrObj.Id);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(litStrObj);
                            }
                        }
                        else
                        {
                            intervalData.TrySetDataPropertyValue("max", exprss.Id);
                            if (litStrObj != null)
                            {
                                litStrObj.TrySetDataPropertyValue("value", "1s");
                                exprss.TrySetDataPropertyValue("expr", litStrObj.Id);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(litStrObj);
                            }
                        }
                        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(eVs, TreeNodeStatus.Same);
                    }
                }
            }
        }
    }
}
