/*
 * Coordinates application-wide undo and redo through one lazily created instance that wraps a
 * WholeHistoryOper. BeginTransactionCommandSet opens aggregation in the history and starts a fresh
 * business-command set in BusinessCommandService. EndTransactionCommandSet then closes that set
 * and, if anything was collected, passes one WholeCommand holding the map and business commands to
 * the history. Undo, Redo and Dispose refresh the Undo and Redo buttons and tooltips from the top
 * of each history stack. Each Begin call should be followed by its matching End call.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.WholeCommand
{
    /// <summary>
    /// 全局命令服务
    /// </summary>
    public class WholeCommandService
    {
        private WholeHistoryOper _wholeHistoryOper;
        private static WholeCommandService? _instance = null;
        /// <summary>
        /// Map commands gathered through MapCommands. The same list object, not a copy, is handed
        /// to each WholeCommand built here.
        /// </summary>
        private List<global::MelveRel.DiagramMap.Core.Interface.ICommand> _commands;
        /// <summary>
        /// True only while Undo or Redo is running, exposed through IsDoing. The finally blocks
        /// reset it even if the history throws.
        /// </summary>
        private bool _isDoing = false;
        /// <summary>
        /// Kept between transactions and only filled while empty, so the first non-empty
        /// description stays.
        /// </summary>
        private string _description;

        public WholeHistoryOper WholeHistoryOper
        {
            get { return _wholeHistoryOper; }
        }

        private WholeCommandService()
        {
            _wholeHistoryOper = new WholeHistoryOper();
            _commands = new List<global::MelveRel.DiagramMap.Core.Interface.ICommand>();
        }
        public static WholeCommandService Instance()
        {
           if(_instance == null)
            {
                _instance = new WholeCommandService();
            }
            return _instance;
        }

        public List<global::MelveRel.DiagramMap.Core.Interface.ICommand> MapCommands { get => _commands; set => _commands = value; }
        public bool IsDoing { get => _isDoing; set => _isDoing = value; }
        /// <summary>
        /// 事务描述
        /// </summary>
        public string Description { get => _description; set => _description = value; }

        public void ExecuteCommand(IBusinessCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            this.WholeHistoryOper.ExecuteAndAddCommand(command);
        }

        public void BeginTransactionCommandSet(string description = "")
        {
            this.WholeHistoryOper.BeginAggregatingCommands();
            // Begin("Move") followed by Begin("Delete") keeps "Move" as the stored description.
            if (string.IsNullOrEmpty(_description))
            {
                _description = description;
            }
            BusinessCommandService.Instance().BeginCommandSet();
            // A new list means EndTransactionCommandSet counts only the business commands recorded
            // after this call.
            BusinessCommandService.Instance().IsSubscribeCommand = true;
            BusinessCommandService.Instance().BusinessCommands = new List<IBusinessCommand>();
        }

        /// <summary>
        /// Aggregates in the history only, with no business-command set and no WholeCommand
        /// wrapping.
        /// </summary>
        public void BeginCommandSet()
        {
            this.WholeHistoryOper.BeginAggregatingCommands();
        }

        public void EndTransactionCommandSet(string description = "")
        {
            // The business set is closed before its commands are counted and wrapped below.
            BusinessCommandService.Instance().EndCommandSet();

            // Stays null when no commands were collected, and null is what EndAggregatingCommands
            // then receives.
            IBusinessCommand element = null;
            String declaration = this._description;
            if (this._commands.Count > 0
                || BusinessCommandService.Instance().BusinessCommands.Count > 0)
            {
                // Description order: the argument, then the stored description, then the first
                // business command's description. With both of the first two empty and a first
                // business command described "Add", the result is "Add".
                if (!String.IsNullOrEmpty(description))
                {
                    declaration = description;
                }
                if (String.IsNullOrEmpty(declaration)
                    && BusinessCommandService.Instance().BusinessCommands.Count>0)
                {
                    declaration = BusinessCommandService.Instance().BusinessCommands[0].Description;
                }
                element = new WholeCommand(this._commands, BusinessCommandService.Instance().BusinessCommands, declaration);
            }
            this.WholeHistoryOper.EndAggregatingCommands(element);
        }

        /// <summary>
        /// Counterpart of BeginCommandSet; passes no wrapped command to the history.
        /// </summary>
        public void EndCommandSet()
        {
            this.WholeHistoryOper.EndAggregatingCommands();
        }

        public void Undo()
        {
            try
            {
                _isDoing = true;
                //进行撤销操作
                this.WholeHistoryOper.Undo();
                // Refreshes the buttons after the undo has changed the top of both stacks.
                ResetUndoRedoToolTip();
            }
            finally
            {
                _isDoing = false;
            }
        }

        public void Redo()
        {
            try
            {
                _isDoing = true;
                this.WholeHistoryOper.Redo();
                ResetUndoRedoToolTip();
            }
            finally
            {
                _isDoing = false;
            }
        }

        /// <summary>
        /// Clears the history and business-command state, then shows both buttons as disabled,
        /// since both stacks are now empty.
        /// </summary>
        public void Dispose()
        {
            _isDoing = false;
            _wholeHistoryOper.Clear();
            BusinessCommandService.Instance().CommandResetting();
            ResetUndoRedoToolTip();
        }

        /// <summary>
        /// 重置命令
        /// </summary>
        public void CommandResetting()
        {
            // Resets only the aggregation index; the undo and redo stacks are left as they are.
            _wholeHistoryOper.M_AggIndex = 0;
            BusinessCommandService.Instance().CommandResetting();
        }

        /// <summary>
        /// For each stack, enables its button with the top command's description behind a prefix,
        /// or disables it and clears the tooltip. The last tooltip argument is true for undo and
        /// false for redo.
        /// </summary>
        public void ResetUndoRedoToolTip()
        {
            IBusinessCommand topUndoCommand = _wholeHistoryOper.GetTopUndoCommand();
            if (topUndoCommand != null)
            {
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnUndo", true, true);
                GlobalInterfaceController.Instance().MenuViewOperate.SetUndoRedoToolTip("撤销" + topUndoCommand.Description, true);
            }
            else
            {
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnUndo", false, true);
                GlobalInterfaceController.Instance().MenuViewOperate.SetUndoRedoToolTip("", true);
            }
            IBusinessCommand topRedoCommand = _wholeHistoryOper.GetTopRedoCommand();
            if (topRedoCommand != null)
            {
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnRedo", true, true);
                GlobalInterfaceController.Instance().MenuViewOperate.SetUndoRedoToolTip("恢复" + topRedoCommand.Description, false);
            }
            else
            {
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnRedo", false, true);
                GlobalInterfaceController.Instance().MenuViewOperate.SetUndoRedoToolTip("", false);
            }
        }
    }
}
