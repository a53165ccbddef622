/*
 * Interaction fragment pairing a constraint with the lifelines it covers, kept in this class's own
 * list through the overridden covered methods; setCovered stores the caller's list reference.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class StateInvariant:InteractionFragment
{
    public List<Lifeline> covered =new List<Lifeline>();
    public Constraint invariant = null;

    public override void addCovered(Lifeline lifeline)
    {
        covered.Add(lifeline);
    }

    public override void setCovered(List<Lifeline> lifelines)
    {
        covered = lifelines;
    }
    
    public void setInvariant(Constraint constraint)
    {
        invariant = constraint;
    }
}
