/*
 * Groups several business commands into one undo step and runs them as a unit. Execute runs the
 * non-logic commands in list order and then refreshes the product tree nodes for the data they
 * created or modified. Only after that does it run the LogicCommand entries, still in list order.
 * Revert walks the list backwards and reverts the non-logic commands, then refreshes the tree
 * nodes for data named by delete commands, and last reverts the logic commands in reverse order.
 * The description is built on demand by joining the member descriptions with commas, and it is
 * cleared whenever the list changes.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public class AggregatedBusinessCommand : BusinessCommand
    {
        /// <summary>
        /// Entries are held in insertion order. Execute and Revert cast every entry to
        /// BusinessCommand, so an entry of any other IBusinessCommand type makes them throw
        /// InvalidCastException.
        /// </summary>
        private List<IBusinessCommand> commands;

        public List<IBusinessCommand> Commands
        {
            get { return commands; }
        }

        public AggregatedBusinessCommand() : base("命令集合")
        {
            commands = new List<IBusinessCommand>();
            description = "命令集合";
        }

        public AggregatedBusinessCommand(List<IBusinessCommand> commands) : base("命令集合")
        {
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }

            // The list is copied, so later changes to the caller's list do not change this
            // aggregate, although the command objects themselves are shared.
            this.commands = new List<IBusinessCommand>(commands);
            CreateLabelString();
        }

        public override string Description
        {
            get
            {
                // An empty description means the list has changed since the label was last built,
                // so the label is rebuilt from the current members.
                if (string.IsNullOrEmpty(description))
                {
                    CreateLabelString();
                }

                return base.Description;
            }
        }

        public int CommandCount
        {
            get { return commands.Count; }
        }

        public void Add(IBusinessCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            commands.Add(command);
            description = string.Empty;
        }

        public void Remove(IBusinessCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            // A command that is not in the list gives index -1, which List.RemoveAt rejects with
            // ArgumentOutOfRangeException.
            RemoveAt(commands.IndexOf(command));
            description = string.Empty;
        }

        public void RemoveAt(int index)
        {
            commands.RemoveAt(index);
            description = string.Empty;
        }

        /// <summary>
        /// Appends each member's description followed by a comma and then cuts off the last comma,
        /// so members described as A and B give A,B. It appends to the existing field, and it is
        /// only called when that field is null or empty.
        /// </summary>
        private void CreateLabelString()
        {
            if (commands.Count <= 0)
            {
                return;
            }

            for (int index = 0; index <= commands.Count - 1; index++)
            {
                description += commands[index].Description + ",";
            }
            description = description.Substring(0, description.Length - 1);
        }

        public override void Execute()
        {
            // ids collects the distinct data ids from create and modify commands, and their tree
            // node names are refreshed. ids2 holds only the created ones, which also get their
            // node status reset to Modify.
            List<string> ids = new List<string>();
            List<string> ids2 = new List<string>();
            List<IBusinessCommand> lst = new List<IBusinessCommand>();
            for (int i = 0; i < commands.Count; i++)
            {
                // Logic commands are held back here and run only after all data commands and the
                // tree refresh.
                if (commands[i] is LogicCommand)
                {
                    lst.Add(commands[i]);
                }
                else
                {
                    if (commands[i] is CreateBusinessDataCommand dataCommand)
                    {
                        string id = dataCommand.DataId;
                        if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
                            ids.Add(dataCommand.DataId);
                        if (!string.IsNullOrEmpty(id) && !ids2.Contains(id))
                            ids2.Add(dataCommand.DataId);
                    }
                    else
                    {
                        if (commands[i] is ModifyPropertyCommand modify)
                        {
                            string id = modify.DataId;
                            if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
                                ids.Add(id);
                        }
                    }

                    ((BusinessCommand)commands[i]).Execute();
                }
            }
            foreach (var id in ids)
            {
                if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, id, out var item))
                {
                    DataService.ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(new global::MelveRel.AppFrame.Interface.DataItem[] { item });
                    if (ids2.Contains(id))
                        DataService.ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(item, CommonClass.TreeNodeStatus.Modify);
                }
            }

            foreach (var item in lst)
            {
                ((BusinessCommand)item).Execute();
            }
        }

        public override void Revert()
        {
            List<string> ids = new List<string>();
            List<IBusinessCommand> lst = new List<IBusinessCommand>();
            // Going from last to first reverts the commands in the opposite order to Execute. lst
            // is filled in that same reverse order, so the logic commands are also reverted from
            // last to first.
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                if (commands[i] is LogicCommand)
                {
                    lst.Add(commands[i]);
                }
                else
                {
                    // Only ids from delete commands are collected. After all reverts, the ones
                    // found in the current work get their node name refreshed and their status
                    // reset to Modify.
                    if (commands[i] is DeleteBusinessDataCommand dataCommand)
                    {
                        string id = dataCommand.DataId;
                        if (!string.IsNullOrEmpty(id) && !ids.Contains(id))
                            ids.Add(dataCommand.DataId);
                    }

                    ((BusinessCommand)commands[i]).Revert();
                }
            }
            foreach (var id in ids)
            {
                if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, id, out var item))
                {
                    DataService.ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(new global::MelveRel.AppFrame.Interface.DataItem[] { item });
                    DataService.ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(item, CommonClass.TreeNodeStatus.Modify);
                }
            }
            foreach (var item in lst)
            {
                ((BusinessCommand)item).Revert();
            }
        }
    }
}
