/*
 * Applies a map set property edit in either direction: Execute passes the new value and Revert the
 * old value to UndoRecoveryHandle. Its behaviour splits on the property type. ShowDiagramInfo
 * writes only that key in the map set's Mark. Every other type replaces the whole MapSetInfo
 * string and pushes it into the open canvas through ImportDiagramConfig.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图例信息的命令
/// </summary>
public class ModifyMapSetInfoCommand : BusinessCommand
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
    ///     编辑属性类型
    /// </summary>
    private string _propertyType;

    #endregion

    #region 构造方法

    /// <summary>
    ///     编辑图谱属性
    /// </summary>
    /// <param name="mapSet"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    /// <param name="type"></param>
    public ModifyMapSetInfoCommand(MapSetModel mapSet, string oldValue, string newValue, string type) : base(
        "ModifyCanvas")
    {
        _mapsetModel = mapSet;
        _oldValue = oldValue;
        _newValue = newValue;
        _propertyType = type;
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改图谱属性(布局/图谱界面显示)命令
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
    ///     恢复处理
    /// </summary>
    /// <param name="trmValue"></param>
    private void UndoRecoveryHandle(string trmValue)
    {
        // Any type other than ShowDiagramInfo is treated as a full diagram config, so the value
        // must be the whole config string, not a single setting.
        if (_propertyType == "ShowDiagramInfo")
            _mapsetModel.Mark[_propertyType] = trmValue;
        else
        {
            _mapsetModel.MapSetInfo = trmValue;
            // When no canvas for the map set is open, only the model's MapSetInfo changes.
            var diagramOperate = GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(_mapsetModel.Id);
            if (_mapsetModel != null) diagramOperate?.ImportDiagramConfig(trmValue);
        }
    }

    #endregion
}
