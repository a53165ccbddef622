/*
 * A List of InputPin whose accessor methods forward directly to List indexing, Add, Insert and
 * RemoveAt.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class InputPinList : System.Collections.Generic.List<InputPin> {

        public InputPinList() {
        }

        public InputPin getValue(int i) {
            return this[i];
        }

        public void addValue(InputPin v) {
            Add(v);
        }

        public void addValue(int i, InputPin v) {
            Insert(i, v);
        }

        /// <summary>
        /// Overwrites an existing slot in place; i must already exist, so setValue on an empty list
        /// throws rather than appending.
        /// </summary>
        public void setValue(int i, InputPin v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
