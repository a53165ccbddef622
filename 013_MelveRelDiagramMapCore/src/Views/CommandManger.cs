/*
 * Keeps an undo/redo history of ICommand objects for one Diagram. currentPosition indexes the last
 * applied command: Undo reverts that command and steps back, and Redo executes the next one and
 * steps forward. AddCommand records a command that has already been applied, dropping any redoable
 * tail first. BeginAggregatingCommands/EndAggregatingCommands calls can nest, and everything added
 * between the outermost pair becomes one AggregatedCommand history entry. Around each Undo or Redo
 * call and the CommandsExecuted event, the diagram's IsOperatingUndoCommand flag is raised, and
 * AddCommand throws if it is called while an undo is reverting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views
{
    //命令管理类
    public class CommandManger
    {
        private Diagram m_dgm;
        public event Action<ICommand> CommandAdded;
        public event Action<ICommand> CommandsExecuted;
        private List<ICommand> m_commands;
        private AggregatedCommand aggregatedCommand;
        private bool aggregatingCommands = false;
        /// <summary>
        /// Index of the last applied command; -1 means nothing can be undone, and Count - 1 means
        /// nothing can be redone.
        /// </summary>
        private int currentPosition = -1;
        /// <summary>
        /// Nesting depth of Begin/End aggregation calls; the pending aggregate is committed only
        /// when this falls back to 0.
        /// </summary>
        private int m_aggIndex = 0;
        /// <summary>
        /// A nonzero value caps the history size in AddCommand; at 0 that check is skipped.
        /// </summary>
        private int Max_Step_Count = 0;
        /// <summary>
        /// Set only while Undo runs, so AddCommand throws if reverting a command tries to record a
        /// new one.
        /// </summary>
        private bool m_undoing = false;

        public CommandManger(Diagram dgm)
        {
            m_dgm = dgm;
            m_commands = new List<ICommand>();
        }

        public void BeginAggregatingCommands()
        {
            if (!aggregatingCommands)
            {
                aggregatingCommands = true;
                aggregatedCommand = new AggregatedCommand();
                aggregatedCommand.Diagram = m_dgm;
            }
            m_aggIndex++;
        }

        /// <summary>
        /// Throws when End calls outnumber Begin calls; an aggregate that collected no commands is
        /// discarded rather than added.
        /// </summary>
        public void EndAggregatingCommands()
        {
            m_aggIndex--;
            if (m_aggIndex < 0)
            {
                throw new Exception("集合开始和结束次数不一致,请检查!");
            }
            if (m_aggIndex == 0)
            {
                aggregatingCommands = false;
                if (aggregatedCommand != null && aggregatedCommand.CommandCount > 0)
                    AddCommand(aggregatedCommand);
                aggregatedCommand = null;
            }
        }

        public int RedoCommandCount
        {
            get
            {
                if (currentPosition < 0)
                    return m_commands.Count;
                // Example: with 5 commands and currentPosition 2, there are 5 - 2 - 1 = 2 redoable
                // commands.
                return m_commands.Count - currentPosition - 1;
            }
        }

        public int UndoCommandCount
        {
            get
            {
                return currentPosition + 1;
            }
        }

        public void Undo()
        {
            this.m_dgm.m_reCalcuSegments = true;  
            // Closes one aggregation level, so if that was the outermost level the pending
            // aggregate becomes a history entry before the step back.
            if (aggregatingCommands)
                EndAggregatingCommands();
            m_undoing = true;

            ICommand command = GetPreviousCommand();
            if (command != null)
            {
                m_dgm.IsOperatingUndoCommand = true;  
                command.Revert();
                currentPosition--;

                if (this.CommandsExecuted != null)
                    this.CommandsExecuted(command);

                this.m_dgm.IsOperatingUndoCommand = false;
            }
            m_undoing = false;
        }

        private ICommand GetPreviousCommand()
        {
            ICommand command = null;
            if (currentPosition >= 0)
            {
                // Clamps a position that lies past the end of the list back to the last entry.
                if (currentPosition > this.m_commands.Count - 1)
                {
                    currentPosition = this.m_commands.Count - 1;
                }
                else if (currentPosition < 0)
                {
                    currentPosition = 0;
                }

                command = m_commands[currentPosition];
            }

            return command;
        }

        public void Redo()
        {
            this.m_dgm.m_reCalcuSegments = true;           
            if (aggregatingCommands)
                EndAggregatingCommands();

            ICommand command = GetNextCommand();
            if (command != null)
            {
                m_dgm.IsOperatingUndoCommand = true;
                command.Execute();
                currentPosition++;
                if (this.CommandsExecuted != null)
                    this.CommandsExecuted(command);

                this.m_dgm.IsOperatingUndoCommand = false;
            }
        }

        private ICommand GetNextCommand()
        {
            ICommand command = null;
            if (currentPosition < m_commands.Count - 1)
            {
                command = m_commands[currentPosition + 1];
            }
            return command;
        }

        public void AddCommand(ICommand command)
        {
            if (m_undoing)
                throw new Exception("撤销期间有新的命令产生了");

            if (command == null)
                throw new ArgumentNullException("command");

            if (aggregatingCommands)
            {
                Debug.Assert(aggregatedCommand != null);
                aggregatedCommand.Add(command);
            }
            else
            {
                // Drops the redo tail: with 5 commands and currentPosition 2, entries 3 and 4 are
                // removed before the new command is appended.
                int i = currentPosition + 1;
                if (i >= 0 && this.m_commands.Count > i)
                    this.m_commands.RemoveRange(i, m_commands.Count - i);

                // With a nonzero cap, the oldest entry is removed when adding would reach the cap;
                // for cap 5 with 4 stored, 4 remain after the add, so at most cap - 1 are kept.
                if (Max_Step_Count != 0 && this.m_commands.Count + 1 == Max_Step_Count)
                    this.m_commands.RemoveAt(0);

                this.m_commands.Add(command);

                currentPosition = this.m_commands.Count - 1;

                if (this.CommandAdded != null)
                    this.CommandAdded(command);

                m_dgm.OnCommandTrigger(command);
            }
        }

        public void ExecuteAndAddCommand(ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            command.Execute();

            if (this.CommandsExecuted != null)
                this.CommandsExecuted(command);

            // The command enters the history only when a CommandAdded handler is attached.
            if (this.CommandAdded != null)
                AddCommand(command);
        }
        /// <summary>
        /// Resets the list, the position and the nesting depth; aggregatedCommand itself is left
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            if (m_commands != null)
                m_commands.Clear();
            aggregatingCommands = false;
            m_aggIndex = 0;
            currentPosition = -1;
        }
    }
}
