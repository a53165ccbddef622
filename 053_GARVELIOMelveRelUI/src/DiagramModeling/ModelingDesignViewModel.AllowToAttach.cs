/*
 * Decides how a shape on the current diagram may relate to a candidate target element, by
 * returning one of the AttachType values. The decision is a single if/else-if cascade keyed on the
 * dragged element's schema id, and only the first branch whose generalization test matches is
 * evaluated, so a schema that generalizes from several listed ones gets only the earliest branch's
 * rules. Inside a branch, the target's data item and schema are tested, sometimes with extra
 * lookups through the data access proxy, the current work's mapset owner or the canvas. When the
 * schema id is empty, the element-type id picks the rule instead. Any case that no rule settles
 * ends in AttachAndConnection.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// schemaId and currElemTypeId describe the element being placed, eleId is its id on the
    /// current canvas, and arg2 is the candidate target. Most branches return early only for the
    /// pairs they accept or refuse. Every other pair, including a matching branch that finds
    /// nothing, ends in AttachAndConnection rather than NotAttach.
    /// </summary>
    private AttachType AllowToAttach(string schemaId, string currElemTypeId, string eleId, IElement arg2)
    {
        // An empty or null schema id skips every schema rule and goes to the element-type switch
        // in the else part.
        if (!string.IsNullOrEmpty(schemaId))
        {
            // Only an ActivityPartition target gets OnlyAttach here. Any other target leaves this
            // branch without a return and gets the default.
            if (schemaId.IsGeneralizationFrom("Legend".ToSchemaId()))
            {
                // 图例允许挂接到活动分区
                if (arg2.TryGetDataItem(out var element) &&
                    element.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                    return AttachType.OnlyAttach;
            }
            else if (schemaId.IsGeneralizationFrom("Port".ToSchemaId()))
            {
                // For a target whose ID is the literal "Canvas", the decision rests on the data
                // item that owns the current mapset, looked up in the current work, not on the
                // target itself.
                if (arg2.ID == "Canvas")
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, CurrentMapsetModel.OwnerId, out var map))
                    {
                        // A ConstraintParameter port needs a ConstraintBlock owner, and any other
                        // port needs a Class owner. A ConstraintParameter on a Class-owned map is
                        // not accepted here, because the else-if is never reached for it.
                        if (schemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId()))
                        {
                            if (map.SchemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId()))
                                return AttachType.OnlyAttach;
                        }
                        else if (map.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                            return AttachType.OnlyAttach;
                    }
                }
                else if (arg2.TryGetDataItem(out var element))
                {
                    // A Class target accepts the port before any of the Property checks below run.
                    if (element.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                    {
                        return AttachType.OnlyAttach;
                    }
                    // For a Property target, the canvas shape of the dragged port is checked
                    // first. If that shape is already attached to a different Property, the move
                    // is refused.
                    if (element.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                    {
                        // If eleId does not resolve to an IShape, shape is null and the
                        // existing-attachment check is skipped.
                        var shape = CurrentCanvas.GetElement(eleId) as IShape;
                        // Example: a port attached to property P1 dragged over P2 returns
                        // NotAttach. Dragged back over P1, the IDs match and the checks continue.
                        if (shape != null && shape.AttachElem != null && (shape.AttachElem.TryGetDataItem(out var item) &&
                            item.SchemaId.IsGeneralizationFrom("Property".ToSchemaId())) && shape.AttachElem.ID != arg2.ID)
                        {
                            return AttachType.NotAttach;
                        }
                        // Only the presence of a "type" data property matters here; its value is
                        // never read.
                        if (element.TryGetDataProperty("type", out var property))
                        {
                            return AttachType.OnlyAttach;
                        }


                        // An untyped Property is accepted only when the customization service
                        // lists bound element types for its schema. If the service cannot be
                        // obtained, nothing returns here and the default applies.
                        if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customizationAccess))
                        {
                            if (customizationAccess.GetBindingElementType(element.SchemaId).Count > 0)
                            {
                                return AttachType.OnlyAttach;
                            }

                            return AttachType.NotAttach;
                        }
                    }
                }
            }
            else if (schemaId.IsGeneralizationFrom("State".ToSchemaId()) || schemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
            {
                // For the two element-type ids "10600" and "10601", the canvas itself accepts the
                // element. Otherwise the target must be a State data item, and every other target
                // is refused outright.
                if (currElemTypeId == "10600" || currElemTypeId == "10601")
                {
                    if (arg2.ID == "Canvas")
                    {
                        return AttachType.OnlyAttach;
                    }
                    // 区域只允许挂接到包含区域的状态机中，复合状态机和提交或历史状态机
                    if (arg2.TryGetDataItem(out var element) &&
                        element.SchemaId.IsGeneralizationFrom("State".ToSchemaId(), false, true))
                    {
                        // A target matching the EqualType test with "SubmachineState" and
                        // StateType.Simple is accepted without the region lookup below.
                        if (element.EqualType("SubmachineState", StateType.Simple))
                        {
                            return AttachType.OnlyAttach;
                        }

                        // Otherwise the state must already own Region children. A null or empty
                        // child list refuses, and if the data-item service cannot be obtained the
                        // lookup is skipped and the state is accepted.
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                        {
                            var list = dataItemAccess.GetChildDataBySchemaId(element.Id, "Region".ToSchemaId());
                            if (list == null || list.Count == 0) return AttachType.NotAttach;
                        }

                        return AttachType.OnlyAttach;
                    }

                    return AttachType.NotAttach;
                }

                // For other states and pseudostates, a target without a data item, the canvas
                // included, skips this block and gets the default.
                if (arg2.TryGetDataItem(out var ele))
                {
                    // 简单状态、状态机和区域可以挂接
                    if (ele.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
                    {
                        // With a Region target, the final word comes from IsAllowToAttach, which
                        // gets both the raw target and its data item.
                        if (!IsAllowToAttach(schemaId, eleId, currElemTypeId, arg2, ele))
                        {
                            return AttachType.NotAttach;
                        }

                        return AttachType.OnlyAttach;
                    }

                    // Any data item that is neither a Region nor matches the SimpleState test is
                    // refused.
                    if (ele.EqualType("SimpleState", StateType.Simple))
                    {
                        return AttachType.OnlyAttach;
                    }
                    return AttachType.NotAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Pin".ToSchemaId()))
            {
                // Pin和Action之间允许连线
                if (arg2.TryGetDataItem(out var element))
                {
                    // Pins accept only Action targets. Any other target falls through to the
                    // default.
                    if (element.SchemaId.IsGeneralizationFrom("Action".ToSchemaId()))
                        return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Property".ToSchemaId()))
            {
                // Because && binds tighter than ||, a Property target is accepted when it has
                // aggregation "composite", or when both schemas generalize from objectiveFunction,
                // whichever holds.
                if (arg2.TryGetDataItem(out var element))
                {
                    // 属性和属性之间允许生成一对多关系
                    if (element.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                    {
                        // 局部属性和参与的目标函数之间允许连线
                        if (element.TryGetDataProperty("aggregation", out var aggregation) &&
                            aggregation.Value == "composite" ||
                            (element.SchemaId.IsGeneralizationFrom("objectiveFunction".ToSchemaId()) &&
                            schemaId.IsGeneralizationFrom("objectiveFunction".ToSchemaId())))
                            return AttachType.OnlyAttach;
                    }
                    else if (element.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                        return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Action".ToSchemaId()) || schemaId.IsGeneralizationFrom("ActivityNode".ToSchemaId()) || schemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()) || schemaId.IsGeneralizationFrom("StructuredActivityNode".ToSchemaId()))
            {
                // Action和Pin之间允许生成一多关系
                if (schemaId.IsGeneralizationFrom("ActivityParameterNode".ToSchemaId()))
                {
                    // ActivityParameterNode is tested before the general activity rules, so it is
                    // accepted only on the canvas. Every other target, the "2300" type included,
                    // gets the default.
                    if (arg2.ID == "Canvas")
                    {
                        return AttachType.OnlyAttach;
                    }
                }
                else
                {
                    // pin允许连线
                    if (arg2.TypeID == "2300")
                    {
                        // This raw TypeID test runs before any data-item lookup, so such a target
                        // is accepted even if it has no data item.
                        return AttachType.OnlyAttach;
                    }

                    // The ConditionalNode and LoopNode refusal comes before the ActivityGroup
                    // acceptance, so a target matching both is refused.
                    if (arg2.TryGetDataItem(out var element))
                    {
                        // 具有优先级的活动节点
                        if (element.SchemaId.IsGeneralizationFrom("ConditionalNode".ToSchemaId()) ||
                            element.SchemaId.IsGeneralizationFrom("LoopNode".ToSchemaId()))
                        {
                            return AttachType.NotAttach;
                        }

                        // Action和ActivityGroup之间允许挂接
                        if (element.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()))
                        {
                            return AttachType.OnlyAttach;
                        }
                    }
                }
            }
            else if (schemaId.IsGeneralizationFrom("Actor".ToSchemaId()))
            {
                // 参与者只允许挂接到包中
                if (arg2.TryGetDataItem(out var element) && element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
                {
                    // A data item that is not a Package, or a target with no data item, falls
                    // through to the default.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("UseCase".ToSchemaId()))
            {
                // 用例只允许挂接到包、类中
                if (arg2.TryGetDataItem(out var element) && (element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Class".ToSchemaId())))
                {
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("StateInvariant".ToSchemaId()))
            {
                // 状态不变式大块图元只允许挂接生命线
                if (arg2.TryGetDataItem(out var element) &&
                    element.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()))
                {
                    // Only a Lifeline target is accepted. Other targets get the default, not a
                    // refusal.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("TimeConstraint".ToSchemaId()))
            {
                if (arg2.TryGetDataItem(out var element) &&
                    element.SchemaId.IsGeneralizationFrom("Message".ToSchemaId()))
                {
                    // A TimeConstraint is accepted only when the target is a Message. Other
                    // targets fall through to the default.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()) ||
                schemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()))
            {
                // 片断只允许挂接到交互操作数中
                if (arg2.TryGetDataItem(out var element) &&
                    element.SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId()))
                {
                    // Targets other than an InteractionOperand fall through to the default.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Constraint".ToSchemaId()))
            {
                // 约束可互挂接
                if (arg2.TryGetDataItem(out var _))
                {
                    // Any target that has a data item is accepted, whatever its schema.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                // 包允许互挂接
                if (arg2.TryGetDataItem(out var element) &&
                    element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
                {
                    // A Package is accepted only on another Package. Other targets get the
                    // default.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Node".ToSchemaId()))
            {
                // 节点可互挂和挂接到包中
                if (arg2.TryGetDataItem(out var element) &&
                    (element.SchemaId.IsGeneralizationFrom("Node".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Component".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId())))
                {
                    // Node, Component and Package targets are all accepted alike.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Artifact".ToSchemaId()))
            {
                // 制品可互挂接
                if (arg2.TryGetDataItem(out var element) &&
                    (element.SchemaId.IsGeneralizationFrom("Node".ToSchemaId()) ||
                     element.SchemaId.IsGeneralizationFrom("Artifact".ToSchemaId()) ||
                     element.SchemaId.IsGeneralizationFrom("Component".ToSchemaId()) ||
                     element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId())))
                {
                    // Artifact uses the same target set as Node, plus Artifact itself.
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("RadioButton".ToSchemaId()))
            {
                //只允许挂接到成分中
                var schema = GetSchemaIdByElement(arg2);
                // GetSchemaIdByElement resolves the target's schema. The RadioButton test comes
                // first, so a target matching both RadioButton and Component is refused.
                if (schema.IsGeneralizationFrom("RadioButton".ToSchemaId()))
                {
                    return AttachType.NotAttach;
                }

                if (schema.IsGeneralizationFrom("Component".ToSchemaId()))
                {
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Inactive".ToSchemaId()) || schemaId.IsGeneralizationFrom("ProgressBar".ToSchemaId()))
            {
                //只允许挂接到成分中
                var schema = GetSchemaIdByElement(arg2);
                // Inactive and ProgressBar accept only a Component target, and everything else
                // gets the default.
                if (schema.IsGeneralizationFrom("Component".ToSchemaId()))
                {
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Component".ToSchemaId()))
            {
                //只允许互挂，及挂接到 Frame Component Package 中
                var schema = GetSchemaIdByElement(arg2);
                // A Frame, Component or Package target is accepted. Other targets fall through to
                // the default.
                if (schema.IsGeneralizationFrom("Frame".ToSchemaId()) || schema.IsGeneralizationFrom("Component".ToSchemaId()) || schema.IsGeneralizationFrom("Package".ToSchemaId()))
                {
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("ImageSwitcher".ToSchemaId()))
            {
                //只允许挂接到 Frame 中
                var schema = GetSchemaIdByElement(arg2);
                // ImageSwitcher accepts only a Frame target.
                if (schema.IsGeneralizationFrom("Frame".ToSchemaId()))
                {
                    return AttachType.OnlyAttach;
                }
            }
            else if (schemaId.IsGeneralizationFrom("ConnectionPointReference".ToSchemaId()))
            {
                // The bitwise test accepts a State whose state-type flags include the Submachine
                // bit, even when other bits are set too.
                if (arg2.TryGetDataItem(out var element) && element.SchemaId.IsGeneralizationFrom("State".ToSchemaId()) &&
                    ((element.GetStateType() & StateType.Submachine) == StateType.Submachine))
                {
                    return AttachType.OnlyAttach;
                }

                // Unlike most branches, this one refuses every other target explicitly instead of
                // falling through to the default.
                return AttachType.NotAttach;
            }
            else if (schemaId.IsGeneralizationFrom("Class".ToSchemaId()) || schemaId.IsGeneralizationFrom("Interface".ToSchemaId()))
            {
                // For a Class or Interface, a target without a data item returns the default value
                // explicitly.
                if (!arg2.TryGetDataItem(out var element))
                {
                    return AttachType.AttachAndConnection;
                }
                // Container targets are checked before the connection pairs below, so a container
                // that also matches one of those pairs gets OnlyAttach.
                if (element.SchemaId.IsGeneralizationFrom("Component".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                {
                    return AttachType.OnlyAttach;
                }
                // These are mutual Block and ConstraintBlock pairs in either direction. Because &&
                // binds tighter than ||, the Stereotype-to-Customization pair forms a separate
                // alternative at the end.
                if ((schemaId.IsGeneralizationFrom("Block".ToSchemaId(), true) &&
                    element.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(), true)) ||
                        (schemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(), true) &&
                        element.SchemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(), true)) ||
                        (schemaId.IsGeneralizationFrom("Block".ToSchemaId(), true) &&
                        element.SchemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(), true)) ||
                        (schemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(), true) &&
                        element.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(), true)) ||
                        schemaId.IsGeneralizationFrom("Stereotype".ToSchemaId(), true) &&
                        element.SchemaId.IsGeneralizationFrom("Customization".ToSchemaId(), true)
                    )
                    return AttachType.ConnectionOnly;

                // InterfaceBlock to InterfaceBlock is limited to a connection.
                if (schemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(), true) &&
                    element.SchemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(), true))
                    return AttachType.ConnectionOnly;

                // InterfaceBlock to ProxyPort is also limited to a connection.
                if (schemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(), true) &&
                   element.SchemaId.IsGeneralizationFrom("ProxyPort".ToSchemaId(), true))
                    return AttachType.ConnectionOnly;

                // A Block source also connects to FullPort or FlowPort targets.
                if (schemaId.IsGeneralizationFrom("Block".ToSchemaId(), true))
                {
                    if (element.SchemaId.IsGeneralizationFrom("FullPort".ToSchemaId(), true) ||
                        element.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId(), true))
                        return AttachType.ConnectionOnly;
                }
                // FlowSpecification to FlowPort is limited to a connection. Any unmatched Class or
                // Interface pair reaches the default.
                if (schemaId.IsGeneralizationFrom("FlowSpecification".ToSchemaId(), true) &&
                    element.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId(), true))
                    return AttachType.ConnectionOnly;
            }
            else if (schemaId.IsGeneralizationFrom("Signal".ToSchemaId()))
            {
                // For a Signal, a Package target means nesting, while Class and FlowPort targets
                // mean a connection. The Package test runs first.
                if (arg2.TryGetDataItem(out var element))
                {
                    if (element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
                        return AttachType.OnlyAttach;
                    if (element.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false, true))
                        return AttachType.ConnectionOnly;
                    if (element.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId(), false, true))
                        return AttachType.ConnectionOnly;
                }
            }
            else if (schemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()) ||
                schemaId.IsGeneralizationFrom("DataType".ToSchemaId()) ||
                schemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
            {
                //InstanceSpecification 允许挂接到 Package 中
                if (arg2.TryGetDataItem(out var element))
                {
                    // InstanceSpecification, DataType and Diagram share these rules: Package
                    // first, then Block or FlowPort as connection-only.
                    if (element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
                        return AttachType.OnlyAttach;
                    if (element.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
                        return AttachType.ConnectionOnly;
                    if (element.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId()))
                        return AttachType.ConnectionOnly;
                }
            }
            else if (schemaId.IsGeneralizationFrom("Comment".ToSchemaId()) ||
                schemaId.IsGeneralizationFrom("problem".ToSchemaId()) ||
                schemaId.IsGeneralizationFrom("rationale".ToSchemaId()))
            {
                // Comment, problem and rationale elements are accepted on these container-like
                // targets.
                if (arg2.TryGetDataItem(out var element) &&
                    (element.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()) ||
                    element.SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId())))
                {
                    return AttachType.OnlyAttach;
                }

                // The raw TypeID test here runs after the data-item test, and also covers targets
                // that have no data item.
                if (arg2.TypeID == "2300")
                {
                    return AttachType.OnlyAttach;
                }
            }
        }
        else
        {
            // Only the listed element-type ids have rules. Any other id leaves the switch and gets
            // the default.
            switch (currElemTypeId)//悬浮元素
            {
                // A target with a Frame, GroupBox or Panel data item is accepted. Anything else
                // breaks to the default.
                case "10624":
                    // QIFrame盒子可挂接容器和GroupBox
                    if (arg2.TryGetDataItem(out var element) && (element.SchemaId.IsGeneralizationFrom("Frame".ToSchemaId()) ||
                        element.SchemaId.IsGeneralizationFrom("GroupBox".ToSchemaId()) ||
                        element.SchemaId.IsGeneralizationFrom("Panel".ToSchemaId())))
                    {
                        return AttachType.OnlyAttach;
                    }
                    break;
                // The five ids below share one rule set.
                case "10626"://切分节点
                case "10627":
                case "10628":
                case "10620":
                case "10621":
                    // A TypeID "2300" target is accepted before any data-item lookup.
                    if (arg2.TypeID == "2300")
                    {
                        return AttachType.OnlyAttach;
                    }
                    // The container set here matches the Comment branch above.
                    if (arg2.TryGetDataItem(out var element1))
                    {
                        // 分叉切分允许连接到内部元素
                        if (element1.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()) ||
                            element1.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) ||
                            element1.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()) ||
                            element1.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()) ||
                            element1.SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId()))
                        {
                            return AttachType.OnlyAttach;
                        }
                    }
                    // An unmatched target breaks out of the switch to the default below.
                    break;
            }
        }
        // This is the shared fallback for every path that returned nothing earlier.
        return AttachType.AttachAndConnection;
    }
}
