/*
 * Fails an item when it owns more children than the upper bound read from the multiplicity of the
 * feature named by its definingFeature property.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Slot connectors multiplexing validation rules
    /// </summary>
    public class SlotMultiplicity : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {

            // Stays 0 when the feature or multiplicity is missing or the bound is not a number, so
            // then any owned child fails the rule.
            int upper = 0;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "definingFeature", out DataProperty definingFeatureProp) && SingleApp.Instance().CurrentWork.TryGetDataItem(definingFeatureProp.Value, out DataItem definingFeatureDataItem) && ExtendMethodService.TryGetDataProperty(definingFeatureDataItem, "multiplicity", out DataProperty definingFeatureMultiplicityProp))
            {
                // The bound is the last piece after splitting on two dots, for example 3 from
                // 0..3.
                string upperString = definingFeatureMultiplicityProp.Value.ToListBySplit("..").Last();
                if (upperString == "Unspecified")
                {
                    upper = 1;
                }
                else if (upperString == "*")
                {
                    // Star means unbounded; no child count can exceed int.MaxValue.
                    upper = int.MaxValue;
                }
                else
                {
                    if (int.TryParse(upperString, out int upperInt))
                    {
                        upper = upperInt;
                    }
                }
            }
            // With a bound of 3, four owned children fail; if no children are retrieved, the item
            // passes.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> dataItems) && dataItems.Count > upper)
            {
                return false;
            }
            return true;
        }
    }
}
