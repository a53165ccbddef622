/*
 * A call action whose target is a Behavior, held in the behavior field and null until setBehavior
 * stores one.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class CallBehaviorAction : CallAction {

        public Behavior behavior = null;

        public void setBehavior(Behavior behavior) {
            this.behavior = behavior;
        }
    }
}
