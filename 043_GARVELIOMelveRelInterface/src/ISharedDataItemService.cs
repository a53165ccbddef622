/*
 * Contract holding a typed list of shared data items, replaced as a whole through
 * SetSharedDataItems.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface ISharedDataItemService
    {
        SharedDataItemTypes SharedDataItemType { get; set; }
        void SetSharedDataItems(List<DataItem> dataItems);
        List<DataItem> SharedDataItems { get; }
    }
}
