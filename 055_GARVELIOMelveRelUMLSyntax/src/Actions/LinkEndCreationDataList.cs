/*
 * Wraps a List of LinkEndCreationData; each method forwards one call to the List, so indexes
 * follow List rules.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndCreationDataList : System.Collections.Generic.List<LinkEndCreationData> {

        public LinkEndCreationDataList() {
        }

        public LinkEndCreationData getValue(int i) {
            return this[i];
        }

        public void addValue(LinkEndCreationData v) {
            Add(v);
        }

        public void addValue(int i, LinkEndCreationData v) {
            Insert(i, v);
        }

        public void setValue(int i, LinkEndCreationData v) {
            this[i] = v;
        }

        /// <summary>
        /// Removing shifts later items down by one: from [a, b, c], removeValue(0) leaves b at 0
        /// and c at 1; an index at or past Count throws ArgumentOutOfRangeException.
        /// </summary>
        public void removeValue(int i) {
            RemoveAt(i);
        }

    }
}
