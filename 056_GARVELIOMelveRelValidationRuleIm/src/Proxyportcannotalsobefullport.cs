/*
 * Fails an item when DataExtends.IsApplyStereotypes reports the ProxyPort and FullPort stereotype
 * ids as applied to it in the current work; any other item passes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class Proxyportcannotalsobefullport : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        var ids = new[] { "ProxyPort".ToStereotypeId(), "FullPort".ToStereotypeId() };
        return !DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, ids);
    }
}
