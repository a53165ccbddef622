/*
 * Pairs data-layer commands with diagram commands so that both undo and redo as one step. Execute
 * runs the data commands in order and then redoes each diagram command on the view that holds its
 * diagram; Revert does the same in reverse. The view is the canvas found by the diagram id or,
 * failing that, the table matrix form of the data item with that id. A diagram command that has
 * neither view is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.WholeCommand
{
    public class WholeCommand : BusinessCommand
    {
        private List<ICommand> _mapCommands;
        private List<IBusinessCommand> _dataCommands;

        public WholeCommand(List<ICommand> mapCommands, List<IBusinessCommand> dataCommands, string cmdName) : base(cmdName)
        {
            // The lists are kept as passed, not copied. Either list may be null or empty, and
            // Execute and Revert then treat it as nothing to do.
            _mapCommands = mapCommands;
            _dataCommands = dataCommands;
            description = cmdName;
            GetCommandDescription();
        }

        public override void Execute()
        {
            // 先执行 数据层命令
            if (_dataCommands?.Count > 0)
            {
                // Every data command must derive from BusinessCommand, or the cast throws
                // InvalidCastException.
                foreach (var dataCommand in _dataCommands)
                {
                    ((BusinessCommand)dataCommand).Execute();
                }
            }

            if (_mapCommands?.Count > 0)
            {
                foreach (ICommand cmd in _mapCommands)
                {
                    // The diagram id comes from the command's diagram. When that id is missing or
                    // empty, it comes from the first element the command operates on, and if both
                    // fail, docId is passed on still null or empty.
                    string docId = cmd.Diagram?.DiagramID;
                    if (string.IsNullOrEmpty(docId))
                    {
                        IElement[] ele = cmd.GetOperElement();
                        if (ele != null && ele.Count() > 0)
                            docId = ele[0].DiagramID;
                    }
                    // A null result means there is no canvas for this id. The table matrix form of
                    // the matching data item is tried instead, and the null-conditional call turns
                    // a missing form into a no-op.
                    IDiagramOperate activeTarget = DataService.GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(docId);
                    if (activeTarget == null)
                    {
                        if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, docId, out var item))
                        {
                            DataService.GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(item)?.HistoryOperRedo(cmd);
                        }
                    }
                    // A command without a canvas stops here whether or not the table matrix form
                    // handled it, so it is never redone twice.
                    if (activeTarget == null)
                        continue;
                    activeTarget.HistoryOperRedo(cmd);
                }
            }
        }

        /// <summary>
        /// Data commands are reverted first, from last to first. Diagram commands are then undone
        /// from last to first.
        /// </summary>
        public override void Revert()
        {
            // 先倒序撤销数据层命令
            if (_dataCommands?.Count > 0)
            {
                for (int i = _dataCommands.Count - 1; i >= 0; i--)
                {
                    ((BusinessCommand)_dataCommands[i]).Revert();
                }
            }
            if (_mapCommands?.Count > 0)
            {
                for (int j = _mapCommands.Count - 1; j >= 0; j--)
                {
                    ICommand cmd = _mapCommands[j];
                    string docId = cmd.Diagram?.DiagramID;
                    if (string.IsNullOrEmpty(docId))
                    {
                        IElement[] ele = cmd.GetOperElement();
                        if (ele != null && ele.Count() > 0)
                            docId = ele[0].DiagramID;
                    }
                    // The undo target is looked up the same way as in Execute: the canvas first,
                    // otherwise the table matrix form.
                    IDiagramOperate activeTarget = DataService.GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(docId);
                    if (activeTarget == null)
                    {
                        if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, docId, out var item))
                        {
                            DataService.GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(item)?.HistoryOperUndo(cmd);
                        }
                    }
                    if (activeTarget == null)
                        continue;
                    activeTarget.HistoryOperUndo(cmd);
                }
            }
        }

        public void GetCommandDescription()
        {
        }
    }
}
