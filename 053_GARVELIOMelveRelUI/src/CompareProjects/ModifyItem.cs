/*
 * Describes one modified entry: a base and a modified data item, a list of difference ids and a
 * modify state.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.UI.CompareProjects;

public class ModifyItem
{
    public ModifyItem()
    {
        Id = string.Empty;
        DifferenceId = new List<string>();
        ModifyState = ModifyType.None;
    }

    public string Id { get; set; }
    /// <summary>
    /// Both items stay null until set, since the constructor fills only the other properties.
    /// </summary>
    public DataItem? BaseItem { get; set; }
    public DataItem? ModifiedItem { get; set; }
    public List<string> DifferenceId { get; set; }
    public ModifyType ModifyState { get; set; }
}
