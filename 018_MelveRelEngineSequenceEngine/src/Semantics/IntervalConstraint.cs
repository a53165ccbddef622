/*
 * Constraint whose specification is an Interval, hiding Constraint.specification; each field is
 * set independently.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class IntervalConstraint : Constraint
    {
        public Interval specification = null;
        public void setSpecification(Interval interval)
        {
            specification = interval;
        }
    }
}
