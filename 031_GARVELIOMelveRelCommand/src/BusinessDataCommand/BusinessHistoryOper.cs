/*
 * Keeps an undo/redo history of business commands and can bundle several commands into one
 * AggregatedBusinessCommand. Begin/End calls nest through a depth counter, and the bundle is
 * closed and passed to AddCommand only when the depth returns to zero. Undo and Redo step through
 * the commands list using currentPosition, reverting or executing an entry and then moving the
 * position. Outside a bundle, AddCommand appends to the Commands list only when IsSubscribeCommand
 * is set.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

public class BusinessHistoryOper
{
    private List<IBusinessCommand> commands;
    /// <summary>
    /// Index of the last applied entry in commands, where -1 means none is applied; Undo and Redo
    /// move it by one.
    /// </summary>
    private int currentPosition = -1;

    private bool aggregatingCommands;

    private AggregatedBusinessCommand aggregatedCommand;
    private int Max_Step_Count;
    private int m_aggIndex = 0;
    private List<IBusinessCommand> _commands;

    public BusinessHistoryOper()
    {
        commands = new List<IBusinessCommand>();
        _commands=new List<IBusinessCommand>();
    }

    public bool IsSubscribeCommand { get; set; }

    public List<IBusinessCommand> Commands
    {
        get { return _commands; }
        set { _commands = value; }
    }

    public int M_AggIndex
    {
        get { return m_aggIndex; }
        set { m_aggIndex = value; }
    }

    public void BeginAggregatingCommands()
    {
        if (!aggregatingCommands)
        {
            SureBeginAggregatingCommands();
        }
        m_aggIndex++;
    }

    public void SureBeginAggregatingCommands()
    {
        aggregatingCommands = true;
        aggregatedCommand = new AggregatedBusinessCommand();
    }

    public void EndAggregatingCommands()
    {
        // Depth is clamped at zero, so an extra End call still closes the bundle; e.g. depth 2
        // drops to 1 and keeps aggregating, while depth 1 drops to 0 and closes.
        m_aggIndex--;
        if (m_aggIndex < 0)
        {
            m_aggIndex = 0;
        }
        if (m_aggIndex == 0)
        {
            SureEndAggregatingCommands();
        }
    }

    public void SureEndAggregatingCommands()
    {
        // The flag is cleared before AddCommand so the finished bundle is stored as one entry
        // instead of being added to itself; empty bundles are dropped.
        aggregatingCommands = false;
        if (aggregatedCommand != null && aggregatedCommand.CommandCount > 0)
        {
            AddCommand(aggregatedCommand);
        }
        aggregatedCommand = null;
    }

    public void Undo()
    {
        // EndAggregatingCommands lowers the depth by one only, so a nested bundle stays open after
        // this call.
        if (aggregatingCommands)
        {
            EndAggregatingCommands();
        }
        IBusinessCommand businessCommand = GetPreviousCommand();
        if (businessCommand != null)
        {
            ((BusinessCommand)businessCommand).Revert();
            currentPosition--;
        }
    }

    private IBusinessCommand GetPreviousCommand()
    {
        IBusinessCommand result = null;
        if (currentPosition >= 0)
        {
            // A position past the end steps back first; e.g. with 3 entries, position 3 becomes 2,
            // entry 2 is reverted, and Undo leaves position 1.
            if (currentPosition == commands.Count)
            {
                currentPosition--;
            }
            result = commands[currentPosition];
        }
        return result;
    }

    public void Redo()
    {
        if (aggregatingCommands)
        {
            EndAggregatingCommands();
        }
        IBusinessCommand nextCommand = GetNextCommand();
        if (nextCommand != null)
        {
            ((BusinessCommand)nextCommand).Execute();
            currentPosition++;
        }
    }

    private IBusinessCommand GetNextCommand()
    {
        IBusinessCommand result = null;
        // Yields the entry after currentPosition, or null when the last entry is already applied.
        if (currentPosition < commands.Count - 1)
        {
            result = commands[currentPosition + 1];
        }
        return result;
    }

    public void AddCommand(IBusinessCommand command)
    {
        if (command == null)
        {
            throw new ArgumentNullException("command");
        }

        if (aggregatingCommands)
        {

            aggregatedCommand.Add(command);
        }
        else
        {
            if (IsSubscribeCommand)
            {
                _commands.Add(command);
            }
        }
    }

    private void MergeCmd(IBusinessCommand cmd)
    {
    }

    public void ExecuteAndAddCommand(IBusinessCommand command)
    {
        if (command == null)
        {
            throw new ArgumentNullException("command");
        }
        AddCommand(command);
    }

    public void ClearCommandList()
    {
        commands.Clear();
    }

    public IBusinessCommand GetCurrentCommand()
    {
        IBusinessCommand result = null;
        if (currentPosition >= 0)
        {
            if (commands.Count > 0)
                if (currentPosition < commands.Count)
                {
                    result = commands[currentPosition];
                }
        }

        return result;
    }

    internal void UpdatePosition(IBusinessCommand cmd)
    {
        // IndexOf matches by equality and takes the first match; an absent command leaves the
        // position unchanged.
        int idx = commands.IndexOf(cmd);
        if (idx > -1)
        {
            currentPosition = idx;
        }
    }

    public void Clear()
    {
        if (commands != null)
        {
            commands.Clear();
        }
        // Unlike ClearCommandList, this also resets the aggregation depth and the position to
        // their empty state.
        aggregatingCommands = false;
        m_aggIndex = 0;
        currentPosition = -1;
    }
}
