/*
 * Groups data items into three lists: deleted items, added items, and modified entries held as
 * ModifyItem records.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.UI.CompareProjects;

public class DifferenceView
{
    /// <summary>
    /// All three lists start empty, so callers can append without null checks.
    /// </summary>
    public DifferenceView()
    {
        DeleteItems = new List<DataItem>();
        AddItems = new List<DataItem>();
        ModifyItems = new List<ModifyItem>();
    }

    public List<DataItem> DeleteItems { get; set; }

    public List<DataItem> AddItems { get; set; }

    public List<ModifyItem> ModifyItems { get; set; }
}
