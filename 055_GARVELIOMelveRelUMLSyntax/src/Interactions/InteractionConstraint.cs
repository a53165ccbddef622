using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class InteractionConstraint : Constraint
    {

        /**
         * The maximum number of matching incidents to receive the message.
         */
       
        public ValueSpecification maxint = null;
       
        /**
         * Setter for {@link #getMaxint maxint}
         * @generated
         */
        public void setMaxint(ValueSpecification specification)
        {
            maxint = specification;
        }

        /**
         * The minimum number of matching incidents to receive the message.
         */
        
        public ValueSpecification minint = null;
        /**
         * Setter for {@link #getMinint minint}
         * @generated
         */
        public void setMinint(ValueSpecification specification)
        {
            minint = specification;
        }
    }

}
