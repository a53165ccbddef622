/*
 * Makes adding existing data items to a matrix view undoable. The constructor stores the matrix
 * item and clones of the items to add. Execute and Revert both go through UnOrRedo, which finds
 * the open form for the matrix and either adds the items to it or removes them from the view. Rows
 * are always used, since _isRow starts as true and is never changed.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 矩阵添加已存在的数据命令
    /// </summary>
    public class MatrixAddExistDataCommand : LogicCommand
    {
        private DataItem _mainData;

        private List<DataItem> _addItems = new List<DataItem>();

        private bool _isRow = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dataItem">矩阵</param>
        /// <param name="addItems">数据集合</param>
        public MatrixAddExistDataCommand(DataItem dataItem, List<DataItem> addItems) : base("AddRowData")
        {
            _mainData = dataItem;
            // A null list returns early, which leaves _addItems empty and skips
            // GetCommandDescription, so no description is set.
            if (addItems == null)
            {
                return;
            }
            addItems.ForEach(o => _addItems.Add(o.Clone<DataItem>()));
            GetCommandDescription();
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            UnOrRedo(false);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            UnOrRedo(true);
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        private void UnOrRedo(bool isUndo)
        {
            // The form is looked up on every call, so when no form for the matrix is open, both
            // undo and redo do nothing.
            ITableMatrixOperate operate = GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData);
            if (isUndo)
            {
                if (operate != null)
                {
                    operate.RemoveFormView(_addItems, _isRow);
                }
            }
            else
            {
                operate?.AddExisting(_addItems, _isRow);
            }
        }

        /// <summary>
        /// 获取命令描述
        /// </summary>
        public void GetCommandDescription()
        {
            description = "添加已存在的数据";
        }
    }
}
