/*
 * Fails an item whose endDate is earlier than its startDate; equal dates pass. When startDate
 * holds a Guid, both properties are taken as ids of items whose value property carries the date
 * text; otherwise the property values themselves are parsed as dates.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    public class StartEnddates : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            if (ExtendMethodService.TryGetDataProperty(dataItem, "startDate", out DataProperty startDateDataProperty))
            {
                String startDate = startDateDataProperty.Value;
                if (ExtendMethodService.TryGetDataProperty(dataItem, "endDate", out DataProperty endDateDataProperty))
                {
                    String endDate = endDateDataProperty.Value;
                    // Only startDate is tested for the Guid form; endDate is then expected to be
                    // an id too, and if it does not resolve, the item passes.
                    if (startDate.IsGuid())
                    {
                        DataItem startDateDataItem;
                        DataItem endDateDataItem;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(startDate, out startDateDataItem) && SingleApp.Instance().CurrentWork.TryGetDataItem(endDate, out endDateDataItem) && ExtendMethodService.TryGetDataProperty(startDateDataItem, "value", out DataProperty valuestartDateDataProperty))
                        {
                            String valueStartDate = valuestartDateDataProperty.Value;
                            if (ExtendMethodService.TryGetDataProperty(endDateDataItem, "value", out DataProperty valueendDateDataProperty))
                            {
                                String valueEndDate = valueendDateDataProperty.Value;
                                // DateTime.Parse, here and in the else branch, throws
                                // FormatException on text it cannot read, so an unparsable date
                                // ends validation with an exception instead of a result.
                                return !(DateTime.Parse(valueEndDate) < DateTime.Parse(valueStartDate));
                            }
                        }
                    }
                    else
                    {
                        return !(DateTime.Parse(endDate) < DateTime.Parse(startDate));
                    }
                }
            }
            // Reached when either property, a referenced item or a value property is missing.
            return true;
        }
    }
}
