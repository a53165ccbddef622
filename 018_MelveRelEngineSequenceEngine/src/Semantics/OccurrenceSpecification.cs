/*
 * Interaction fragment that keeps its own covered lifeline list and the orderings after and before
 * it.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class OccurrenceSpecification:InteractionFragment
{
    public List<Lifeline> covered= new List<Lifeline>();
    
    public List<GeneralOrdering> toAfter= new List<GeneralOrdering>();
    
    public GeneralOrdering toBefore = null;
    
    
    /// <summary>
    /// Overrides the fragment's covered methods to target this class's list; set replaces the list
    /// by reference, so a null argument makes later adds throw.
    /// </summary>
    public override void addCovered(Lifeline lifeline)
    {
        covered.Add(lifeline);
    }

    public override void setCovered(List<Lifeline> lifelines)
    {
        covered = lifelines;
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
