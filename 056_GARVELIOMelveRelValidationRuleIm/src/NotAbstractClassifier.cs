/*
 * Fails an item marked abstract whose owner is explicitly marked non-abstract, and passes
 * everything else.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Non-abstract classifiers must not specialize any abstract classifiers.
    /// </summary>
    public class NotAbstractClassifier : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            // An item that is not abstract, or whose isAbstract is missing or unparsable, skips
            // the owner check.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isAbstract", out DataProperty propertyProp) && bool.TryParse(propertyProp.Value, out bool isAbstract) && isAbstract)
            {
                // If the owner is missing, lacks isAbstract, or holds text bool.TryParse rejects,
                // the condition is false and the item passes.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out DataItem ownerDataItem) && ExtendMethodService.TryGetDataProperty(ownerDataItem, "isAbstract", out DataProperty ownerPropertyProp) && bool.TryParse(ownerPropertyProp.Value, out bool isOwnerAbstract) && !isOwnerAbstract)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
