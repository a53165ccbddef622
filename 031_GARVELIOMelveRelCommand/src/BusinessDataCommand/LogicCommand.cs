using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 一般的业务处理命令
    /// </summary>
    public abstract class LogicCommand : BusinessCommand
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cmdName">命令名称</param>
        protected LogicCommand(string cmdName) : base(cmdName)
        {
        }
    }
}
