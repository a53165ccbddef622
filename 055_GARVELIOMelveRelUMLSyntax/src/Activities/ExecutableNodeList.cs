/*
 * A List of ExecutableNode whose getValue, addValue, setValue and removeValue methods each forward
 * to one List member.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class ExecutableNodeList : System.Collections.Generic.List<ExecutableNode> {

        public ExecutableNodeList() {
        }

        public ExecutableNode getValue(int i) {
            return this[i];
        }

        public void addValue(ExecutableNode v) {
            Add(v);
        }

        public void addValue(int i, ExecutableNode v) {
            Insert(i, v);
        }

        public void setValue(int i, ExecutableNode v) {
            this[i] = v;
        }

        /// <summary>
        /// RemoveAt shifts the remaining nodes down one place, so any index held for a later node
        /// then points one item further on.
        /// </summary>
        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
