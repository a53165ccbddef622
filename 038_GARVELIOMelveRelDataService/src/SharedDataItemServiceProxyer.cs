/*
 * A static factory returns a private ISharedDataItemService implementation, and the outer class's
 * private constructor blocks direct instantiation. Each instance pairs a type tag with a list
 * reference. SharedDataItems returns null until SetSharedDataItems is called.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService;

public class SharedDataItemServiceProxyer
{
    private SharedDataItemServiceProxyer()
    {
    }

    public static ISharedDataItemService CreateNew(SharedDataItemTypes SharedTreeNodeType = SharedDataItemTypes.None)
    {
        return new InnerSharedTreeNodeService(SharedTreeNodeType);
    }

    private class InnerSharedTreeNodeService : ISharedDataItemService
    {
        SharedDataItemTypes sharedDataItemType;
        List<DataItem>? _dataItems;

        public InnerSharedTreeNodeService(SharedDataItemTypes type)
        {
            sharedDataItemType = type;
        }

        public SharedDataItemTypes SharedDataItemType
        {
            get => sharedDataItemType; set
            {
                // Changing the type empties the stored list in place. SetSharedDataItems keeps the
                // caller's reference, not a copy, so the caller's own list is emptied too.
                if (_dataItems != null)
                    _dataItems.Clear();

                sharedDataItemType = value;
            }
        }

        public List<DataItem> SharedDataItems => _dataItems;

        public void SetSharedDataItems(List<DataItem> dataItems)
        {
            _dataItems = dataItems;
        }
    }
}
