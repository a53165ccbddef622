/*
 * Decides whether a connecting line of a given schema kind may end on a target model element. It
 * checks how the line's schema and the target's schema generalize, and looks up related items
 * through SingleApp.Instance().CurrentWork and the data access service. IsAllowConnLineTarget and
 * SpecialProcessIsAllowConnLineOfTarget apply largely the same rules. The first also uses the
 * source element to check Generalization lines. The second instead adds parameter-direction, pin
 * and association rules. IsAllowConnLine runs a general check first, then a source-side or
 * target-side check.
 */
using System;
using System.Linq;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.PubControl.ViewModels;
using ConnectingLineEventArgs = MelveRel.DiagramMap.Core.Common.ConnectingLineEventArgs;

using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Interface.DataAccess;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, GARVELIO.MelveRel.Interface.IDiagramOperate
{
    //是否可添加目标节点
    private bool IsAllowConnLineTarget(string lineSchemaId, DataItem sourceData, DataItem targetData,
        ConnectingLineEventArgs args)
    {
        // Transition rules: an Initial pseudostate can never receive a Transition. A Fork
        // pseudostate accepts only one.
        if (lineSchemaId.IsGeneralizationFrom("Transition"))
        {
            if (targetData.SchemaId.IsGeneralizationFrom("Pseudostate"))
            {
                // The pseudostate's kind is read from the element's data by ExtendMethodService
                // and compared as a plain string.
                var pseudostateType = ExtendMethodService.GetPseudostateType(targetData);
                if (pseudostateType == "Initial")
                {
                    return false;
                }
                else if (pseudostateType == "Fork"
                         && SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                             out var resultList))
                {
                    // Items found by target for a Fork are scanned for any Transition. A single
                    // match is enough to refuse a second one.
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("Transition")) != null)
                    {
                        return false;
                    }
                }
            }
        }
        else if (lineSchemaId.IsGeneralizationFrom("ObjectFlow") ||
                 lineSchemaId.IsGeneralizationFrom("ControlFlow"))
        {
            // A ForkNode accepts one incoming flow of either kind. An existing ObjectFlow or
            // ControlFlow among the items found by target blocks another.
            if (targetData.SchemaId.IsGeneralizationFrom("ForkNode"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                        out var resultList))
                {
                    // The two FirstOrDefault checks together reject the line if either flow kind
                    // is already present.
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow")) != null)
                    {
                        return false;
                    }
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ControlFlow")) != null)
                    {
                        return false;
                    }
                }
            }
            else if (targetData.SchemaId.IsGeneralizationFrom("ActivityParameterNode") && lineSchemaId.IsGeneralizationFrom("ObjectFlow"))
            {
                // This looks up items by source, not by target, so an existing ObjectFlow starting
                // at the parameter node blocks a new ObjectFlow ending there.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(targetData.Id,
                    out var resultList))
                {
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow")) != null)
                    {
                        return false;
                    }
                }
            }
            else if (targetData.SchemaId.IsGeneralizationFrom("DecisionNode"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                       out var resultList))
                {
                    // A strict greater-than-one test is used. For example, with one existing flow
                    // the count is 1 and the line is allowed. With two existing flows the count is
                    // 2 and a third is refused.
                    if (resultList.Count(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow") ||
                        o.SchemaId.IsGeneralizationFrom("ControlFlow")) > 1)
                    {
                        return false;
                    }
                }
            }
        }
        else
        {

            //Element_继承
            if (lineSchemaId.IsGeneralizationFrom("Generalization", true))
            {
                // An element may not generalize itself, so equal ids are refused before any
                // metaclass lookup.
                if (sourceData.Id == targetData.Id)
                {
                    return false;
                }

                //当前创建元模型Metaclass已经继承的含有Element类的,只可以创建继承这个
                //当前创建样式SchemaData已经继承的含有Element类的,只可以创建继承这个
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(sourceData.SchemaId, out var sourceMetaData, out var sourceStereotypeList)
                    && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(targetData.SchemaId, out var targetMetaData, out var targetStereotypeList))
                {
                    // The line is allowed only when the source's inherent metaclass id generalizes
                    // from the target's. Failed lookups, a null metaclass on either side, or an
                    // unrelated pair all reach the return false below.
                    if (sourceMetaData != null && targetMetaData != null && sourceMetaData.Id.IsGeneralizationFrom(targetMetaData.Id))
                    {
                        return true;
                    }
                }

                // Unlike the other branches, a Generalization that matches no rule is refused
                // rather than falling through to true.
                return false;
            }
            else if (lineSchemaId.IsGeneralizationFrom("Connector"))
            {
                if (targetData.SchemaId.IsGeneralizationFrom("Lifeline"))
                {
                    // A Lifeline reached by a Connector must carry a "represents" property. The
                    // property's value is not inspected here.
                    if (!ExtendMethodService.TryGetDataProperty(targetData, "represents", out var result))
                    {
                        return false;
                    }
                }
            }
            else if (lineSchemaId.IsGeneralizationFrom("TemplateBinding"))
            {
                if (targetData.SchemaId.IsGeneralizationFrom("TemplateableElement"))
                {
                    // If the IDataItemAccess service cannot be obtained, the TemplateSignature
                    // check is skipped and the method ends up returning true.
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemorService))
                    {
                        var resultList = dataItemorService.GetChildDataItemsByGeneralSchemaId(targetData.Id,
                            "TemplateSignature");
                        // A TemplateableElement without any child deriving from TemplateSignature
                        // cannot be the target of a TemplateBinding. A null result counts as
                        // having none.
                        if (resultList == null || resultList.Count == 0)
                        {
                            return false;
                        }
                    }
                }
            }
            else if (lineSchemaId.IsGeneralizationFrom("Extension"))
            {
                // An Extension may end only on an element for which the current work resolves
                // schema data. The resolved value itself is not used.
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(targetData.Id, out var outStereotype))
                {
                    return true;
                }

                return false;
            }
        }

        // Any line and target pair not caught by a rule above is allowed.
        return true;
    }

    /// <summary>
    /// Target-side version of the rules above, without the source element and the Generalization
    /// check. It adds three further refusals: ObjectFlows into input parameter nodes, ObjectFlows
    /// into ValuePin or OutputPin targets, and Association lines ending on an Association.
    /// </summary>
    private bool SpecialProcessIsAllowConnLineOfTarget(string lineSchemaId, DataItem targetData,
        ConnectingLineEventArgs args)
    {
        //特殊处理Pseudostate 初始化状态
        if (lineSchemaId.IsGeneralizationFrom("Transition"))
        {
            if (targetData.SchemaId.IsGeneralizationFrom("Pseudostate"))
            {
                var pseudostateType = ExtendMethodService.GetPseudostateType(targetData);
                if (pseudostateType == "Initial")
                {
                    return false;
                }
                else if (pseudostateType == "Fork"
                         && SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                             out var resultList))
                {
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("Transition")) != null)
                    {
                        return false;
                    }
                }
            }
        }
        else if (lineSchemaId.IsGeneralizationFrom("ObjectFlow") ||
                 lineSchemaId.IsGeneralizationFrom("ControlFlow"))
        {
            if (targetData.SchemaId.IsGeneralizationFrom("ForkNode"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                        out var resultList))
                {
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow")) != null)
                    {
                        return false;
                    }
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ControlFlow")) != null)
                    {
                        return false;
                    }
                }
            }
            else if (targetData.SchemaId.IsGeneralizationFrom("ActivityParameterNode") && lineSchemaId.IsGeneralizationFrom("ObjectFlow"))
            {
                // The node's "parameter" property holds the id of a parameter item. Its
                // "direction" property is read from that item. Any missing step in this chain
                // skips the direction test.
                if (ExtendMethodService.TryGetDataProperty(targetData, "parameter", out var round))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(round.Value,
                            out var resultOne))
                    {
                        if (ExtendMethodService.TryGetDataProperty(resultOne, "direction", out var direction))
                        {
                            // Only the exact string "in" is refused here. Other directions
                            // continue to the outgoing-ObjectFlow check below.
                            if (direction.Value == "in")
                            {
                                return false;
                            }
                        }

                    }
                }

                // As in IsAllowConnLineTarget, items are looked up by source. One existing
                // ObjectFlow leaving the parameter node blocks another ObjectFlow into it.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(targetData.Id,
                        out var resultList))
                {
                    if (resultList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow")) != null)
                    {
                        return false;
                    }
                }
            }
            else if (targetData.SchemaId.IsGeneralizationFrom("DecisionNode"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(targetData.Id,
                       out var resultList))
                {
                    if (resultList.Count(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow") ||
                        o.SchemaId.IsGeneralizationFrom("ControlFlow")) > 1)
                    {
                        return false;
                    }
                }
            }
            else if ((targetData.SchemaId.IsGeneralizationFrom("ValuePin") || targetData.SchemaId.IsGeneralizationFrom("OutputPin")) && lineSchemaId.IsGeneralizationFrom("ObjectFlow"))
            {
                // ValuePin and OutputPin targets refuse every ObjectFlow, with no lookup of
                // existing lines.
                return false;
            }
        }
        else
        {
            if (lineSchemaId.IsGeneralizationFrom("Connector"))
            {
                if (targetData.SchemaId.IsGeneralizationFrom("Lifeline"))
                {
                    if (!ExtendMethodService.TryGetDataProperty(targetData, "represents", out var result))
                    {
                        return false;
                    }
                }
            }
            else if (lineSchemaId.IsGeneralizationFrom("TemplateBinding"))
            {
                if (targetData.SchemaId.IsGeneralizationFrom("TemplateableElement"))
                {
                    if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemorService))
                    {
                        var resultList = dataItemorService.GetChildDataItemsByGeneralSchemaId(targetData.Id,
                            "TemplateSignature");
                        if (resultList == null || resultList.Count == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            else if (lineSchemaId.IsGeneralizationFrom("Extension"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(targetData.Id, out var outStereotype))
                {
                    return true;
                }

                return false;
            }
            else if (lineSchemaId.IsGeneralizationFrom("Association") && targetData.SchemaId.IsGeneralizationFrom("Association"))
            {
                // An Association line cannot end on an element whose schema itself generalizes
                // from Association.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Combines two checks: the four-argument IsAllowConnLine must pass before any side-specific
    /// check runs.
    /// </summary>
    private bool IsAllowConnLine(string lineSchemaId, DataItem sourceData, DataItem targetData,
        ConnectingLineEventArgs args, bool isSource)
    {
        // If this general check fails, the side-specific checks are never evaluated and the result
        // is false.
        if (IsAllowConnLine(lineSchemaId, sourceData, targetData, args))
        {
            if (isSource)
            {
                // When isSource is true, only the source element is passed on and targetData is
                // not consulted again.
                return IsAllowConnLineOfSource(lineSchemaId, sourceData, args);
            }

            // Otherwise only the target element is checked further.
            return IsAllowConnLineOfTarget(lineSchemaId, targetData, args);
        }

        return false;
    }
}
