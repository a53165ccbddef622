/*
 * Adds to a structural-feature write an isReplaceAll flag, false by default, and an optional
 * insertAt input pin that stays null unless set.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class AddStructuralFeatureValueAction : WriteStructuralFeatureAction {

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
