/*
 * Replays a canvas display setting for a map set. Execute passes the new value and Revert the old
 * one to UndoRecoveryHandle. That method finds the open canvas by the map set's Id and acts on it
 * according to the property type string. Only the canvas view is touched; the map set model itself
 * is not written here.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图例的命令
/// </summary>
public class ModifyDiagramCommand : LogicCommand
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
    ///     编辑属性的类型
    /// </summary>
    private string _propertyType;

    #endregion

    #region 构造方法

    /// <summary>
    ///     修改图谱
    /// </summary>
    /// <param name="mapSet"></param>
    /// <param name="newValue"></param>
    /// <param name="oldValue"></param>
    /// <param name="type"></param>
    public ModifyDiagramCommand(MapSetModel mapSet, string type, string oldValue = "", string newValue = "") :
        base("ModifyCanvas")
    {
        // Both values default to an empty string. For ZoomLevel that fails to parse, so nothing is
        // scaled; for ShowDiagramInfo it leaves isShow false.
        _mapsetModel = mapSet;
        _oldValue = oldValue;
        _newValue = newValue;
        _propertyType = type;
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改图例命令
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
        var diagramOperate = GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(_mapsetModel.Id);
        switch (_propertyType)
        {
            // ShowGrid and ShowDiagramFrame ignore the value, so Execute and Revert make the very
            // same call.
            case "ShowGrid":
                diagramOperate?.OnGrid();
                break;
            case "ShowDiagramFrame":
                diagramOperate?.SetDiagramFrameVisible();
                break;
            case "ShowDiagramInfo":
                // A value that bool.TryParse rejects leaves isShow false, so anything other than a
                // case-insensitive "true" hides the info.
                bool.TryParse(trmValue, out var isShow);
                diagramOperate?.SetDiagramInfoVisible(isShow);
                break;
            case "ZoomLevel":
                // The stored level is a factor that is scaled to a percentage before OnScale, so
                // "1.5" becomes 150. Unparseable text skips the call.
                if (float.TryParse(trmValue, out var zoomLevel))
                    diagramOperate?.OnScale(zoomLevel * 100);
                break;
            // DiagramSize does nothing, and neither does any type that is not listed.
            case "DiagramSize":
                break;
        }
    }

    #endregion
}
