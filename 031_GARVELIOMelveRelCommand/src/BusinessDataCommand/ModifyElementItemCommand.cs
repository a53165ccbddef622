/*
 * Swaps an element item in the current work between two snapshots. Execute hands a Clone of the
 * new item to TryModifyElementItem, and Revert hands a Clone of the old one. Each run clones
 * again, so the stored snapshot fields are never passed in directly, and every undo or redo starts
 * from what the constructor was given.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图元数据的命令
/// </summary>
public class ModifyElementItemCommand : BusinessCommand
{
    #region 私有字段

    /// <summary>
    ///     图谱的集合信息
    /// </summary>
    private MapSetModel _mapSetModel;

    /// <summary>
    ///     编辑的图元数据新值
    /// </summary>
    private ElementItem _newElementItem;

    /// <summary>
    ///     编辑的图元数据旧值
    /// </summary>
    private ElementItem _oldElementItem;

    #endregion

    #region 构造方法

    /// <summary>
    ///     修改图元数据
    /// </summary>
    /// <param name="mapSet"></param>
    /// <param name="newElement"></param>
    /// <param name="oldElement"></param>
    public ModifyElementItemCommand(MapSetModel mapSet, ElementItem newElement, ElementItem oldElement) : base(
        "ModifyElement")
    {
        _mapSetModel = mapSet;
        _newElementItem = newElement;
        _oldElementItem = oldElement;

        description = "修改图元数据";
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改图元数据命令
    /// </summary>
    public override void Execute()
    {
        // The trigger flag stays false across both the clone and the modify call, and is set to
        // true afterwards.
        BusinessCommandService.Instance().IsTriggerCommand = false;
        var model = _newElementItem.Clone();
        SingleApp.Instance().CurrentWork.TryModifyElementItem(model);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销数据恢复
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        var model = _oldElementItem.Clone();
        SingleApp.Instance().CurrentWork.TryModifyElementItem(model);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    #endregion
}
