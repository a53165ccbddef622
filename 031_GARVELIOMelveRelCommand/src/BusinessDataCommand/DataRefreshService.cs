using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// Refreshes the data that a created or deleted item points at, so views showing that data
    /// redraw without it.
    /// </summary>
    public static class DataRefreshService
    {
        /// <summary>
        /// The item's owner and, for a relationship item, its source and target are looked up by
        /// the ids the item still holds; each one found is announced as modified once. Ids not in
        /// the work, empty ids and the item itself are skipped.
        /// </summary>
        public static void RefreshRelatedDataBy(DataItem dataItem)
        {
            var work = SingleApp.Instance().CurrentWork;
            var done = new HashSet<string> { dataItem.Id };
            foreach (var id in new[] { dataItem.OwnerId, dataItem.SourceId, dataItem.TargetId })
            {
                if (string.IsNullOrEmpty(id) || !done.Add(id))
                {
                    continue;
                }
                if (work.TryGetDataItem(id, out DataItem related))
                {
                    SingleApp.RefreshModifyDataItemAction?.Invoke(related);
                }
            }
        }
    }
}
