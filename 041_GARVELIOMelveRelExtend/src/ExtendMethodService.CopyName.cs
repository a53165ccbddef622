using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// Name for a pasted copy under its (new) owner: the item's own name if no sibling of the same
        /// schema carries it, otherwise the name with the first free number appended ("Block1",
        /// "Block2", ...), the same suffix rule that new elements get in DataCreation.GetIncrementName.
        /// </summary>
        /// <param name="dataItem">The copy, with OwnerId already set to its new owner.</param>
        /// <returns>The name to give the copy.</returns>
        public static string GetCopyName(this DataItem dataItem)
        {
            string baseName = dataItem.Value ?? "";
            if (string.IsNullOrEmpty(baseName))
            {
                return baseName;
            }
            if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var siblings))
            {
                return baseName;
            }
            string name = baseName;
            int index = 0;
            while (siblings.Exists(o => o.Id != dataItem.Id && o.Value == name && o.SchemaId == dataItem.SchemaId))
            {
                name = $"{baseName}{++index}";
            }
            return name;
        }
    }
}
