/*
 * Base class for undoable commands: each instance gets a fresh GUID string Id and a caller-given
 * name at construction, subclasses supply Execute and Undo, and the description defaults to an
 * empty string.
 */
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core
{
    public  abstract class AbstractHistoryCommand: IHistoryCommand
    {
        /// <summary>
        /// Command ID
        /// </summary>
        public string Id { get; private set; }

        public string Name { get; private set; }

        public abstract   void Execute();


        public abstract   void Undo();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cmdName"></param>
        protected AbstractHistoryCommand(string cmdName)
        {
            this.Id = Guid.NewGuid().ToString();
            this.Name = cmdName;
        }

  

        /// <summary>
        /// 获取命令描述
        /// </summary>
        /// <returns></returns>
        public virtual string GetCommandDescription()
        {
            return "";
        }
    }
}
