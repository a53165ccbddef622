using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class Lifeline : NamedElement
    {

        /**
         * References the InteractionFragments in which this Lifeline takes part.
         */
        
        public List<InteractionFragment> coveredBy = new List<InteractionFragment>();
        /**
         * Setter for {@link #getCoveredBy coveredBy}
         * @generated
         */
        public void addCoveredBy(InteractionFragment fragment)
        {
            coveredBy.Add(fragment);
        }
        
        public void setCoveredBy(List<InteractionFragment> fragments)
        {
            coveredBy = fragments;
        }

        /**
         * References a PartDecomposition which defines the decomposition of this Lifeline into another Interaction.  The decomposing Interaction represents the internal behavior of the actual part which this Lifeline represents.
         */
       
        public PartDecomposition decomposedAs = null;
        /**
         * Setter for {@link #getDecomposedAs decomposedAs}
         * @generated
         */
        public void setDecomposedAs(PartDecomposition decomposition)
        {
            decomposedAs = decomposition;
        }

        /**
         * References the Interaction enclosing this Lifeline.
         */
       
        public Interaction interaction = null;
        /**
         * Setter for {@link #getInteraction interaction}
         * @generated
         */
        public void setInteraction(Interaction interac)
        {
            interaction = interac;
        }

        /**
         * For a Lifeline defines the ConnectableElement within the classifier that is represented by the Lifeline.  If no connectable element is set then the lifeline represents the classifier itself.
         */
       
        public ConnectableElement represents = null;
        /**
         * Setter for {@link #getRepresents represents}
         * @generated
         */
        public void setRepresents(ConnectableElement element)
        {
            represents = element;
        }

        /**
         * Represents a dynamically bound selector used to select the specific instance to receive an invocation message.
         */
       
        public ValueSpecification selector = null;
        /**
         * Setter for {@link #getSelector selector}
         * @generated
         */
        public void setSelector(ValueSpecification specification)
        {
            selector = specification;
        }
    }

}
