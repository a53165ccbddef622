/*
 * An action whose behavior is given as text: a list of body strings and a list of language names,
 * plus its own input and output pin lists kept apart from the inherited input and output.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class OpaqueAction : Action_ {

        /// <summary>
        /// Nothing here ties body and language together; addBody and addLanguage append
        /// independently, so the two lists keep matching positions only if callers add to both in
        /// the same order.
        /// </summary>
        public List<string> body = new List<string>();
        public List<string> language = new List<string>();
        public List<OutputPin> outputValue = new List<OutputPin>();
        public List<InputPin> inputValue = new List<InputPin>();

        public void addBody(string str) {
            body.Add(str);
        }

        public void setBody(List<string> body) {
            this.body = body;
        }

        public void addLanguage(string str) {
            language.Add(str);
        }

        public void setLanguage(List<string> language) {
            this.language = language;
        }

        public void addInputValue(InputPin input) {
            inputValue.Add(input);
        }

        /// <summary>
        /// Replaces inputValue with the caller's list, so a later addInputValue appends to that
        /// shared list; setOutputValue works the same way.
        /// </summary>
        public void setInputValue(List<InputPin> inputs) {
            inputValue = inputs;
        }

        public void addOutputValue(OutputPin output) {
            outputValue.Add(output);
        }

        public void setOutputValue(List<OutputPin> outputs) {
            outputValue = outputs;
        }
    }
}
