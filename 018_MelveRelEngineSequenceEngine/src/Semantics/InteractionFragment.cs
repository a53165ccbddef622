/*
 * Abstract base for every fragment. It records the lifelines it covers, its enclosing interaction
 * or operand, and its general orderings. addCovered and setCovered are virtual so subtypes can
 * change how coverage is recorded, and each set method stores the caller's list itself.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class InteractionFragment : NamedElement//互动片段
    {
        public List<Lifeline> covered = new List<Lifeline>();
        public Interaction enclosingInteraction = null;//封闭的互动
        public InteractionOperand enclosingOperand = null;
        public List<GeneralOrdering> generalOrdering = new List<GeneralOrdering>();

        /// <summary>
        /// Only appends to covered; Lifeline.coveredBy is not updated here, so keeping both
        /// directions in step is the caller's job.
        /// </summary>
        public virtual void addCovered(Lifeline lifeline)
        {
            covered.Add(lifeline);
        }
        public virtual void setCovered(List<Lifeline> lifelines)
        {
            covered = lifelines;
        }

        public void setEnclosingInteraction(Interaction interaction)
        {
            this.enclosingInteraction = interaction;
        }

        public void setEnclosingOperand(InteractionOperand operand)
        {
            this.enclosingOperand = operand;
        }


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
