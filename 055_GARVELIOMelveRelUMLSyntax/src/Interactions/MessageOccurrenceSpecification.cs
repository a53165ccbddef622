using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class MessageOccurrenceSpecification : MessageEnd
    {

        /**
         * References the occurrence specification, which can be a SendOperationEvent, ReceiveOperationEvent, SendSignalEvent, ReceiveSignalEvent, CallEvent, or ExecutionEvent.
         */
       
        public OccurrenceSpecification GeneralizationOccurrenceSpecification = null;
        /**
         * Setter for {@link #getOccurrenceSpecification occurrenceSpecification}
         * @generated
         */
        public void setOccurrenceSpecification(OccurrenceSpecification occurrence)
        {
            GeneralizationOccurrenceSpecification = occurrence;
        }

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
            covered.Add(lifeline);
        }
        public virtual void setCovered(List<Lifeline> lifelines)
        {
            covered = lifelines;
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
       
        public InteractionOperand enclosingOperand = null;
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
