/*
 * Makes moving one matrix row or column undoable. Execute and Revert both call OnMove. On redo it
 * passes the stored direction to the matrix form's MoveData, and on undo the opposite direction.
 * Nothing happens when no form for the matrix is open. IsTriggerCommand is cleared around each
 * call.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 矩阵行或列移动命令
    /// </summary>
    public class MatrixMoveRowOrColumnCommand : LogicCommand
    {
        private DataItem _mainData;

        private bool _isRow;

        /// <summary>
        /// Id of the row or column being moved, passed to MoveData unchanged in both directions.
        /// </summary>
        private string _moveId = string.Empty;

        private bool _isMoveUp = true;

        public MatrixMoveRowOrColumnCommand(DataItem dataItem, string dataId, bool isUp, bool isRow = true)
            : base("MoveRow")
        {
            _mainData = dataItem;
            _moveId = dataId;
            _isMoveUp = isUp;
            _isRow = isRow;
            GetCommandDescription();
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            OnMove(false);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            OnMove(true);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        private void OnMove(bool isUndo)
        {
            // Undo flips the direction: e.g. a move up is undone by a move down of the same id on
            // the same axis.
            bool IsModeUp = _isMoveUp;
            if (isUndo)
            {
                IsModeUp = !_isMoveUp;
            }
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?.MoveData(_moveId, IsModeUp, _isRow);
        }

        /// <summary>
        /// 获取命令描述
        /// </summary>
        public void GetCommandDescription()
        {
            // The text is 上移 or 下移 for rows and 左移 or 右移 for columns, then prefixed with 数据. For
            // example, a column moved right gives 数据右移.
            if (_isRow)
            {
                description = _isMoveUp ? "上移" : "下移";
            }
            else
            {
                description = _isMoveUp ? "左移" : "右移";
            }
            description = "数据" + description;
        }
    }
}
