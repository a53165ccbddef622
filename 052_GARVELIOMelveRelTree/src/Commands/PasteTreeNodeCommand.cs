using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Command.BusinessDataCommand;

namespace GARVELIO.MelveRel.Tree;

/// <summary>
/// 粘贴树节点命令：把复制的数据加入工程（撤销时移除），归属由粘贴流程随后改到目标节点下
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
