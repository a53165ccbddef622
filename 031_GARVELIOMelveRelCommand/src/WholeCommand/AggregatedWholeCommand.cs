/*
 * Bundles several business commands into one undoable step: Execute runs them in list order and
 * Revert undoes them from last to first, so the latest change is undone first. The description is
 * the children's descriptions joined with commas. Add, Remove and RemoveAt clear it, and the
 * Description getter rebuilds it on the next read.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.WholeCommand
{
    public class AggregatedWholeCommand : BusinessCommand
    {
        private List<IBusinessCommand> commands;
        public List<IBusinessCommand> Commands => commands;

        public AggregatedWholeCommand() : base("命令集合")
        {
            this.commands = new List<IBusinessCommand>();
            description = "命令集合";
        }
        public AggregatedWholeCommand(List<IBusinessCommand> commands) : base("命令集合")
        {
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }
            // Copies the given list, so later changes to the caller's list do not reach this
            // command; CreateLabelString then builds the joined description.
            this.commands = new List<IBusinessCommand>(commands);
            CreateLabelString();
        }

        /// <summary>
        /// Rebuilds the joined label only when it has been cleared, then returns the base value.
        /// </summary>
        public override string Description
        {
            get
            {
                if (string.IsNullOrEmpty(description))
                {
                    CreateLabelString();
                }
                return base.Description;
            }
        }
        public int CommandCount
        {
            get
            {
                return commands.Count;
            }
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

        private void CreateLabelString()
        {
            // With no commands, the description is left as it is.
            if (commands.Count <= 0) return;

            for (int i = 0; i < commands.Count; i++)
            {
                // Starting from an empty description, children "A" and "B" give "A,B,", and the
                // trailing comma is then cut to leave "A,B".
                description += commands[i].Description + ",";
            }
            description = description.Substring(0, description.Length - 1);
        }

        public override void Execute()
        {
            // Runs the children in list order. Each must be a BusinessCommand or the cast throws
            // InvalidCastException, and an exception stops the remaining ones.
            for (int i = 0; i < commands.Count; i++)
            {
                ((BusinessCommand)commands[i]).Execute();
            }
        }

        public override void Revert()
        {
            // Reverts from the last child to the first, the reverse of Execute.
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                ((BusinessCommand)commands[i]).Revert();
            }
        }
    }
}
