/*
 * Names the Classifier to instantiate and the output pin for the new object; both begin null and
 * are set independently by their setters.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class CreateObjectAction : Action_ {

        public Classifier classifier = null;
        public OutputPin result = null;

        public void setClassifier(Classifier classifier) {
            this.classifier = classifier;
        }

        public void setResult(OutputPin result) {
            this.result = result;
        }
    }
}
