/*
 * A realization that links a Component, as abstraction, to the classifier that realizes it. Both
 * start null, and each setter stores one reference without touching Component.realization.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class ComponentRealization : CommonStructure.Realization
    {
        public Component abstraction = null;
        public Classification.Classifier realizingClassifier = null;

        public void setAbstraction(Component component)
        {
            abstraction = component;
        }
        public void setRealizingClassifier(Classification.Classifier classifier)
        {
            realizingClassifier = classifier;
        }
    }
}
