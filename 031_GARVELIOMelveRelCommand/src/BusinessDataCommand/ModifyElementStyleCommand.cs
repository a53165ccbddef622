using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图元样式的命令
/// </summary>
public class ModifyElementStyleCommand : BusinessCommand
{
    #region 私有字段

    /// <summary>
    ///     编辑的图元数据
    /// </summary>
    private ElementItem _elementItem;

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
    ///     修改图元样式
    /// </summary>
    /// <param name="elementItem"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    /// <param name="propertyName"></param>
    public ModifyElementStyleCommand(ElementItem elementItem, string oldValue, string newValue, string propertyName) :
        base("ModifyCanvas")
    {
        _elementItem = elementItem;
        _oldValue = oldValue;
        _newValue = newValue;
        _propertyName = propertyName;
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改图元样式命令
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
        // The element reference captured at construction is changed directly, so undo only works
        // if that same instance stays in the model.
        _elementItem.Mark[_propertyName] = trmValue;
    }

    #endregion
}
