/*
 * A variable action that adds no fields; its public constructor does nothing.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ClearVariableAction : VariableAction {

        public ClearVariableAction() {
        }
    }
}
