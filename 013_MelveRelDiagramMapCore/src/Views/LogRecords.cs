/*
 * Plain data holders for replay log entries. CommandOper pairs a command with how it is run. The
 * record classes carry the fields of the property-change, delete and undo/redo lines, with CmdID
 * identifying the command each line belongs to.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 回放日志中的一步：命令及其执行方式
    /// </summary>
    public class CommandOper
    {
        /// <summary>
        /// Both values are set only here and the properties have no setters, so a step cannot
        /// change after construction.
        /// </summary>
        public CommandOper(ICommand command, CommandType commandType)
        {
            Command = command;
            CommandType = commandType;
        }

        public ICommand Command { get; }

        public CommandType CommandType { get; }
    }

    /// <summary>
    /// 日志中的一次属性修改（"p+"行）
    /// </summary>
    public class PropertyRecord
    {
        public string CmdID { get; set; }
        public string Description { get; set; }
        public string DgmID { get; set; }
        public string EleID { get; set; }
        public string OwnerName { get; set; }
        public string PropertyName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }

    /// <summary>
    /// 日志中的一次删除（"d+"行）
    /// </summary>
    public class DeleteRecord
    {
        public string CmdID { get; set; }
        public string[] Ids { get; set; }
    }

    /// <summary>
    /// 日志中的一次撤销或重做（"cu"、"cr"行）
    /// </summary>
    public class RedoUndoRecord
    {
        public string CmdID { get; set; }
    }
}
