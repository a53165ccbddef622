/*
 * Re-applies one matrix filter condition on the table-matrix form bound to a main-scene data item.
 * The constructor resolves the schema id to a property name once. Execute and Revert both run the
 * same RefreshCondition, so undo and redo redraw the condition rather than restore an earlier
 * value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     刷新矩阵条件的命令
/// </summary>
public class MatrixRefreshConditionCommand : LogicCommand
{
    #region 私有字段

    /// <summary>
    ///     主场景对应的节点数据对象
    /// </summary>
    private DataItem _mainData;

    /// <summary>
    ///     属性名称
    /// </summary>
    private string _propertyName;

    #endregion

    #region 构造方法

    /// <summary>
    ///     刷新条件
    /// </summary>
    /// <param name="mainData"></param>
    /// <param name="schemaId"></param>
    public MatrixRefreshConditionCommand(DataItem mainData, string schemaId) : base("DeleteData")
    {
        _mainData = mainData;
        // When the schema id is unknown, _propertyName stays null, and RefreshCondition later
        // passes that null on.
        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(schemaId, out SchemaPropertyItem item))
            _propertyName = item.Name;
        description = "刷新条件";
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行刷新条件
    /// </summary>
    public override void Execute()
    {
        // The flag is set to true after the refresh, not back to whatever value it held before.
        BusinessCommandService.Instance().IsTriggerCommand = false;
        RefreshCondition();
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     执行刷新条件
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        RefreshCondition();
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     刷新条件
    /// </summary>
    private void RefreshCondition()
    {
        // With no main data nothing is refreshed, and a main item with no open matrix form is
        // skipped by the null-conditional call.
        if (_mainData != null)
            GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(_mainData)?.RefreshCondition(_propertyName);
    }

    #endregion
}
