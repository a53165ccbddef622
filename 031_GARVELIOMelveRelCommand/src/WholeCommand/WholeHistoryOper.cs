/*
 * Keeps a linear undo/redo history of business commands, with currentPosition pointing at the last
 * applied entry, or -1 when there is none. AddCommand records a command and cuts off any redo
 * tail, or, while aggregating, puts the command into the open AggregatedWholeCommand. Undo reverts
 * the entry at the position and steps back; Redo executes the next entry and steps forward.
 * Aggregation nests: each Begin raises a depth counter and each End lowers it, and only when the
 * counter reaches zero is the collected group recorded as one entry, provided it holds a command.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command.WholeCommand
{
    public class WholeHistoryOper
    {
        private List<IBusinessCommand> commands;

        private bool aggregatingCommands;

        private AggregatedWholeCommand aggregatedCommand;

        private int currentPosition = -1;
        private int Max_Step_Count = 0;
        /// <summary>
        /// Nesting depth of the Begin/End aggregation calls, clamped at zero by End.
        /// </summary>
        private int m_aggIndex = 0;
        public WholeHistoryOper()
        {
            commands = new List<IBusinessCommand>();
        }

        public int M_AggIndex
        {
            get { return m_aggIndex; }
            set { m_aggIndex = value; }
        }
        public void BeginAggregatingCommands()
        {
            // A group that is already open is kept, so nested Begin calls add to the same
            // AggregatedWholeCommand.
            if (!aggregatingCommands)
            {
                SureBeginAggregatingCommands();
            }
            m_aggIndex++;
            // Only the outermost Begin starts a fresh map command list and clears the description
            // in WholeCommandService.
            if (m_aggIndex == 1)
            {
                WholeCommandService.Instance().MapCommands = new List<global::MelveRel.DiagramMap.Core.Interface.ICommand>();
                WholeCommandService.Instance().Description = string.Empty;
            }
        }

        // 不管当前队列状态，要求从新开始一个聚合命令集合
        public void SureBeginAggregatingCommands()
        {
            // Replaces any open group without recording it and leaves m_aggIndex untouched.
            aggregatingCommands = true;
            aggregatedCommand = new AggregatedWholeCommand();
        }

        /// <summary>
        /// 结束聚合命令
        /// </summary>
        public void EndAggregatingCommands()
        {
            m_aggIndex--;
            // Extra End calls are clamped at zero, so at depth 0 the group is closed once more;
            // SureEndAggregatingCommands then finds it null and records nothing.
            if (m_aggIndex < 0)
            {
                m_aggIndex = 0;
            }
            if (m_aggIndex == 0)
            {
                SureEndAggregatingCommands();
            }
        }

        /// <summary>
        /// 强制结束聚合命令集
        /// </summary>
        public void SureEndAggregatingCommands()
        {
            aggregatingCommands = false;
            // An empty group is dropped instead of being recorded as a step.
            if (aggregatedCommand != null && aggregatedCommand.CommandCount > 0)
            {
                AddCommand(aggregatedCommand);
            }
            aggregatedCommand = null;
        }

        public void EndAggregatingCommands(IBusinessCommand command)
        {
            m_aggIndex--;
            if (m_aggIndex < 0)
            {
                m_aggIndex = 0;
            }

            if (m_aggIndex == 0)
            {
                SureEndAggregatingCommands(command);
            }
        }

        public void SureEndAggregatingCommands(IBusinessCommand command)
        {
            // When no group is open, the given command is not recorded at all.
            if (aggregatedCommand == null)
            {
                return;
            }

            if (command != null)
            {
                aggregatedCommand.Add(command);
            }
            aggregatingCommands = false;
            if (aggregatedCommand != null && aggregatedCommand.CommandCount > 0)
            {
                AddCommand(aggregatedCommand);
            }
            aggregatedCommand = null;
        }

        public void Undo()
        {
            // An open group is closed by one level only; if nested Begins are still outstanding,
            // the group stays open while the undo proceeds.
            if (aggregatingCommands)
            {
                EndAggregatingCommands();
            }

            IBusinessCommand command = GetPreviousCommand();
            if (command != null)
            {
                ((BusinessCommand)command).Revert();
                // Example: with three entries at position 2, Undo reverts entry 2 and moves to 1.
                // Redo then executes entry 2 and moves back to 2, and a further Redo finds no next
                // entry and does nothing.
                currentPosition--;
                GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
            }
        }

        private IBusinessCommand GetPreviousCommand()
        {
            IBusinessCommand cmd = null;
            if (currentPosition >= 0)
            {
                // A position equal to the count points past the end, so it is pulled back to the
                // last entry before indexing.
                if (currentPosition == commands.Count)
                {
                    currentPosition--;
                }

                cmd = commands[currentPosition];
            }

            return cmd;
        }

        public void Redo()
        {
            if (aggregatingCommands)
            {
                EndAggregatingCommands();
            }

            IBusinessCommand command = GetNextCommand();
            if (command != null)
            {
                ((BusinessCommand)command).Execute();
                currentPosition++;
                GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
            }
        }

        private IBusinessCommand GetNextCommand()
        {
            IBusinessCommand cmd = null;
            // At the last entry, or when the list is empty, there is no next command and null is
            // returned.
            if (currentPosition < commands.Count - 1)
            {
                cmd = commands[currentPosition + 1];
            }

            return cmd;
        }

        public void AddCommand(IBusinessCommand command)
        {
            // While WholeCommandService reports IsDoing, incoming commands are ignored entirely,
            // even while a group is open.
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (aggregatingCommands)
            {
                aggregatedCommand.Add(command);
            }
            else
            {
                MergeCmd(command);
                // Entries after the current position were undone and are dropped. For example,
                // position 2 with five entries gives length 3 and removes entries 3 and 4; the new
                // command then lands at index 3, and the position moves there.
                int length = currentPosition + 1;
                if (length >= 0 && commands.Count > length)
                {
                    commands.RemoveRange(length, commands.Count - length);
                }
                //丢掉最上面的步数
                if (Max_Step_Count != 0 && commands.Count + 1 == Max_Step_Count)
                {
                    commands.RemoveAt(0);
                }
                //正常后面直接加
                commands.Add(command);
                //最后一个加的位置
                currentPosition = commands.Count - 1;
                // After recording, the service's map command list is replaced with an empty one,
                // IsSubscribeCommand is turned off and the undo/redo tooltips are reset.
                WholeCommandService.Instance().MapCommands = new List<global::MelveRel.DiagramMap.Core.Interface.ICommand>();
                BusinessCommandService.Instance().IsSubscribeCommand = false;
                WholeCommandService.Instance().ResetUndoRedoToolTip();
                // Every recorded edit marks the project changed (the title's *, the save prompt on close, the backup).
                GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
            }
        }

        private void MergeCmd(IBusinessCommand cmd)
        {
        }

        public void ExecuteAndAddCommand(IBusinessCommand command)
        {
            // Only checks for null and records the command through AddCommand; the command's
            // Execute is not called here.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            AddCommand(command);
        }

        public void ClearCommandList()
        {
            // Empties the list but leaves currentPosition, the aggregation flag and the depth as
            // they were, unlike Clear.
            commands.Clear();
        }
        /// <summary>
        /// 获取当前可以撤销的命令
        /// </summary>
        /// <returns></returns>
        public IBusinessCommand GetCurrentCommand()
        {
            IBusinessCommand cmd = null;
            if (currentPosition >= 0 && commands.Count > 0 && currentPosition < commands.Count)
            {
                cmd = commands[currentPosition];
            }

            return cmd;
        }
        /// <summary>
        /// 获取当前可以撤销的命令
        /// </summary>
        /// <returns></returns>
        public IBusinessCommand GetTopUndoCommand()
        {
            IBusinessCommand cmd = null;
            if (currentPosition >= 0 && commands.Count > 0 && currentPosition < commands.Count)
            {
                cmd = commands[currentPosition];
            }

            return cmd;
        }
        /// <summary>
        /// 获取当前可以重做的命令
        /// </summary>
        /// <returns></returns>
        public IBusinessCommand GetTopRedoCommand()
        {
            return GetNextCommand();
        }

        internal void UpdatePosition(IBusinessCommand cmd)
        {
            // Moves the position to the command's index without executing or reverting anything; a
            // command not in the list leaves the position unchanged.
            int i = commands.IndexOf(cmd);
            if (i > -1)
            {
                currentPosition = i;
            }
        }

        public void Clear()
        {
            if (commands != null)
                commands.Clear();
            aggregatingCommands = false;
            currentPosition = -1;
            m_aggIndex = 0;
        }
    }
}
