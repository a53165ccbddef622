/*
 * Checks a dependency between two items, found through the data item's SourceId and TargetId, by
 * requiring that the target does not start before the source. GetDateTimeDataProperty loads each
 * endpoint's start and end dates, resolving GUID values through GetISO8601DateTimeValue, and only
 * the start dates are compared.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectMilestoneDependency : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        // Both endpoints must exist and carry some date; otherwise the dependency passes.
        if (GetDateTimeDataProperty(dataItem.SourceId, out var sourceStartDate, out _) &&
            GetDateTimeDataProperty(dataItem.TargetId, out var targetStartDate, out _))
        {
            // An endpoint with only an end date yields an empty start, which fails TryParse and
            // lets the dependency pass.
            if (TryParseDateTime(sourceStartDate) && TryParseDateTime(targetStartDate))
            {
                var ss = DateTime.Parse(sourceStartDate);
                var ts = DateTime.Parse(targetStartDate);

                // Example: a source starting one day after the target returns false; equal starts
                // return true.
                return ts >= ss;
            }
        }

        return true;
    }

    private bool GetDateTimeDataProperty(string dataId, out string startDate, out string endDate)
    {
        startDate = string.Empty;
        endDate = string.Empty;
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var dataItem))
        {
            if (ExtendMethodService.TryGetDataProperty(dataItem, "startDate", out var startDateDp))
            {
                if (GeneralExtensionClass.IsGuid(startDateDp.Value))
                    startDate = GetISO8601DateTimeValue(startDateDp.Value);
                else
                    startDate = startDateDp.Value;
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, "endDate", out var endDateDp))
            {
                if (GeneralExtensionClass.IsGuid(endDateDp.Value))
                    endDate = GetISO8601DateTimeValue(endDateDp.Value);
                else
                    endDate = endDateDp.Value;
            }
        }

        // True when either date was found, so a true result does not guarantee a start date.
        return !string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate);
    }

    private string GetISO8601DateTimeValue(string isoDataId)
    {
        var result = string.Empty;
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, isoDataId, out var dataItem) &&
            ExtendMethodService.TryGetDataProperty(dataItem, "value", out var valueDp))
        {
            result = valueDp.Value;
        }

        return result;
    }

    private bool TryParseDateTime(string str)
    {
        return DateTime.TryParse(str, out _);
    }
}
