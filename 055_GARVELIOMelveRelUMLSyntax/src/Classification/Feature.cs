/*
 * Gives every Feature an isStatic flag and a back reference to its owning Classifier, plus
 * FeatureList, a List<Feature> with index-based accessors that throw on an out-of-range index.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public abstract class Feature : RedefinableElement
    {
        public bool isStatic = false;

        /// <summary>
        /// Set only through setFeaturingClassifier; Classifier.addFeature does not set it, so
        /// callers must link both sides themselves.
        /// </summary>
        [OutputRemark(false)]
        public Classifier featuringClassifier = null;

        public void setFeaturingClassifier(Classifier featuringClassifier)
        {
            this.featuringClassifier = featuringClassifier;
        }


        public void setIsStatic(bool Static)
        {
            isStatic = Static;
        }
    }

    public class FeatureList : List<Feature>
    {
        public FeatureList() : base()
        {
        }

        public Feature getValue(int i)
        {
            return this[i];
        }

        public void addValue(Feature v)
        {
            this.Add(v);
        }

        public void addValue(int i, Feature v)
        {
            this.Insert(i, v);
        }

        public void setValue(int i, Feature v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            this.RemoveAt(i);
        }
    }
}
