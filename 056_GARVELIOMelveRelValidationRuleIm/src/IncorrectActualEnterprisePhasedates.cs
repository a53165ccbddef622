/*
 * Checks that every slot instance attached to a data item falls inside the item's own date range.
 * Validate reads the item's start and end dates, gathers instances from its Slot children, and
 * fails on the first instance that starts before the item or ends after it. A date is stored
 * either as plain text or as a GUID naming another item whose value property holds the text, and
 * GetDataItemDateProperty resolves both forms. An item with no dates or no resolvable instances
 * passes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl;

public class IncorrectActualEnterprisePhasedates : AbstractValidationRuleImpl
{
    public override bool Validate(DataItem dataItem)
    {
        // Both helpers must succeed; an item with no date at all, or without a single resolvable
        // slot instance, is accepted.
        if (GetDataItemDateProperty(dataItem, out var dataStartDate, out var dataEndDate) &&
            GetDataItemSlotInstances(dataItem, out var slotInstances))
        {
            foreach (var slotInstance in slotInstances)
            {
                if (GetDataItemDateProperty(slotInstance, out var instanceStartDate, out var instanceEndDate))
                {
                    // Each bound is checked only when both sides have a date, so an instance with
                    // only an end date is compared on the end alone.
                    if (!string.IsNullOrEmpty(dataStartDate) && !string.IsNullOrEmpty(instanceStartDate))
                    {
                        var isStart = DateTime.Parse(instanceStartDate);
                        var dataStart = DateTime.Parse(dataStartDate);
                        // Example: an instance starting one day before the item starts fails here,
                        // while equal starts pass because the comparison is strict.
                        if (isStart < dataStart)
                        {
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(dataEndDate) && !string.IsNullOrEmpty(instanceEndDate))
                    {
                        var ise = DateTime.Parse(instanceEndDate);
                        var se = DateTime.Parse(dataEndDate);
                        if (ise > se)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true when at least one of start or end was found; a GUID whose target item or value
    /// property is missing leaves that side empty.
    /// </summary>
    private bool GetDataItemDateProperty(DataItem dataItem, out string startData, out string endData)
    {
        startData = string.Empty;
        endData = string.Empty;

        if (ExtendMethodService.TryGetDataProperty(dataItem, "startDate", out var startDp))
        {
            if (GeneralExtensionClass.IsGuid(startDp.Value))
            {
                if (GetIso8601Date(startDp.Value, out var startDate)) startData = startDate;
            }
            else
                startData = startDp.Value;
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "endDate", out var endDp))
        {
            if (GeneralExtensionClass.IsGuid(endDp.Value))
            {
                if (GetIso8601Date(endDp.Value, out var endDate)) endData = endDate;
            }
            else
                endData = endDp.Value;
        }

        return !string.IsNullOrEmpty(startData) || !string.IsNullOrEmpty(endData);
    }

    private bool GetIso8601Date(string dataId, out string IsoDate)
    {
        var result = false;
        IsoDate = string.Empty;
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var isoDataItem) &&
            ExtendMethodService.TryGetDataProperty(isoDataItem, "value", out var valueDp))
        {
            result = true;
            IsoDate = valueDp.Value;
        }

        return result;
    }

    private bool GetDataItemSlotInstances(DataItem dataItem, out List<DataItem> InstanceDatas)
    {
        InstanceDatas = new List<DataItem>();
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
        {
            // Slot children are found by their general schema id, and each slot's value property
            // holds a semicolon-separated list of ids.
            var datas = access.GetChildDataItemsByGeneralSchemaId(((DataProperty)dataItem).Id, "Slot".ToSchemaId());
            foreach (var data in datas)
            {
                if (ExtendMethodService.TryGetDataProperty(data, "value", out var valueDp))
                {
                    foreach (var valueData in valueDp.Value.ToListBySplit(";").ToList())
                    {
                        // Each id must be a GUID naming an existing item whose instance property
                        // names another existing item; an id failing any step is skipped.
                        if (GeneralExtensionClass.IsGuid(valueData) &&
                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueData, out var valueItem) &&
                            ExtendMethodService.TryGetDataProperty(valueItem, "instance", out var dp) &&
                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dp.Value, out var instance))
                        {
                            InstanceDatas.Add(instance);
                        }
                    }
                }
            }
        }

        return InstanceDatas.Count > 0;
    }
}
