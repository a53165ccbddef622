/*
 * End data for link creation, adding an isReplaceAll flag that defaults to false and an insertAt
 * pin that starts null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndCreationData : LinkEndData {

        public bool isReplaceAll = false;
        public InputPin insertAt = null;

        public void setIsReplaceAll(bool isReplaceAll) {
            this.isReplaceAll = isReplaceAll;
        }

        public void setInsertAt(InputPin insertAt) {
            this.insertAt = insertAt;
        }
    }
}
