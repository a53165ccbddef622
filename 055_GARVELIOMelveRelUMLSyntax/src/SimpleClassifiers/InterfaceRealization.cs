/*
 * A realization naming the interface that forms the contract and the behaviored classifier that
 * implements it. Both stay null until set, and neither setter updates the other side.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class InterfaceRealization : Realization
    {
        public Interface_? contract;
        public BehavioredClassifier? implementingClassifier;

        public void setContract(Interface_ inter)
        {
            this.contract = inter;
        }

        public void setImplementingClassifier(BehavioredClassifier classifier)
        {
            this.implementingClassifier = classifier;
        }
    }
}
