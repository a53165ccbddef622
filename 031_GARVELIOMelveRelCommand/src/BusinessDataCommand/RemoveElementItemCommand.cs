/*
 * Removes a list of element items from the current workspace as a command, and adds them back on
 * revert. Execute and Revert both set BusinessCommandService's IsTriggerCommand to false while
 * they change the workspace and set it back to true afterwards. Execute removes each item by the
 * Id of its clone. Revert adds a clone of each item only when the stored map set is still found by
 * its Id.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

public class RemoveElementItemCommand : BusinessCommand
{
    private MapSetModel _mapSetModel;
    private List<ElementItem> _elementItems;

    public RemoveElementItemCommand(List<ElementItem> elementItems, MapSetModel mapSet) : base("RemoveElement")
    {
        _mapSetModel = mapSet;
        _elementItems = elementItems;
        description = "删除图元数据";
    }

    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        foreach (var item in _elementItems)
        {
            var cope = item.Clone();
            // The result of the removal is not checked, so the loop goes on through every item in
            // the list.
            SingleApp.Instance().CurrentWork.TryRemoveElementItem(cope.Id, out _, false);
        }

        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        // The map set must still exist in the current workspace; if not, nothing is restored. On
        // success the stored model is replaced by the workspace's instance.
        if (SingleApp.Instance().CurrentWork.TryGetMapSet(_mapSetModel.Id, out MapSetModel foundMapSet))
        {
            _mapSetModel = foundMapSet;
            foreach (var item in _elementItems)
            {
                // A clone is added rather than the stored item, so the list itself is not handed
                // to the workspace.
                var elementItem = item.Clone();
                SingleApp.Instance().CurrentWork.AddNew(elementItem);
            }
        }

        BusinessCommandService.Instance().IsTriggerCommand = true;
    }
}
