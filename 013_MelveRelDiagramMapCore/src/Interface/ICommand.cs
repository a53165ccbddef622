namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 命令接口
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 所属图表
        /// </summary>
        IDiagram Diagram { get; set; }
        /// <summary>
        /// 命令ID
        /// </summary>
        string CmdID { get; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; }
        /// <summary>
        /// 获取命令操作的图形
        /// </summary>
        /// <returns></returns>
        IElement[] GetOperElement();
        /// <summary>
        /// 执行
        /// </summary>
        void Execute();
        /// <summary>
        /// 撤销
        /// </summary>
        void Revert();
    }
}
