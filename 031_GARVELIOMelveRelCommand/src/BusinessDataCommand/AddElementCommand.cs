/*
 * Records the adding of one element item to the current work, so that the addition can be redone
 * and undone. Execute adds a clone of the held item only when the current work has a map set with
 * the held map set's Id, and it keeps the map set it found. Revert removes the item that has the
 * held item's Id. Both methods turn BusinessCommandService's IsTriggerCommand off while they work
 * and turn it back on afterwards.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public class AddElementCommand : BusinessCommand
    {
        private MapSetModel _mapSetModel;
        private ElementItem _elementItem;

        public AddElementCommand(ElementItem elementItem,MapSetModel mapSet) : base("AddElement")
        {
            _mapSetModel = mapSet;
            _elementItem = elementItem;
            description = "创建图元数据";
        }

        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            // When the current work has no map set with this Id, nothing is added, but the trigger
            // flag is still turned back on below.
            if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetMapSet(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, _mapSetModel.Id, out MapSetModel foundMapSet))
            {
                 _mapSetModel = foundMapSet;
                 var eleItem = global::MelveRel.AppFrame.Core.Extends.CopyExtends.Clone(_elementItem);
                 global::MelveRel.AppFrame.Core.Extends.DataExtends.AddNew(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, eleItem);
            }
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            var eleItem = global::MelveRel.AppFrame.Core.Extends.CopyExtends.Clone(_elementItem);
            // Removal is keyed on the held item's Id alone.
            global::MelveRel.AppFrame.Core.Extends.DataExtends.TryRemoveElementItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, eleItem.Id, out ElementItem[] removedItems, false);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }
    }
}
