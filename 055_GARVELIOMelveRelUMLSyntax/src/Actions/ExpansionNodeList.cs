/*
 * Wraps a List of ExpansionNode with getValue, addValue, setValue and removeValue methods that
 * forward to the indexer, Add, Insert and RemoveAt.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ExpansionNodeList : System.Collections.Generic.List<ExpansionNode> {

        public ExpansionNodeList() {
        }

        public ExpansionNode getValue(int i) {
            return this[i];
        }

        public void addValue(ExpansionNode v) {
            Add(v);
        }

        /// <summary>
        /// The index must lie between 0 and Count inclusive, or Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void addValue(int i, ExpansionNode v) {
            Insert(i, v);
        }

        public void setValue(int i, ExpansionNode v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
