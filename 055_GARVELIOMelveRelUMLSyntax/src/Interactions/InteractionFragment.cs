using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public abstract class InteractionFragment : NamedElement
    {

        /**
         * References the Lifelines that the InteractionFragment involves.
         */
       
        public List<Lifeline> covered = new List<Lifeline>();
        /**
         * Setter for {@link #getCovered covered}
         * @generated
         */
        
        public virtual void addCovered(Lifeline lifeline)
        {
            this.covered.Add(lifeline);
        }
       
        public virtual void setCovered(List<Lifeline> lifelines)
        {
            this.covered = lifelines;
        }

        /**
         * References the Interaction enclosing this InteractionFragment.  (Derived)
         */
       
        public Interaction enclosingInteraction = null;
        /**
         * Setter for {@link #getEnclosingInteraction enclosingInteraction}
         * @generated
         */
       
        public void setEnclosingInteraction(Interaction interaction)
        {
            enclosingInteraction = interaction;
        }

        /**
         * References the InteractionOperand enclosing this InteractionFragment.  (Subset)
         */
       
        public InteractionOperand enclosingOperand;
        /**
         * Setter for {@link #getEnclosingOperand enclosingOperand}
         * @generated
         */
       
        public void setEnclosingOperand(InteractionOperand operand)
        {
            enclosingOperand = operand;
        }

        /**
         * Refers to a set of GeneralOrderings that may be used to define the occurrence of Event with respect to another, giving explicit control over the ordering.  The scope of the GeneralOrdering is the enclosing Interaction.
         */
       
        public List<GeneralOrdering> generalOrdering = new List<GeneralOrdering>();
        /**
         * Setter for {@link #getGeneralOrdering generalOrdering}
         * @generated
         */
        public void addGeneralOrdering(GeneralOrdering ordering)
        {
            generalOrdering.Add(ordering);
        }
       
        public void setGeneralOrdering(List<GeneralOrdering> orderings)
        {
            generalOrdering = orderings;
        }
    }

}
