/*
 * Realization recording a contract classifier and a substituting one. Both start null, and each
 * setter just overwrites its reference without comparing the two.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class Substitution : Realization
    {
        public Classifier contract = null;
        public Classifier substitutingClassifier = null;
        public void setContract(Classifier classifier)
        {
            contract = classifier;
        }

        public void setSubstitutingClassifier(Classifier classifier)
        {
            substitutingClassifier = classifier;
        }

    }
}
