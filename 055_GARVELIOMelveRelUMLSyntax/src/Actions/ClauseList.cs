/*
 * A List of Clause with index-based get, add, insert, set and remove wrappers that pass straight
 * to the List methods.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ClauseList : System.Collections.Generic.List<Clause> {

        public ClauseList() {
        }

        public Clause getValue(int i) {
            return this[i];
        }

        public void addValue(Clause v) {
            Add(v);
        }

        /// <summary>
        /// Insert accepts i from 0 to Count; with three items, addValue(3, v) appends and
        /// addValue(1, v) moves the old items 1 and 2 to positions 2 and 3.
        /// </summary>
        public void addValue(int i, Clause v) {
            Insert(i, v);
        }

        public void setValue(int i, Clause v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
