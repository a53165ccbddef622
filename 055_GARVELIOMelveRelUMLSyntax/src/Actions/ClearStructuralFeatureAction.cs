/*
 * Adds a single result output pin, null until setResult, to a structural-feature action.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ClearStructuralFeatureAction : StructuralFeatureAction {

        public OutputPin result = null;

        public void setResult(OutputPin result) {
            this.result = result;
        }
    }
}
