/*
 * Groups child commands into one undoable step. Execute runs every child in list order against the
 * aggregate's Diagram, then looks up each element a child touched by ID and has it record that
 * child through RedoCommand. Revert first notifies the elements held by create children, then
 * reverts the children in reverse, then calls UndoCommand on the elements still found by ID. Every
 * child is cast to Command when run, so the list can only hold Command subclasses.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using MelveRel.DiagramMap.Core.Interface;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 集合命令，可将多个命令集合起来，形成一个操作，进行管理，提供批量操作
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class AggregatedCommand : Command
    {
        /// <summary>
        /// Children in execution order. The Commands property returns this same list, so changes
        /// made through it take effect directly and skip the null check in Add.
        /// </summary>
        private List<ICommand> m_commands;

        /// <summary>
        /// 命令集合
        /// </summary>
        public List<ICommand> Commands { get { return m_commands; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AggregatedCommand()
        {
            SetDescription("集合命令");
            m_commands = new List<ICommand>();
        }

        /// <summary>
        /// 命令的个数
        /// </summary>
        public int CommandCount { get { return m_commands.Count; } }

        /// <summary>
        /// 新增一个命令
        /// </summary>
        /// <param name="command">命令</param>
        public void Add(ICommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            m_commands.Add(command);
        }

        /// <summary>
        /// 删除一个命令
        /// </summary>
        /// <param name="command">命令</param>
        public void Remove(ICommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            // If the command is not in the list, IndexOf yields -1 and RemoveAt throws
            // ArgumentOutOfRangeException. With duplicates, only the first occurrence is removed.
            RemoveAt(m_commands.IndexOf(command));
        }

        /// <summary>
        /// 删除某个命令
        /// </summary>
        /// <param name="index">索引</param>
        public void RemoveAt(int index)
        {
            m_commands.RemoveAt(index);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        public override void Execute()
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                // Each child takes the aggregate's diagram at run time, so the diagram set on the
                // aggregate replaces whatever the child held.
                m_commands[i].Diagram = this.Diagram;
                ((Command)m_commands[i]).Execute();
            }

            // This pass starts only after every child has executed, so elements are looked up in
            // the diagram's final state.
            for (int i = 0; i < m_commands.Count; i++)
            {
                ICommand cmd = this.m_commands[i];
                IElement[] eles = cmd.GetOperElement();
                foreach (var ele in eles)
                {
                    if (ele == null)
                        continue;
                    if (Diagram != null)
                    {
                        // The diagram's current instance with that ID is notified, not the object
                        // the command holds. Elements the diagram no longer has are skipped.
                        IElement operEle = Diagram.GetElement(ele.ID);
                        if (operEle == null)
                        {
                            continue;
                        }
                        operEle.RedoCommand(cmd);
                    }
                    else if (cmd is CreateCommand)
                    { //维护撤销中用到的类
                        CeatedOrDeleteCmdRedo(cmd, ele);
                    }
                    else if (cmd is DeleteCommand)
                    { //维护撤销中用到的类
                        CeatedOrDeleteCmdRedo(cmd, ele);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the element up by ID. If the diagram has it, that instance records the redo;
        /// otherwise only a delete command falls back to the element it holds.
        /// </summary>
        private void CeatedOrDeleteCmdRedo(ICommand cmd, IElement ele)
        {
            if (Diagram == null)
                return;
            IElement del = Diagram.GetElement(ele.ID);
            if (del != null)
            {
                del.RedoCommand(cmd);
            }
            else if (cmd is DeleteCommand)
                ele.RedoCommand(cmd);
        }

        /// <summary>
        /// 撤销操作，将执行恢复
        /// </summary>
        public override void Revert()
        {
            // Create children are handled first, directly on the elements they hold, because after
            // reverting, the ID lookup below only reaches elements the diagram still holds. The
            // result flags whether a null element was met.
            bool delCreatedEle = OperCreateCommand();
            // Reverse order undoes later steps before the earlier ones they may build on.
            for (int i = m_commands.Count - 1; i >= 0; i--)
            {
                m_commands[i].Diagram = this.Diagram;
                ((Command)m_commands[i]).Revert();
            }
            if (Diagram == null)
                return;
            for (int i = m_commands.Count - 1; i >= 0; i--)
            {
                ICommand cmd = this.m_commands[i];
                IElement[] eles = cmd.GetOperElement();
                foreach (var ele in eles)
                {//处理复制，粘贴等问题
                    if (ele != null)
                    {
                        IElement operEle = Diagram.GetElement(ele.ID);
                        if (operEle == null)
                        {
                            continue;
                        }
                        operEle.UndoCommand(cmd);
                    }
                }
            }
            // If a create child's element list held a null, the same pass runs once more after the
            // children are reverted.
            if (delCreatedEle)
                OperCreateCommand();
        }

        private bool OperCreateCommand()
        {
            bool delCreatedEle = false;
            foreach (var cc in m_commands.Where(s => s is CreateCommand))
            {
                foreach (var ele in cc.GetOperElement())
                {
                    if (ele != null)
                        ele.UndoCommand(cc);
                    else
                    {
                        delCreatedEle = true;
                    }
                }
            }
            return delCreatedEle;
        }
    }
}
