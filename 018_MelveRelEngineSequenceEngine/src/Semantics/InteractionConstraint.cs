/*
 * Guard bounds held as two value specifications, minint and maxint, both null until set. This
 * class derives from no model base class.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class InteractionConstraint//互动约束
    {
        public ValueSpecification maxint = null;
        public ValueSpecification minint = null;

        public void setMaxint(ValueSpecification specification)
        {
            maxint = specification;
        }
        public void setMinint(ValueSpecification specification)
        {
            minint = specification;
        }

    }
}
