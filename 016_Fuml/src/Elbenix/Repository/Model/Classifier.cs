/*
 * Base repository wrapper for a syntax classifier. It exposes the package, direct generals and
 * generalization targets as repository wrappers built on first use and cached, and answers
 * abstractness and whether the classifier is a data type.
 */
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;

namespace Fuml.Elbenix.Repository.Model {

    public class Classifier: NamedElement, IClassifier {

        private Fuml.Syntax.Classification.Classifier _classifier;
        private IPackage _package;
        private System.Collections.Generic.List<IClassifier> general = new System.Collections.Generic.List<IClassifier>();
        private System.Collections.Generic.List<IClassifier> generalization = new System.Collections.Generic.List<IClassifier>();

        public Classifier(Fuml.Syntax.Classification.Classifier _classifier, IRepositoryArtifact artifact)
            : base(_classifier, artifact) {
            this._classifier = _classifier;
        }

        public Fuml.Syntax.Classification.Classifier getDelegate() {
            return _classifier;
        }

        /// <summary>
        /// The package wrapper is created once, on first request.
        /// </summary>
        public IPackage getPackage() {
        
            if (_package == null)
            {
                _package = new DefaultPackage(_classifier.package_, artifact);
            }
        
            return _package;
        }
        
        /// <summary>
        /// Filled on the first call that finds the wrapper list empty and the syntax list
        /// non-empty. When the classifier has no generals, the same empty list is returned each
        /// time.
        /// </summary>
        public System.Collections.Generic.List<IClassifier> getGeneral() {
        
            if (general.Count == 0 && 
                _classifier.general != null && _classifier.general.Count > 0)
            {
                for (int i = 0; i < _classifier.general.Count; i++)
                {
                    general.Add(new Classifier(_classifier.general.getValue(i), artifact));
                }
            }
        
            return general;
        }
        
        /// <summary>
        /// Wraps the general end of each generalization; for example, one generalization to B
        /// yields one wrapper of B.
        /// </summary>
        public System.Collections.Generic.List<IClassifier> getGeneralization() {
        
            if (generalization.Count == 0 && 
                _classifier.generalization != null && 
                _classifier.generalization.Count > 0)
            {
                        for (int i = 0; i < _classifier.generalization.Count; i++)
                        {
                               generalization.Add(new Classifier(_classifier.generalization[i].general, artifact));
                        }
            }
        
            return generalization;
        }
        
        public bool isAbstract() {
            
            // A Class_ is read through its own isAbstract member instead of the base classifier's.
            if (_classifier is Fuml.Syntax.StructuredClassifiers.Class_) 
            {
                return ((Fuml.Syntax.StructuredClassifiers.Class_)_classifier).isAbstract;
            }
            else 
            {
                return _classifier.isAbstract;
            }
        }
        
        public bool isDataType() {
        
            Fuml.Syntax.Classification.Classifier c = _classifier;
            return (c is Fuml.Syntax.SimpleClassifiers.DataType);
        }

    }
}
