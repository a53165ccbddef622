/*
 * Fails an item when DataExtends.IsApplyStereotypes reports the Continuous and Discrete stereotype
 * ids as applied to it in the current work; otherwise the item passes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class NodiscretewithcontinuousActivityEdge : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        var ids = new[] { "Continuous".ToStereotypeId(), "Discrete".ToStereotypeId() };
        return !DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, ids);
    }
}
