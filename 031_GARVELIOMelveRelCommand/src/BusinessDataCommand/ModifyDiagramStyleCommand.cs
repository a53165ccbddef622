using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图例样式的命令
/// </summary>
public class ModifyDiagramStyleCommand : BusinessCommand
{
    #region 私有字段

    /// <summary>
    ///     图谱的集合信息
    /// </summary>
    private MapSetModel _mapsetModel;

    /// <summary>
    ///     旧值
    /// </summary>
    private string _oldValue;

    /// <summary>
    ///     新值
    /// </summary>
    private string _newValue;

    /// <summary>
    ///     编辑属性名
    /// </summary>
    private string _propertyName;

    #endregion

    #region 构造方法

    /// <summary>
    ///     修改图例样式
    /// </summary>
    /// <param name="mapSet"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    /// <param name="propertyName"></param>
    public ModifyDiagramStyleCommand(MapSetModel mapSet, string oldValue, string newValue, string propertyName) :
        base("ModifyCanvas")
    {
        _mapsetModel = mapSet;
        _oldValue = oldValue;
        _newValue = newValue;
        _propertyName = propertyName;
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改图例样式命令
    /// </summary>
    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        UndoRecoveryHandle(_newValue);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销数据恢复
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        UndoRecoveryHandle(_oldValue);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销重做处理
    /// </summary>
    /// <param name="trmValue"></param>
    private void UndoRecoveryHandle(string trmValue)
    {
        // The value is written straight into the Mark dictionary under the property name; undo
        // writes the old string back the same way.
        _mapsetModel.Mark[_propertyName] = trmValue;
    }

    #endregion
}
