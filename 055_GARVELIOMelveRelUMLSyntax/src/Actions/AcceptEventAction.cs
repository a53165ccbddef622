/*
 * Holds an accept-event action's unmarshall flag, its result pins and its triggers, each list
 * starting empty and growing through the add methods.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class AcceptEventAction : Action_ {

        public bool isUnmarshall = false;
        public List<OutputPin> result = new List<OutputPin>();
        public List<Trigger> trigger = new List<Trigger>();

        public void setIsUnmarshall(bool isUnmarshall) {
            this.isUnmarshall = isUnmarshall;
        }

        public void addTrigger(Trigger trigger) {
            this.trigger.Add(trigger);
        }

        /// <summary>
        /// Replaces the list reference itself, so later addTrigger calls append to the caller's
        /// list, and a null argument makes the next addTrigger throw NullReferenceException;
        /// setResult below behaves the same way.
        /// </summary>
        public void setTrigger(List<Trigger> triggers) {
            trigger = triggers;
        }

        public void addResult(OutputPin result) {
            this.result.Add(result);
        }

        public void setResult(List<OutputPin> outputs) {
            result = outputs;
        }
    }
}
