/*
 * Message end that also records the lifelines it covers, its enclosing interaction or operand, and
 * general orderings before and after it. Each add method appends to a list, and each set method
 * swaps in the caller's list by reference, so later edits to that list show up here and a null
 * list makes the next add throw.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class MessageOccurrenceSpecification:MessageEnd
{
    /// <summary>
    /// Link to a separate OccurrenceSpecification object, filled by setOccurrenceSpecification;
    /// that object's own covered list is not kept in step with this one.
    /// </summary>
    public OccurrenceSpecification GeneralizationOccurrenceSpecification = null;
    public List<Lifeline> covered= new List<Lifeline>();
    public Interaction enclosingInteraction = null;
    public InteractionOperand enclosingOperand = null;
    public List<GeneralOrdering> generalOrdering= new List<GeneralOrdering>();
    public List<GeneralOrdering> toAfter= new List<GeneralOrdering>();
    public GeneralOrdering toBefore = null;
    public void setOccurrenceSpecification(OccurrenceSpecification occurrence)
    {
        GeneralizationOccurrenceSpecification= occurrence;
    }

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
        enclosingInteraction = interaction;
    }

    public void setEnclosingOperand(InteractionOperand operand)
    {
        enclosingOperand=operand;
    }

    public void addGeneralOrdering(GeneralOrdering ordering)
    {
        generalOrdering.Add(ordering);
    }

    public void setGeneralOrdering(List<GeneralOrdering> orderings)
    {
        generalOrdering = orderings;
    }

    public void addToAfter(GeneralOrdering ordering)
    {
        toAfter.Add(ordering);
    }

    public void setToAfter(List<GeneralOrdering> orderings)
    {
        toAfter = orderings;
    }

    public void setToBefore(GeneralOrdering ordering)
    {
        toBefore = ordering;
    }
}
