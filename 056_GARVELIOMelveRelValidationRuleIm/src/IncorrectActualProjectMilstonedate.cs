/*
 * Checks an item's actual start and end dates against those of the item named by its classifier
 * property. The actual start may not precede the classifier's start, and the actual end may not
 * follow the classifier's end; GetDateValue supplies each date as raw text. Items without a
 * resolvable classifier pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectActualProjectMilstonedate : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        //Actual Project
        if (ExtendMethodService.TryGetDataProperty(dataItem, "classifier", out var classifierDp) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, classifierDp.Value, out var EnterpriseDataItem))
        {
            //plan
            var enterpriseStartDateString = GetDateValue(EnterpriseDataItem, true);
            var enterpriseEndDateString = GetDateValue(EnterpriseDataItem, false);
            //actual
            var actualStartDateString = GetDateValue(dataItem, true);
            var actualEndDateString = GetDateValue(dataItem, false);

            // TryParse skips a bound when either date is empty or unparseable, so missing dates
            // never fail the rule; equal dates pass.
            if (DateTime.TryParse(enterpriseStartDateString, out var enterpriseStartDate) &&
                DateTime.TryParse(actualStartDateString, out var actualStartDate))
            {
                if (actualStartDate < enterpriseStartDate) return false;
            }

            if (DateTime.TryParse(enterpriseEndDateString, out var enterpriseEndDate) &&
                DateTime.TryParse(actualEndDateString, out var actualEndDate))
            {
                if (actualEndDate > enterpriseEndDate) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// isStart picks startDate or endDate; a GUID value is resolved to that item's value property,
    /// and an unresolved GUID yields an empty string.
    /// </summary>
    private string GetDateValue(DataItem dataItem, bool isStart)
    {
        var result = string.Empty;
        if (ExtendMethodService.TryGetDataProperty(dataItem, isStart ? "startDate" : "endDate", out var startDateDp))
        {
            if (GeneralExtensionClass.IsGuid(startDateDp.Value))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, startDateDp.Value,
                        out var isoDataItem) &&
                    ExtendMethodService.TryGetDataProperty(isoDataItem, "value", out var valueDp))
                {
                    result = valueDp.Value;
                }
            }
            else
                result = startDateDp.Value;
        }

        return result;
    }
}
