/*
 * Removes the data items with the given ids from the table-matrix form that shows one data item,
 * as a command with Execute and Revert. Both go through UnOrRedo, which passes true as
 * RemoveFormView's second argument when executing and false when reverting.
 * BusinessCommandService's IsTriggerCommand is false for the duration of each call.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 视图上删除数据项
    /// </summary>
    public class RemoveFormViewCommand : LogicCommand
    {
        private DataItem _mainData;
        private List<string> _ids;
        public RemoveFormViewCommand(DataItem dataItem, List<string> ids) : base("MoveRow")
        {
            _mainData = dataItem;
            _ids = ids;
            description = "从视图移除数据";
        }

        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            UnOrRedo(false);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            UnOrRedo(true);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        private void UnOrRedo(bool isUndo)
        {
            // When no form is found for the data item, the null-conditional skips the call, so
            // nothing changes.
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?.RemoveFormView(_ids, !isUndo);
        }
    }
}
