/*
 * Replaces the bytes of an image resource, identified by _id, in the current work. Execute writes
 * the new bytes through ModifyImage and Revert writes the old ones. The arrays are kept as given,
 * not copied, so a caller that changes them after construction also changes what undo and redo
 * write.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改图片的命令
/// </summary>
public class ModifyImageCommand : BusinessCommand
{
    #region 私有字段

    /// <summary>
    ///     默认图片的id
    /// </summary>
    private string _id;

    /// <summary>
    ///     编辑的图片数据新值
    /// </summary>
    private byte[] _newBytes;

    /// <summary>
    ///     编辑的图片数据旧值
    /// </summary>
    private byte[] _oldBytes;

    #endregion

    #region 构造方法

    /// <summary>
    ///     更新图片资源
    /// </summary>
    /// <param name="id"></param>
    /// <param name="newBytes"></param>
    /// <param name="oldBytes"></param>
    public ModifyImageCommand(string id, byte[] newBytes, byte[] oldBytes) : base(
        "ModifyElement")
    {
        _id = id;
        _newBytes = newBytes;
        _oldBytes = oldBytes;

        // The description is fixed and does not include the id.
        description = "更新图片资源";
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行更新图片命令
    /// </summary>
    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        SingleApp.Instance().CurrentWork.ModifyImage(_id, _newBytes);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销数据恢复
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        SingleApp.Instance().CurrentWork.ModifyImage(_id, _oldBytes);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    #endregion
}
