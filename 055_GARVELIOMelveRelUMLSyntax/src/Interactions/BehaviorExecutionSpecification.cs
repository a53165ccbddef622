/*
 * Ties an execution specification to one Behavior; the behavior field stays null until setBehavior
 * assigns it.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class BehaviorExecutionSpecification : ExecutionSpecification
    {
        public Behavior? behavior;

        public void setBehavior(Behavior beha)
        {
            this.behavior = beha;
        }
    }
}
