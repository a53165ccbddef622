/*
 * Redraws matrix data on undo and redo alike. Execute and Revert both call RefreshData, which uses
 * the matrix form bound to the given main item or, when no main item was given, the interface's
 * current TableMatrixOperate.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     刷新矩阵数据的命令
/// </summary>
public class MatrixRefreshDataCommand : LogicCommand
{
    #region 私有字段

    /// <summary>
    ///     主场景对应的节点数据对象
    /// </summary>
    private DataItem _mainData;

    #endregion

    #region 构造方法

    /// <summary>
    ///     刷新数据
    /// </summary>
    /// <param name="mainData"></param>
    public MatrixRefreshDataCommand(DataItem mainData) : base("DeleteData")
    {
        _mainData = mainData;
        description = "刷新数据";
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行刷新数据
    /// </summary>
    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        RefreshData();
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     执行刷新数据
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        RefreshData();
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     刷新数据
    /// </summary>
    private void RefreshData()
    {
        // A null main item is the cue to refresh the shared TableMatrixOperate instead of looking
        // up a form. Either target may be null, and then no refresh happens.
        if (_mainData != null)
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?.RefreshDatas();
        else
            GlobalInterfaceController.Instance().TableMatrixOperate?.RefreshDatas();
    }

    #endregion
}
