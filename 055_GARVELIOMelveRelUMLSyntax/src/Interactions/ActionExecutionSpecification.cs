/*
 * Records which Action_ an execution specification runs; the action field stays null until
 * setAction stores one.
 */
using GARVELIO.MelveRel.UMLSyntax.Actions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class ActionExecutionSpecification : ExecutionSpecification
    {
        public Action_? action;

        public void setAction(Action_ act)
        {
            this.action = act;
        }
    }
}
