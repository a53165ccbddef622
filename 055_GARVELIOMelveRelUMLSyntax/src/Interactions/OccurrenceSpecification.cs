using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class OccurrenceSpecification : InteractionFragment
    {

        /**
         * References the Lifelines that the InteractionFragment involves.
         */
       
        public List<Lifeline> covered = new List<Lifeline>();
        /**
         * Setter for {@link #getCovered covered}
         * @generated
         */
        public override void addCovered(Lifeline lifeline)
        {
            covered.Add(lifeline);
        }
        public override void setCovered(List<Lifeline> lifelines)
        {
            covered = lifelines;
        }

        /**
         * References the set of GeneralOrderings this OccurrenceSpecification element is ordered before of.
         */
       
        public List<GeneralOrdering> toAfter = new List<GeneralOrdering>();
        /**
         * Setter for {@link #getToAfter toAfter}
         * @generated
         */
        public void addToAfter(GeneralOrdering ordering)
        {
            toAfter.Add(ordering);
        }
       
        public void setToAfter(List<GeneralOrdering> orderings)
        {
            toAfter = orderings;
        }

        /**
         * References the GeneralOrderings this OccurrenceSpecification is specified to be before.
         */
       
        public GeneralOrdering toBefore = null;
        /**
         * Setter for {@link #getToBefore toBefore}
         * @generated
         */
        public void setToBefore(GeneralOrdering ordering)
        {
            toBefore = ordering;
        }
    }

}
