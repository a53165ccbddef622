using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class StateInvariant : InteractionFragment
    {

        /**
         * References the Lifelines that are covered by a StateInvariant.
         */
      
        public List<Lifeline> covered = new List<Lifeline>();
        /**
         * @generated
         */
        public void addRCovered(Lifeline lifeline)
        {
            covered.Add(lifeline);
        }
       
        public void setRCovered(List<Lifeline> lifelines)
        {
            covered = lifelines;
        }

        /**
         * References a Constraint.  The Constraint is evaluated when the InteractionFragment is reached.  If it evaluates to true execution continues along that path.  Otherwise deadlock is reached.
         */
       
        public Constraint invariant = null;
        /**
          * Setter for {@link #getInvariant invariant}
          * @generated
          */
        public void setInvariant(Constraint constraint)
        {
            invariant = constraint;
        }
    }

}
