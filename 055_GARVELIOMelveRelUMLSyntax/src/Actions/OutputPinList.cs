/*
 * A List of OutputPin with wrapper methods for reading, appending, inserting, replacing and
 * removing by index.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class OutputPinList : System.Collections.Generic.List<OutputPin> {

        public OutputPinList() {
        }

        public OutputPin getValue(int i) {
            return this[i];
        }

        public void addValue(OutputPin v) {
            Add(v);
        }

        public void addValue(int i, OutputPin v) {
            Insert(i, v);
        }

        /// <summary>
        /// Replaces an existing entry, so the index must be from 0 to Count minus 1.
        /// </summary>
        public void setValue(int i, OutputPin v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
