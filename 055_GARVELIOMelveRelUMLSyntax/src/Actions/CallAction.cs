/*
 * Abstract base for call actions, adding result output pins and a synchronous flag to the
 * invocation's arguments and port.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public abstract class CallAction : InvocationAction {

        /// <summary>
        /// Starts true, so a call counts as synchronous unless setIsSynchronous(false) is applied.
        /// </summary>
        public bool isSynchronous = true;
        public List<OutputPin> result = new List<OutputPin>();

        protected CallAction() {
        }

        public void addResult(OutputPin result) {
            this.result.Add(result);
        }

        public void setResult(List<OutputPin> pins) {
            result = pins;
        }

        public void setIsSynchronous(bool bvalue) {
            isSynchronous = bvalue;
        }
    }
}
