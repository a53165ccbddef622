/*
 * Interval constraint with a firstEvent flag, true by default, and a specification link to another
 * TimeConstraint, null until setSpecification.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class TimeConstraint:IntervalConstraint
{
    public bool firstEvent = true;
    public TimeConstraint specification = null;
    
    public void setFirstEvent(bool isFirst)
    {
        firstEvent = isFirst;
    }

    public void setSpecification(TimeConstraint constraint)
    {
        specification = constraint;
    }
}
