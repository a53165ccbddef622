using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// Groups Generalizations that share a powertype. isCovering and isDisjoint both start false
    /// and are not checked against the members.
    /// </summary>
    public class GeneralizationSet : PackageableElement
    {
        public List<Generalization> generalization = new List<Generalization>();

        /// 
        /// States whether this GeneralizationSet covers its Generalizations.
        /// A power type encompasses the dependent type. If isCovering, this means that all instances of any of the generalizations of the Generalization set are also always instances of a dependent type of the associated power type.   
        /// 
        public bool isCovering = false;


        /// 
        /// States whether this GeneralizationSet has the disjoint constraint.
        /// A power type exhibits the disjoint constraint over its dependent type. If isDisjoint, this means that an instance of the power type relates to at most one instance of the dependent type.   
        /// 
        public bool isDisjoint = false;

        /// <summary>
        /// This is paired with Classifier.powertypeExtent. setPowertype leaves that field
        /// unchanged, so set both ends.
        /// </summary>
        public Classifier powertype = null;

        /// <summary>
        /// This does not add the set to the Generalization's own generalizationSet list. Duplicates
        /// are kept.
        /// </summary>
        public void addGeneralization(Generalization general)
        {
            generalization.Add(general);
        }


        public void setGeneralization(List<Generalization> generalizations)
        {
            generalization = generalizations;
        }


        public void setIsCovering(bool cover)
        {
            isCovering = cover;
        }


        public void setIsDisjoint(bool join)
        {
            isDisjoint = join;
        }


        public void setPowertype(Classifier classifier)
        {
            powertype = classifier;
        }
    }
}
