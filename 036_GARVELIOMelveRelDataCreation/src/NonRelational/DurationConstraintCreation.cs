/*
 * Creates DurationConstraint items and the chain behind them: a DurationInterval specification
 * whose min and max each point to a Duration. That Duration is also the expr of a TimeExpression
 * held in the when property of a new TimeEvent. RemainingData builds this chain once per bound and
 * can add a DurationObservation per bound and LiteralString defaults. CreateNew uses defaults
 * without observations. The toolbar path adds observations and, for a line, records the line's end
 * items and skips the defaults.
 */
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Model.Line;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class DurationConstraintCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.None)
        {
            // The logicType argument is not forwarded, and the base call always receives
            // LogicalMark.None. The DurationInterval is created through its own creation service,
            // owned by the constraint.
            DataItem data = base.CreateNew(ownerId, name, LogicalMark.None);
            DataItem specification = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("DurationInterval")).CreateNew(data.Id);
            ExtendMethodService.TrySetDataPropertyValue(data, "specification", specification.Id);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
            // With empty ids and default flags, no observations are made and both bounds get
            // literals: min "0s" and max "1s".
            RemainingData(data, specification, "");
            return data;
        }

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
            DataItem specification = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("DurationInterval")).CreateNew(data.Id);
            ExtendMethodService.TrySetDataPropertyValue(data, "specification", specification.Id);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);

            // For a line, each end whose attached element resolves to a data item adds its id,
            // start first. For example, ends on items a and b give "a;b", and only a resolved
            // start gives "a". The string becomes constrainedElement and the observations' event,
            // and no default literals are created.
            if (element is ILine line)
            {
                List<string> lifelines = new List<string>();
                if (ExtendMethodService.TryGetDataItem(line.Start.AttachElem, out DataItem lifelineLeft))
                {
                    lifelines.Add(lifelineLeft.Id);
                }
                if (ExtendMethodService.TryGetDataItem(line.End.AttachElem, out DataItem lifelineRight))
                {
                    lifelines.Add(lifelineRight.Id);
                }
                // With neither end resolved, constrainedElement is untouched and RemainingData
                // gets an empty string, so no observation event is set.
                if (lifelines.Count > 0)
                    ExtendMethodService.TrySetDataPropertyValue(data, "constrainedElement", string.Join(";", lifelines));
                RemainingData(data, specification, string.Join(";", lifelines), true, false);
            }
            else
            {
                if (ExtendMethodService.TryGetDataItem(element, out DataItem dataItem))
                {
                    ExtendMethodService.TrySetDataPropertyValue(data, "constrainedElement", dataItem.Id);
                }
                // A non-line element contributes the single id of its data item. Without one,
                // RemainingData gets null ids and the observations get no event.
                RemainingData(data, specification, dataItem?.Id, true, true);
            }
        }

        /// <summary>
        /// Pass 0 fills the interval's min and pass 1 its max. ConstraintData's OwnerId is where
        /// observations and time events are registered, and intervalData is the DurationInterval
        /// whose bounds are set.
        /// </summary>
        private void RemainingData(DataItem ConstraintData,DataItem intervalData,string ids,bool isCreateObservation = false,bool createDefaultValue = true)
        {
            for (int i = 0; i < 2; i++)
            {
                if (isCreateObservation)
                {
                    // The observation is owned by the constraint's owner, not by the constraint.
                    // It is tied back through a createRef relation stored in the enclosing
                    // package, and that relation is skipped when no package owner is found.
                    DataItem observation = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("DurationObservation")).CreateNew(ConstraintData.OwnerId);
                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ConstraintData.Id,out BusinessModel packagModel))
                    {
                        DataRelation dataRelation = new DataRelation
                        {
                            SourceId = ConstraintData.Id,
                            TargetId = observation.Id,
                            RelationType = "createRef"
                        };
                        SingleApp.Instance().CurrentWork.AddNew(packagModel.Id, dataRelation);
                    }
                    if (!string.IsNullOrEmpty(ids))
                        ExtendMethodService.TrySetDataPropertyValue(observation, "event", ids);
                }
                
                // The TimeEvent is instantiated under the owner GetEventOwnerId returns, but
                // AddNewData registers it against the constraint's owner.
                var timeEvent = SingleApp.Instance().CurrentWork.CreateInstance(CustomizationExtend.ToSchemaId("TimeEvent"),GetEventOwnerId(ConstraintData.OwnerId));
                timeEvent.Value = GetIncrementName(timeEvent);
                AddNewData(timeEvent, ConstraintData.OwnerId);
                ProductTreeServiceProxyer.Instance().AddTreeNode(timeEvent, TreeOperate.None);
                if (timeEvent != null)
                {
                    var timeExpression = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("TimeExpression")).CreateNew(timeEvent.Id);

                    if (timeExpression != null)
                    {
                        ExtendMethodService.TrySetDataPropertyValue(timeEvent, "when", timeExpression?.Id);

                        // This Duration is both the time expression's expr and, below, the
                        // interval's min or max for this pass.
                        var intervalValue = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Duration")).CreateNew(timeExpression.Id);
                        if (intervalValue != null)
                        {
                            DataItem data = null;
                            if (createDefaultValue)
                            {
                                data = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LiteralString")).CreateNew(intervalValue.Id);
                            }
                            ExtendMethodService.TrySetDataPropertyValue(timeExpression, "expr", intervalValue.Id);
                            // For example, in pass 0 interval.min is this Duration, with a literal
                            // "0s" as its expr when defaults are on. In pass 1 interval.max gets
                            // the Duration, with a literal "1s".
                            if (i == 0)
                            {
                                ExtendMethodService.TrySetDataPropertyValue(intervalData, "min", intervalValue.Id);
                                if (data != null)
                                {
                                    ExtendMethodService.TrySetDataPropertyValue(data, "value", "0s");
                                    ExtendMethodService.TrySetDataPropertyValue(intervalValue, "expr", data.Id);
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                                }
                            }
                            else
                            {
                                ExtendMethodService.TrySetDataPropertyValue(intervalData, "max", intervalValue.Id);
                                if (data != null)
                                {
                                    ExtendMethodService.TrySetDataPropertyValue(data, "value", "1s");
                                    ExtendMethodService.TrySetDataPropertyValue(intervalValue, "expr", data.Id);
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                                }
                            }
                            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(timeEvent, TreeNodeStatus.Modified);
                        }
                    }
                }
            }
        }
    }
}
