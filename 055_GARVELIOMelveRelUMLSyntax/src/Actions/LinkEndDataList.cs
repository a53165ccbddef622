/*
 * A List of LinkEndData whose get, add, insert, set and remove wrappers forward to the matching
 * List members.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndDataList : System.Collections.Generic.List<LinkEndData> {

        public LinkEndDataList() {
        }

        /// <summary>
        /// Reads by position; an i below 0 or at least Count throws ArgumentOutOfRangeException.
        /// </summary>
        public LinkEndData getValue(int i) {
            return this[i];
        }

        public void addValue(LinkEndData v) {
            Add(v);
        }

        public void addValue(int i, LinkEndData v) {
            Insert(i, v);
        }

        public void setValue(int i, LinkEndData v) {
            this[i] = v;
        }

        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
