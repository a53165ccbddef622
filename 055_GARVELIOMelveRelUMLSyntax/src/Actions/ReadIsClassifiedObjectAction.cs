/*
 * Holds the Classifier, the object_ input pin, the result output pin and the isDirect flag for a
 * read-is-classified action; each is set one at a time through its own setter, and isDirect starts
 * false.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ReadIsClassifiedObjectAction : Action_ {

        public bool isDirect = false;
        public Classifier classifier = null;
        public OutputPin result = null;
        public InputPin object_ = null;

        public void setIsDirect(bool isDirect) {
            this.isDirect = isDirect;
        }

        public void setClassifier(Classifier classifier) {
            this.classifier = classifier;
        }

        public void setResult(OutputPin result) {
            this.result = result;
        }

        public void setObject(InputPin obj) {
            object_ = obj;
        }
    }
}
