/*
 * Wraps a syntax Association as a repository classifier and keeps the typed object, so getDelegate
 * returns it without a cast.
 */
using Fuml.Syntax.StructuredClassifiers;

namespace  Fuml.Elbenix.Repository.Model {

    public class Association: Classifier, IAssociation {

        private Fuml.Syntax.StructuredClassifiers.Association association;

        public Association(Fuml.Syntax.StructuredClassifiers.Association association, IRepositoryArtifact artifact)
            : base(association, artifact) {
            this.association = association;
        }

        public Fuml.Syntax.StructuredClassifiers.Association getDelegate() {
            return association;
        }
	
    }
}
