using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;

namespace GARVELIO.MelveRel.UMLSyntax.InformationFlows
{
    public class InformationItem : Classifier
    {

        /**
         * Allows the InformationItem to specify the type of things, such as attributes, operations or receptions, that might be sent within an InformationFlow.
         */
       
        public List<Classifier> represented = new List<Classifier>();
        /**
         * Setter for {@link #getRepresented represented}
         * @generated
         */
        public void addRepresented(Classifier classifier)
        {
            represented.Add(classifier);
        }
      
        public void setRepresented(List<Classifier> classifiers)
        {
            represented = classifiers;
        }
    }

}
