/*
 * Adds pasted data through the base create command and also exposes the node it was pasted onto as
 * Target.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Command.BusinessDataCommand;

namespace GARVELIO.MelveRel.Tree;

/// <summary>
/// 粘贴树节点命令：把复制的数据（新 Id，粘贴流程已让它归属目标节点或其所有者的副本）加入工程和树（撤销时移除）
/// </summary>
public class PasteTreeNodeCommand : CreateBusinessDataCommand
{
    /// <summary>
    /// 粘贴的目标节点数据
    /// </summary>
    public DataItem Target { get; }

    public PasteTreeNodeCommand(DataItem target, DataItem dataItem) : base(dataItem)
    {
        Target = target;
    }
}
