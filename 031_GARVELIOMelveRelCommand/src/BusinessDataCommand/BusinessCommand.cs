/*
 * Base for undoable business commands: each instance gets a new GUID string as its Id and a fixed
 * Name at construction. Subclasses implement Execute and Revert and fill the protected description
 * field, which Description and ToString return.
 */
using System;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    public abstract class BusinessCommand : IBusinessCommand
    {
        protected string description;

        public string Id { get; private set; }

        public string Name { get; private set; }

        public virtual string Description
        {
            get
            {
                return description;
            }
        }

        public abstract void Execute();

        public abstract void Revert();

        protected BusinessCommand(String cmdName)
        {
            this.Id = Guid.NewGuid().ToString();
            Name = cmdName;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
