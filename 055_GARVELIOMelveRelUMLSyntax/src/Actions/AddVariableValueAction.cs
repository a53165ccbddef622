/*
 * Extends the variable write with an insertAt pin, null until set, and an isReplaceAll flag that
 * defaults to false.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class AddVariableValueAction : WriteVariableAction {

        public InputPin insertAt = null;

        public bool isReplaceAll = false;

        public void setInsertAt(InputPin pin) {
            insertAt = pin;
        }

        public void setIsReplaceAll(bool bvalue) {
            isReplaceAll = bvalue;
        }
    }
}
