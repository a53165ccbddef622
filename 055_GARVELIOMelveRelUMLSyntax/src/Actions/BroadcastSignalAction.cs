/*
 * An invocation action that names the Signal it broadcasts; the signal field stays null until
 * setSignal runs.
 */
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class BroadcastSignalAction : InvocationAction {

        public Signal signal = null;

        public void setSignal(Signal signal) {
            this.signal = signal;
        }
    }
}
