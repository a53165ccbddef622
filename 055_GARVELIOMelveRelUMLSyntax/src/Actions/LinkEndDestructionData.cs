/*
 * End data for link destruction, adding an isDestroyDuplicates flag, false by default, and a
 * destroyAt pin that remains null until setDestroyAt.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class LinkEndDestructionData : LinkEndData {

        public bool isDestroyDuplicates = false;
        public InputPin destroyAt = null;

        public void setIsDestroyDuplicates(bool isDestroyDuplicates) {
            this.isDestroyDuplicates = isDestroyDuplicates;
        }

        public void setDestroyAt(InputPin destroyAt) {
            this.destroyAt = destroyAt;
        }
    }
}
