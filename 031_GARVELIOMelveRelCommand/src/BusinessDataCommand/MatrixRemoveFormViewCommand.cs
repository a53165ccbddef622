/*
 * Removes one data item from a matrix view as an undoable step. The constructor looks the item up
 * by id and keeps a Clone of it, together with the main item and the row/column choice. On the
 * matrix form found for the main item, Execute hands that snapshot to RemoveFormView and Revert
 * hands the same snapshot to AddExisting. The description is built from the snapshot's Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     从矩阵视图移除的命令
/// </summary>
public class MatrixRemoveFormViewCommand : LogicCommand
{
    #region 私有字段

    /// <summary>
    ///     主场景对应的节点数据对象
    /// </summary>
    private DataItem _mainData;

    /// <summary>
    ///     移除的数据对象
    /// </summary>
    private DataItem _removeItem;

    /// <summary>
    ///     是否是行
    /// </summary>
    private bool _isRow = true;

    #endregion

    #region 构造方法

    /// <summary>
    ///     从视图移除数据
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="dataId"></param>
    /// <param name="isRow"></param>
    public MatrixRemoveFormViewCommand(DataItem dataItem, string dataId, bool isRow = true) : base("MoveRow")
    {
        _mainData = dataItem;
        _isRow = isRow;
        // If the id is not found, _removeItem stays null, the description shows an empty name, and
        // the later calls receive a one-element list holding null.
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem item))
        {
            // The flag is lowered only around Clone, so cloning runs while it is false.
            BusinessCommandService.Instance().IsTriggerCommand = false;
            _removeItem = item.Clone();
            BusinessCommandService.Instance().IsTriggerCommand = true;
        }

        GetCommandDescription();
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行移除删除
    /// </summary>
    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        UnOrRedo(false);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     执行添加数据
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        UnOrRedo(true);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     执行撤销重做
    /// </summary>
    /// <param name="isUndo"></param>
    private void UnOrRedo(bool isUndo)
    {
        // The form is looked up on every call, so a matrix that is not open at that moment is
        // skipped by the null-conditional calls below.
        var service = GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData);
        if (isUndo)
        {
            service?.AddExisting(new List<DataItem> { _removeItem }, _isRow);
        }
        else
        {
            service?.RemoveFormView(new List<DataItem> { _removeItem }, _isRow);
        }
    }

    #endregion

    #region 获取命令描述

    /// <summary>
    ///     获取命令描述
    /// </summary>
    public void GetCommandDescription()
    {
        description = $"从视图移除数据【{_removeItem?.Value}】";
    }

    #endregion
}
