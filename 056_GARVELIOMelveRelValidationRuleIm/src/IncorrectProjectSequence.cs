/*
 * Validates a sequence link between two items, reached through SourceId and TargetId, by requiring
 * the target's start date to be on or after the source's start date. Each endpoint's dates come
 * from GetDateTimeDataProperty, which reads startDate and endDate and follows GUID values to the
 * referenced item's value property; only the start dates take part in the comparison.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectProjectSequence : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        // A missing endpoint, or one with no dates at all, leaves the link valid.
        if (GetDateTimeDataProperty(dataItem.SourceId, out var sourceStartDate, out _) &&
            GetDateTimeDataProperty(dataItem.TargetId, out var targetStartDate, out _))
        {
            // Start dates that are empty or unparseable skip the comparison, and the link passes.
            if (TryParseDateTime(sourceStartDate) && TryParseDateTime(targetStartDate))
            {
                var ss = DateTime.Parse(sourceStartDate);
                var ts = DateTime.Parse(targetStartDate);

                // Example: a target starting one day before its source fails; same-day starts
                // pass.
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

        return !string.IsNullOrEmpty(startDate) || !string.IsNullOrEmpty(endDate);
    }

    /// <summary>
    /// Returns an empty string when the id names no item or that item lacks a value property.
    /// </summary>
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
