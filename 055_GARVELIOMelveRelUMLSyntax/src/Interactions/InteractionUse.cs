using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class InteractionUse : InteractionFragment
    {

        /**
         * The actual gates of the InteractionUse, which attach the message Events in an Interaction that invokes the referred to Interaction.
         */
       
        public List<Gate> actualGate = new List<Gate>();
        /**
         * @generated
         */
        public void addActualGate(Gate gate)
        {
            actualGate.Add(gate);
        }
        public void setActualGate(List<Gate> gates)
        {
            actualGate = gates;
        }

        /**
         * References an optional ValueSpecification that represents the value to be passed into the Interaction as an argument.
         */
     
        public List<ValueSpecification> argument = new List<ValueSpecification>();
        /**
         * @generated
         */
        public void addArgument(ValueSpecification specification)
        {
            argument.Add(specification);
        }
        public void setArgument(List<ValueSpecification> specifications)
        {
            argument = specifications;
        }

        /**
         * References the Interaction that is referred to by the InteractionUse.
         */
       
        public Interaction refersTo = null;
        /**
         * Setter for {@link #getRefersTo refersTo}
         * @generated
         */
        public void setRefersTo(Interaction interaction)
        {
            refersTo = interaction;
        }

        /**
         * References an optional ValueSpecification that represents the return value from the Interaction that is passed back to the calling context.
         */
       
        public ValueSpecification returnValue = null;
        /**
         * Setter for {@link #getReturnValue returnValue}
         * @generated
         */
        public void setReturnValue(ValueSpecification specification)
        {
            returnValue = specification;
        }

        /**
         * References an optional Property that represents a recipient of a return value.
         */
      
        public Property returnValueRecipient = null;
        /**
         * Setter for {@link #getReturnValueRecipient returnValueRecipient}
         * @generated
         */
        public void setReturnValueRecipient(Property property)
        {
            returnValueRecipient = property;
        }
    }

}
