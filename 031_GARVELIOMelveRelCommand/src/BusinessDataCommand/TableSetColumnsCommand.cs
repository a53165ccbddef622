/*
 * Calls SetColumns on the table-matrix form that shows a data item, as a command with Execute and
 * Revert. Both directions run the same call with BusinessCommandService's IsTriggerCommand set to
 * false and then back to true.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public class TableSetColumnsCommand : LogicCommand
    {
        private DataItem _mainData;
        public TableSetColumnsCommand(DataItem dataItem) : base("MoveRow")
        {
            _mainData = dataItem;
            GetCommandDescription();
        }

        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            SetColumns(false);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            SetColumns(true);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        private void SetColumns(bool isUndo)
{
            // When no form matches the data item, the null-conditional skips the call and nothing
            // happens.
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?.SetColumns();
        }

        /// <summary>
        /// Called from the constructor, so the description is set as soon as the command is
        /// created.
        /// </summary>
        public void GetCommandDescription()
        {
            description = "设置列";
        }
    }
}
