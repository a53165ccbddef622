/*
 * Abstract base for invocation actions, holding argument input pins and an optional Port that is
 * null by default.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public abstract class InvocationAction : Action_ {

        public List<InputPin> argument = new List<InputPin>();
        public Port onPort = null;

        protected InvocationAction() {
        }

        public void addArgument(InputPin argument) {
            this.argument.Add(argument);
        }

        /// <summary>
        /// Adopts the caller's list as the argument list; later addArgument calls append to that
        /// same list object.
        /// </summary>
        public void setArgument(List<InputPin> inputs) {
            argument = inputs;
        }

        public void setOnPort(Port port) {
            onPort = port;
        }
    }
}
