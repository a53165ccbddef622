/*
 * Wraps a List of LinkEndDestructionData; the methods add no checks of their own and forward to
 * the List.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndDestructionDataList : System.Collections.Generic.List<LinkEndDestructionData> {

        public LinkEndDestructionDataList() {
        }

        public LinkEndDestructionData getValue(int i) {
            return this[i];
        }

        public void addValue(LinkEndDestructionData v) {
            Add(v);
        }

        /// <summary>
        /// Inserts before the item now at i; for a list of two, addValue(2, v) appends and
        /// addValue(0, v) puts v first.
        /// </summary>
        public void addValue(int i, LinkEndDestructionData v) {
            Insert(i, v);
        }

        public void setValue(int i, LinkEndDestructionData v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
