using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// A classifier template parameter is a template parameter that restricts the allowed argument to classifiers conforming to the constraining classifier specified or to being substitutable for it, depending on template binding semantics for the language.
    /// </summary>
    public class ClassifierTemplateParameter : TemplateParameter
    {
        /// If true, the parameteredElement is constrained to be substitutable with the parameteredElement of the constraining classifiers.
        public bool allowSubstitutable = true;

        /// Constrains the allowed types of classifiers that can be used as arguments values for a template parameter.
        public List<Classifier> constrainingClassifier = new List<Classifier>();

        /// <summary>
        /// This is paired with Classifier.templateParameter. setParameteredElement does not update
        /// that field, so both ends are set separately.
        /// </summary>
        public Classifier parameteredElement = null;

        /// <summary>
        /// allowSubstitutable starts true, unlike most flags in this model, so it stays true unless
        /// explicitly set to false.
        /// </summary>
        public void setAllowSubstitutable(bool Isallow)
        {
            allowSubstitutable = Isallow;
        }

        public void addConstrainingClassifier(Classifier classifier)
        {
            constrainingClassifier.Add(classifier);
        }

        /// <summary>
        /// The caller's list is stored by reference. Passing null makes later
        /// addConstrainingClassifier calls throw.
        /// </summary>
        public void setConstrainingClassifier(List<Classifier> classifiers)
        {
            constrainingClassifier = classifiers;
        }

        public void setParameteredElement(Classifier classifier)
        {
            parameteredElement = classifier;
        }
    }
}
