/*
 * Makes swapping a matrix's rows and columns undoable. Execute and Revert both call ChangeAxes on
 * the matrix's open form, because a second swap restores the first layout. When no form is found,
 * the null-conditional call does nothing. IsTriggerCommand is cleared around the swap and set
 * again afterwards.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 矩阵行列转换命令
    /// </summary>
    public class MatrixChangeAxesCommand : LogicCommand
    {
        private DataItem dataItem;

        public MatrixChangeAxesCommand(DataItem data)
            : base("MatrixChangeAxesCommand")
        {
            dataItem = data;
            description = "矩阵行列转换";
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(dataItem)?.ChangeAxes();
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            BusinessCommandService.Instance().IsTriggerCommand = false;
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(dataItem)?.ChangeAxes();
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }
    }
}
